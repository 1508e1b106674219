// Stand-in for the Unity engine (UnityEngine.Physics, Physics2D, Collider, BoxCollider): ray and sphere queries against the box colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		// The world-space box around the collider (axis aligned).
		public Bounds bounds
		{
			get
			{
				BoxCollider box = this as BoxCollider;
				if (box == null) return new Bounds(transform.position, Vector3.zero);
				Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
				for (int i = 0; i < 8; i++) {
					Vector3 c = transform.TransformPoint(box.center + Vector3.Scale(box.size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f)));
					min = new Vector3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
					max = new Vector3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		// Enabled box colliders on active objects in the layers of mask.
		static IEnumerable<BoxCollider> Boxes(int layerMask)
		{
			foreach (BoxCollider b in Object.FindObjectsOfType<BoxCollider>()) {
				if (b.enabled && (layerMask & (1 << b.gameObject.layer)) != 0) yield return b;
			}
		}

		// Slab test in the box's local space; the world distance is kept since the local direction is not normalized.
		static bool Hit(BoxCollider box, Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Transform t = box.transform;
			Vector3 o = t.InverseTransformPoint(ray.origin) - box.center;
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - box.center - o;
			Vector3 half = box.size * 0.5f;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int axis = 0;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z) };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-9f) {
					if (os[i] < -hs[i] || os[i] > hs[i]) return false;
					continue;
				}
				float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > enter) { enter = t1; axis = i; }
				exit = Math.Min(exit, t2);
			}
			if (enter > exit || exit < 0f) return false;
			// A ray starting inside a box does not hit it.
			if (enter < 0f || enter > maxDistance) return false;
			Vector3 n = Vector3.zero;
			float sign = ds[axis] > 0f ? -1f : 1f;
			if (axis == 0) n.x = sign; else if (axis == 1) n.y = sign; else n.z = sign;
			hit.point = ray.GetPoint(enter);
			hit.normal = (t.TransformPoint(box.center + n) - t.TransformPoint(box.center)).normalized;
			hit.distance = enter;
			hit.collider = box;
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }

		// The nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (BoxCollider b in Boxes(layerMask)) {
				RaycastHit h;
				if (Hit(b, ray, maxDistance, out h) && (!any || h.distance < hitInfo.distance)) {
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}

		// Colliders whose box comes within radius of position (triggers are not modelled).
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			List<Collider> found = new List<Collider>();
			foreach (BoxCollider b in Boxes(layerMask)) {
				Vector3 p = b.transform.InverseTransformPoint(position) - b.center;
				Vector3 half = b.size * 0.5f;
				Vector3 q = new Vector3(Mathf.Clamp(p.x, -Math.Abs(half.x), Math.Abs(half.x)), Mathf.Clamp(p.y, -Math.Abs(half.y), Math.Abs(half.y)), Mathf.Clamp(p.z, -Math.Abs(half.z), Math.Abs(half.z)));
				if ((b.transform.TransformPoint(q + b.center) - position).sqrMagnitude <= radius * radius) found.Add(b);
			}
			return found.ToArray();
		}
	}

	// No 2D colliders exist in the stand-in: every 2D ray misses.
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return default(RaycastHit2D); }
	}
}
