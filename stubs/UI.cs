// Stand-in for Unity's UI and events: texts, images and buttons whose onClick keeps the listeners
// that the scene sets apart from those added in code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> persistent = new List<UnityAction>();
		private readonly List<UnityAction> runtime = new List<UnityAction>();

		/// <summary>A listener that the scene file sets; RemoveAllListeners leaves it in place.</summary>
		public void AddPersistentListener(UnityAction action) => persistent.Add(action);
		public void AddListener(UnityAction action) => runtime.Add(action);
		public void RemoveAllListeners() => runtime.Clear();

		public void Invoke()
		{
			foreach (var action in persistent.Concat(runtime).ToList())
				action();
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
		public Image image => GetComponent<Image>();
	}
}
