/*
 * Shows or hides a GameObject by setting whether it is active.
 */
using UnityEngine;

namespace Dordevel
{
	public static class Utils
	{
		public static void MakeVisible(GameObject gameObject, bool visible)
		{
			gameObject.SetActive(visible);
		}
	}
}
