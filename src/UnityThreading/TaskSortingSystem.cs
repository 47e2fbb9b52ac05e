namespace UnityThreading
{
	/// <summary>
	/// Defines when the tasks of a dispatcher are reordered.
	/// </summary>
	public enum TaskSortingSystem
	{
		/// <summary>
		/// NeverReorder is zero, so an unset value never reorders.
		/// </summary>
		NeverReorder,

		ReorderWhenAdded,

		ReorderWhenExecuted,
	}
}
