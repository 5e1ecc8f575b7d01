using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Dordevel;
using UnityEngine;
using Xunit;

/// <summary>The single-player jobs, each as a player runs it through the start, then the rules they rest on.</summary>
public class SinglePlayerTests : GameTest
{
	[Fact]
	public void StartShowsTheMenuAndSignsInAboutASecondLater()
	{
		Assert.Contains("[Online: Sign in]  [Achievements: Achievements, locked]  [Rating: Rating, locked]", Screen);
		// A locked button returns a reason instead of null, which is why the Click helper asserts
		// null.
		Assert.Equal("Rating cannot be tapped yet", GameScene.Click("Rating"));
		Engine.Run(1.2f);
		Assert.Contains("[Online: Online]  [Achievements: Achievements]  [Rating: Rating]", Screen);
	}

	[Fact]
	public void RussianLocaleShowsRussianTextsAndAnUnknownIdShowsNo()
	{
		CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("ru-RU");
		// The culture is changed after the constructor's build, so the game must be rebuilt to
		// pick up Russian.
		Restart();
		Assert.Contains("[Play: Играть]  [Online: Войти]  [Achievements: Достижения", Screen);
		// An unknown id comes back as "No " followed by the id.
		Assert.Equal("No nothing", LocalizedText.LocalString("nothing"));
	}

	[Fact]
	public void MenuButtonsOpenTheirPanels()
	{
		Click("Play");
		Assert.Contains("[Offline: Offline]", Screen);
		// Before sign-in, the first Online tap only signs in and shows no ad; the second tap opens
		// the online panel.
		Click("Online");
		Assert.Contains("[Online: Online]", Screen);
		Assert.Contains("[Offline: Offline]", Screen);
		Assert.False(Logged("ad:"));
		Click("Online");
		Assert.Contains("[FastMatch: Fast match]  [ViewInvites: View invites]  [InviteFriends: Invite friends]", Screen);
		Assert.True(Logged("analytics: OnlineButton"));
		Assert.True(Logged("ad: interstitial shown"));
		Click("InviteFriends");
		Assert.Contains("[Invite1: Invite 1 friend]  [Invite2: Invite 2 friends]  [Back: Back]", Screen);
		Click("Back");
		Assert.Contains("[FastMatch", Screen);
		Assert.DoesNotContain("[Back", Screen);
		Click("Play");
		Click("Offline");
		Assert.True(Logged("analytics: OfflineButton"));
	}

	[Fact]
	public void OfflineRaceRunsThreeRunnersAndEndsWithResults()
	{
		Engine.Run(1.1f);
		// A speedup probability of 1 makes every gap a speedup.
		StartRace(4, 1);
		Assert.Contains("Game: \"00:04\"  \"0\"", Screen);
		// Counting R across the three lanes shows exactly one runner on each lane.
		Assert.Equal(3, Line("Lane 3").Count(c => c == 'R') + Line("Lane 2").Count(c => c == 'R') + Line("Lane 1").Count(c => c == 'R'));
		WaitUntil(() => Enumerable.Range(1, 3).All(lane => Line("Lane " + lane).Contains('>')), 4);
		WaitUntil(() => Line("Results") != null, 5);
		// The AI runners stay at 0, so the player always wins this race.
		Assert.Matches("Results: \"You win!\"  \"1. Black \\d+\"  \"2. Red 0\"  \"3. Green 0\"", Screen);
		Assert.Contains("\"40\"", Line("Game"));
		Assert.True(Logged("ad: interstitial shown"));
		Assert.True(Logged("play games: reported YOUR_LEADERBOARD_ID 3"));
		Assert.True(Logged("play games: reported YOUR_ACHIEVEMENT_ID_FIRST_PLACE"));
	}

