/*
 * Once a barrel has no parent, shows its sprite and returns it to the pool.
 */
using UnityEngine;

namespace Dordevel
{
	public class Barrel : MonoBehaviour
	{
		void Update()
		{
			if(transform.parent == null)
			{
				GetComponent<SpriteRenderer>().enabled = true;

				base.transform.parent = GameController.instance.scene.game.BarrelsPool;
			}
		}
	}
}
