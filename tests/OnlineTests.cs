/*
 * Races this test's game against copies of the start that run as separate processes on the same
 * random room port. Each copy is fed a script of wait, click and quit lines on its standard input,
 * and its output is collected for later checks. This game is driven frame by frame through the
 * base class helpers, while the copies run on their own clocks. Most checks therefore wait on a
 * condition with a time limit instead of at fixed points. The last two tests need no network: one
 * places a map as a guest would, and one round-trips a message through its bytes.
 */
using System.Linq;
using Dordevel;
using UnityEngine;
using Xunit;

/// <summary>
/// Online races: this test's game, signed in first and so the host, against copies of the start in
/// their own processes; then the message forms that the races rest on.
/// </summary>
public class OnlineTests : GameTest
{
	[Fact]
	public void FastMatchRacesTwoCopiesToTheSameResults()
	{
		// Lets sign-in finish first, so this game is signed in before Bob's copy is started.
		Engine.Run(1.2f);
		// Bob joins the fast match, jumps once his race is under way and stays long enough to see
		// the results before quitting; disposing the copy kills its process.
		using var bob = new Copy("Bob", port, "wait 1.5", "click Online", "click FastMatch", "wait 3", "click Jump", "wait 67", "quit");
		Click("Online");
		Click("FastMatch");
		WaitUntil(() => Line("Menu").Contains("\"Connecting 50%\""), 2);
		WaitUntil(() => game.run, 15);
		Assert.Equal(2, game.Ninjas.Count);
		var remote = game.Ninjas.Values.Single(n => n != game.playerControlledNinja);
		var animator = remote.ninjaBody.GetComponent<Animator>();
		// Waits until Bob's scripted jump has reached this game's animator for his runner and his
		// networked position has moved past zero.
		WaitUntil(() => animator.parameters.ContainsKey("jump") && remote.m_NetworkPosition > 0, 15);
		Click("Jump");
		// A change in Bob's speed shows that speed changes also cross the network.
		WaitUntil(() => remote.runSpeed != game.RunSpeed, 50);
		WaitUntil(() => Line("Results") != null, 60);
		// Results items are separated by two spaces, each quoted as "N. Name distance", so this
		// keeps only the first and second places.
		var places = Line("Results").Split("  ").Where(item => item.StartsWith("\"1.") || item.StartsWith("\"2.")).ToArray();
		// Sorting the names checks that both runners placed, whoever won.
		Assert.Equal(new[] { "Alice", "Bob" }, places.Select(p => p.Split(' ')[1]).OrderBy(n => n));
		Assert.DoesNotContain("\"3.", Line("Results"));
		WaitUntil(() => bob.Output.Contains("Results:"), 15);
		// Bob's copy must show the same places, headed by "You win!" only when he came first.
		Assert.Contains("Results: \"You " + (places[0].Contains("Bob") ? "win!" : "lose") + "\"  " + string.Join("  ", places), bob.Output);
		Assert.Matches("Game: .*\"00:5\\d\"", bob.Output);
		// Each side reports the achievement for its own place.
		Assert.Contains("reported YOUR_ACHIEVEMENT_ID_" + (places[0].Contains("Bob") ? "FIRST" : "SECOND") + "_PLACE", bob.Output);
		Assert.True(Logged("reported YOUR_ACHIEVEMENT_ID_" + (places[0].Contains("Alice") ? "FIRST" : "SECOND") + "_PLACE"));
	}

