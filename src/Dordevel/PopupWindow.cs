/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Dordevel
{
	public class PopupWindow : MonoBehaviour
	{
	}
}
