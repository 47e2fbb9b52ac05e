// Stand-in of the Unity engine (host): the frame loop (EngineHost), message dispatch, coroutines, Invoke, Destroy, Time and Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class EngineHost {
		internal class InvokeEntry { public MonoBehaviour owner; public string method; public double time; }
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		public static void Step(float deltaTime = 0.02f) {
			Time.frameCount++;
			// Time advances only by the deltaTime passed to Step, 0.02 s by default, and not by
			// the real clock as in Unity. A slow frame still counts as 0.02 s.
			Time.timeD += deltaTime;
			Time.deltaTime = deltaTime;
			ProcessDestroys();
			var all = objects.ToArray().SelectMany(g => g.components.ToArray()).ToList();
			foreach (var s in all.OfType<AudioSource>()) s.Advance(deltaTime);
			StartPending(all);
			foreach (var c in all.OfType<MonoBehaviour>()) if (c.started && Live(c)) Send(c, "Update");
			foreach (var c in coroutines.ToArray()) {
				if (c.done || c.lastFrame >= Time.frameCount) continue;
				if (c.owner.destroyed) c.done = true; else Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (var i in invokes.Where(i => i.time <= Time.timeD).OrderBy(i => i.time).ToList()) {
				invokes.Remove(i);
				if (i.owner.destroyed) continue;
				var m = FindMessage(i.owner.GetType(), i.method, 0);
				if (m == null) Debug.Log("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Call(i.owner, m, i.method, new object[0]);
			}
			StartPending(objects.ToArray().SelectMany(g => g.components.ToArray()).ToList());
			Collider.ProcessTriggers();
			foreach (var c in all.OfType<MonoBehaviour>()) if (c.started && Live(c)) Send(c, "LateUpdate");
			ProcessDestroys();
			Input.EndFrame();
		}

		static void StartPending(List<Component> all) {
			foreach (var c in all.OfType<MonoBehaviour>().ToList())
				if (!c.started && c.awoken && Live(c)) { c.started = true; Send(c, "Start"); }
		}

		public static void Run(float seconds, float deltaTime = 0.02f) {
			for (double t = 0; t < seconds - deltaTime * 0.5; t += deltaTime) { Step(deltaTime); WaitForReplies(deltaTime, false); }
		}

		public static bool RunUntil(Func<bool> condition, float timeoutSeconds, float deltaTime = 0.02f) {
			for (double t = 0; t < timeoutSeconds; t += deltaTime) {
				if (condition()) return true;
				Step(deltaTime);
				WaitForReplies(deltaTime, true);
			}
			return condition();
		}

		static void WaitForReplies(float deltaTime, bool always) {
			if (WWW.pending > 0) WWW.signal.WaitOne((int)(deltaTime * 1000));
			else if (always) Thread.Sleep(2);
		}

		public static void SetDeviceLocation(float latitude, float longitude) {
			// each position given is a new one (a later timestamp), as the device reports it
			double timestamp = Math.Max((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds, Input.location.lastData.timestamp + 0.001);
			Input.location.lastData = new LocationInfo { latitude = latitude, longitude = longitude, timestamp = timestamp };
		}
		public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }
		public static void SetMouse(Vector3 position, bool pressed) { Input.SetMouse(position, pressed); }
		public static void PressKey(KeyCode key) { Input.PressKey(key); }

		static bool Live(Behaviour b) { return !b.destroyed && b.enabledField && b.gameObject.activeInHierarchy; }

		internal static MethodInfo FindMessage(Type type, string name, int args) {
			if (messages.TryGetValue((type, name + args), out var found)) return found;
			MethodInfo m = null;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.Name == name && !x.IsGenericMethod && x.GetParameters().Length <= args).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return messages[(type, name + args)] = m;
		}

		internal static void Send(Component c, string name, params object[] args) {
			var m = FindMessage(c.GetType(), name, args.Length);
			if (m != null) Call(c, m, name, args);
		}

		static void Call(Component c, MethodInfo m, string name, object[] args) {
			try {
				object r = m.Invoke(c, args.Take(m.GetParameters().Length).ToArray());
				if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			} catch (Exception ex) {
				// An exception is logged with Debug.Log and the frame goes on. Unity also carries
				// on, but logs it as an error.
				Debug.Log("Exception in " + c.GetType().Name + "." + name + ": " + ((ex as TargetInvocationException)?.InnerException ?? ex));
			}
		}

		internal static void Advance(Coroutine c) {
			if (c.waitFor is Coroutine sub && !sub.done) return;
			if (c.waitFor is CustomYieldInstruction y && y.keepWaiting) return;
			if (!double.IsNaN(c.waitUntil) && Time.timeD < c.waitUntil - 1e-9) return;
			c.waitFor = null;
			c.waitUntil = double.NaN;
			c.lastFrame = Time.frameCount;
			try {
				if (!c.routine.MoveNext()) { c.done = true; return; }
			} catch (Exception ex) {
				Debug.Log("Exception in " + c.owner.GetType().Name + " coroutine: " + ex);
				c.done = true;
				return;
			}
			object cur = c.routine.Current;
			if (cur is WaitForSeconds w) c.waitUntil = Time.timeD + w.seconds;
			else if (cur is Coroutine || cur is CustomYieldInstruction) c.waitFor = cur;
			else if (cur is IEnumerator ie) c.waitFor = c.owner.StartCoroutine(ie);
		}

		internal static void StopCoroutines(MonoBehaviour owner) {
			foreach (var c in coroutines) if (c.owner == owner) c.done = true;
		}

		internal static void Activate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				if (c.destroyed || !go.activeInHierarchy) continue;
				if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
				if (c is Behaviour b && b.enabledField && !c.destroyed && go.activeInHierarchy) Send(c, "OnEnable");
			}
			foreach (var ch in go.transform.children.ToArray())
				if (ch.gameObject.activeSelf && go.activeInHierarchy) Activate(ch.gameObject);
		}

		internal static void Deactivate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				if (c is MonoBehaviour mb) StopCoroutines(mb);
				if (c is Behaviour b && b.enabledField && b.awoken && !c.destroyed) Send(c, "OnDisable");
			}
			foreach (var ch in go.transform.children.ToArray()) if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
		}

		static void ProcessDestroys() {
			var due = pendingDestroy.Where(p => p.time <= Time.timeD).ToList();
			pendingDestroy.RemoveAll(p => p.time <= Time.timeD);
			foreach (var p in due) DestroyNow(p.obj);
		}

		internal static void DestroyNow(Object obj) {
			if (obj == null) return;
			if (obj is GameObject go) {
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go);
				if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
			} else if (obj is Component c && !(c is Transform)) {
				if (c is Behaviour b && b.enabledField && c.awoken && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
				if (c is MonoBehaviour mb) { StopCoroutines(mb); invokes.RemoveAll(i => i.owner == mb); }
				if (c.awoken) Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else if (!(obj is Transform)) obj.destroyed = true;
		}

		static void DestroyTree(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				if (c is MonoBehaviour mb) { StopCoroutines(mb); invokes.RemoveAll(i => i.owner == mb); }
				if (c.awoken) Send(c, "OnDestroy");
				c.destroyed = true;
			}
			foreach (var ch in go.transform.children.ToArray()) DestroyTree(ch.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}
	}

	public static class Time {
		internal static double timeD;
		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Screen {
		/// <summary>
		/// The screen size is fixed at 1080 by 1920 until SetScreenSize changes it, while Unity
		/// reports the real display's size.
		/// </summary>
		public static int width { get; internal set; } = 1080;
		public static int height { get; internal set; } = 1920;
	}
}
