// Stand-in of the Unity engine (host): Debug, Application, PlayerPrefs, Input and location, Camera, rendering stand-ins (nothing drawn), GUI, attributes, events, Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Console.Out.WriteLine("[log] " + (message ?? "Null")); }
	}

	public static class Application {
		static string persistent = Path.Combine(Path.GetTempPath(), "IxnoTor", "persistent");
		/// <summary>
		/// The folder sits under the system temp directory and can be reassigned, unlike Unity,
		/// whose persistentDataPath is read-only and chosen per platform.
		/// </summary>
		public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } set { persistent = value; } }
		/// <summary>
		/// Only logs the URL and opens nothing, unlike Unity, which hands it to the system.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public static class PlayerPrefs {
		static Dictionary<string, string> prefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Prefs {
			get {
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath)) {
						int tab = line.IndexOf('\t');
						if (tab > 0) prefs[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return prefs;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s) {
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c); }
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}
		public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
		public static string GetString(string key, string defaultValue) { return Prefs.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void Save() { File.WriteAllLines(FilePath, Prefs.Select(p => Escape(p.Key) + "\t" + Escape(p.Value))); }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input {
		static bool held, down, up;
		static KeyCode keyDown;
		public static LocationService location { get; } = new LocationService();
		public static Vector3 mousePosition { get; private set; }
		// the key the host pressed (the device's back key), down for one frame
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == keyDown; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
		internal static void SetMouse(Vector3 position, bool pressed) {
			mousePosition = position;
			if (pressed && !held) down = true;
			if (!pressed && held) up = true;
			held = pressed;
		}
		internal static void PressKey(KeyCode key) { keyDown = key; }
		internal static void EndFrame() { down = up = false; keyDown = KeyCode.None; }
	}

	public struct LocationInfo {
		public float latitude, longitude;
		public double timestamp;
	}

	public class LocationService {
		public LocationInfo lastData { get; internal set; }
	}

	public class Camera : Behaviour {
		public float orthographicSize { get; set; } = 5;
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public static Camera main {
			get { return EngineHost.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
		}
		float UnitsPerPixel { get { return 2 * orthographicSize / pixelHeight; } }
		/// <summary>
		/// Always maps as an orthographic camera sized by orthographicSize and the screen height;
		/// Unity would apply a perspective projection for a perspective camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float k = UnitsPerPixel;
			return transform.position + transform.right * ((p.x - pixelWidth / 2f) * k) + transform.up * ((p.y - pixelHeight / 2f) * k) + transform.forward * p.z;
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 d = p - transform.position;
			float k = UnitsPerPixel;
			return new Vector3(Vector3.Dot(d, transform.right) / k + pixelWidth / 2f, Vector3.Dot(d, transform.up) / k + pixelHeight / 2f, Vector3.Dot(d, transform.forward));
		}
	}

	public class Shader : Object {
		/// <summary>
		/// Always gives a new shader, even for an unknown name, where Unity returns null.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Material : Object {
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
	}

	public class Renderer : Component {
		Material mat;
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Uses the transform position as centre and lossyScale as size, like a unit mesh with
		/// rotation ignored; Unity bounds the renderer's actual geometry in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public Material material { get { return mat ?? (mat = new Material(Shader.Find("Standard"))); } set { mat = value; } }
		public Material[] materials { get { return new[] { material }; } }
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
	}

	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer { }

	public class TextMesh : Component {
		public string text { get; set; } = "";
	}

	public class Light : Behaviour {
		public float intensity { get; set; } = 1;
	}

	public static class GUI {
		public static string GetNameOfFocusedControl() { return ""; }
		public static void SetNextControlName(string name) { }
		public static string TextArea(Rect position, string text) { return text; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

	public class AndroidJavaObject : IDisposable {
		readonly Dictionary<string, object> answers = new Dictionary<string, object>();
		public AndroidJavaObject(string className, params object[] args) { }
		public AndroidJavaObject Answer(string methodName, object value) { answers[methodName] = value; return this; }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return answers.TryGetValue(methodName, out object v) ? (T)v : Default<T>(); }
		public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(); }
		public T GetStatic<T>(string fieldName) { return Default<T>(); }
		public void Dispose() { }
		static T Default<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent {
		UnityAction calls;
		public void AddListener(UnityAction call) { calls += call; }
		public void Invoke() { calls?.Invoke(); }
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
