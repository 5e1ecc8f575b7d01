using System;
using UnityEngine;
using UniRx;

namespace Dordevel
{
	/// <summary>
	/// Shows one screen at a time and closes the popup windows.
	/// </summary>
	public class SceneController : MonoBehaviour
	{
		public MenuScreenController menu;
		public GameScreenController game;
		public LivesController livesPanel;
		public GameEndWindow results;
		public PauseWindow pause;
		public PopupLayer popupLayer;

		public ReactiveProperty<Screens> currentScreen = new ReactiveProperty<Screens>();

		void Start()
		{
			popupLayer.click.Subscribe(_ => CloseCurrentWindow());
		}

		public void ShowScreen(Screens screen)
		{
			// Leaving the game screen ends its race, so that its timer does not open the results later.
			if (currentScreen.Value == Screens.game && screen != Screens.game && game.Ninjas != null)
				game.EndRun();
			menu.gameObject.SetActive(screen == Screens.menu);
			game.gameObject.SetActive(screen == Screens.game);
			currentScreen.Value = screen;
		}

		public void CloseCurrentWindow()
		{
			results.gameObject.SetActive(false);
			pause.gameObject.SetActive(false);
			popupLayer.gameObject.SetActive(false);
		}
	}
}