	[Fact]
	public void InvitationsBringOneOrTwoFriendsIntoTheRace()
	{
		Engine.Run(1.2f);
		// Bob accepts the invite, quits that race after three seconds, then views invites again so
		// that he can join the second race.
		using var bob = new Copy("Bob", port, "wait 5", "click Online", "click ViewInvites", "wait 3", "click Pause", "click Quit",
			"wait 8", "click ViewInvites", "wait 70", "quit");
		Engine.Run(3.5f);
		Click("Online");
		Click("InviteFriends");
		Click("Invite1");
		WaitUntil(() => game.run, 10);
		Assert.Equal(2, game.Ninjas.Count);
		Assert.Contains("\"Invitation from Alice\"", bob.Output);
		// Bob's quitting is announced to the host on the start text.
		WaitUntil(() => game.startText.text == "Bob left the race", 10);
		Click("Pause");
		Click("Quit");

		using var carol = new Copy("Carol", port, "wait 4", "click Online", "click ViewInvites", "wait 70", "quit");
		Engine.Run(2.5f);
		Click("Online");
		Click("InviteFriends");
		// Invite2 asks two friends, so the second race holds three runners.
		Click("Invite2");
		WaitUntil(() => game.run, 15);
		Assert.Equal(3, game.Ninjas.Count);
		WaitUntil(() => Line("Results") != null, 65);
		Assert.Matches("Results: .*\"1\\. \\w+ \\d+\"  \"2\\. \\w+ \\d+\"  \"3\\. \\w+ \\d+\"", Line("Results"));
		WaitUntil(() => carol.Output.Contains("Results:"), 15);
		// The host's first-place item must also appear in Carol's output, so the copies agree on
		// the results.
		Assert.Contains(Line("Results").Split("  ")[1], carol.Output);
	}

	[Fact]
	public void QuittingAnOnlineRaceLeavesTheRoomAndTellsTheOther()
	{
		Engine.Run(1.2f);
		using var bob = new Copy("Bob", port, "wait 1.5", "click Online", "click FastMatch", "wait 5", "click Pause", "click Quit", "wait 1", "quit");
		Click("Online");
		Click("FastMatch");
		WaitUntil(() => game.run, 15);
		WaitUntil(() => game.startText.text == "Bob left the race", 15);
		// In Bob's output the defeat analytics entry comes directly before the menu, which shows
		// his quit returned him there.
		Assert.Contains("analytics: DefeatButton" + System.Environment.NewLine + "Menu:", bob.Output);
	}

	[Fact]
	public void AGuestCountsDownTheStartDelayThatTheHostSends()
	{
		using var bob = new Copy("Bob", port, "wait 1.5", "click Online", "click FastMatch", "wait 8", "quit");
		// Bob signs in first and hosts; this game is then rebuilt so that it joins his match as a
		// guest.
		WaitUntil(() => bob.Output.Contains("[Online: Online]"), 15);
		Engine.Reset();
		Restart();
		Engine.Run(1.2f);
		Click("Online");
		Click("FastMatch");
		// A step of zero runs one frame at a time, so the moment the countdown text changes is
		// caught exactly.
		WaitUntil(() => game.startText.text == "3", 15, 0);
		var shown = Time.time;
		WaitUntil(() => game.startText.text == "", 1, 0);
		// The host's delay must keep "3" on screen for longer than 0.09 s of game time.
		Assert.True(Time.time - shown > 0.09f);
	}

	[Fact]
	public void AGuestPlacesTheHostsMapFromItsStartToItsEnd()
	{
		// A short race that is then quit leaves the backgrounds built, ready for a map to be
		// placed on them.
		StartRace(5);
		Engine.Run(3f);
		Click("Pause");
		Click("Quit");
		game.ResetGame();
		game.InitNinja("p2", NinjasColors.Black, true);
		game.SetMap(new byte[] { 1, 2, 3 });
		// The three map bytes give three barrels at fixed positions in the second background.
		Assert.Equal(new[] { -8f, -4f, 2f }, game.Backgrounds[1].GetComponentsInChildren<Barrel>().Select(b => b.transform.localPosition.x).OrderBy(x => x));
	}

	[Fact]
	public void MessageBytesKeepEveryField()
	{
		var sent = new Message(MessageType.distance) { status = true, value = 12.5f, messageNum = 42 };
		var received = new Message(sent.bytes);
		Assert.Equal((sent.type, sent.status, sent.value, sent.messageNum), (received.type, received.status, received.value, received.messageNum));
	}
}
