// Stand-in of the Unity engine (host): Object (destroyed-is-null, Destroy, Find, Instantiate) and ScriptableObject.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int nextId;
		internal bool destroyed;
		int id = ++nextId;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object other ? this == other : (o == null && destroyed); }
		public override int GetHashCode() { return id; }

		public static bool operator ==(Object a, Object b) {
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o == null); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (!(obj == null)) EngineHost.pendingDestroy.Add((obj, Time.timeD + t));
		}
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }
		/// <summary>
		/// Does nothing here; Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) {
			var list = new List<Object>();
			foreach (var go in EngineHost.objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original) {
			if (original is GameObject go) return CloneTree(go, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			if (original is Component comp) {
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				CloneTree(comp.gameObject, map);
				return (Object)map[comp];
			}
			// Other objects, such as a ScriptableObject, get a shallow field copy; Unity
			// deep-copies their serialized fields, so here list and array fields stay shared
			// between original and copy.
			var copy = (Object)original.MemberwiseClone();
			copy.id = ++nextId;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
			var pairs = new List<(Component, Component)>();
			GameObject root = Build(src, null, map, pairs);
			root.activeSelf = src.activeSelf || src.template;
			root.name = src.name + "(Clone)";
			foreach (var (o, c) in pairs) {
				CopyFields(o, c, map, true);
				if (o is Behaviour ob) ((Behaviour)c).enabledField = ob.enabledField;
			}
			if (root.activeInHierarchy) EngineHost.Activate(root);
			return root;
		}

		static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs) {
			var g = new GameObject(src.name) { activeSelf = src.activeSelf, tag = src.tag };
			map[src] = g;
			map[src.transform] = g.transform;
			var st = src.transform;
			var t = g.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			if (parent != null) { t.parentField = parent; parent.children.Add(t); }
			foreach (var c in src.components.ToArray()) {
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObjectField = g;
				g.components.Add(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (var ch in st.children.ToArray()) Build(ch.gameObject, t, map, pairs);
			return g;
		}

		static readonly HashSet<Type> stopTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };

		static void CopyFields(object from, object to, Dictionary<object, object> map, bool stopAtEngine) {
			for (Type t = from.GetType(); t != null && !(stopAtEngine ? stopTypes.Contains(t) : t == typeof(object)); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					// Private fields are copied too unless marked NonSerialized, while Unity
					// copies only public fields and those marked SerializeField.
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), f.GetValue(to), map));
				}
			}
		}

		static object CopyValue(object v, object own, Dictionary<object, object> map) {
			if (v == null) return null;
			if (map.TryGetValue(v, out var m)) return m;
			if (v is Object) return v;
			Type type = v.GetType();
			if (v is string || type.IsValueType) return v;
			if (v is Delegate) return own;
			if (v is Array a) {
				var na = Array.CreateInstance(type.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), null, map), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(type);
				map[v] = nl;
				foreach (var e in (IList)v) nl.Add(CopyValue(e, null, map));
				return nl;
			}
			if ((type.Namespace ?? "").StartsWith("System")) return own;
			// An instance of a class without the Serializable attribute is shared by reference;
			// Unity skips such fields, so its clone keeps the value the field was constructed
			// with.
			if ((type.Attributes & TypeAttributes.Serializable) == 0) return v;
			object n;
			try { n = Activator.CreateInstance(type, true); } catch { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
			map[v] = n;
			CopyFields(v, n, map, false);
			return n;
		}
	}

	public class ScriptableObject : Object {
		public ScriptableObject() { }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}
}
