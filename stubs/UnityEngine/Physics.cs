// Stand-in for the Unity engine: colliders, rigid bodies and Physics. No physics world runs: a ray or a
// sphere is tested against each enabled box collider's world box (unrotated); bodies keep the
// forces they are given.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		// The box in world space: its centre placed by the transform, its size scaled.
		internal Bounds WorldBox
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	public class Rigidbody : Component
	{
		internal Vector3 force;
		internal Vector3 torque;

		public void AddForce(Vector3 force) { this.force += force; }
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
		public void AddTorque(Vector3 torque) { this.torque += torque; }
		public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z)); }

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			Vector3 d = transform.position - explosionPosition;
			float m = d.magnitude;
			if (m > explosionRadius) return;
			// The upwards modifier is added here as a plain upward force, whereas Unity uses it to
			// move the apparent explosion point down so that the body is lifted.
			AddForce(d.normalized * explosionForce * (1f - m / explosionRadius) + Vector3.up * upwardsModifier);
		}
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (BoxCollider box in Boxes())
			{
				if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Bounds b = box.WorldBox;
				// The slabs' test: the ray's span inside the box on each axis, intersected.
				float near = 0f, far = distance;
				bool inside = true;
				float[] os = { ray.origin.x, ray.origin.y, ray.origin.z }, ds = { ray.direction.x, ray.direction.y, ray.direction.z };
				float[] los = { b.min.x, b.min.y, b.min.z }, his = { b.max.x, b.max.y, b.max.z };
				for (int axis = 0; axis < 3 && inside; axis++)
				{
					float o = os[axis], d = ds[axis], lo = los[axis], hi = his[axis];
					if (Mathf.Abs(d) < 1e-6f) { inside = o >= lo && o <= hi; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
					inside = near <= far;
				}
				if (inside) hits.Add(new RaycastHit { collider = box, distance = near, point = ray.origin + ray.direction * near });
			}
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			var found = new List<Collider>();
			foreach (BoxCollider box in Boxes())
			{
				Bounds b = box.WorldBox;
				Vector3 nearest = Vector3.Max(b.min, Vector3.Min(b.max, position));
				float d = (nearest - position).magnitude;
				if (d <= radius) found.Add(box);
			}
			return found.ToArray();
		}

		static IEnumerable<BoxCollider> Boxes()
		{
			foreach (GameObject go in Engine.Live())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (BoxCollider box in go.GetComponents<BoxCollider>())
						if (box.enabled) yield return box;
		}
	}
}
