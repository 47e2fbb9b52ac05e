// Stand-in of the Unity engine (host): GameObject, Component, Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool template;
		public bool activeSelf { get; internal set; } = true;
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when a tag is assigned that
		/// its tag manager does not define.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Transform transform { get; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObjectField = this };
			components.Add(transform);
			EngineHost.objects.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parentField == null || transform.parentField.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (activeSelf == value) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			bool now = activeInHierarchy;
			if (!was && now) EngineHost.Activate(this);
			else if (was && !now) EngineHost.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectField = this;
			components.Add(c);
			if (activeInHierarchy) {
				c.awoken = true;
				EngineHost.Send(c, "Awake");
				if (c is Behaviour b && b.enabledField && !c.destroyed && activeInHierarchy) EngineHost.Send(c, "OnEnable");
			}
			return c;
		}

		public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, bool inactive, List<T> list) {
			if (!inactive && !g.activeInHierarchy) return;
			list.AddRange(g.GetComponents<T>());
			foreach (var ch in g.transform.children.ToArray()) Collect(ch.gameObject, inactive, list);
		}
		/// <summary>
		/// Every ancestor is checked, active or not; Unity's GetComponentInParent without
		/// includeInactive skips inactive game objects.
		/// </summary>
		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parentField) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public static GameObject Find(string name) {
			string[] parts = name.Trim('/').Split('/');
			foreach (var go in EngineHost.objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				int i = parts.Length - 1;
				while (i >= 0 && t != null && t.name == parts[i]) { t = t.parentField; i--; }
				if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
			}
			return null;
		}
		/// <summary>
		/// An undefined tag simply matches nothing and gives null, whereas Unity throws for a tag
		/// it does not define.
		/// </summary>
		public static GameObject FindWithTag(string tag) {
			return EngineHost.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
		}
	}

	public class Component : Object {
		internal GameObject gameObjectField;
		internal bool awoken;
		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }
		public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObjectField.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {
		internal bool enabledField = true;
		public bool enabled {
			get { return enabledField; }
			set {
				if (enabledField == value) return;
				enabledField = value;
				if (awoken && !destroyed && gameObject.activeInHierarchy) EngineHost.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return enabledField && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = this, routine = routine, lastFrame = Time.frameCount };
			EngineHost.Advance(c);
			if (!c.done) EngineHost.coroutines.Add(c);
			return c;
		}
		public void StopCoroutine(IEnumerator routine) {
			foreach (var c in EngineHost.coroutines) if (c.owner == this && c.routine == routine) c.done = true;
		}
		public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }

		public void Invoke(string methodName, float time) {
			EngineHost.invokes.Add(new EngineHost.InvokeEntry { owner = this, method = methodName, time = Time.timeD + time });
		}
		public void CancelInvoke() { EngineHost.invokes.RemoveAll(i => i.owner == this); }
		public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;
		internal double waitUntil = double.NaN;
		internal bool done;
		internal int lastFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
}
