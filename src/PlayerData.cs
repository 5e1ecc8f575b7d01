/*
 * Serializable player state: static data, reactive sound and energy settings, and run statistics.
 * A new instance starts with sound on, energy at 5 and zeroed counters.
 */
using UnityEngine;
using UniRx;

[System.Serializable]
public class PlayerData {
	public PlayerStaticData persistent;

    public ReactiveProperty<bool> sound;
    public ReactiveProperty<int> energy;

	public int totalDistance;
	public int lastPlace;
	public int placeStreak;
	public int totalPoints;
    public PlayerData()
    {
		persistent = new PlayerStaticData();

        sound = new ReactiveProperty<bool>();
        sound.Value = true;

        energy = new ReactiveProperty<int>();
        energy.Value = 5;
    }

}