	[Fact]
	public void JumpButtonMakesTheRunnerJumpAndLand()
	{
		StartRace(10);
		Engine.Run(0.5f);
		Assert.Contains("R", Line("Lane 1"));
		Click("Jump");
		// After 0.2 s the runner is airborne (^), and a further 0.8 s brings it back down (R).
		Engine.Run(0.2f);
		Assert.Contains("^", Line("Lane 1"));
		Engine.Run(0.8f);
		Assert.Contains("R", Line("Lane 1"));
	}

	[Fact]
	public void BarrelsSlowTheRunnerAndSpeedupsSpeedItUpWithItsTag()
	{
		var ninja = game.ColoredNinjas[(int)NinjasColors.Black].GetComponent<Ninja>();
		// A probability of 0 gives only barrels, so the runner must be slowed, and NO_BARRELS must
		// not be earned.
		StartRace(6, 0);
		WaitUntil(() => ninja.runSpeed < game.RunSpeed, 6);
		WaitUntil(() => Line("Results") != null, 6);
		Assert.DoesNotContain("NO_BARRELS", string.Join(" ", StandIn.Log));
		Click("Close");
		StartRace(8, 1);
		// With only speedups the runner goes faster than the base speed and shows its tag.
		WaitUntil(() => ninja.runSpeed > game.RunSpeed && ninja.Tag.activeSelf, 6);
		Assert.Contains("\"" + game.RunSpeed + "\"", Line("Game"));
	}

	[Fact]
	public void ResultsWindowLeadsToTheMenuTheRatingOrANewRace()
	{
		Engine.Run(1.1f);
		StartRace(1);
		WaitUntil(() => Line("Results") != null, 3);
		Click("Rating");
		Assert.True(Logged("play games leaderboard: YOUR_LEADERBOARD_ID 3"));
		Click("Repeat");
		// Repeat clears the results and starts another race at once.
		Assert.Null(Line("Results"));
		// Two races, the first and the repeat, have cost two of the five lives.
		Assert.Equal(3, gc.player.energy.Value);
		WaitUntil(() => Line("Results") != null, 3);
		// Clearing the log here makes the ad check below apply to Close alone.
		StandIn.Log.Clear();
		Click("Close");
		Assert.Null(Line("Game"));
		Assert.DoesNotContain("[FastMatch", Line("Menu"));
		Assert.True(Logged("ad: interstitial shown"));
	}

	[Fact]
	public void PauseWindowReturnsToTheRaceOrQuitsIt()
	{
		StartRace(2);
		Click("Pause");
		Assert.Contains("[Close: Close]  [Quit: Quit]", Line("PauseWindow"));
		Click("Close");
		Assert.Null(Line("PauseWindow"));
		Click("Pause");
		// Tapping the popup layer closes the pause window, just as Close does.
		Click("PopupLayer");
		Assert.Null(Line("PauseWindow"));
		Click("Pause");
		Click("Quit");
		Assert.Null(Line("Game"));
		Assert.NotNull(Line("Menu"));
		// Running past the two-second race length shows that quitting stopped the race for good,
		// since no results appear.
		Engine.Run(2.5f);
		Assert.Null(Line("Results"));
	}

	[Fact]
	public void AchievementsShowWhatWasReported()
	{
		Engine.Run(1.1f);
		StartRace(1);
		WaitUntil(() => Line("Results") != null, 3);
		Click("Menu");
		Click("Achievements");
		Assert.True(Logged("play games achievements: YOUR_ACHIEVEMENT_ID_FIRST_PLACE 100%"));
	}

	[Fact]
	public void SoundToggleFlipsTheSettingTheIconAndTheJumpSoundAndIsSaved()
	{
		StartRace(5);
		Engine.Run(0.5f);
		Click("Jump");
		Assert.True(Logged("sound: jump"));
		Click("Pause");
		Click("Quit");
		Click("Sound");
		Assert.Contains("[Sound, sound off]", Screen);
		StandIn.Log.Clear();
		StartRace(5);
		Engine.Run(0.5f);
		Click("Jump");
		Assert.Contains("^", Line("Lane 1"));
		Assert.False(Logged("sound: jump"));
		// The quit broadcast saves the setting, and the rebuild reads it back.
		Engine.Broadcast("OnApplicationQuit");
		Restart();
		Assert.Contains("[Sound, sound off]", Screen);
	}

