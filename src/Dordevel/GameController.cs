/*
 * Loads the bundled static game data and the saved player profile at startup, then keeps the
 * profile on disk every three minutes, on pause and on quit. It also runs the energy recharge
 * countdown and handles Play Games sign-in, multiplayer entry points and post-race leaderboard and
 * achievement reporting. Awake restores state and binds the sign-in flag to the menu buttons.
 * Start then activates Play Games, waits one second before signing in, and binds energy to the
 * lives panel. Other components, such as the end-of-race window, reach the scene, ads and player
 * through the static instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using Spine.Unity;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;
using UniRx;
using GoogleMobileAds.Api;
using Newtonsoft.Json;
using Mad.Json;

[Serializable]
public class LocalizedStrings
{
	public string string_id;
	public string string_ru;
	public string string_en;
}
[Serializable]
public class GameData
{
	public SerializableDictionary<string, LocalizedStrings> strings = new SerializableDictionary<string, LocalizedStrings>();
	public List<Achievement> ach = new List<Achievement>();
}
/// <summary>
/// Dictionary that can also be written as XML, with each entry as an item element holding key and
/// value elements. Each key and value is serialized with an XmlSerializer for its own type.
/// </summary>
[Serializable]
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
	: Dictionary<TKey, TValue>, IXmlSerializable
{
	#region Constructors

	public SerializableDictionary()
	{
	}

	/// <summary>
	/// BinaryFormatter needs this constructor because Dictionary implements ISerializable; without
	/// it, loading GameData from StaticData could not rebuild the strings table.
	/// </summary>
	public SerializableDictionary(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{ }
	#endregion
	#region IXmlSerializable Members
	public System.Xml.Schema.XmlSchema GetSchema()
	{
		return null;
	}
	public void ReadXml(System.Xml.XmlReader reader)
	{
		XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
		XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
		// Read this before Read(), which moves past the wrapper element. An empty wrapper has no
		// end tag, so returning early keeps ReadEndElement from failing.
		bool wasEmpty = reader.IsEmptyElement;
		reader.Read();
		if (wasEmpty)
			return;
		// Each pass consumes one complete item. MoveToContent skips whitespace so that the
		// NodeType test lands on the next item or on the wrapper's end tag.
		while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
		{
			reader.ReadStartElement("item");
			reader.ReadStartElement("key");
			TKey key = (TKey)keySerializer.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadStartElement("value");
			TValue value = (TValue)valueSerializer.Deserialize(reader);
			reader.ReadEndElement();
			// Add throws on a repeated key, so XML containing the same key twice stops reading.
			this.Add(key, value);
			reader.ReadEndElement();
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}
	public void WriteXml(XmlWriter writer)
	{
		XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
		XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
		// Only the items are written, in the dictionary's enumeration order; the enclosing root
		// element is written by the caller's XmlSerializer, which ReadXml's first Read() and final
		// ReadEndElement pair with.
		foreach (TKey key in this.Keys)
		{
			writer.WriteStartElement("item");
			writer.WriteStartElement("key");
			keySerializer.Serialize(writer, key);
			writer.WriteEndElement();
			writer.WriteStartElement("value");
			TValue value = this[key];
			valueSerializer.Serialize(writer, value);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
	#endregion
}

namespace Dordevel
{
	public class GameController : MonoBehaviour
	{

		/// <summary>
		/// Assigned in Awake; other scripts reach the controller through this field.
		/// </summary>
		public static GameController instance;
		public SceneController scene;
		public PlayGamesPlatform gpgInstance;
		public RaceManager vsListener;
		public GameData gameStatic;

		[HideInInspector]
		public PlayerData player;
		public bool isOnlineGame = false;

		public bool skinsChosed = false;
		public List<MessagePair> receivedMessages = new List<MessagePair>();
		public bool PlayingMessage = false;
		public int PlayerScore;
		public bool MessagePlayed = true;
		public AdController adscontrol;

		public TutorialPlayer tutorial;
		public bool tutorial_playing = false;
		public bool tutorial_pausing = false;
		public bool PLAY_TUTOR = false;

		/// <summary>
		/// Starts false in Awake and is set by the Autentificate callback; its subscriber enables
		/// or disables the achievement and rating buttons.
		/// </summary>
		public ReactiveProperty<bool> UserAuthenticated = new ReactiveProperty<bool>();

		/// <summary>
		/// Subscriptions are kept in three groups so each can be dropped on its own;
		/// timerConnections is cleared whenever the energy countdown restarts or finishes.
		/// </summary>
		private ConnectionCollector connections = new ConnectionCollector();
		private ConnectionCollector timerConnections = new ConnectionCollector();
		private ConnectionCollector playerConnections = new ConnectionCollector();

		/// <summary>
		/// True from StartEnergyTimer until its one-shot timer fires.
		/// </summary>
		private bool energyTimer = false;

		private void Awake()
		{
			gameStatic = ReadGameDataFromDisk();

			PlayerData savedPlayer = ReadPlayerFromDisk();
			if (savedPlayer != null)
			{
				player = savedPlayer;
			}
			else

				player = new PlayerData();
			instance = this;
			connections.DisconnectAll();
			Amplitude amplitude = Amplitude.Instance;
			amplitude.logging = true;

			amplitude.init("YOUR_AMPLITUDE_API_KEY");
			// Set before subscribing: ReactiveProperty pushes its current value to a new
			// subscriber, so the buttons start disabled and the online button shows the sign-in
			// label.
			UserAuthenticated.Value = false;
			connections.add = UserAuthenticated.Subscribe((a) => {
				scene.menu.AchievementButton.interactable = a;
				scene.menu.RatingButton.interactable = a;
				if (a)
					scene.menu.OnlineButton.GetComponentInChildren<Text>().text = LocalizedText.LocalString("online");
				else
					scene.menu.OnlineButton.GetComponentInChildren<Text>().text = LocalizedText.LocalString("Autentificate");
			});
			// Saves every 180 seconds for as long as this component runs, in addition to the pause
			// and quit saves.
			StartCoroutine(AutosaveCoroutine());
		}
		public IEnumerator AutosaveCoroutine()
		{
			while (true)
			{
				yield return new WaitForSeconds(180f);
				SavePlayerData();
			}
		}

		private static string savePath
		{
			get
			{
				return Application.persistentDataPath + "/player.dat";
			}
		}

		/// <summary>
		/// Expects a TextAsset named StaticData in Resources containing a
		/// BinaryFormatter-serialized GameData. A missing asset throws here, and an object of
		/// another type yields null through the as cast.
		/// </summary>
		public static GameData ReadGameDataFromDisk()
		{
			TextAsset staticData = Resources.Load("StaticData") as TextAsset;
			var ms = new MemoryStream(staticData.bytes);
			IFormatter formatter = new BinaryFormatter();
			return formatter.Deserialize(ms) as GameData;
		}

		/// <summary>
		/// Returns null when there is no save file or deserialization throws; the error is logged
		/// and Awake then starts from a new PlayerData, which the next save writes over the file.
		/// </summary>
		public PlayerData ReadPlayerFromDisk()
		{
			PlayerData savedPlayer = null;
			if (File.Exists(savePath))
			{
				FileStream fs = null;
				try
				{
					BinaryFormatter bf = new BinaryFormatter();
					fs = File.Open(savePath, FileMode.Open);
					savedPlayer = bf.Deserialize(fs) as PlayerData;
					fs.Close();
				}
				catch (Exception e)
				{
					if (fs != null && fs.CanRead)
						fs.Close();
					Debug.LogError("player deserialization error: " + e.Message);
				}
			}
			return savedPlayer;
		}

		private void SavePlayerData()
		{
			BinaryFormatter bf = new BinaryFormatter();
			// FileMode.Create truncates an existing save before the new data is written.
			FileStream fs = File.Open(savePath, FileMode.Create);
			bf.Serialize(fs, player);
			fs.Close();
		}

		/// <summary>
		/// On pause, saves and, if energy is empty, schedules a local notification for when it
		/// recharges. On resume, cancels that notification and either refills energy or resumes the
		/// countdown.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			Debug.Log("pause: " + pause);
			if (player == null)
				return;
			if (pause)
			{
				SavePlayerData();
				// The delay is the seconds until energyRechargeTime, rounded; e.g. 90.4 s gives
				// 90. Id 10 matches the CancelNotification call on resume.
				if (player.energy.Value == 0)
					LocalNotification.SendNotification(10, Mathf.RoundToInt((float)(player.persistent.energyRechargeTime - System.DateTime.Now).TotalSeconds), LocalizedText.LocalString("push_text"), LocalizedText.LocalString("push_label"), new Color32(255, 68, 68, 255), true, true, true, "", LocalNotification.NotificationExecuteMode.Inexact);
			}
			else
			{
				LocalNotification.CancelNotification(10);
				if (player.energy.Value < 1)
				{
					// If the recharge time passed while paused, energy is set straight to 5 rather
					// than incremented. Otherwise the countdown restarts for the time left; e.g.
					// 2.5 minutes gives StartEnergyTimer(2.5).
					if (player.persistent.energyRechargeTime < System.DateTime.Now)
					{
						player.energy.Value = 5;
					}
					else
						StartEnergyTimer((player.persistent.energyRechargeTime - System.DateTime.Now).TotalMinutes);
				}
			}
		}

		public void MinusEnergy()
		{
			player.energy.Value--;
		}
		/// <summary>
		/// Drops any earlier countdown so only one runs. The one-shot timer adds one energy and
		/// tears down both subscriptions, stopping the per-second display. The display shows whole
		/// minutes and seconds; e.g. 125.7 s left gives TotalMinutes 2.09 and Seconds 5, shown as
		/// "02:05".
		/// </summary>
		private void StartEnergyTimer(double minutes)
		{
			timerConnections.DisconnectAll();
			energyTimer = true;
			player.persistent.energyRechargeTime = System.DateTime.Now.AddMinutes(minutes);
			timerConnections.add = Observable.Timer(player.persistent.energyRechargeTime - System.DateTime.Now).Subscribe((_t) =>
			{
				timerConnections.DisconnectAll();
				energyTimer = false;
				player.energy.Value++;
			});
			timerConnections.add = Observable.Interval(new System.TimeSpan(0, 0, 1)).Subscribe((_) =>
			{
				var remaining = player.persistent.energyRechargeTime - System.DateTime.Now;
				scene.livesPanel.timerText.text = ((int)remaining.TotalMinutes).ToString("00") + ":" + remaining.Seconds.ToString("00");
			});
		}

		private void ConnectPlayerDataToGameScreen()
		{
			// The lives panel follows energy; it gets the current value immediately and every
			// later change.
			playerConnections.add = player.energy.Subscribe((e) => scene.livesPanel.lives = e);
		}

		void OnApplicationQuit()
		{
			Debug.Log("quit");
			Dictionary<string, object> eventAttributes = new Dictionary<string, object>();
			// Records which screen was open when the app quit, then saves.
			eventAttributes.Add("screen", scene.currentScreen.Value.ToString());
			UnityEngine.Analytics.Analytics.CustomEvent("Quit",eventAttributes);
			SavePlayerData();
		}

		/// <summary>
		/// Copies only the energy and sound values into the existing player, so the reactive
		/// properties that subscribers hold stay the same objects.
		/// </summary>
		private void LoadPlayerData()
		{
			var savedPlayer = ReadPlayerFromDisk();

			if (savedPlayer != null)
			{
				player.energy.Value = savedPlayer.energy.Value;
				player.sound.Value = savedPlayer.sound.Value;

			}
		}

		/// <summary>
		/// Activates Play Games, registers RaceManager's invitation handler in the client
		/// configuration, and caches the resulting instance.
		/// </summary>
		public void InitPlayGames()
		{
			PlayGamesPlatform.Activate();
			PlayGamesClientConfiguration config =
				new PlayGamesClientConfiguration.Builder()
					.WithInvitationDelegate(RaceManager.OnInvitationReceived)
					.Build();
			PlayGamesPlatform.InitializeInstance(config);
			PlayGamesPlatform.DebugLogEnabled = false;
			gpgInstance = PlayGamesPlatform.Instance;
		}

		private void SetPopupView()
		{
			// Looks up the current Android activity through the UnityPlayer class; this works only
			// on Android.
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}

		/// <summary>
		/// Runs as a coroutine, so the one-second wait delays sign-in until after InitPlayGames.
		/// The tutorial plays on the first launch or when PLAY_TUTOR is set.
		/// </summary>
		IEnumerator Start()
		{
			InitPlayGames();

			yield return new WaitForSeconds(1f);
			Autentificate();
			ConnectPlayerDataToGameScreen();
			if (player.persistent.firstTime || PLAY_TUTOR)
				PlayTutorial();
		}

		public void PlayTutorial()
		{
		}


		public void Autentificate()
		{
			// The callback's result flows into UserAuthenticated, which updates the menu through
			// the subscription made in Awake.
			PlayGamesPlatform.Instance.Authenticate((success) =>
			{
				UserAuthenticated.Value = success;
				Debug.Log("Authorization:" + success);
			});
		}

		public void ShowInvites()
		{
			RaceManager.AcceptFromInbox();
		}

		public void ShowAchievements()
		{
			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}
		public void ShowRatings()
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
		}

		/// <summary>
		/// Clears the online flag first and leaves the real-time room only when the platform and
		/// its RealTime client exist; the menu is shown in every case.
		/// </summary>
		public void LeaveRoom()
		{
			isOnlineGame = false;
			if (PlayGamesPlatform.Instance != null)
				if (PlayGamesPlatform.Instance.RealTime != null)
				{
					PlayGamesPlatform.Instance.RealTime.LeaveRoom();
				}
			scene.ShowScreen(Screens.menu);
		}

		public void StartQuickGame()
		{
			RaceManager.CreateQuickGame();
		}

		public void Invite1Friends()
		{
			RaceManager.CreateWithInvitationScreen(1);
		}
		public void Invite2Friends()
		{
			RaceManager.CreateWithInvitationScreen(2);
		}

		public void PublishResult(int place, int distance, int maxspeed, int barrels)
		{
			// Points per race: 1st gives 3, 2nd gives 2, 3rd gives 1. The running total, not this
			// race's score, goes to the leaderboard.
			int score = 4 - place;
			player.totalDistance += distance;
			player.totalPoints += score;
			Social.ReportScore(player.totalPoints, "YOUR_LEADERBOARD_ID", (bool b) =>
			{
				if (b)
				{
					Debug.Log("Sucessfully reported score");
				}
				else
				{
					Debug.Log("Failed report score");
				}
			});

			// Counts consecutive finishes in the same place; e.g. places 1, 1, 2 give streaks 1,
			// 2, then 1 with lastPlace set to 2.
			if (player.lastPlace == place)
				player.placeStreak++;
			else
			{
				player.placeStreak = 1;
				player.lastPlace = place;
			}

			if (place == 1)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_FIRST_PLACE", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if (place == 2)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_SECOND_PLACE", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if (place == 3)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_THIRD_PLACE", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}

			// Streaks are compared with ==, so each streak achievement is reported when the count
			// reaches that exact value. A first-place run of 10 reports the 5 achievement on the
			// way there.
			if ((player.placeStreak == 10) && (player.lastPlace == 1))
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_FIRST_STREAK_10", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if ((player.placeStreak == 5) && (player.lastPlace == 1))
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_FIRST_STREAK_5", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if ((player.placeStreak == 5) && (player.lastPlace == 2))
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_SECOND_STREAK_5", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if ((player.placeStreak == 5) && (player.lastPlace == 3))
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_THIRD_STREAK_5", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			// Thresholds are inclusive and checked independently, so a total of 42195 or more also
			// meets 10253, and both are reported again on every later call.
			if (player.totalDistance >= 42195)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_TOTAL_DISTANCE_42195", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if (player.totalDistance >= 10253)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_TOTAL_DISTANCE_10253", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}

			// Per-race checks: a 600 distance also meets 450, and a speed of 30 also meets 20, so
			// both achievements in each pair are reported.
			if (distance >= 600)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_DISTANCE_600", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if (distance >= 450)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_DISTANCE_450", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}

			if (maxspeed >= 30)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_SPEED_30", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}

			if (maxspeed >= 20)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_SPEED_20", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			if (barrels >= 20)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_BARRELS_20", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			// Requires zero barrels in this race.
			if (barrels == 0)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_NO_BARRELS", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
			// Requires both at least 10 barrels and a first-place finish in the same race.
			if ((barrels >= 10) && (place == 1))
			{

				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_BARRELS_10_FIRST", 100, (bool success) => {
					Debug.Log("Sucessfully reported achievement");
				});
			}
		}
	}
}
