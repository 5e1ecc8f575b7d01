/*
 * Ties a button to the player's sound flag: each click inverts the flag, and a subscription swaps
 * the button's sprite on every change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UnityEngine.Events;

namespace Dordevel {
	public class SoundToggle : MonoBehaviour {
		public Button soundButton;
		public Sprite onSprite;
		public Sprite offSprite;

		private void Start()
		{
			// Only the flag is written here; the sprite update happens in the subscription below.
			soundButton.onClick.AddListener (() => {
				GameController.instance.player.sound.Value = !GameController.instance.player.sound.Value;
			});
			GameController.instance.player.sound.Subscribe (state => {
				soundButton.image.sprite = state ? onSprite: offSprite;
			});
		}
	}
}
