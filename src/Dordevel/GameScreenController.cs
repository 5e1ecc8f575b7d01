/*
 * Runs a side-scrolling race screen. Each frame, Update advances the local distance by the current
 * speed, moves the other runners relative to it, and scrolls two background tiles that leapfrog
 * each other. When a tile passes the left edge, MoveBackground pushes the tile ahead into BgMoved,
 * and the subscription made at game start refills that tile with barrels and speedups read from a
 * byte map, one copy per runner track. Offline and online races share this loop. Online, the host
 * pings every peer, counts down, sends each peer a start delay, and a timer later ends the run,
 * ranks runners by distance and shows results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Dordevel
{
	public class GameScreenController : MonoBehaviour {
		public Text my;
		public Text n1;
		public Text n2;
		public Text n3;
		public int gameTime;

		public Text timerText;
		public Button PauseButton;

		/// <summary>
		/// Each byte is the gap, in barrelStep units, to the next object; a value above 128 marks a
		/// speedup whose gap is the value less 128, so 3 is a barrel 3 steps on and 131 a speedup 3
		/// steps on.
		/// </summary>
		private byte[] barrelMap;

		public int minBarrelStep = 2;
		public int maxBarrelStep = 8;
		public int barrelStep;
		public Transform BarrelsPool;
		public float startBarrelDistance;

		public Transform SpeedupsPool;
		public float speedupProb = 0.2f;

		/// <summary>
		/// Carries the tile to refill; the game-start subscription uses lastShiftedBg to skip
		/// repeats of the same tile.
		/// </summary>
		private Subject<Transform> BgMoved = new Subject<Transform>();
		public Transform[] Backgrounds;
		private Vector3[] bg_start_position;
		private bool[] bg_to_fill;
		private float bg_width;

		private Vector2 ninjaStartPos = new Vector2(-5, 0);
		private Vector2 ninjaSize = new Vector2(122, 180);
		public float gravity;
		public Transform[] Tracks;

		public GameObject BalancePanel;

		public Transform NinjasPool;
		public Transform[] ColoredNinjas;
		public Dictionary<string, Ninja> Ninjas;
		public Ninja playerControlledNinja;

		public TextMesh distanceText;
		private int currentDistanceText;
		public int distanceStep;

		private ConnectionCollector connections = new ConnectionCollector();
		/// <summary>
		/// Track 0 is kept for the local player, so remote runners take tracks 1, 2, and so on, in
		/// InitNinja call order.
		/// </summary>
		private int freeTrack = 1;

		/// <summary>
		/// Counts FillBarrels calls so the on-track distance label grows by distanceStep on every
		/// second refill.
		/// </summary>
		private int distcounter = 2;
		/// <summary>
		/// Seconds until the next distance broadcast; Update resets it to 0.05, which gives about
		/// twenty updates a second.
		/// </summary>
		private float send_pos_timeout = 0.05f;

		private bool isHost;
		/// <summary>
		/// Run statistics passed to PublishResult: the highest speed reached, rounded up, and the
		/// number of barrel hits.
		/// </summary>
		private int maxspeed;
		private int barrelsget;

		public float RunSpeed;
		public float MaxSpeed;
		public float MinSpeed;
		public float SpeedStep;
		public float JumpForce;

		private float currentSpeed;
		public float currentDistance;
		private float height, width;
		/// <summary>
		/// MoveBackground reports the same tile on many frames, so this stops the tile from being
		/// refilled more than once per wrap.
		/// </summary>
		private Transform lastShiftedBg;

		/// <summary>
		/// Host-only data keyed by participant id: raw ping samples, their average, and how many
		/// samples have arrived.
		/// </summary>
		Dictionary<string, float[]> playersPings;
		Dictionary<string, float> playersAveragePing;
		Dictionary<string, int> playersPingCount;
		public Text startText;
		/// <summary>
		/// Read position in barrelMap and the track distance of the last placed object; FillBarrels
		/// advances both together.
		/// </summary>
		private int lastBarrelIndex;
		private float lastObjectDistance;

		public bool run = false;

		/// <summary>
		/// Filled by ComputeResults in descending distance order, with ids and distances
		/// index-aligned.
		/// </summary>
		private string[] result_ids;
		private int[] result_distances;
		private ConnectionCollector timerconnections = new ConnectionCollector();
		private DateTime endRunTime;

		/// <summary>
		/// Lays tile 1 one sprite width to the right of tile 0 and records both positions, which
		/// MoveBackground offsets from and ResetGame restores.
		/// </summary>
		void Start () {
			height = Camera.main.orthographicSize;
			width = height * Camera.main.aspect;
			distanceText.GetComponent<MeshRenderer> ().sortingOrder = -8;
			bg_start_position = new Vector3[2];
			bg_width = Backgrounds[1].GetComponent<SpriteRenderer>().bounds.size.x;
			Backgrounds[0].localPosition = Vector3.zero;
			bg_start_position[0] = Backgrounds[0].localPosition;
			Backgrounds[1].localPosition = Backgrounds[0].localPosition + bg_width * Vector3.right;
			bg_start_position[1] = Backgrounds[1].localPosition;
			bg_to_fill = new bool[2];
		}

		public void ShowBalancePanel () {
			BalancePanel.gameObject.SetActive (true);
		}

		/// <summary>
		/// bg_start_position stays null until Start has run, which is why the tile restores are
		/// guarded.
		/// </summary>
		public void ResetGame () {
			startText.text = string.Empty;
			freeTrack = 1;
			HideNinjas ();
			currentSpeed = 0;
			currentDistance = 0;
			Debug.Log ("Game reset");
			isHost = false;
			if (Ninjas != null) {
				Ninjas.Clear ();
			}
			Ninjas = new Dictionary<string, Ninja> ();
			playerControlledNinja = null;
			ClearBg ();
			currentDistanceText = 0;

			maxspeed = 0;
			barrelsget = 0;

			if (bg_start_position != null)
				Backgrounds[0].position = bg_start_position[0];
			if (bg_start_position != null)
				Backgrounds[1].position = bg_start_position[1];
		}

		/// <summary>
		/// Opens the Android share sheet with the localized "share" text, using the Java Intent API
		/// and Unity's current activity.
		/// </summary>
		public void ShareResult()
		{
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			intentObject.Call<AndroidJavaObject>("setType", "text/plain");
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), LocalizedText.LocalString("share"));

			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			currentActivity.Call("startActivity", intentObject);
		}

		public void SpeedUp () {
			SetSpeed (currentSpeed + SpeedStep);
		}

		/// <summary>
		/// Wired to barrel collisions, so every call counts a hit even when SetSpeed rejects the
		/// lower speed.
		/// </summary>
		public void SpeedDown () {
			SetSpeed (currentSpeed - SpeedStep);
			barrelsget++;
		}
			
		/// <summary>
		/// Out-of-range speeds are ignored rather than clamped: with MaxSpeed 10 and SpeedStep 3, a
		/// speed-up from 9 asks for 12 and the speed stays 9. An accepted speed updates maxspeed
		/// and the local ninja, and is sent to peers when a RaceManager exists.
		/// </summary>
		public void SetSpeed (float spd) {
			if (spd < MinSpeed || spd > MaxSpeed)
				return;
			currentSpeed = spd;
			if (Mathf.CeilToInt(currentSpeed) > maxspeed)
				maxspeed = Mathf.CeilToInt(currentSpeed);
			SetNinjaSpeed (playerControlledNinja, currentSpeed);

			if (RaceManager.Instance != null) {
				RaceManager.Instance.SendSpeed (spd);
			}
		}

		/// <summary>
		/// Runs an offline race against two local runners. It generates a 1000-entry map, fills
		/// tile 1, and puts the player on track 0 and the others on tracks 1 and 2. It then hooks
		/// the collision and speedup callbacks and starts a gameTime-second timer.
		/// </summary>
		public void StartOfflineGame () {
			lastObjectDistance = startBarrelDistance;
			Debug.Log ("Speedup" + speedupProb);
			barrelMap = RaceManager.GenMap (1000, (byte)minBarrelStep, (byte)maxBarrelStep, speedupProb);
			FillBarrels (Backgrounds [1]);
			InitNinja ("ninja_1", NinjasColors.Green, false);
			InitNinja ("ninja_2", NinjasColors.Red, false);
			InitNinja ("participantid", NinjasColors.Black, true);
			playerControlledNinja.StartRunning ();
			playerControlledNinja.ninjaBody.CollideAction = SpeedDown;
			playerControlledNinja.ninjaBody.SpeedupAction = SpeedUp;
			connections.DisconnectAll ();
			// DisconnectAll before subscribing keeps a single refill handler alive across games.
			connections.add = BgMoved.Subscribe ((Transform t) => {
				if (lastShiftedBg != t) {
					lastShiftedBg = t;
					FillBarrels (t);
				}
			});
			StartRunTimer (gameTime);
			Ninjas ["ninja_2"].StartRunning ();
			Ninjas ["ninja_1"].StartRunning ();
		}

		/// <summary>
		/// Takes a map received from elsewhere and restarts placement from its first entry.
		/// </summary>
		public void SetMap(byte[] Map) {
			lastObjectDistance = startBarrelDistance;
			lastBarrelIndex = 0;
			barrelMap = Map;
			FillBarrels (Backgrounds [1]);
		}

		/// <summary>
		/// Builds a local map with only the player and skips the ping and countdown stage.
		/// </summary>
		public void FakeOnline () {
			barrelMap = RaceManager.GenMap (1000, (byte)minBarrelStep, (byte)maxBarrelStep, speedupProb);
			FillBarrels (Backgrounds [1]);
			InitNinja ("participantid", NinjasColors.Black, true);
			StartOnlineGame ();
		}

		public void WaitForOtherPlayersToStart () {
			playerControlledNinja.isReady = true;
			StartCoroutine (WaitPlayers ());
		}

		/// <summary>
		/// Sends 8 pings to each peer, 50 ms apart, and waits until SetPlayerPing has stored all 8
		/// replies from every peer. It averages them, then counts down locally for the largest
		/// average plus 100 ms while sending each peer a shorter delay.
		/// </summary>
		IEnumerator WaitPlayers () {
			isHost = true;
			int readyPlayers = 0;
			int pingTests = 8;
			playersPings = new Dictionary<string, float[]> ();
			playersAveragePing = new Dictionary<string, float> ();
			playersPingCount = new Dictionary<string, int> ();
			var isReady = false;

			foreach (var player in Ninjas) {
				if (player.Value != playerControlledNinja) {
					playersPings.Add (player.Key, new float[pingTests]);
					playersPingCount.Add (player.Key, 0);
				}
			}

			foreach (string p in playersPings.Keys) {
				if (RaceManager.Instance != null) {
					for (int i = 0; i < pingTests; i++) {
						RaceManager.Instance.SendPing (p);
						yield return new WaitForSeconds (0.05f);
					}
				}
			}

			// Checks once per frame until every peer's reply count has reached pingTests.
			while (!isReady) {
				isReady = true;
				foreach (int p in playersPingCount.Values) {
					isReady &= (p == pingTests);
				}
				yield return null;
			}

			foreach (KeyValuePair<string, float[]> p in playersPings) {
				float sumPing = 0f;
				for (int i = 0; i < pingTests; i++) {
					sumPing += p.Value [i];
				}
				playersAveragePing.Add (p.Key, sumPing / pingTests);
			}

			float maxping = 0f;
			foreach (float p in playersAveragePing.Values) {
				if (p > maxping)
					maxping = p;
			}
			// With average pings of 40 and 120 ms, the host counts down 220 ms. The two players
			// are sent 180 and 100 ms (220 less their ping), minus the time since the previous send.
			StartOnlineGameAfter(maxping+100f);

			//оставшееся время
			long laststart = System.DateTime.Now.Ticks;
			foreach (KeyValuePair<string, float> p in playersAveragePing) {
				if (RaceManager.Instance != null) {
					// DateTime ticks are 100 ns, so dividing by 10000 gives the milliseconds since
					// the previous send, which includes the 50 ms wait.
					float delay = (System.DateTime.Now.Ticks - laststart) / 10000f;
					RaceManager.Instance.SendStart ((maxping - p.Value + 100f) - delay, p.Key);
					laststart = System.DateTime.Now.Ticks;
				}

				yield return new WaitForSeconds (0.05f);
			}
		}

		/// <summary>
		/// ticks is taken as a send time in milliseconds on this device's realtimeSinceStartup
		/// clock, and half the round trip counts as the ping. For example, sent at 1000 and
		/// received at 1080 gives 40. Ids not set up by WaitPlayers are ignored.
		/// </summary>
		public void SetPlayerPing (string participantId, float ticks) {
			if (playersPingCount.ContainsKey (participantId)) {
				float ping = (Time.realtimeSinceStartup * 1000f - ticks) / 2;
				Debug.Log ("Ping " + participantId + " " + ping);
				playersPings [participantId] [playersPingCount [participantId]] = ping;
				playersPingCount [participantId]++;
			}
		}

		public void StartOnlineGameAfter (float milliseconds) {
			StartCoroutine (WaitAndRun (milliseconds, StartOnlineGame));
		}

		/// <summary>
		/// milliseconds / 3000 is one third of the delay in seconds, so a 300 ms delay shows each
		/// of 3, 2 and 1 for 0.1 s.
		/// </summary>
		IEnumerator WaitAndRun (float milliseconds, Action action) {
			startText.text = "3";
			yield return new WaitForSeconds (milliseconds / 3000);
			startText.text = "2";
			yield return new WaitForSeconds (milliseconds / 3000);
			startText.text = "1";
			yield return new WaitForSeconds (milliseconds / 3000);
			startText.text = string.Empty;
			action ();
		}
			
		/// <summary>
		/// Starts every registered runner. Only the host runs the 60-second timer, whose callback
		/// broadcasts the end and the results.
		/// </summary>
		public void StartOnlineGame () {
			playerControlledNinja.StartRunning ();
			playerControlledNinja.ninjaBody.CollideAction = SpeedDown;
			playerControlledNinja.ninjaBody.SpeedupAction = SpeedUp;
			connections.DisconnectAll ();
			connections.add = BgMoved.Subscribe ((Transform t) => {
				if (lastShiftedBg != t) {
					lastShiftedBg = t;
					FillBarrels (t);
				}
			});
			Debug.Log ("Starting game with " + Ninjas.Count + " players");
			foreach (Ninja n in Ninjas.Values) {
				n.StartRunning ();
			}

			if (isHost)
				StartRunTimer (60);
		}

		/// <summary>
		/// Detaches every child of each tile, whatever its tag.
		/// </summary>
		public void HideBarrels () {
			foreach (Transform t in Backgrounds)
				t.transform.DetachChildren ();
		}


		/// <summary>
		/// lastObjectDistance is not advanced here, so each object lands at startBarrelDistance
		/// plus its own gap, on track 0 of tile 1.
		/// </summary>
		public void TestPutBarrel () {
			lastObjectDistance = startBarrelDistance;
			for (int i = 0; i < barrelMap.Length; i++) {
				PutBarrel (Backgrounds[1], 0, lastObjectDistance + barrelMap[i] * barrelStep);
			}
		}

		/// <summary>
		/// The local player always takes track 0 and gets StartRun as its start-position callback.
		/// A repeated participantid makes Dictionary.Add throw.
		/// </summary>
		public void InitNinja (string participantid, NinjasColors color, bool isSelf) {
			Ninja addedNinja = null;
			if (isSelf) {
				addedNinja = SetNinjaToTrack (color, 0);
				addedNinja.OnStartPositionAction = StartRun;
				playerControlledNinja = addedNinja;
			} else {
				addedNinja = SetNinjaToTrack (color, freeTrack++);
			}

			if (Ninjas == null) {
				Ninjas = new Dictionary<string, Ninja> ();
			}

			if (null != addedNinja) {
				addedNinja.runSpeed = RunSpeed;
				addedNinja.ninjaBody.body.gravityScale = gravity;
				Ninjas.Add (participantid, addedNinja);
				Debug.Log ("Added " + color.ToString() + " " + participantid);
			} else {
				Debug.Log ("Added null");
			}
		}
			

		/// <summary>
		/// GetComponentsInChildren also returns each tile itself; the tag check keeps only barrels
		/// and speedups.
		/// </summary>
		private void ClearBg () {
			var children = new List<Transform> ();
			for (int i = 0; i < Backgrounds.Length; i++) {
				Backgrounds [i].GetComponentsInChildren<Transform> (children);
				foreach (Transform t in children) {
					if (t.tag == "barrel" || t.tag == "speedup")
						t.SetParent (null);
				}
			}
		}

		/// <summary>
		/// Clears the tile's old objects, then places each map object whose offset is under half a
		/// tile width. The offset is the object's distance less currentDistance less one tile
		/// width, and it becomes the local x on the tile. Example: bg_width 20, currentDistance
		/// 100, lastObjectDistance 110, barrelStep 2 and byte 4 give 118 and offset -2, so the
		/// barrel goes at x -2.
		/// </summary>
		private void FillBarrels (Transform bgTransform) {
			var children = new List<Transform> ();
			bgTransform.GetComponentsInChildren<Transform> (children);


			// Shows the value from before this call's possible increase.
			distanceText.text = currentDistanceText.ToString ();
			distcounter--;
			if (distcounter == 0) {
				distcounter = 2;
				currentDistanceText += distanceStep;
			}

			foreach (Transform t in children) {
				if (t.tag == "barrel" || t.tag == "speedup")
					t.SetParent (null);
			}

			if (lastBarrelIndex != barrelMap.Length) {
				bool isSpeedup = barrelMap[lastBarrelIndex] > 128;
				float nextObject = (isSpeedup) ? lastObjectDistance + barrelStep * (barrelMap[lastBarrelIndex] - 128) :
					lastObjectDistance + barrelStep * barrelMap[lastBarrelIndex];
				float distanceDif = nextObject - currentDistance - bg_width;

				while (distanceDif < bg_width/2f) {
					lastObjectDistance = nextObject;
					lastBarrelIndex++;
					// One copy per registered runner, with loop index i used as the track number.
					for (int i = 0; i < Ninjas.Count; i++) {
						if (isSpeedup) {
							PutSpeedup (bgTransform, i, distanceDif);
						} else {
							PutBarrel (bgTransform, i, distanceDif);
						}
					}

					if (lastBarrelIndex == barrelMap.Length)
						break;
					isSpeedup = barrelMap[lastBarrelIndex] > 128;
					nextObject = (isSpeedup) ? lastObjectDistance + barrelStep * (barrelMap[lastBarrelIndex] - 128) :
							lastObjectDistance + barrelStep * barrelMap[lastBarrelIndex];
					distanceDif = nextObject - currentDistance - bg_width;
				}
			} else {
				lastBarrelIndex = 0;
			}
		}

		/// <summary>
		/// The object is taken from the pool by reference and reparented, and its layer is offset
		/// by the track number.
		/// </summary>
		private void PutBarrel (Transform bgTransform, int tracknum, float position) {
			var barrel = GetBarrel ();
			barrel.transform.parent = bgTransform;
			barrel.gameObject.layer = 11 + tracknum;
			barrel.transform.localPosition = new Vector2 (position, Tracks [tracknum].position.y);
		}

		private void PutSpeedup (Transform bgTransform, int tracknum, float position) {
			var speedup = GetSpeedup ();
			speedup.transform.parent = bgTransform;
			speedup.gameObject.layer = 11 + tracknum;
			speedup.transform.localPosition = new Vector2 (position, Tracks [tracknum].position.y);
		}

		private Barrel GetBarrel () {
			return BarrelsPool.GetChild (UnityEngine.Random.Range (0, BarrelsPool.childCount))
				.GetComponent<Barrel> ();
		}

		private Speedup GetSpeedup () {
			return SpeedupsPool.GetChild (UnityEngine.Random.Range (0, SpeedupsPool.childCount))
				.GetComponent<Speedup> ();
		}

		/// <summary>
		/// Ninjas are fixed scene objects picked by color, not created. Each is moved under its
		/// track at the start position.
		/// </summary>
		private Ninja SetNinjaToTrack (NinjasColors color, int track) {
			Transform ninjaTransform = GetNinjaRect (color);
			Ninja ninja = null;
			if (null != ninjaTransform) {
				ninjaTransform.parent = Tracks [track];
				ninjaTransform.localPosition = ninjaStartPos;
				ninja = ninjaTransform.GetComponent<Ninja> ();
				ninja.SetTrack (track);
			}
			return ninja;
		}

		private void HideNinjas () {
			foreach (Transform t in ColoredNinjas) {
				t.parent = NinjasPool;
				t.localPosition = ninjaStartPos;
			}
		}
			
		private Transform GetNinjaRect (NinjasColors color) {
			return ColoredNinjas [(int)color];
		}
			
		/// <summary>
		/// Sets run speed, lets Update start moving, and logs a start event with the player count.
		/// </summary>
		public void StartRun () {
			SetSpeed (RunSpeed);
			run = true;

			var analyticsParameters = new Dictionary<string, object> {
			    { "Players", Ninjas.Values.Count }
			};
			Amplitude.Instance.logEvent("StartRun", analyticsParameters);
		}

		/// <summary>
		/// Distance is speed times frame time: at speed 6 and 1/60 s frames it grows by 0.1 per
		/// frame.
		/// </summary>
		void Update () {
			if (run) {
				currentDistance += currentSpeed * Time.deltaTime;
				playerControlledNinja.currentPosition = currentDistance;

				MoveNinjas ();

				MoveBackground (currentDistance);

				send_pos_timeout -= Time.deltaTime;
				if (RaceManager.Instance != null && send_pos_timeout <= 0f) {
					send_pos_timeout = 0.05f;
					RaceManager.Instance.SendDistance (currentDistance, playerControlledNinja._lastMessageNum++);
				}
			}
		}

		public void SetNinjaPosition (string participantId, float position, int messageNum) {
			if (Ninjas.ContainsKey (participantId)) {
				// логичнее было бы проверить Ninjas[participantId]._lastMessageNum < messageNum 
				// но в таком случае после того как победитель доберется до финиша во время пересылки сообщений wait for answer, другие участники получат этот messageNum в самых первых сообщениях, 
				// и после этого не смогут обновить значение расстояния
				if (messageNum < Ninjas [participantId]._lastMessageNum) {
					return;
				}
				Ninjas [participantId]._lastMessageNum = messageNum;
				// Network time and position are stored on the ninja alongside currentPosition.
				Ninjas[participantId].m_NetworkUpdateTime = Time.time;
				Ninjas[participantId].m_NetworkPosition = position;
				Ninjas [participantId].currentPosition = position;
			}
		}

		/// <summary>
		/// Negative times show as 00:00, and 75.9 s shows as "01:15".
		/// </summary>
		public void SetTime (float time) {
			if (time < 0f)
				time = 0;
			var t = new TimeSpan (0, 0, Mathf.FloorToInt (time));
			timerText.text = t.Minutes.ToString("00")+":"+t.Seconds.ToString("00");
		}

		public void EndRun () {
			foreach(var n in Ninjas) {
				n.Value.StopRunning ();
			}
			timerconnections.DisconnectAll ();
			run = false;
			SetTime (0);
		}

		/// <summary>
		/// Sorts ids by distance, descending, using currentDistance for the local player, then
		/// floors distances to ints. Two-runner races send zeros in the third slot.
		/// </summary>
		private void ComputeResults () {
			result_ids = new string[Ninjas.Count];
			result_distances = new int[Ninjas.Count];
			Ninjas.Keys.CopyTo (result_ids, 0);
			for (int i = 0; i < Ninjas.Count; i++) {
				for (int j = i; j < Ninjas.Count; j++) {
					float dist1 = (Ninjas [result_ids [i]] == playerControlledNinja) ? currentDistance : Ninjas [result_ids [i]].currentPosition;
					float dist2 = (Ninjas [result_ids [j]] == playerControlledNinja) ? currentDistance : Ninjas [result_ids [j]].currentPosition;
					if (dist2 > dist1) {
						var temp = result_ids [i];
						result_ids [i] = result_ids [j];
						result_ids [j] = temp;
					}
				}
			}
			for (int i = 0; i < Ninjas.Count; i++) {
				result_distances [i] = (Ninjas [result_ids [i]] == playerControlledNinja) ? Mathf.FloorToInt (currentDistance) : Mathf.FloorToInt (Ninjas [result_ids [i]].currentPosition);
			}
			if (Ninjas.Count == 3) {
				RaceManager.Instance.SendResults (
					RaceManager.Instance.GetPlayerIndex (result_ids [0]), result_distances [0],
					RaceManager.Instance.GetPlayerIndex (result_ids [1]), result_distances [1],
					RaceManager.Instance.GetPlayerIndex (result_ids [2]), result_distances [2]);
			} else {
				RaceManager.Instance.SendResults (
					RaceManager.Instance.GetPlayerIndex (result_ids [0]), result_distances [0],
					RaceManager.Instance.GetPlayerIndex (result_ids [1]), result_distances [1],
					0, 0);
			}
				
		}

		/// <summary>
		/// res_ids is in finishing order. status is the local player's 1-based place and picks
		/// their distance for PublishResult; it stays 0 when the player is not listed.
		/// </summary>
		public void ShowResults (string[] res_ids, int[] res_distances) {
			GameController.instance.adscontrol.ShowInterstitial ();
            GameController.instance.scene.results.gameObject.SetActive(true);

            string runResult = (Ninjas[res_ids[0]] == playerControlledNinja ? "WIN" : "LOSE");
            var analyticsParameters = new Dictionary<string, object> {
			    { "Run Result", runResult }
			};
            Amplitude.Instance.logEvent("EndRun", analyticsParameters);

			int status = 0;

			if (res_ids.Length == 3) {
				GameController.instance.scene.results.ShowResult (
					RaceManager.Instance.GetPlayerName (res_ids [0]), res_distances [0],
					RaceManager.Instance.GetPlayerName (res_ids [1]), res_distances [1],
					RaceManager.Instance.GetPlayerName (res_ids [2]), res_distances [2],
					Ninjas[res_ids[0]] == playerControlledNinja
				);
				if (Ninjas [res_ids [0]] == playerControlledNinja)
					status = 1;
				if (Ninjas [res_ids [1]] == playerControlledNinja)
					status = 2;
				if (Ninjas [res_ids [2]] == playerControlledNinja)
					status = 3;
			}
			else {
				GameController.instance.scene.results.ShowResult (
					RaceManager.Instance.GetPlayerName (res_ids [0]), res_distances [0],
					RaceManager.Instance.GetPlayerName (res_ids [1]), res_distances [1],
					Ninjas[res_ids[0]] == playerControlledNinja
				);
				if (Ninjas [res_ids [0]] == playerControlledNinja)
					status = 1;
				if (Ninjas [res_ids [1]] == playerControlledNinja)
					status = 2;
			}

			if (status != 0)
				GameController.instance.PublishResult (status, res_distances [status-1], maxspeed, barrelsget);
		}

		/// <summary>
		/// Sets up a one-shot timer at endRunTime that ends the run, and a one-second tick that
		/// sends and shows the remaining time. EndRun disconnects both.
		/// </summary>
		private void StartRunTimer (double seconds) {
			timerconnections.DisconnectAll ();
			SetTime ((float)seconds);
			endRunTime = System.DateTime.Now.AddSeconds (seconds);
			timerconnections.add = Observable.Timer (endRunTime - System.DateTime.Now)
				.Subscribe (_t => {
				RaceManager.Instance.SendEnd ();
				ComputeResults ();
				ShowResults (result_ids, result_distances);
				EndRun ();
			});
			timerconnections.add = Observable.Interval (new TimeSpan (0, 0, 1)).Subscribe (_ => {
				var t = endRunTime - System.DateTime.Now;
				if (RaceManager.Instance != null)
					RaceManager.Instance.SendTime ((float)t.TotalSeconds);
				SetTime ((float)t.TotalSeconds);
			});
		}
			
		public void MoveNinjas () {
			foreach (Ninja n in Ninjas.Values) {
				if (n != playerControlledNinja)
					n.SetRelativePosition (currentDistance);
			}
		}

		/// <summary>
		/// The scroll offset wraps every two tile widths. With bg_width 20 and distance 30, tile 0
		/// goes from -30 to 10 and tile 1 sits at -10. Because tile 1 is at x &lt;= 0, tile 0,
		/// which is now ahead, is sent for refilling.
		/// </summary>
		public void MoveBackground (float current_distance) {
			var new_back_pos = Mathf.Repeat(current_distance, 2f * bg_width);
			for(int i = 0; i < Backgrounds.Length; i++) {
				Vector3 pos = new Vector2 (bg_start_position[i].x - new_back_pos, Backgrounds[i].localPosition.y);
				if (pos.x <= -bg_width) {
					pos += 2 * bg_width * Vector3.right;
				}
				Backgrounds[i].localPosition = pos;
				if (pos.x <= 0) {
					if (i == 0)
						BgMoved.OnNext(Backgrounds[1]);
					else
						BgMoved.OnNext(Backgrounds[0]);
				}
			}
		}

		private void MakeVisible (bool visible) {
			Utils.MakeVisible (gameObject, visible);
		}

		public void NetworkJump (string id) {
			if (null != Ninjas [id]) {
				Ninjas [id].Jump (JumpForce);
			}
		}

		public void SetNinjaSpeed (Ninja ninja, float speed) {
			ninja.SetSpeed (speed);
		}

		/// <summary>
		/// An unknown id is logged together with the known keys instead of throwing.
		/// </summary>
		public void SetPlayerSpeed (string id, float speed) {
			if (Ninjas.ContainsKey (id)) {
				SetNinjaSpeed (Ninjas [id], speed);
			} else {
				string keys = "Possible keys = ";
				foreach (string key in Ninjas.Keys) {
					keys += key + " ";
				}
				Debug.Log ("No ninja found. " + keys);
			}
		}

		public void PlayerJump () {
			if (null != playerControlledNinja) {
				playerControlledNinja.Jump (JumpForce);
			}

			if (RaceManager.Instance != null) {
				RaceManager.Instance.SendJump ();
			}
		}
	}
}
