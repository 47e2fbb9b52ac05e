namespace IXNOTOR
{
	public abstract partial class CAudio
	{
		// BASS_SetConfig option ids (bass.h) for the streamed sounds.
		public enum configs
		{
			BASS_CONFIG_BUFFER = 0,
			BASS_CONFIG_NET_TIMEOUT = 11,
			BASS_CONFIG_NET_BUFFER = 12,
			BASS_CONFIG_NET_PREBUF = 15,
			BASS_CONFIG_NET_PLAYLIST = 21
		}
	}
}
