// Stand-in for Google Play Games (sign-in and game services, not rebuilt): a local player whose name
// is the setting PLAYER_NAME, scores and achievements kept for this session, and real-time rooms that
// copies of the game on this machine share through RoomServer.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesClientConfiguration configuration;
		private readonly List<string> achievements = new List<string>();
		private readonly List<string> scores = new List<string>();

		public static PlayGamesPlatform Instance { get; private set; }
		public static bool DebugLogEnabled { get; set; }
		public IRealTimeMultiplayerClient RealTime { get; private set; }

		public static PlayGamesPlatform Activate()
		{
			Instance = new PlayGamesPlatform();
			Social.Active = Instance;
			return Instance;
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config) => configuration = config;

		/// <summary>Signs in the local player and joins the rooms' server.</summary>
		public void Authenticate(Action<bool> callback)
		{
			if (RealTime == null)
			{
				var name = Environment.GetEnvironmentVariable("PLAYER_NAME");
				RealTime = new RoomClient(string.IsNullOrEmpty(name) ? Environment.UserName : name, configuration?.invitationDelegate);
			}
			// Sign-in here always succeeds and shows no screen; in Play Games the callback can get
			// false when sign-in fails.
			callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback) => Report(scores, board + " " + score, callback);
		public void ReportProgress(string achievement, double progress, Action<bool> callback) => Report(achievements, achievement + " " + progress + "%", callback);

		private void Report(List<string> list, string entry, Action<bool> callback)
		{
			if (RealTime != null)
			{
				list.Add(entry);
				StandIn.Print("play games: reported " + entry);
			}
			callback(RealTime != null);
		}

		/// <summary>
		/// Achievements and the leaderboard are printed as text, where Play Games opens its own
		/// screens.
		/// </summary>
		public void ShowAchievementsUI() => StandIn.Print("play games achievements: " + string.Join(", ", achievements.Distinct()));
		public void ShowLeaderboardUI() => StandIn.Print("play games leaderboard: " + string.Join(", ", scores));
	}
}

namespace GooglePlayGames.BasicApi
{
	public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

	public class PlayGamesClientConfiguration
	{
		internal InvitationReceivedDelegate invitationDelegate;

		public class Builder
		{
			private readonly PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();

			public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate)
			{
				configuration.invitationDelegate = invitationDelegate;
				return this;
			}

			public PlayGamesClientConfiguration Build() => configuration;
		}
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Participant
	{
		public string ParticipantId { get; internal set; }
		public string DisplayName { get; internal set; }
	}

	public class Invitation
	{
		public string InvitationId { get; internal set; }
		public Participant Inviter { get; internal set; }
	}

	public interface RealTimeMultiplayerListener
	{
		void OnRoomSetupProgress(float percent);
		void OnRoomConnected(bool success);
		void OnLeftRoom();
		void OnParticipantLeft(Participant participant);
		void OnPeersConnected(string[] participantIds);
		void OnPeersDisconnected(string[] participantIds);
		void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
	}

	public interface IRealTimeMultiplayerClient
	{
		void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
		void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
		void AcceptFromInbox(RealTimeMultiplayerListener listener);
		void SendMessageToAll(bool reliable, byte[] data);
		void SendMessage(bool reliable, string participantId, byte[] data);
		List<Participant> GetConnectedParticipants();
		Participant GetSelf();
		void LeaveRoom();
	}
}
