/*
 * Fills the end-of-race popup with ranked names and distances and sets up its buttons. Each
 * ShowResult overload, for two or three racers, feeds ShowPlaces and then Setup. Setup reads
 * GameController.instance's online flag to hide the repeat button in online games and to choose
 * which menu panel to return to.
 */
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using DG.Tweening;

namespace Dordevel
{
	public class GameEndWindow : MonoBehaviour
	{
		public Button closeButton;
		public Button menuButton;
		public Button repeatButton;
		public Button ratingButton;
		public Text endText;
		public Text[] places;

		private PopupWindow window;

		private void Awake()
		{
		}
		void Start()
		{
		}

		public void ShowResult(string name1, int distance1, string name2, int distance2, string name3, int distance3, bool isWinner)
		{
			ShowPlaces(new[] { name1, name2, name3 }, new[] { distance1, distance2, distance3 });
			Setup(isWinner);
		}

		public void ShowResult(string name1, int distance1, string name2, int distance2, bool isWinner)
		{
			ShowPlaces(new[] { name1, name2 }, new[] { distance1, distance2 });
			Setup(isWinner);
		}

		private void ShowPlaces(string[] names, int[] distances)
		{
			for (int i = 0; i < places.Length; i++)
			{
				// Slots beyond the number of names are hidden; e.g. three slots and two names hide
				// the third slot. Shown text looks like "1. name 450". Names past the last slot
				// are not shown.
				places[i].gameObject.SetActive(i < names.Length);
				if (i < names.Length)
					places[i].text = (i + 1) + ". " + names[i] + " " + distances[i];
			}
		}

		public void Setup(bool isWinner)
		{
			repeatButton.gameObject.SetActive(!GameController.instance.isOnlineGame);
			if (isWinner)
				endText.text = LocalizedText.LocalString("win");
			else
				endText.text = LocalizedText.LocalString("lose");

			// Listeners are removed before adding new ones so repeated Setup calls don't stack
			// handlers that would each run on a single click.
			closeButton.onClick.RemoveAllListeners();
			// Close and menu buttons behave the same: close the window, show the menu, open the
			// online or main panel, then show an interstitial ad.
			closeButton.onClick.AddListener(delegate
			{
				GameController.instance.scene.CloseCurrentWindow();
				GameController.instance.scene.ShowScreen(Screens.menu);
				if (GameController.instance.isOnlineGame)
					GameController.instance.scene.menu.ShowOnline();
				else
					GameController.instance.scene.menu.ShowMain();
				GameController.instance.adscontrol.ShowInterstitial();
			});

			menuButton.onClick.RemoveAllListeners();
			menuButton.onClick.AddListener(delegate
			{
				GameController.instance.scene.CloseCurrentWindow();
				GameController.instance.scene.ShowScreen(Screens.menu);
				if (GameController.instance.isOnlineGame)
					GameController.instance.scene.menu.ShowOnline();
				else
					GameController.instance.scene.menu.ShowMain();
				GameController.instance.adscontrol.ShowInterstitial();
			});

			ratingButton.onClick.RemoveAllListeners();
			ratingButton.onClick.AddListener(delegate
			{
				GameController.instance.ShowRatings();
			});

			repeatButton.onClick.RemoveAllListeners();
			// Only closes the window; the button is shown only in offline games.
			repeatButton.onClick.AddListener(delegate
			{
				GameController.instance.scene.CloseCurrentWindow();
			});
		}
	}
}
