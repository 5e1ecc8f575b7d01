using UnityEngine;

namespace Dordevel
{
	public class AudioController : MonoBehaviour
	{
		public static AudioController instance;
		public AudioClip jump;

		private AudioSource source;

		void Awake()
		{
			instance = this;
			source = GetComponent<AudioSource>();
		}

		/// <summary>
		/// Plays only while the player's sound setting is on.
		/// </summary>
		public void PlaySfx(AudioClip clip)
		{
			if (GameController.instance.player.sound.Value)
				source.PlayOneShot(clip);
		}
	}
}
