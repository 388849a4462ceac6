// Stand-in for the Unity engine (UnityEngine), not the engine itself: box colliders, ray and sphere casts against oriented boxes, and trigger enter events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity colliders and queries for box colliders only: casts test each usable box in
	/// its local space, and StepTriggers compares box pairs each step against the previous step's
	/// overlaps to raise OnTriggerEnter.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool isTrigger;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		internal bool Usable
		{
			get { return !m_Destroyed && m_Enabled && !m_GameObject.m_IsAsset && m_GameObject.activeInHierarchy; }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// World centre, unit axes and half extents of the oriented box.
		internal void Obb(out Vector3 c, out Vector3[] axes, out Vector3 half)
		{
			var t = transform;
			c = t.TransformPoint(center);
			var q = t.rotation;
			axes = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
			var s = t.lossyScale;
			half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		static HashSet<(int, int)> s_Overlaps = new HashSet<(int, int)>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask);
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask);
		}
		// Sorted by distance (Unity's order is unspecified).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var l = Hits(ray.origin, ray.direction.normalized, 0f, maxDistance, layerMask);
			l.Sort((a, b) => a.distance.CompareTo(b.distance));
			return l.ToArray();
		}

		static bool Cast(Vector3 o, Vector3 d, float radius, out RaycastHit hit, float maxDistance, int mask)
		{
			hit = new RaycastHit();
			var l = Hits(o, d.normalized, radius, maxDistance, mask);
			if (l.Count == 0) return false;
			hit = l[0];
			foreach (var h in l) if (h.distance < hit.distance) hit = h;
			return true;
		}
		static List<RaycastHit> Hits(Vector3 o, Vector3 d, float radius, float maxDistance, int mask)
		{
			var l = new List<RaycastHit>();
			if (d.sqrMagnitude < 1e-12f) return l;
			foreach (var c in Engine.s_Colliders.ToArray()) {
				var b = c as BoxCollider;
				// Colliders other than BoxCollider are skipped in this stub, so casts never hit
				// them, unlike Unity.
				if (b == null || !b.Usable || (mask & (1 << b.m_GameObject.layer)) == 0) continue;
				float t; Vector3 n;
				if (RayBox(b, o, d, radius, out t, out n) && t <= maxDistance)
					l.Add(new RaycastHit { point = o + d * t - n * radius, normal = n, distance = t, collider = b });
			}
			return l;
		}
		// Ray against the box (grown by radius), in the box's local space; a ray that starts inside misses it.
		static bool RayBox(BoxCollider b, Vector3 o, Vector3 d, float radius, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			var tr = b.transform;
			var m = tr.worldToLocalMatrix;
			Vector3 lo = m.MultiplyPoint3x4(o), ld = m.MultiplyVector(d), s = tr.lossyScale;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1; float sign = 0f;
			for (int i = 0; i < 3; i++) {
				float sc = Mathf.Abs(s[i]);
				// For SphereCast the box is grown by the radius on each axis, so near edges and
				// corners it reports hits where Unity's rounded sphere sweep would miss.
				float half = Mathf.Abs(b.size[i]) * 0.5f + (radius > 0f && sc > 0f ? radius / sc : 0f);
				float min = b.center[i] - half, max = b.center[i] + half;
				if (Mathf.Abs(ld[i]) < 1e-12f) {
					if (lo[i] < min || lo[i] > max) return false;
					continue;
				}
				float t1 = (min - lo[i]) / ld[i], t2 = (max - lo[i]) / ld[i];
				float sg = -1f;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; sg = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0f) return false;
			t = tmin;
			var ln = Vector3.zero;
			ln[axis] = sign * Mathf.Sign(s[axis]);
			normal = (tr.rotation * ln).normalized;
			return true;
		}

		// Trigger enter: an enabled trigger box that starts to overlap another enabled box.
		class Box { public BoxCollider col; public Vector3 c, half; public Vector3[] axes; public float r; }
		/// <summary>
		/// This stub needs no Rigidbody and raises no OnTriggerStay or OnTriggerExit, whereas Unity
		/// needs a Rigidbody on one side and sends all three.
		/// </summary>
		internal static void StepTriggers()
		{
			var boxes = new List<Box>();
			bool anyTrigger = false;
			foreach (var col in Engine.s_Colliders)
				if (col is BoxCollider b && b.Usable) {
					var x = new Box { col = b };
					b.Obb(out x.c, out x.axes, out x.half);
					x.r = x.half.magnitude;
					boxes.Add(x);
					anyTrigger |= b.isTrigger;
				}
			var now = new HashSet<(int, int)>();
			if (anyTrigger)
				foreach (var a in boxes) {
					if (!a.col.isTrigger) continue;
					foreach (var b in boxes) {
						if (b == a || b.col.m_GameObject == a.col.m_GameObject) continue;
						int ia = a.col.GetInstanceID(), ib = b.col.GetInstanceID();
						var key = ia < ib ? (ia, ib) : (ib, ia);
						if (now.Contains(key) || (a.c - b.c).magnitude > a.r + b.r || !Overlap(a, b)) continue;
						now.Add(key);
						if (s_Overlaps.Contains(key) || !a.col.Usable || !b.col.Usable) continue;
						foreach (var c in a.col.m_GameObject.m_Components.ToArray()) Engine.Send(c, "OnTriggerEnter", b.col, true);
						foreach (var c in b.col.m_GameObject.m_Components.ToArray()) Engine.Send(c, "OnTriggerEnter", a.col, true);
					}
				}
			s_Overlaps = now;
		}
		internal static void Reset() { s_Overlaps.Clear(); }

		// Separating axis test for two oriented boxes.
		static bool Overlap(Box a, Box b)
		{
			Vector3[] A = a.axes, B = b.axes;
			Vector3 ha = a.half, hb = b.half, d = b.c - a.c;
			var axes = new List<Vector3>(15);
			axes.AddRange(A); axes.AddRange(B);
			foreach (var x in A)
				foreach (var y in B) {
					var c = Vector3.Cross(x, y);
					if (c.sqrMagnitude > 1e-8f) axes.Add(c.normalized);
				}
			foreach (var ax in axes) {
				float ra = ha.x * Mathf.Abs(Vector3.Dot(A[0], ax)) + ha.y * Mathf.Abs(Vector3.Dot(A[1], ax)) + ha.z * Mathf.Abs(Vector3.Dot(A[2], ax));
				float rb = hb.x * Mathf.Abs(Vector3.Dot(B[0], ax)) + hb.y * Mathf.Abs(Vector3.Dot(B[1], ax)) + hb.z * Mathf.Abs(Vector3.Dot(B[2], ax));
				if (Mathf.Abs(Vector3.Dot(d, ax)) > ra + rb) return false;
			}
			return true;
		}
	}
}
