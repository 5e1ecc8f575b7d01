/*
 * Holds only a public Ninja reference, settable from the Unity inspector.
 */
using UnityEngine;

namespace Dordevel
{
	public class TrackController : MonoBehaviour
	{
		public Ninja ninja;
	}
}
