using System;
using UnityEngine;

namespace Dordevel
{
	/// <summary>
	/// The physical part of a runner. Only the local player's body has actions; remote and offline
	/// runners only jump and land.
	/// </summary>
	public class NinjaBody : MonoBehaviour
	{
		public Rigidbody2D body;
		public bool isOnGround;
		public Action CollideAction;
		public Action SpeedupAction;

		void OnCollisionEnter2D(Collision2D collision)
		{
			isOnGround = true;
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (other.tag == "barrel")
			{
				if (CollideAction != null) CollideAction();
			}
			else if (other.tag == "speedup")
			{
				other.GetComponent<Speedup>().Get();
				if (SpeedupAction != null) SpeedupAction();
			}
		}
	}
}
