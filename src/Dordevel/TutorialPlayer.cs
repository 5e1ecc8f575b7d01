/*
 * An empty MonoBehaviour; it declares no fields or methods.
 */
using UnityEngine;

namespace Dordevel
{
	public class TutorialPlayer : MonoBehaviour
	{
	}
}
