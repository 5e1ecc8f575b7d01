/*
 * Sets a UI Text on start from the game's string table entry for sringId, in Russian when the
 * system language is Russian and in English otherwise. A null or unknown id shows "No " followed
 * by the id.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace Dordevel
{
	public class LocalizedText : MonoBehaviour
	{
		Text text;
		public string sringId;

		public static bool isRussian
		{
			get
			{
				return Application.systemLanguage == SystemLanguage.Russian;
			}
		}

		public static string LocalString (string id)
		{
			if (id != null && GameController.instance.gameStatic.strings.ContainsKey(id))
			{
				if (Application.systemLanguage == SystemLanguage.Russian) 
				{
					return GameController.instance.gameStatic.strings[id].string_ru;
				} else 
				{
					return GameController.instance.gameStatic.strings[id].string_en;
				}
			}
			return "No " + id;
		}

		void SetLocalizedText()
		{
			text.text = LocalString(sringId);
		}

		public void Awake () 
		{
			text = GetComponent<Text> ();
		}

		public void Start () 
		{
			SetLocalizedText();
		}
	}
}
