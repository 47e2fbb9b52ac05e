using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace IXNOTOR
{
	public abstract partial class CAudio
	{

#if UNITY_IOS
		private const string _pluginName = "__Internal";
#else
		private const string _pluginName = "bass";
#endif

        public enum flags
		{
			BASS_DEFAULT = 0
		}

		public enum ChannelAttributes 
		{
			BASS_ATTRIB_FREQ = 1,
			BASS_ATTRIB_VOL = 2,
		}

		private AudioSource audioSource;

		private static bool initBass = false;
		private int streamId;
		private bool isStreamPlaying;
		private bool soundPaused = false;
	
		public bool IsStreamPlaying{
			get
			{		
				return this.isStreamPlaying;
			}
		}
	

		[DllImport(_pluginName)]
		public static extern bool BASS_Init(int device, int freq, int flag, IntPtr hwnd, IntPtr clsid);
		
		[DllImport(_pluginName)]
		public static extern bool BASS_SetConfig(configs config, int value);
	
		[DllImport(_pluginName)]
		public static extern int BASS_StreamCreateURL(string url, int offset, flags flag, System.IntPtr dproc, System.IntPtr user);

		[DllImport(_pluginName)]
		public static extern bool BASS_ChannelPlay(int stream, bool restart);
		
		[DllImport(_pluginName)]
		public static extern bool BASS_ChannelStop(int stream);
	
		[DllImport(_pluginName)]
		public static extern bool BASS_ChannelSetAttribute(int stream, ChannelAttributes flag, float volume);

		[DllImport(_pluginName)]
		public static extern bool BASS_SetDevice(int device);
		
		[DllImport(_pluginName)]
		public static extern bool BASS_SetVolume(float volume);
		
		[DllImport(_pluginName)]
		public static extern bool BASS_StreamFree(int stream);
			
		[DllImport(_pluginName)]
		public static extern bool BASS_Free();
		
		public abstract void updateObjectPlayingStatus(bool status);
		public abstract bool soundCanBePaused();
		
		private static int streamDevice = -1;

		private string streamAudioSource = "";
		private float streamVolume = 1f;
		
		public CAudio (AudioSource audio)
		{
			audioSource = audio;
			streamAudioSource = "";
		}
		
		public CAudio(string audio)
		{
			audioSource = null;
			streamAudioSource = audio;

			if(initBass == false){
				initBass = true;
                BASS_Init(streamDevice, 44100, 0, IntPtr.Zero, IntPtr.Zero);
			}
		}
		
	/*
	 * AudioSource
	 */


	
		public float time {
			get {
				if (audioSource != null)
					return audioSource.time;

				return 0;
			}
			set {
				if(audioSource != null)
					audioSource.time = value % audioSource.clip.length;
			}
		}		
	
		#region Stream methods

		/**
		 * Stop and free audio stream
		 */
		public void StopAudioManager()
		{
			if (initBass == true) 
			{
				BASS_SetDevice(streamDevice);
				this.Stop();
				
				if(streamId != 0)
				{
					BASS_StreamFree(streamId);
					streamId = 0;
				}
			}
		}
		
		public static void FreeAudioManager()
		{
			if (initBass == true) {
				initBass = false;
				BASS_Free();
			}
		}

		#endregion
		
		#region Audio methods

		public bool HasAudioSource()
		{
			return streamAudioSource != "" || audioSource != null;
		}

		public AudioClip getAudioClip()
		{
			if (this.audioSource != null)
				return audioSource.clip;

			return null;
		}

		public void SetSpatialBlend(float spatialblend){
			if (this.audioSource != null)
				audioSource.spatialBlend = spatialblend;
		}
		
		public void SetVolume(float volume)
		{
			if (audioSource != null) {
				if (audioSource.isPlaying && audioSource.volume != volume)
					audioSource.volume = volume;
				return;
			} 

			streamVolume = volume;
			if (streamAudioSource != "") {
				BASS_ChannelSetAttribute (streamId, ChannelAttributes.BASS_ATTRIB_VOL, volume);
			}
		}


		public float GetVolume()
		{
			if (audioSource != null) {
				if (audioSource.isPlaying)
					return audioSource.volume;
			} else if(streamAudioSource != "") {
                return streamVolume;
            }
			return 0f;
		}
		
		/// <summary>
		/// Gets if the audio source is playing.
		/// </summary>
		/// <returns><c>true</c>, if the audio source is playing, <c>false</c> otherwise.</returns>
		public bool IsPlaying()
		{
			if (audioSource != null)
				return audioSource.isPlaying;
			
			return isStreamPlaying;
		}
		
		/// <summary>
		/// get the playing sound volume
		/// </summary>
		public float GetPlayingSoundVolume(){
			if (audioSource != null) {
				if (!audioSource.isPlaying && !soundPaused)
					return 0.0f;
				else
					return audioSource.volume;
			} else if (isStreamPlaying) {
				return streamVolume;
			}
			
			return 0.0f;
		}

		/// <summary>
		/// Play
		/// </summary>
		public bool Play()
		{
			if (audioSource != null) {
				if (!audioSource.isPlaying) {
                audioSource.Play();
					updateObjectPlayingStatus(true);
					soundPaused = false;
					return true;
				}
			} else if (streamAudioSource != "") {
				
				if (!isStreamPlaying) {
					soundPaused = false;
					updateObjectPlayingStatus(true);
					isStreamPlaying = true;
					
					BASS_SetDevice(streamDevice);
					streamId = BASS_StreamCreateURL(streamAudioSource, 0, flags.BASS_DEFAULT, IntPtr.Zero, IntPtr.Zero);
					BASS_ChannelSetAttribute(streamId, ChannelAttributes.BASS_ATTRIB_VOL, streamVolume);
					BASS_ChannelPlay(streamId, false);

					return true;
				}
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Tell the system to stop this sound
		/// </summary>
		public void Stop()
		{
            if (audioSource != null) {
				if (audioSource.isPlaying && soundCanBePaused()) {
                    SetVolume(0f);
					updateObjectPlayingStatus(false);
					audioSource.Stop();
					soundPaused = false;
				}
			} else if (streamAudioSource != "") {
				if (isStreamPlaying) {
					BASS_SetDevice(streamDevice);
					SetVolume(0f);
					updateObjectPlayingStatus(false);
                    BASS_ChannelStop(streamId);
                    BASS_StreamFree(streamId);
                    streamId = 0;

                    isStreamPlaying = false;	
				}
			}		
		}
		
		/// <summary>
		/// Pause
		/// </summary>
		public void Pause()
		{	
			if (audioSource != null) {
				if (soundCanBePaused()) {
                    audioSource.Pause();
					soundPaused = true;
				}
			} else {
				// streams are stopped instead of paused
				Stop();
			}
		}
		
		public static void Play(GameObject go)
		{
			AudioSource audio = go.GetComponent<AudioSource>();
			if(audio != null){
                audio.Play();
			}
		}
		
		public static void Stop(GameObject go)
		{
			AudioSource audio = go.GetComponent<AudioSource>();
			if(audio != null){
                audio.Stop();
			}
		}
		
		public static void enableAudioListener(GameObject go)
		{
			AudioListener listener = go.GetComponent<AudioListener>();
			if(listener != null){
				listener.enabled = true;
			}
		}
		
		public static void disableAudioListener(GameObject go)
		{
			AudioListener listener = go.GetComponent<AudioListener>();
			if(listener != null){
				listener.enabled = false;
			}
		}
		
		public static void SetHrtfModel(GameObject go, int hrtfIndex) {
			foreach (AudioSource source in go.transform.parent.GetComponentsInChildren<AudioSource>(true))
				if (source.spatialize)
					source.SetSpatializerFloat(0, hrtfIndex);
		}
		

		public static void SetMainAudioListener(GameObject go) {
            mainAudioListener = go.AddComponent<AudioListener>();
        }

		public static void disableMainAudioListener()
		{
			mainAudioListener.enabled = false;
		}
		
		public static void enableMainAudioListener()
		{
            mainAudioListener.enabled = true;
		}
		
		public static void SetMainHrtfModel(int hrtfIndex) {

			
			IxnoTor.Instance.hrtfIndex = hrtfIndex;
			SetHrtfModel(mainAudioListener.gameObject, hrtfIndex);
		}
		private static AudioListener mainAudioListener = null;
		#endregion
	}
}
