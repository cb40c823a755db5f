// Stand-in for Unity's physics (UnityEngine): axis-aligned box colliders scaled by their transform,
// rigidbodies stepped each fixed step and kept out of static colliders, sphere and ray queries, ignored
// pairs, and OnTriggerEnter/OnTriggerExit for triggers that start or stop overlapping another collider.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public struct LayerMask
{
	public int value;
	public static implicit operator int(LayerMask mask) => mask.value;
	public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public enum ForceMode { Force, Impulse }

public struct RaycastHit
{
	public Collider collider;
	public Vector3 point;
	public float distance;
	public Transform transform => collider.transform;
}

public class Collider : Component
{
	public Vector3 size = Vector3.one;
	public bool isTrigger;
	Vector3 half => Vector3.Scale(transform.lossyScale, size) * 0.5f;
	internal Vector3 min => transform.position - half;
	internal Vector3 max => transform.position + half;

	// The rigidbody that carries this collider, on its object or above; null for a static collider.
	internal Rigidbody body
	{
		get
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (t.GetComponent<Rigidbody>() is Rigidbody r) return r;
			return null;
		}
	}

	internal bool Overlaps(Collider other)
	{
		for (int i = 0; i < 3; i++)
			if (min[i] > other.max[i] || other.min[i] > max[i]) return false;
		return true;
	}
}

public class BoxCollider : Collider { }

public class Rigidbody : Component
{
	public Vector3 linearVelocity, angularVelocity;
	public float mass = 1, linearDamping;
	public bool useGravity = true;
	public Vector3 position { get => transform.position; set => transform.position = value; }
	public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => linearVelocity += mode == ForceMode.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass);
	public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
	public void MoveRotation(Quaternion r) => rotation = r;

	public void Move(Vector3 p, Quaternion r)
	{
		position = p;
		rotation = r;
	}

	internal void Step(List<Collider> colliders)
	{
		float dt = Time.fixedDeltaTime;
		if (useGravity) linearVelocity += Physics.gravity * dt;
		linearVelocity /= 1 + linearDamping * dt;
		position += linearVelocity * dt;
		Collider me = GetComponent<Collider>();
		if (me == null) return;
		foreach (Collider c in colliders)
		{
			if (c.isTrigger || c.body != null || Physics.Ignored(me, c) || !me.Overlaps(c)) continue;
			// Out along the axis of least depth; the velocity into the collider stops.
			int axis = 0;
			Vector3 push = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float up = c.max[i] - me.min[i], down = c.min[i] - me.max[i];
				push[i] = up < -down ? up : down;
				if (System.Math.Abs(push[i]) < System.Math.Abs(push[axis])) axis = i;
			}
			Vector3 p = position;
			p[axis] += push[axis];
			position = p;
			Vector3 v = linearVelocity;
			if (v[axis] * push[axis] < 0) v[axis] = 0;
			linearVelocity = v;
		}
	}
}

public static class Physics
{
	public static Vector3 gravity = new Vector3(0, -9.81f, 0);
	static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(), touching = new HashSet<(Collider, Collider)>();

	internal static void Reset()
	{
		ignored.Clear();
		touching.Clear();
	}

	internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
	public static void IgnoreCollision(Collider a, Collider b) => ignored.Add((a, b));
	static IEnumerable<Collider> InMask(int mask) => Engine.Live<Collider>().Where(c => (mask & 1 << c.gameObject.layer) != 0);

	public static bool CheckSphere(Vector3 p, float radius, int mask) => InMask(mask).Any(c =>
	{
		Vector3 closest = p;
		for (int i = 0; i < 3; i++) closest[i] = Mathf.Clamp(p[i], c.min[i], c.max[i]);
		return (closest - p).magnitude <= radius;
	});

	// A collider that holds the origin is not hit.
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int mask)
	{
		hit = InMask(mask).Select(c => Cast(c, origin, direction, 0)).Where(h => h.distance > 0 && h.distance <= maxDistance).OrderBy(h => h.distance).FirstOrDefault();
		return hit.collider != null;
	}

	// Colliders that overlap the sphere at its start are hits at distance 0.
	public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask) =>
		InMask(mask).Select(c => Cast(c, origin, direction, radius)).Where(h => h.collider != null && h.distance <= maxDistance).ToArray();

	// Where a ray enters the box grown by radius (0 from inside); no collider when it misses.
	static RaycastHit Cast(Collider c, Vector3 origin, Vector3 direction, float radius)
	{
		Vector3 d = direction.normalized, lo = c.min - Vector3.one * radius, hi = c.max + Vector3.one * radius;
		float enter = 0, exit = float.MaxValue;
		for (int i = 0; i < 3; i++)
		{
			if (d[i] == 0)
			{
				if (origin[i] < lo[i] || origin[i] > hi[i]) return default;
				continue;
			}
			float a = (lo[i] - origin[i]) / d[i], b = (hi[i] - origin[i]) / d[i];
			enter = System.Math.Max(enter, System.Math.Min(a, b));
			exit = System.Math.Min(exit, System.Math.Max(a, b));
		}
		return enter > exit ? default : new RaycastHit { collider = c, distance = enter, point = origin + d * enter };
	}

	// The physics step: bodies move, then trigger messages for pairs that start or stop overlapping.
	public static void Simulate()
	{
		List<Collider> all = Engine.Live<Collider>();
		foreach (Rigidbody b in Engine.Live<Rigidbody>()) b.Step(all);
		var now = new HashSet<(Collider, Collider)>();
		for (int i = 0; i < all.Count; i++)
			for (int j = i + 1; j < all.Count; j++)
			{
				Collider a = all[i], b = all[j];
				if ((a.isTrigger || b.isTrigger) && (a.body == null || a.body != b.body) && !Ignored(a, b) && a.Overlaps(b)) now.Add((a, b));
			}
		foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList()) Message(a, b, "OnTriggerEnter");
		foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList()) Message(a, b, "OnTriggerExit");
		touching = now;
	}

	static void Message(Collider a, Collider b, string message)
	{
		foreach (var (to, other) in new[] { (a, b), (b, a) })
			if (to.gameObject.activeInHierarchy)
				foreach (MonoBehaviour m in to.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, message, other);
	}
}
