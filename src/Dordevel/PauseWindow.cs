/*
 * Pause window whose close button closes the current window, and whose Quit leaves the room,
 * returns to the menu and logs an analytics event.
 */
namespace Dordevel
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Analytics;
	using System.Collections.Generic;

	public class PauseWindow : MonoBehaviour {

		public Button closeButton;
		
		public void Setup() {
			// Clears earlier listeners so repeated Setup calls don't stack close actions.
			closeButton.onClick.RemoveAllListeners();

			closeButton.onClick.AddListener(() => {
				GameController.instance.scene.CloseCurrentWindow();
			});
		}
		
		public void Quit()
		{
			GameController.instance.LeaveRoom();
			GameController.instance.scene.ShowScreen(Screens.menu);
			GameController.instance.scene.CloseCurrentWindow();
			Analytics.CustomEvent("DefeatButton", new Dictionary<string, object>() {});
		}

		// Update is called once per frame
		void Update () {
		
		}
	}
}
