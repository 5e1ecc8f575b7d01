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

		private PopupWindow window;

		private void Awake()
		{
		}
		void Start()
		{
		}

		public void Setup(bool isWinner)
		{
			repeatButton.gameObject.SetActive(!GameController.instance.isOnlineGame);
			if (isWinner)
				endText.text = LocalizedText.LocalString("win");
			else
				endText.text = LocalizedText.LocalString("lose");

			closeButton.onClick.RemoveAllListeners();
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
			repeatButton.onClick.AddListener(delegate
			{
				GameController.instance.scene.CloseCurrentWindow();
			});
		}
	}
}
