// Stand-in of the Unity engine (host): Transform (parent chain, local/world TRS, children, FindChild).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return parentField; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 wp = position, ls = lossyScale;
			Quaternion wr = rotation;
			bool was = gameObject.activeInHierarchy;
			if (parentField != null) parentField.children.Remove(this);
			parentField = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? ls.x : ls.x / ps.x, ps.y == 0 ? ls.y : ls.y / ps.y, ps.z == 0 ? ls.z : ls.z / ps.z);
			}
			bool now = gameObject.activeInHierarchy;
			if (!was && now) EngineHost.Activate(gameObject);
			else if (was && !now) EngineHost.Deactivate(gameObject);
		}

		public Vector3 position {
			get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
			set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
			set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		/// <summary>
		/// forward and right are read-only here, while in Unity both can be assigned to turn the
		/// transform.
		/// </summary>
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentField == null ? q : parentField.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 q = Quaternion.Inverse(localRotation) * ((parentField == null ? p : parentField.InverseTransformPoint(p)) - localPosition);
			Vector3 s = localScale;
			return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform FindChild(string name) { return Find(name); }
		public Transform Find(string name) {
			Transform t = this;
			foreach (var part in name.Split('/')) {
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}
}