	[Fact]
	public void EnergyIsSpentNotifiedRefilledAndRecharged()
	{
		Engine.Run(1.1f);
		Assert.Equal("Lives: " + string.Join("  ", Enumerable.Repeat("(heart)", 5)), Line("Lives"));
		StartRace(5);
		Click("Pause");
		Click("Quit");
		// One race spends one life, shown as a crossed heart.
		Assert.Equal("Lives: (crossed heart)  " + string.Join("  ", Enumerable.Repeat("(heart)", 4)), Line("Lives"));
		gc.player.energy.Value = 0;
		// Going to the background with no lives left schedules notification 10, and returning
		// cancels it.
		Engine.Broadcast("OnApplicationPause", true);
		Assert.True(Logged("notification 10 in"));
		Engine.Broadcast("OnApplicationPause", false);
		Assert.True(Logged("notification 10 cancelled"));
		Assert.Equal(5, gc.player.energy.Value);

		gc.player.energy.Value = 0;
		// Recharge is set two seconds ahead; the timer shows 00:00 or 00:01 after 1.2 s, then
		// exactly one life is added and the timer text stops changing.
		gc.player.persistent.energyRechargeTime = DateTime.Now.AddSeconds(2);
		Engine.Broadcast("OnApplicationPause", false);
		Engine.Broadcast("OnApplicationPause", false);
		Engine.Run(1.2f);
		Assert.Matches("Lives: \"00:0[01]\"", Line("Lives"));
		WaitUntil(() => gc.player.energy.Value == 1, 2);
		var timerText = gc.scene.livesPanel.timerText.text;
		Engine.Run(1.2f);
		Assert.Equal(1, gc.player.energy.Value);
		Assert.Equal(timerText, gc.scene.livesPanel.timerText.text);
	}

	[Fact]
	public void SaveIsWrittenAndLoadedAndADamagedOneStartsFresh()
	{
		gc.player.totalDistance = 1234;
		// Pausing the app writes the save, which the rebuild then loads.
		Engine.Broadcast("OnApplicationPause", true);
		Restart();
		Assert.Equal(1234, gc.player.totalDistance);

		File.WriteAllText(Path.Combine(dataPath, "player.dat"), "damaged");
		var console = new StringWriter();
		var stdout = Console.Out;
		// The error is written to the console only while logging is on; the finally block restores
		// both the setting and the console for later tests.
		Console.SetOut(console);
		DordevelSettings.Logging = true;
		try
		{
			Restart();
		}
		finally
		{
			DordevelSettings.Logging = false;
			Console.SetOut(stdout);
		}
		Assert.Contains("player deserialization error", console.ToString());
		// A save that cannot be read starts a fresh player with zero distance.
		Assert.Equal(0, gc.player.totalDistance);
	}

	[Fact]
	public void ShareSendsTheShareTextThroughTheDevice()
	{
		StartRace(1);
		WaitUntil(() => Line("Results") != null, 3);
		Click("Share");
		Assert.True(Logged("device: com.unity3d.player.UnityPlayer.currentActivity startActivity(android.content.Intent setAction(android.content.Intent.ACTION_SEND) setType(text/plain) putExtra(android.content.Intent.EXTRA_TEXT, I'm racing on three lanes! Can you catch me?))"));
	}

	[Fact]
	public void BalancePanelAndTheTestCallsWork()
	{
		StartRace(5);
		Click("Balance");
		Assert.Contains("[FakeOnline]  [TestPutBarrel]  [HideBarrels]  [CancelNotifications]", Line("Game"));
		// This calls GameScene.Click directly, so no frame runs and no null is asserted.
		GameScene.Click("TestPutBarrel");
		Assert.Contains(game.Backgrounds[1].GetComponentsInChildren<Barrel>(), b => b.gameObject.layer == 11);
		Click("HideBarrels");
		// HideBarrels empties every background.
		Assert.All(game.Backgrounds, b => Assert.Equal(0, b.childCount));
		Click("CancelNotifications");
		Assert.True(Logged("notification 0 cancelled"));

		game.ResetGame();
		// FakeOnline after a reset starts a race with a single runner within a second.
		game.FakeOnline();
		Assert.Single(game.Ninjas);
		WaitUntil(() => game.run, 1);
	}

