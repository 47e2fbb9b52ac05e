/*
 * Links audio playback from the base class to a map marker. The marker's sound-playing flag
 * mirrors the status passed to updateObjectPlayingStatus, and the sound can always be paused.
 */
using UnityEngine;

using UnitySlippyMap;

namespace IXNOTOR {
	public class CAudioManager : CAudio
	{
		private GameObject mainObj;
		private Marker marker;
		
		public CAudioManager(GameObject obj, Marker m, AudioSource audio) : base(audio)
		{
			mainObj = obj;
			marker = m;
		}
		public CAudioManager(GameObject obj, Marker m, string audio) : base(audio)
		{
			mainObj = obj;
			marker = m;
		}
		public override void updateObjectPlayingStatus(bool status)
		{
			marker.MarkerSoundPlaying = status;
		}
		public override bool soundCanBePaused()
		{
			return true;
		}
	}
}
