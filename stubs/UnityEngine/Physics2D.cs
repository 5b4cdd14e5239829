// Stand-in for Unity's 2D physics: plain, colliders are world axis-aligned boxes, bodies move by velocity, no solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;

		protected virtual Rect LocalBox() { return new Rect(-0.5f, -0.5f, 1f, 1f); }

		// the world axis-aligned box around the collider's local box (offset, scale and rotation of the transform)
		public Bounds bounds {
			get {
				Rect r = LocalBox();
				float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
				for (int i = 0; i < 4; i++) {
					Vector3 p = transform.TransformPoint(new Vector3(offset.x + r.x + (i % 2) * r.width, offset.y + r.y + (i / 2) * r.height, 0f));
					x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
				}
				return new Bounds(new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, transform.position.z), new Vector3(x1 - x0, y1 - y0, 0f));
			}
		}

		internal Rigidbody2D Body() {
			for (Transform t = transform; t != null; t = t.parent) {
				Rigidbody2D b = t.GetComponent<Rigidbody2D>();
				if (b != null) return b;
			}
			return null;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);
		protected override Rect LocalBox() { return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y); }
	}

	public class PolygonCollider2D : Collider2D
	{
		// The outline's points; only their bounding box counts here.
		public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
		protected override Rect LocalBox() {
			float x0 = points.Min(p => p.x), y0 = points.Min(p => p.y);
			return new Rect(x0, y0, points.Max(p => p.x) - x0, points.Max(p => p.y) - y0);
		}
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public bool isKinematic;

		public void AddForce(Vector2 force) {
			if (!isKinematic) velocity += force * (Time.fixedDeltaTime / mass);
		}
	}

	public class SpringJoint2D : Behaviour
	{
		public float distance = 1f;
		public Rigidbody2D connectedBody; // scene data: the body the joint holds
	}

	public static class Physics2D
	{
		const float gravityY = -9.81f;

		static IEnumerable<Collider2D> Colliders(int mask) {
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0);
		}

		// Entry fraction of the segment from a to a+d into the box [min,max], or -1 when it misses.
		static float Enter(Vector2 a, Vector2 d, Vector2 min, Vector2 max) {
			float t0 = 0f, t1 = 1f;
			for (int i = 0; i < 2; i++) {
				float o = i == 0 ? a.x : a.y, v = i == 0 ? d.x : d.y, lo = i == 0 ? min.x : min.y, hi = i == 0 ? max.x : max.y;
				if (Mathf.Abs(v) < 1e-9f) { if (o < lo || o > hi) return -1f; continue; }
				float ta = (lo - o) / v, tb = (hi - o) / v;
				if (ta > tb) { float s = ta; ta = tb; tb = s; }
				t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
				if (t0 > t1) return -1f;
			}
			return t0;
		}

		static RaycastHit2D[] Cast(Vector2 a, Vector2 d, Vector2 half, int mask) {
			var hits = new List<(float t, RaycastHit2D h)>();
			foreach (Collider2D c in Colliders(mask)) {
				Bounds b = c.bounds;
				Vector2 min = b.min, max = b.max;
				float t = Enter(a, d, new Vector2(min.x - half.x, min.y - half.y), max + half);
				if (t < 0f) continue;
				Vector2 p = a + d * t;
				p = new Vector2(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y));
				hits.Add((t, new RaycastHit2D { collider = c, point = p }));
			}
			return hits.OrderBy(h => h.t).Select(h => h.h).ToArray();
		}

		static int Fill(RaycastHit2D[] all, RaycastHit2D[] results) {
			int n = Math.Min(all.Length, results.Length);
			Array.Copy(all, results, n);
			return n;
		}

		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = -1) {
			return Cast(start, new Vector2(end.x - start.x, end.y - start.y), Vector2.zero, layerMask);
		}

		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = -1) {
			return Fill(LinecastAll(start, end, layerMask), results);
		}

		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) {
			if (float.IsInfinity(distance)) distance = 1e6f;
			// the angle is ignored and the box stays axis-aligned here, whereas Unity turns the
			// cast box by that angle
			return Cast(origin, direction.normalized * distance, size * 0.5f, layerMask);
		}

		public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -1) {
			return Fill(BoxCastAll(origin, size, angle, direction, distance, layerMask), results);
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = -1) {
			Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
			Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
			return Overlap((min + max) * 0.5f, c => Gap(c, min, max).magnitude <= 0f, layerMask);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) {
			return Overlap(point, c => Gap(c, point, point).magnitude <= radius, layerMask);
		}

		// Distance vector between a collider's box and the box [min,max] (zero when they overlap).
		static Vector2 Gap(Collider2D c, Vector2 min, Vector2 max) {
			Bounds b = c.bounds;
			Vector2 cmin = b.min, cmax = b.max;
			return new Vector2(Math.Max(0f, Math.Max(cmin.x - max.x, min.x - cmax.x)), Math.Max(0f, Math.Max(cmin.y - max.y, min.y - cmax.y)));
		}

		static Collider2D[] Overlap(Vector2 center, Func<Collider2D, bool> touches, int mask) {
			return Colliders(mask).Where(touches).OrderBy(c => Vector2.Distance(center, c.bounds.center)).ToArray();
		}

		static Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)> contacts = new Dictionary<(int, int), (Collider2D, Collider2D, bool)>();

		// One physics step, run by the frame loop after FixedUpdate: move the bodies, then send the contact messages.
		internal static void Simulate(float dt) {
			// as in Unity, a kinematic body still moves by its velocity, only gravity and forces leave it alone
			foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>()) {
				// gravity is a fixed 9.81 downward in this stub, unlike Unity, whose
				// Physics2D.gravity can be set
				if (!rb.isKinematic) rb.velocity.y += gravityY * rb.gravityScale * dt;
				if (rb.velocity.x != 0f || rb.velocity.y != 0f) rb.transform.position += (Vector3)(rb.velocity * dt);
				if (rb.angularVelocity != 0f) rb.transform.Rotate(Vector3.forward * (rb.angularVelocity * dt));
			}
			// an enabled joint holds its connected body at its distance above it (a stiff spring, no solver)
			foreach (SpringJoint2D j in Object.FindObjectsOfType<SpringJoint2D>())
				if (j.isActiveAndEnabled && j.connectedBody != null && !j.connectedBody.isKinematic) {
					Transform t = j.connectedBody.transform;
					t.position = new Vector3(t.position.x, j.transform.position.y + j.distance, t.position.z);
					j.connectedBody.velocity.y = 0f;
				}
			Collider2D[] all = Colliders(-1).ToArray();
			Rigidbody2D[] body = all.Select(c => c.Body()).ToArray();
			Bounds[] box = all.Select(c => c.bounds).ToArray();
			var now = new Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++) {
					Collider2D a = all[i], b = all[j];
					Rigidbody2D ba = body[i], bb = body[j];
					bool trigger = a.isTrigger || b.isTrigger;
					// Unity's rule: not two colliders of one body; a trigger needs a body on either side, a collision a dynamic one
					if ((object)ba == bb && ba != null) continue;
					if (trigger ? ba == null && bb == null : !(ba != null && !ba.isKinematic || bb != null && !bb.isKinematic)) continue;
					if (box[i].min.x > box[j].max.x || box[j].min.x > box[i].max.x || box[i].min.y > box[j].max.y || box[j].min.y > box[i].max.y) continue;
					int ia = a.GetInstanceID(), ib = b.GetInstanceID();
					now[ia < ib ? (ia, ib) : (ib, ia)] = (a, b, trigger);
				}
			var last = contacts;
			contacts = now;
			// a collision pair gets only OnCollisionEnter2D here; Unity also sends
			// OnCollisionStay2D while the pair touches and OnCollisionExit2D when it parts,
			// neither of which this stub ever sends
			foreach (var p in now) {
				bool stay = last.ContainsKey(p.Key);
				if (p.Value.trigger) Send(p.Value.a, p.Value.b, stay ? "OnTriggerStay2D" : "OnTriggerEnter2D", true);
				else if (!stay) Send(p.Value.a, p.Value.b, "OnCollisionEnter2D", false);
			}
			foreach (var p in last)
				if (!now.ContainsKey(p.Key) && p.Value.trigger) Send(p.Value.a, p.Value.b, "OnTriggerExit2D", true);
		}

		// To both objects of the pair; a destroyed one gets nothing.
		static void Send(Collider2D a, Collider2D b, string message, bool trigger) {
			if (a != null) a.gameObject.SendMessage(message, trigger ? b : (object)new Collision2D { collider = b }, SendMessageOptions.DontRequireReceiver);
			if (b != null) b.gameObject.SendMessage(message, trigger ? a : (object)new Collision2D { collider = a }, SendMessageOptions.DontRequireReceiver);
		}
	}
}
