namespace UnitySlippyMap
{
	/// <summary>
	/// Flags that represent the various states a marker can be in.
	/// </summary>
	public enum MarkerStatusFlag
	{
		/// <summary>
		/// Each member is a distinct bit, so states combine with bitwise OR; Default means no flag.
		/// </summary>
		Default = 0,

		Public = 1 << 0,

		Private = 1 << 1,

		Shared = 1 << 2,

		Published = 1 << 3,

		Mute = 1 << 4,

		Borne = 1 << 5,

		InSitu = 1 << 6,

		Ambient = 1 << 7,

		Information = 1 << 8,

		Once = 1 << 9,

		Synchro = 1 << 10,

		StreamLive = 1 << 11,

		Information_minipanel = 1 << 12,

		RankInfo = 1 << 13,

		WormHole = 1 << 14,

		Trigger = 1 << 15,

		Hidden = 1 << 16,
	}
}
