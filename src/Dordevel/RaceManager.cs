using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;

namespace Dordevel
{
	/// <summary>
	/// Makes race maps and names the runners. Online, it makes and joins Play Games real-time rooms and
	/// carries a race between the copies: the first participant by id is the host, which makes the map,
	/// times the start and the end, and sends the results.
	/// </summary>
	public class RaceManager : MonoBehaviour, RealTimeMultiplayerListener
	{
		public static RaceManager Instance;

		/// <summary>
		/// The room's participants in the order every copy shares; empty while no room is connected.
		/// </summary>
		private List<Participant> participants = new List<Participant>();

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Each byte is a gap of minStep to maxStep, plus 128 with probability speedupProb for a speedup.
		/// </summary>
		public static byte[] GenMap(int length, byte minStep, byte maxStep, float speedupProb)
		{
			var map = new byte[length];
			for (int i = 0; i < length; i++)
			{
				map[i] = (byte)UnityEngine.Random.Range(minStep, maxStep + 1);
				if (UnityEngine.Random.value < speedupProb)
					map[i] += 128;
			}
			return map;
		}

		public static void CreateQuickGame()
		{
			PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 0, Instance);
		}

		public static void CreateWithInvitationScreen(int friends)
		{
			PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen((uint)friends, (uint)friends, 0, Instance);
		}

		public static void AcceptFromInbox()
		{
			PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(Instance);
		}

		public static void OnInvitationReceived(Invitation invitation, bool shouldAutoAccept)
		{
			GameController.instance.scene.menu.RoomStatus.text = LocalizedText.LocalString("invitation") + " " + invitation.Inviter.DisplayName;
		}

		public void OnRoomSetupProgress(float percent)
		{
			var menu = GameController.instance.scene.menu;
			menu.RoomProgressBar.fillAmount = percent / 100f;
			menu.RoomStatus.text = LocalizedText.LocalString("connecting") + " " + Mathf.RoundToInt(percent) + "%";
		}

		public void OnRoomConnected(bool success)
		{
			var realTime = PlayGamesPlatform.Instance.RealTime;
			participants = realTime.GetConnectedParticipants();
			string self = realTime.GetSelf().ParticipantId;
			var game = GameController.instance.scene.game;

			GameController.instance.isOnlineGame = true;
			GameController.instance.scene.ShowScreen(Screens.game);
			game.ResetGame();
			for (int i = 0; i < participants.Count; i++)
				game.InitNinja(participants[i].ParticipantId, (NinjasColors)i, participants[i].ParticipantId == self);

			if (participants[0].ParticipantId == self)
			{
				byte[] map = GenMap(1000, (byte)game.minBarrelStep, (byte)game.maxBarrelStep, game.speedupProb);
				game.SetMap(map);
				Send(Plain(MessageType.map, map), true, null);
				game.WaitForOtherPlayersToStart();
			}
		}

		public void OnLeftRoom()
		{
			participants = new List<Participant>();
		}

		public void OnParticipantLeft(Participant participant)
		{
			GameController.instance.scene.game.startText.text = participant.DisplayName + " " + LocalizedText.LocalString("left");
		}

		public void OnPeersConnected(string[] participantIds)
		{
		}

		public void OnPeersDisconnected(string[] participantIds)
		{
		}

		public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
		{
			var game = GameController.instance.scene.game;
			var type = (MessageType)BitConverter.ToInt32(data, 0);
			if (type == MessageType.map)
			{
				game.SetMap(data.Skip(4).ToArray());
				return;
			}
			if (type == MessageType.results)
			{
				// Places as the host sent them: participant index and distance, two or three as the room has.
				var ids = new string[participants.Count];
				var distances = new int[participants.Count];
				for (int i = 0; i < participants.Count; i++)
				{
					ids[i] = participants[BitConverter.ToInt32(data, 4 + 8 * i)].ParticipantId;
					distances[i] = BitConverter.ToInt32(data, 8 + 8 * i);
				}
				game.ShowResults(ids, distances);
				return;
			}

			var message = new Message(data);
			switch (message.type)
			{
				case MessageType.speed:
					game.SetPlayerSpeed(senderId, message.value);
					break;
				case MessageType.jump:
					game.NetworkJump(senderId);
					break;
				case MessageType.distance:
					game.SetNinjaPosition(senderId, message.value, message.messageNum);
					break;
				case MessageType.ping:
					// A ping comes back with the same value; the answer tells the host its round trip.
					if (message.status)
						game.SetPlayerPing(senderId, message.value);
					else
					{
						message.status = true;
						Send(message.bytes, true, senderId);
					}
					break;
				case MessageType.start:
					game.StartOnlineGameAfter(message.value);
					break;
				case MessageType.time:
					game.SetTime(message.value);
					break;
				case MessageType.end:
					game.EndRun();
					break;
			}
		}

		public int GetPlayerIndex(string participantId)
		{
			return participants.FindIndex(p => p.ParticipantId == participantId);
		}

		/// <summary>
		/// The participant's display name in a room; offline, the name of the runner's object.
		/// </summary>
		public string GetPlayerName(string participantId)
		{
			var participant = participants.Find(p => p.ParticipantId == participantId);
			return participant != null ? participant.DisplayName : GameController.instance.scene.game.Ninjas[participantId].name;
		}

		public void SendSpeed(float speed)
		{
			Send(new Message(MessageType.speed) { value = speed }.bytes, true, null);
		}

		public void SendJump()
		{
			Send(new Message(MessageType.jump).bytes, true, null);
		}

		public void SendDistance(float distance, int messageNum)
		{
			Send(new Message(MessageType.distance) { value = distance, messageNum = messageNum }.bytes, false, null);
		}

		public void SendPing(string participantId)
		{
			Send(new Message(MessageType.ping) { value = Time.realtimeSinceStartup * 1000f }.bytes, true, participantId);
		}

		public void SendStart(float milliseconds, string participantId)
		{
			Send(new Message(MessageType.start) { value = milliseconds }.bytes, true, participantId);
		}

		public void SendTime(float seconds)
		{
			Send(new Message(MessageType.time) { value = seconds }.bytes, false, null);
		}

		public void SendEnd()
		{
			Send(new Message(MessageType.end).bytes, true, null);
		}

		public void SendResults(int index1, int distance1, int index2, int distance2, int index3, int distance3)
		{
			var places = new[] { index1, distance1, index2, distance2, index3, distance3 };
			Send(Plain(MessageType.results, places.SelectMany(BitConverter.GetBytes).ToArray()), true, null);
		}

		private static byte[] Plain(MessageType type, byte[] body)
		{
			return BitConverter.GetBytes((int)type).Concat(body).ToArray();
		}

		/// <summary>
		/// Sends nothing while no room is connected; a null participant sends to all the others.
		/// </summary>
		private void Send(byte[] data, bool reliable, string participantId)
		{
			if (participants.Count == 0)
				return;
			if (participantId == null)
				PlayGamesPlatform.Instance.RealTime.SendMessageToAll(reliable, data);
			else
				PlayGamesPlatform.Instance.RealTime.SendMessage(reliable, participantId, data);
		}
	}
}
