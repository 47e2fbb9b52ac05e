using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UniLinq
{
	/// <summary>
	/// Interface for instances of a GroupedEnumerable.
	/// </summary>
	/// <typeparam name="TElement">Type of element in the enumeration.</typeparam>
	/// <typeparam name="TKey">Type of key</typeparam>
	public interface IGrouping<TKey, TElement> : IEnumerable, IEnumerable<TElement>
	{
		/// <summary>
		/// Key which this grouping is keyed on
		/// </summary>
		TKey Key { get; }
	}

	/// <summary>
	/// Direction in which to sort a list
	/// </summary>
	enum SortDirection
	{
		/// <summary>
		/// Ascending is zero, so an unset SortDirection means ascending; with no modifier the enum
		/// is internal.
		/// </summary>
		Ascending,
		Descending
	}
}
