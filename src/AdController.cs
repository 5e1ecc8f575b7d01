/*
 * Shows a Unity ad through a static instance that persists across scenes.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdController : MonoBehaviour {
	public static AdController instance;

	void Awake() {
		// Requires a parent transform, whose object is kept across scene loads.
		DontDestroyOnLoad(transform.parent.gameObject);
		instance = this;
	}

	public void ShowInterstitial() {
		Advertisement.Show(); 
	}
}
