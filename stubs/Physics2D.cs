// Stand-in for a little of Unity's 2D physics: falling bodies, box colliders, ground contacts and
// triggers, between objects on the same layer only.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1f;
		public bool isKinematic;
	}

	/// <summary>An axis-aligned box of the given size around the object's position.</summary>
	public class Collider2D : Behaviour
	{
		public Vector2 size = new Vector2(1, 1);
		public bool isTrigger;

		internal bool Overlaps(Collider2D other)
		{
			Vector2 a = transform.position, b = other.transform.position;
			return System.Math.Abs(a.x - b.x) * 2 < size.x + other.size.x && System.Math.Abs(a.y - b.y) * 2 < size.y + other.size.y;
		}
	}

	public class BoxCollider2D : Collider2D
	{
	}

	public class Collision2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

		/// <summary>
		/// Moves each non-kinematic body by gravity and its velocity, stands it on a solid collider it
		/// falls onto (OnCollisionEnter2D), and sends OnTriggerEnter2D once per contact with a trigger.
		/// </summary>
		internal static void Step(float dt)
		{
			var colliders = GameObject.all.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Collider2D>()).Where(c => c != null).ToList();
			var touching = new HashSet<(Collider2D, Collider2D)>();
			foreach (var body in colliders.Select(c => c.GetComponent<Rigidbody2D>()).Where(b => b != null && !b.isKinematic).ToList())
			{
				var own = body.GetComponent<Collider2D>();
				body.velocity.y += gravity.y * body.gravityScale * dt;
				body.transform.position += (Vector3)body.velocity * dt;
				foreach (var other in colliders.Where(c => c != own && c.gameObject.layer == own.gameObject.layer && own.Overlaps(c)))
				{
					if (!other.isTrigger)
					{
						if (body.velocity.y > 0)
							continue;
						var p = body.transform.position;
						body.transform.position = new Vector3(p.x, other.transform.position.y + (other.size.y + own.size.y) / 2, p.z);
						body.velocity.y = 0;
					}
					touching.Add((own, other));
					if (!contacts.Contains((own, other)))
					{
						foreach (var behaviour in own.gameObject.components.OfType<MonoBehaviour>().ToList())
						{
							if (other.isTrigger)
								Engine.Send(behaviour, "OnTriggerEnter2D", other);
							else
								Engine.Send(behaviour, "OnCollisionEnter2D", new Collision2D { collider = other });
						}
					}
				}
			}
			contacts.RemoveWhere(c => !touching.Contains(c));
			contacts.UnionWith(touching);
		}
	}
}
