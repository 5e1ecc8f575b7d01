/*
 * Holds an achievement's id and score as a serializable record.
 */
using UnityEngine;
using System;

[Serializable]
public class Achievement {
	public int score;
	public string id;
}
