// Stand-in of the Unity engine (host): AudioClip (length from a WAV header), AudioSource (time runs while playing, no sound), AudioListener.
using System;

namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object {
		internal WWW source;
		bool parsed;
		float len;

		public bool isReadyToPlay { get { return source == null || source.isDone; } }
		public float length { get { Parse(); return len; } }

		void Parse() {
			if (parsed || source == null || !source.isDone) return;
			parsed = true;
			byte[] d = source.bytes;
			// Only WAV data with a data chunk gives a length here; for any other audio format,
			// length stays 0, whereas Unity reports the decoded clip's length.
			if (d == null || d.Length < 12 || BitConverter.ToUInt32(d, 0) != 0x46464952 || BitConverter.ToUInt32(d, 8) != 0x45564157) return;
			int byteRate = 0;
			for (int p = 12; p + 8 <= d.Length;) {
				string id = System.Text.Encoding.ASCII.GetString(d, p, 4);
				long size = BitConverter.ToUInt32(d, p + 4);
				if (id == "fmt " && p + 24 <= d.Length) byteRate = BitConverter.ToInt32(d, p + 16);
				else if (id == "data") {
					if (byteRate > 0) len = (float)((double)Math.Min(size, d.Length - p - 8) / byteRate);
					return;
				}
				p += 8 + (int)size + (int)(size & 1);
			}
		}
	}

	public class AudioSource : Behaviour {
		bool playing, paused;
		float t;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public float minDistance { get; set; } = 1;
		public bool playOnAwake { get; set; } = true;
		public AudioRolloffMode rolloffMode { get; set; }
		public float spatialBlend { get; set; }
		public bool spatialize { get; set; }
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }
		public bool isPlaying { get { return playing; } }
		public float time { get { return t; } set { t = value; } }

		public void Play() {
			if (clip == null || !isActiveAndEnabled) return;
			if (!paused) t = playing ? 0 : t;
			playing = true;
			paused = false;
		}
		public void Pause() { if (playing) { playing = false; paused = true; } }
		public void Stop() { playing = paused = false; t = 0; }
		readonly System.Collections.Generic.Dictionary<int, float> spatializer = new System.Collections.Generic.Dictionary<int, float>();
		public bool SetSpatializerFloat(int index, float value) { spatializer[index] = value; return true; }
		public bool GetSpatializerFloat(int index, out float value) { return spatializer.TryGetValue(index, out value); }

		void OnEnable() { if (playOnAwake) Play(); }
		void OnDisable() { Stop(); }

		internal void Advance(float dt) {
			if (!playing || AudioListener.pause || clip == null) return;
			t += dt;
			float len = clip.length;
			if (len > 0 && t >= len) {
				if (loop) t %= len; else Stop();
			}
		}
	}

	public class AudioListener : Behaviour {
		public static bool pause { get; set; }
	}
}