	[Fact]
	public void SetSpeedRejectsSpeedsOutsideItsBounds()
	{
		StartRace(10);
		WaitUntil(() => game.run, 1);
		var ninja = game.playerControlledNinja;
		// A speed above MaxSpeed is ignored, leaving the base speed in place.
		game.SetSpeed(game.MaxSpeed + 1);
		Assert.Equal(game.RunSpeed, ninja.runSpeed);
		game.SetSpeed(game.MinSpeed);
		Assert.Equal(game.MinSpeed, ninja.runSpeed);
		// SpeedDown at MinSpeed does not go any lower.
		game.SpeedDown();
		Assert.Equal(game.MinSpeed, ninja.runSpeed);
	}

	[Fact]
	public void ResultsRankTheRunnersByDistance()
	{
		Engine.Run(1.1f);
		StartRace(1);
		// Giving the Green runner a huge distance pushes the player into second place.
		game.Ninjas["ninja_1"].currentPosition = 100000;
		WaitUntil(() => Line("Results") != null, 3);
		Assert.Matches("Results: \"You lose\"  \"1. Green 100000\"  \"2. Black \\d+\"  \"3. Red 0\"", Screen);
		Assert.True(Logged("YOUR_ACHIEVEMENT_ID_SECOND_PLACE"));
	}

	[Fact]
	public void PublishResultReportsTheAchievementsThatTheResultEarns()
	{
		Engine.Run(1.1f);
		for (int i = 0; i < 5; i++)
			gc.PublishResult(1, 600, 30, 0);
		foreach (var id in new[] { "FIRST_PLACE", "DISTANCE_600", "DISTANCE_450", "SPEED_30", "SPEED_20", "NO_BARRELS", "FIRST_STREAK_5" })
			Assert.True(Logged("YOUR_ACHIEVEMENT_ID_" + id));
		Assert.False(Logged("TOTAL_DISTANCE"));
		gc.PublishResult(3, 7400, 0, 20);
		// The total is 5 × 600 + 7400 = 10400, which passes 10253 but not 42195.
		Assert.Equal(10400, gc.player.totalDistance);
		foreach (var id in new[] { "THIRD_PLACE", "TOTAL_DISTANCE_10253", "BARRELS_20" })
			Assert.True(Logged("YOUR_ACHIEVEMENT_ID_" + id));
		// Only one third place was reported, so there is no third-place streak.
		Assert.False(Logged("THIRD_STREAK_5"));
		Assert.False(Logged("TOTAL_DISTANCE_42195"));
		// The leaderboard value here is 16, against 3 after a single offline win.
		Assert.True(Logged("play games: reported YOUR_LEADERBOARD_ID 16"));
	}

	[Fact]
	public void GenMapMakesGapsWithinTheStepsAndSpeedupsByProbability()
	{
		Assert.All(RaceManager.GenMap(500, 2, 8, 0), b => Assert.InRange(b, 2, 8));
		// Speedup gaps are the step plus 128: steps 2 to 8 become 130 to 136.
		Assert.All(RaceManager.GenMap(500, 2, 8, 1), b => Assert.InRange(b, 130, 136));
		var mixed = RaceManager.GenMap(1000, 2, 8, 0.5f);
		Assert.Contains(mixed, b => b == 2);
		Assert.Contains(mixed, b => b == 136);
		// At probability 0.5, between 350 and 650 of the 1000 gaps must be speedups.
		Assert.InRange(mixed.Count(b => b > 128), 350, 650);
	}
}
