// Stand-in of the Unity engine (host): Resources.Load of the plain text placeholders (one GameObject per line, tab-indented tree;
// a reference names an object of the tree, else another resource, else an object of the scene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Resources {
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool loadedAll;

		/// <summary>
		/// Reads a plain text file under Root instead of a built asset. A missing file gives null,
		/// as in Unity.
		/// </summary>
		public static Object Load(string path) {
			if (cache.TryGetValue(path, out var hit) && !(hit == null)) return hit;
			string file = Path.Combine(Root, path + ".txt");
			if (!File.Exists(file)) return null;
			var lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).ToList();
			if (lines.Count == 0) return null;
			var stack = new List<GameObject>();
			var refs = new List<Action<GameObject>>();
			GameObject root = null;
			foreach (string line in lines) {
				int depth = line.Length - line.TrimStart('\t').Length;
				string body = line.Trim();
				int sep = body.IndexOf(" : ");
				string name = sep < 0 ? body.TrimEnd(':', ' ') : body.Substring(0, sep);
				var specs = sep < 0 ? new List<(string, string)>() : Specs(body.Substring(sep + 3));
				if (root == null && specs.Count > 0) {
					Type t0 = FindType(specs[0].Item1);
					// When the first type on the first line is an asset type, a bare instance
					// comes back with only its name set, so none of the asset's contents are
					// loaded, unlike Unity.
					if (t0 != null && !typeof(Component).IsAssignableFrom(t0) && t0 != typeof(GameObject)) {
						var o = (Object)Activator.CreateInstance(t0, true);
						o.name = name;
						return cache[path] = o;
					}
				}
				var go = new GameObject(name);
				int d = root == null ? 0 : Math.Clamp(depth, 1, stack.Count);
				stack.RemoveRange(d, stack.Count - d);
				// The root is an inactive GameObject, whereas a prefab loaded in Unity is an asset
				// outside every scene.
				if (root == null) { root = go; go.activeSelf = false; go.template = true; }
				else go.transform.SetParent(stack[d - 1].transform, false);
				stack.Add(go);
				foreach (var (typeName, args) in specs) {
					Type t = FindType(typeName);
					if (t == null) { Debug.Log("Resources: unknown type " + typeName + " in " + path); continue; }
					Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
					if (args == null) continue;
					foreach (string a in args.Split(';')) {
						int eq = a.IndexOf('=');
						if (eq < 0) continue;
						string[] member = a.Substring(0, eq).Trim().Split('.');
						string value = a.Substring(eq + 1).Trim();
						Type mt = MemberType(c.GetType(), member);
						if (mt != null && typeof(Object).IsAssignableFrom(mt.IsArray ? mt.GetElementType() : mt))
							refs.Add(r => Set(c, member, 0, value, r));
						else
							Set(c, member, 0, value, null);
					}
				}
			}
			foreach (var r in refs) r(root);
			return cache[path] = root;
		}

		static List<(string, string)> Specs(string s) {
			var list = new List<(string, string)>();
			int i = 0;
			while (i < s.Length) {
				if (s[i] == ' ') { i++; continue; }
				int st = i;
				while (i < s.Length && s[i] != ' ' && s[i] != '(') i++;
				string name = s.Substring(st, i - st), args = null;
				if (i < s.Length && s[i] == '(') {
					int depth = 0, a = i + 1;
					for (; i < s.Length; i++) {
						if (s[i] == '(') depth++;
						else if (s[i] == ')' && --depth == 0) break;
					}
					args = s.Substring(a, Math.Min(i, s.Length) - a);
					i++;
				}
				list.Add((name, args));
			}
			return list;
		}

		static Type FindType(string name) {
			if (types.TryGetValue(name, out var t)) return t;
			t = Search(name);
			if (t == null && !loadedAll) {
				loadedAll = true;
				var names = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToList();
				foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll")) try { names.Add(AssemblyName.GetAssemblyName(f)); } catch { }
				foreach (var n in names) try { Assembly.Load(n); } catch { }
				t = Search(name);
			}
			if (t != null) types[name] = t;
			return t;
		}

		static Type Search(string name) {
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] ts;
				try { ts = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
				var t = ts.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x) && !x.IsAbstract);
				if (t != null) return t;
			}
			return null;
		}

		static (Type type, Func<object, object> get, Action<object, object> set) Member(Type type, string name) {
			const BindingFlags f = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null; t = t.BaseType) {
				var p = t.GetProperty(name, f);
				if (p != null && p.CanWrite) return (p.PropertyType, p.GetValue, p.SetValue);
				var fi = t.GetField(name, f);
				if (fi != null) return (fi.FieldType, fi.GetValue, fi.SetValue);
			}
			throw new MissingMemberException(type.Name, name);
		}

		static Type MemberType(Type type, string[] path) {
			try {
				foreach (string m in path) type = Member(type, m).type;
				return type;
			} catch (MissingMemberException) { return null; }
		}

		static object Set(object target, string[] path, int i, string value, GameObject root) {
			try {
				var (type, get, set) = Member(target.GetType(), path[i]);
				if (i == path.Length - 1) set(target, root != null ? Reference(root, value, type) : Convert(value, type));
				else set(target, Set(get(target) ?? Activator.CreateInstance(type, true), path, i + 1, value, root));
			} catch (Exception e) {
				Debug.Log("Resources: cannot set " + string.Join(".", path) + "=" + value + ": " + e.Message);
			}
			return target;
		}

		static object Reference(GameObject root, string name, Type type) {
			if (type.IsArray) {
				var names = name.Split(',');
				var a = Array.CreateInstance(type.GetElementType(), names.Length);
				for (int i = 0; i < names.Length; i++) a.SetValue(Reference(root, names[i].Trim(), type.GetElementType()), i);
				return a;
			}
			int colon = name.IndexOf(':');
			if (colon > 0) { type = FindType(name.Substring(colon + 1)); name = name.Substring(0, colon); }
			var go = root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
			if (go == null) {
				Object resource = Load(name);
				if (type.IsInstanceOfType(resource)) return resource;
				go = GameObject.Find(name);
			}
			if (go == null) return null;
			return type == typeof(GameObject) || type == typeof(Object) ? go : (object)go.GetComponent(type);
		}

		static object Convert(string s, Type type) {
			var ci = CultureInfo.InvariantCulture;
			float[] F() { return s.Split(',').Select(x => float.Parse(x.Trim(), ci)).ToArray(); }
			if (type == typeof(string)) return s;
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type == typeof(Vector2)) { var v = F(); return new Vector2(v[0], v[1]); }
			if (type == typeof(Vector3)) { var v = F(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }
			if (type == typeof(Color)) { var v = F(); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1); }
			return System.Convert.ChangeType(s, type, ci);
		}
	}
}
