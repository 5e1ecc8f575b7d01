// Stand-in for Play Games' real-time rooms (a game service, not rebuilt): copies of the game on this
// machine meet on the loopback port that the setting ROOM_PORT names; the first copy that needs the
// server serves it inside itself. Lines of tab-separated words; message bodies in base64.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer
{
	/// <summary>One copy's side: sends what RaceManager asks, and calls its listener on the frame loop's thread.</summary>
	internal sealed class RoomClient : IRealTimeMultiplayerClient
	{
		private readonly StreamWriter writer;
		private readonly Participant self;
		private readonly InvitationReceivedDelegate invitationDelegate;
		private RealTimeMultiplayerListener listener;
		private List<Participant> participants = new List<Participant>();

		public RoomClient(string name, InvitationReceivedDelegate invitationDelegate)
		{
			this.invitationDelegate = invitationDelegate;
			var stream = RoomServer.Connect().GetStream();
			var reader = new StreamReader(stream);
			writer = new StreamWriter(stream) { AutoFlush = true };
			Write("hello", name);
			self = new Participant { ParticipantId = reader.ReadLine(), DisplayName = name };
			var context = Engine.Context;
			new Thread(() =>
			{
				try
				{
					for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
						context.Post(words => Handle((string[])words), line.Split('\t'));
				}
				catch (IOException)
				{
				}
			}) { IsBackground = true }.Start();
		}

		private void Write(params object[] words)
		{
			lock (writer)
				writer.WriteLine(string.Join("\t", words));
		}

		private void Handle(string[] words)
		{
			switch (words[0])
			{
				case "invitation":
					invitationDelegate?.Invoke(new Invitation { InvitationId = words[1], Inviter = new Participant { ParticipantId = words[2], DisplayName = words[3] } }, false);
					break;
				case "noinvitation":
					StandIn.Print("play games: no invitation waiting");
					break;
				case "progress":
					listener?.OnRoomSetupProgress(float.Parse(words[1]));
					break;
				case "connected":
					participants = Enumerable.Range(0, words.Length / 2)
						.Select(i => new Participant { ParticipantId = words[1 + 2 * i], DisplayName = words[2 + 2 * i] })
						.OrderBy(p => p.ParticipantId, StringComparer.Ordinal).ToList();
					listener?.OnPeersConnected(participants.Select(p => p.ParticipantId).Where(id => id != self.ParticipantId).ToArray());
					// Here a room is only ever reported connected with true; Play Games also calls
					// OnRoomConnected(false) when room setup fails.
					listener?.OnRoomConnected(true);
					break;
				case "message":
					if (participants.Count > 0)
						listener?.OnRealTimeMessageReceived(words[1] == "reliable", words[2], Convert.FromBase64String(words[3]));
					break;
				case "left":
					var participant = participants.FirstOrDefault(p => p.ParticipantId == words[1]);
					listener?.OnPeersDisconnected(new[] { words[1] });
					if (participant != null)
						listener?.OnParticipantLeft(participant);
					break;
				case "leftroom":
					listener?.OnLeftRoom();
					listener = null;
					break;
			}
		}

		private void Join(RealTimeMultiplayerListener roomListener, params object[] request)
		{
			listener = roomListener;
			participants = new List<Participant>();
			Write(request);
		}

		public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener roomListener) =>
			Join(roomListener, "quick", maxOpponents + 1);

		// No screen to choose friends on: every other signed-in copy is invited.
		public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener roomListener) =>
			Join(roomListener, "invite", maxOpponents + 1);

		/// <summary>
		/// There is no inbox screen: the server joins the oldest waiting invitation room or answers
		/// noinvitation, where Play Games shows its inbox for the player to choose from.
		/// </summary>
		public void AcceptFromInbox(RealTimeMultiplayerListener roomListener) => Join(roomListener, "inbox");

		public void SendMessageToAll(bool reliable, byte[] data) => SendMessage(reliable, "*", data);

		public void SendMessage(bool reliable, string participantId, byte[] data)
		{
			if (participants.Count > 0)
				Write("send", reliable ? "reliable" : "unreliable", participantId, Convert.ToBase64String(data));
		}

		public List<Participant> GetConnectedParticipants() => participants.ToList();
		public Participant GetSelf() => self;

		public void LeaveRoom()
		{
			participants = new List<Participant>();
			if (listener != null)
				Write("leave");
		}
	}

	/// <summary>The rooms: quick games matched by size, invitation rooms, and the messages between their members.</summary>
	internal sealed class RoomServer
	{
		private sealed class Member
		{
			public string Id, Name;
			public StreamWriter Writer;
			public Room Room;
		}

		private sealed class Room
		{
			public string Id;
			public int Capacity;
			public bool Quick, Connected;
			public readonly List<Member> Members = new List<Member>();
			public readonly List<Member> Invited = new List<Member>();
		}

		private readonly List<Member> members = new List<Member>();
		private readonly List<Room> rooms = new List<Room>();
		private int lastId;

		/// <summary>Connects to the server on ROOM_PORT, serving it here first when no copy does.</summary>
		public static TcpClient Connect()
		{
			var port = int.Parse(Environment.GetEnvironmentVariable("ROOM_PORT") ?? "47123");
			for (var attempt = 0; ; attempt++)
			{
				try
				{
					var client = new TcpClient { NoDelay = true };
					client.Connect(IPAddress.Loopback, port);
					return client;
				}
				catch (SocketException) when (attempt < 5)
				{
					try
					{
						var listener = new TcpListener(IPAddress.Loopback, port);
						listener.Start();
						new Thread(() => new RoomServer().Serve(listener)) { IsBackground = true }.Start();
					}
					catch (SocketException)
					{
						Thread.Sleep(100);
					}
				}
			}
		}

		private void Serve(TcpListener listener)
		{
			while (true)
			{
				var client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => Talk(client)) { IsBackground = true }.Start();
			}
		}

		private void Talk(TcpClient client)
		{
			var stream = client.GetStream();
			var reader = new StreamReader(stream);
			var member = new Member { Writer = new StreamWriter(stream) { AutoFlush = true } };
			try
			{
				for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
					lock (members)
						Handle(member, line.Split('\t'));
			}
			catch (IOException)
			{
			}
			lock (members)
			{
				Leave(member);
				members.Remove(member);
			}
		}

		private void Handle(Member member, string[] words)
		{
			switch (words[0])
			{
				case "hello":
					member.Id = "p" + ++lastId;
					member.Name = words[1];
					members.Add(member);
					Write(member, member.Id);
					break;
				case "quick":
					var capacity = int.Parse(words[1]);
					Join(rooms.FirstOrDefault(r => r.Quick && !r.Connected && r.Capacity == capacity) ?? NewRoom(capacity, true), member);
					break;
				case "invite":
					var room = NewRoom(int.Parse(words[1]), false);
					Join(room, member);
					room.Invited.AddRange(members.Where(m => m != member));
					foreach (var invited in room.Invited)
						Write(invited, "invitation", room.Id, member.Id, member.Name);
					break;
				case "inbox":
					var oldest = rooms.FirstOrDefault(r => !r.Connected && r.Invited.Contains(member));
					if (oldest == null)
						Write(member, "noinvitation");
					else
						Join(oldest, member);
					break;
				case "send":
					if (member.Room != null && member.Room.Connected)
						foreach (var to in member.Room.Members.Where(m => m != member && (words[2] == "*" || m.Id == words[2])))
							Write(to, "message", words[1], member.Id, words[3]);
					break;
				case "leave":
					Leave(member);
					break;
			}
		}

		private Room NewRoom(int capacity, bool quick)
		{
			var room = new Room { Id = "r" + ++lastId, Capacity = capacity, Quick = quick };
			rooms.Add(room);
			return room;
		}

		private void Join(Room room, Member member)
		{
			Leave(member);
			room.Invited.Remove(member);
			room.Members.Add(member);
			member.Room = room;
			foreach (var m in room.Members)
				Write(m, "progress", 100 * room.Members.Count / room.Capacity);
			if (room.Members.Count < room.Capacity)
				return;
			room.Connected = true;
			foreach (var m in room.Members)
				Write(m, new[] { "connected" }.Concat(room.Members.SelectMany(p => new[] { p.Id, p.Name })).ToArray());
		}

		private void Leave(Member member)
		{
			var room = member.Room;
			if (room == null)
				return;
			room.Members.Remove(member);
			member.Room = null;
			if (room.Members.Count == 0)
				rooms.Remove(room);
			Write(member, "leftroom");
			foreach (var m in room.Members)
				Write(m, "left", member.Id);
		}

		private static void Write(Member member, params object[] words)
		{
			try
			{
				member.Writer.WriteLine(string.Join("\t", words));
			}
			catch (IOException)
			{
			}
		}
	}
}
