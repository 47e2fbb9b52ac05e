using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// C data user parameters.
	/// </summary>
	public class CDataUserParameters
	{
		/// <summary>
		/// The total duration of the whole output channel of the user
		/// </summary>
		public int totalSoundDuration = 0;
		/// <summary>
		/// Running totals for the user, with the max fields below as the matching defaults.
		/// </summary>
		public int totalContact = 0;
		public int totalChannel = 0;

		public bool locationOnOff = false;
		public int  maxCacheSize  = 500;
		public int  maxSoundDuration = 3600;
		public int  maxContact = 100;
		public int  maxChannel = 1;
		public bool historyOnOff = true;
	}
}
