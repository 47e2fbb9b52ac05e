// Stand-in of the Unity engine (host): colliders, Rigidbody and trigger overlaps (OnTriggerEnter/Stay/Exit).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		internal static void ProcessTriggers() {
			var cols = EngineHost.objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
				.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).OrderBy(c => c.GetInstanceID())
				.Select(c => (c, rb: c.attachedRigidbody != null, center: c.transform.TransformPoint(c.Center), bound: c.Bound)).ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++) {
					var (a, b) = (cols[i], cols[j]);
					if (a.c.gameObject == b.c.gameObject || !(a.c.isTrigger || b.c.isTrigger) || !(a.rb || b.rb)) continue;
					if (Vector3.Distance(a.center, b.center) <= a.bound + b.bound && Overlap(a.c, b.c)) now.Add((a.c, b.c));
				}
			var live = new HashSet<Collider>(cols.Select(x => x.c));
			var old = touching;
			touching = now;
			foreach (var p in now) Notify(p.Item1, p.Item2, old.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (var p in old) if (!now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)) Notify(p.Item1, p.Item2, "OnTriggerExit");
		}

		internal virtual Vector3 Center { get { return Vector3.zero; } }
		internal virtual float Bound { get { return 0; } }

		static void Notify(Collider a, Collider b, string msg) {
			Send(a, b, msg);
			Send(b, a, msg);
		}

		static void Send(Collider to, Collider other, string msg) {
			if (to.destroyed) return;
			var targets = to.gameObject.components.ToList();
			var rb = to.attachedRigidbody;
			if (rb != null && rb.gameObject != to.gameObject) targets.AddRange(rb.gameObject.components);
			foreach (var c in targets.OfType<MonoBehaviour>().ToList()) if (!c.destroyed) EngineHost.Send(c, msg, other);
		}

		internal static float MaxAbs(Vector3 v) { return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z))); }

		static bool Overlap(Collider a, Collider b) {
			if (a is SphereCollider sa && b is SphereCollider sb)
				return Vector3.Distance(sa.WorldCenter, sb.WorldCenter) < sa.WorldRadius + sb.WorldRadius;
			if (a is BoxCollider ba && b is SphereCollider sb2) return SphereBox(sb2, ba);
			if (a is SphereCollider sa2 && b is BoxCollider bb) return SphereBox(sa2, bb);
			if (a is BoxCollider b1 && b is BoxCollider b2) return BoxBox(b1, b2);
			// Only sphere-sphere, sphere-box and box-box pairs are tested here, and any other
			// pairing never counts as touching. Unity also tests capsule and mesh colliders.
			return false;
		}

		static bool SphereBox(SphereCollider s, BoxCollider b) {
			Vector3 c = s.WorldCenter, bc = b.WorldCenter, d = c - bc, h = b.WorldHalf, closest = bc;
			var axes = b.WorldAxes;
			for (int i = 0; i < 3; i++) {
				float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
				closest += axes[i] * Mathf.Clamp(Vector3.Dot(d, axes[i]), -hi, hi);
			}
			return Vector3.Distance(c, closest) < s.WorldRadius;
		}

		static bool BoxBox(BoxCollider a, BoxCollider b) {
			Vector3[] aa = a.WorldAxes, ba = b.WorldAxes;
			Vector3 ha = a.WorldHalf, hb = b.WorldHalf, t = b.WorldCenter - a.WorldCenter;
			var tests = new List<Vector3>(aa.Concat(ba));
			foreach (var x in aa) foreach (var y in ba) tests.Add(Vector3.Cross(x, y));
			foreach (var l in tests) {
				if (l.magnitude < 1e-6f) continue;
				float ra = Math.Abs(Vector3.Dot(aa[0], l)) * ha.x + Math.Abs(Vector3.Dot(aa[1], l)) * ha.y + Math.Abs(Vector3.Dot(aa[2], l)) * ha.z;
				float rb = Math.Abs(Vector3.Dot(ba[0], l)) * hb.x + Math.Abs(Vector3.Dot(ba[1], l)) * hb.y + Math.Abs(Vector3.Dot(ba[2], l)) * hb.z;
				if (Math.Abs(Vector3.Dot(t, l)) > ra + rb) return false;
			}
			return true;
		}

	}

	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius { get { return radius * MaxAbs(transform.lossyScale); } }
		internal override Vector3 Center { get { return center; } }
		internal override float Bound { get { return WorldRadius; } }
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal override Vector3 Center { get { return center; } }
		internal override float Bound { get { return WorldHalf.magnitude; } }
		internal Vector3 WorldHalf {
			get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f; }
		}
		internal Vector3[] WorldAxes {
			get { Quaternion r = transform.rotation; return new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward }; }
		}
	}

	public class Rigidbody : Component {
		/// <summary>
		/// isKinematic and useGravity are only stored, and nothing in this stub moves a body. In
		/// Unity, the physics step makes a non-kinematic body fall when useGravity is set.
		/// </summary>
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}
}
