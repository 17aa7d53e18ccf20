using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;

// The online session under NetworkMatchSession: its status and the peer's state, the packets'
// header, the room this copy hosts and the rooms the game's server lists, joining one, chat, and
// what is posted to the server (the room, the match's score, the result, the chat log).
// Two copies link through NetSocket/NetSender (UDP on 127.0.0.1); the server's answers are lines of
// Key=Value&Key=Value fields (see stubs/GameServer).
internal class MatchState2
{
	// The session's status. Off is 0 and below; Playing is 6 (the code tests (EStatus)6).
	internal enum EStatus
	{
		Disabled = -1,
		Offline = 0,

		// A room is open on the server and waits for a client.
		Hosting = 1,

		// A client asks the host for a link.
		Listening = 2,

		// The link is up, or this side's Connect (its players) has arrived.
		Connected = 3,

		// This side's Connect is on its way.
		Connecting = 4,

		// Both sides have each other's players: the match can start.
		Joined = 5,

		// An online match is on.
		Playing = 6,

		// Between two matches of a session (the result is in; a rematch may follow).
		Lobby = 7,

		// The peer left during the match, which ends here.
		Disconnected = 8,

		// Other names the callers give to the online match.
		Online = 6,
		Prediction = 6,
		Error = 6,
		ima = 6,
		l = 6,
		bja = 6,
		eno = 6,
		id = 6,
		acz = 6,
		G = 6,
		imc = 6,
		B = 6,
		iik = 8
	}

	// The peer's state as it reports it (one byte of a State packet); the callers also name the
	// type c. Values 7..11 as NetworkMatchSession.PeerState numbers them.
	internal enum PeerState
	{
		Loading = 1,
		Starting,
		Resuming,
		Ending,
		Menu,
		Stats,
		Ready,
		Pause,
		Quit,
		Play,
		Rematch,
		Replay,
		Restart,
		Cancel,
		GiveUp,
		TrialOver,
		Left,
		Paused = 8,
		Playing = 10
	}

	// Packet kinds: the top 3 bits of the header (d). Ping is 0, so an empty input slot is a Ping.
	internal enum b
	{
		Ping = 0,
		Connect = 1,
		State = 2,
		Chat = 3,
		Resend = 5,
		Input = 6,
		Synchro = 7
	}

	internal enum ServerKind
	{
		None,
		Http
	}

	internal delegate void r(bool success, object data, object state);

	// A packet's header: kind << 13 | number (13 bits: a frame, a ping's hop, a chat message).
	internal struct d
	{
		internal d(ushort value)
		{
			this.m_Value = value;
		}

		internal d(MatchState2.b kind, int number)
		{
			this.m_Value = (ushort)((int)kind << 13 | (number & 8191));
		}

		private ushort m_Value;

		internal MatchState2.b GetKind()
		{
			return (MatchState2.b)(this.m_Value >> 13);
		}

		internal void SetKind(MatchState2.b kind)
		{
			this.m_Value = (ushort)((int)kind << 13 | (this.m_Value & 8191));
		}

		internal int GetNumber()
		{
			return this.m_Value & 8191;
		}

		internal static ushort RawValue(MatchState2.d header)
		{
			return header.m_Value;
		}

		// The header's size in bytes.
		internal static int Size()
		{
			return 2;
		}
	}

	// A sent packet whose arrival is reported (OnConnectionCompleted); RoundTrip is its round trip in ms.
	internal class s
	{
		internal s(MatchState2.b kind)
		{
			this.Kind = kind;
		}

		internal MatchState2.b Kind;

		internal long SentAt;

		internal long AckedAt;

		internal double RoundTrip()
		{
			return (double)(this.AckedAt - this.SentAt);
		}
	}

	// A room's settings as the server lists them.
	internal class h
	{
		internal enum a
		{
			Trial,
			Court,
			NbSet,
			PlayerCfg,
			SkillMode,
			GamesPerSet,
			Arcade,
			Preview,
			Tiredness
		}

		private readonly int[] m_Values = new int[9];

		internal int Elo;

		internal int NbGame;

		// The host's give-up percentage.
		internal int GiveUpPercent;

		// Given by the server.
		internal int Reputation;

		// Set by Set: the room is to be (re)published.
		internal bool Changed;

		internal void Set(MatchState2.h.a key, int value)
		{
			this.m_Values[(int)key] = value;
			this.Changed = true;
		}

		internal int Get(MatchState2.h.a key)
		{
			return this.m_Values[(int)key];
		}
	}

	// The host's match settings, handed to a joining client through the server (NetworkMatchSession
	// adds the fields).
	internal class i
	{
		public virtual void un(ByteWriter writer)
		{
		}

		public virtual void uo(ByteReader reader)
		{
		}
	}

	// A room of the server's list.
	internal class k
	{
		internal int Id;

		// The host's name.
		internal string ijz = string.Empty;

		// What the list shows: the host's name, or the match and its score.
		internal string Name = string.Empty;

		internal bool IsOpen;

		internal MatchState2.h RoomSettings = new MatchState2.h();

		internal MatchState2.i MatchSettings;

		internal bool HasName()
		{
			return !string.IsNullOrEmpty(this.Name);
		}
	}

	private class ChatLine
	{
		internal string Text;

		// When it was shown (0: not shown by itself), and whether it stays after its showing.
		internal double Time;

		internal bool Keep;
	}

	private const int DefaultFrameDelay = 3;

	private const double ListPeriod = 5.0;

	private const double PostPeriod = 5.0;

	private const int ChatLinesShown = 8;

	private const double ChatShowSeconds = 10.0;

	// The session that the link's thread hands packets to (set by Initialize).
	internal static MatchState2 Current;

	internal static MatchState2.EStatus Status = MatchState2.EStatus.Disabled;

	internal static bool IsHost;

	internal static MatchState2.PeerState OnlineState = MatchState2.PeerState.Play;

	// Frames between an input and the frame that applies it (lockstep delay).
	internal static int FrameDelay = MatchState2.DefaultFrameDelay;

	internal static int OpponentElo;

	// A code of the user's email (0 without one), sent to the peer and the server.
	internal static int EmailCode;

	internal static int ResyncCount;

	// The peer's email code (-1 without one).
	internal static int PeerEmailCode;

	// A ping is on its way, and when it left or arrived (ms).
	internal static bool PingPending;

	internal static double PingTime;

	// Preset chat messages (PresetChat01..).
	internal static int PresetChatCount;

	// The match and its score as the host's room shows them (set by CCourt.PublishMatchStatus).
	internal static string ijz;

	internal static string MatchScore;

	internal static MatchState2.h HostRoom = new MatchState2.h();

	internal static MatchState2.i HostSettings;

	// Packet buffers: ion for the main thread, ioo for the link's thread.
	internal static ByteWriter ion = new ByteWriter(256);

	internal static ByteWriter ioo = new ByteWriter(256);

	// All rooms of the last list, and the open ones (that a client may join).
	internal static MatchState2.k[] Rooms = new MatchState2.k[0];

	internal static MatchState2.k[] OpenRooms = new MatchState2.k[0];

	internal static string SessionAliveUrl;

	internal static string ServerListUrl;

	internal static string ServerUrl;

	internal static string ChatLogUrl;

	internal static MatchState2.ServerKind Protocol;

	// Set when the peer's Connect (its players) has come in.
	internal static int PendingStart;

	// Set when the session is to end once the match is over (see PostResult).
	internal static int PendingDisconnect;

	internal static int FrameIndex;

	internal static bool ChatBlocked;

	internal static bool ChatOpen;

	private static int s_RoomId;

	private static bool s_RoomPosting;

	private static double s_NextListTime;

	private static double s_NextPostTime;

	private static readonly List<MatchState2.ChatLine> s_Chat = new List<MatchState2.ChatLine>();

	private static readonly StringBuilder s_ChatLog = new StringBuilder();

	internal static MatchState2.EStatus ieg
	{
		get { return MatchState2.Status; }
		set { MatchState2.Status = value; }
	}

	internal static bool ima
	{
		get { return MatchState2.IsHost; }
	}

	internal static MatchState2.PeerState ilz
	{
		get { return MatchState2.OnlineState; }
		set { MatchState2.OnlineState = value; }
	}

	// The peer's state when a side retires.
	internal static MatchState2.PeerState Forfeit
	{
		get { return MatchState2.OnlineState; }
	}

	internal static int vt
	{
		get { return MatchState2.FrameDelay; }
		set { MatchState2.FrameDelay = value; }
	}

	internal static int LagFrames
	{
		get { return MatchState2.FrameDelay; }
	}

	internal static int imu
	{
		get { return MatchState2.OpponentElo; }
		set { MatchState2.OpponentElo = value; }
	}

	internal static int imn
	{
		get { return MatchState2.EmailCode; }
	}

	internal static int imr
	{
		get { return MatchState2.ResyncCount; }
		set { MatchState2.ResyncCount = value; }
	}

	// The linked copies.
	internal static NetClient[] igh
	{
		get { return NetSocket.Peers; }
	}

	// ---- the session's handlers (NetworkMatchSession overrides them)

	public virtual MatchState2.i CreateSettings()
	{
		return new MatchState2.i();
	}

	// On the link's thread: whether a received packet is for the session at all.
	public virtual bool IsPacketAccepted(ByteReader reader)
	{
		return reader.dpg() >= MatchState2.d.Size() && MatchState2.Status > MatchState2.EStatus.Offline;
	}

	// On the link's thread, before the packet is queued: false keeps it from OnPacketReceived.
	public virtual bool OnPacketSending(ByteReader reader)
	{
		return true;
	}

	public virtual void OnPacketReceived(ByteReader reader)
	{
		MatchState2.d header = new MatchState2.d(reader.dpl());
		switch (header.GetKind())
		{
		case MatchState2.b.Connect:
			MatchState2.PendingStart = 1;
			break;
		case MatchState2.b.State:
			// The host's Play starts the match on its joined client.
			if ((MatchState2.PeerState)reader.ReadByte() == MatchState2.PeerState.Play && !MatchState2.IsHost && MatchState2.Status == MatchState2.EStatus.Joined)
			{
				MatchState2.Status = MatchState2.EStatus.Playing;
			}
			break;
		case MatchState2.b.Chat:
			if (!MatchState2.ChatBlocked)
			{
				MatchState2.AddChat(MatchState2.ChatText(header.GetNumber()), 1, true, true, true);
			}
			break;
		}
	}

	public virtual void OnConnectionCompleted(MatchState2.s connection)
	{
	}

	public virtual void OnPlayerEvent(string eventName, object data)
	{
		Debug.LogFormat("\tNetwork event {0} ({1})\n", new object[] { eventName, data is NetClient ? ((NetClient)data).Name : data });
	}

	// ---- start, pump and end

	// Once, at the first NetInit: hooks the packets' way out and starts the server loop.
	internal void Initialize()
	{
		MatchState2.Current = this;
		ByteWriter.Sender = NetSender.Send;
		MatchState2.EmailCode = MatchState2.CodeOf(GameSettings.m_UserEmail);
		if (MatchState2.Status == MatchState2.EStatus.Disabled)
		{
			MatchState2.Status = MatchState2.EStatus.Offline;
		}
		ConfigStore.RunCoroutine(MatchState2.ServerLoop());
	}

	// Handles what the link has received; with wait, waits up to 20 ms for something first. A
	// room's client is linked before the session takes it: its packets wait while Hosting.
	internal void PumpEvents(bool wait)
	{
		if (wait)
		{
			NetSocket.WaitForEvent(20);
		}
		foreach (NetSocket.Event e in NetSocket.Take(MatchState2.Status == MatchState2.EStatus.Hosting))
		{
			switch (e.Kind)
			{
			case NetSocket.EventKind.Packet:
				this.OnPacketReceived(e.Reader);
				break;
			case NetSocket.EventKind.Acked:
				this.OnConnectionCompleted(e.Tracker);
				break;
			default:
				NetLink.Handle(this, e);
				break;
			}
			if (MatchState2.Status == MatchState2.EStatus.Connected && MatchState2.PendingStart != 0)
			{
				MatchState2.Status = MatchState2.EStatus.Joined;
			}
		}
	}

	internal static bool HasPendingRequests()
	{
		return WebRequests.ImportantCount > 0;
	}

	// The peer has left (NetworkMatchSession.ReturnToMenuState): a match on ends here, anything
	// else ends the session (a host opens its room again).
	internal static void OnPeerLeft()
	{
		if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			NetLink.Disconnect();
			MatchState2.Status = MatchState2.EStatus.Disconnected;
			return;
		}
		MatchState2.Disconnect(true, false);
	}

	// Ends the link. reopen: a host's room is listed as open again; notify: the peer is told Quit.
	internal static void Disconnect(bool reopen, bool notify)
	{
		if (notify && NetLink.IsConnected())
		{
			lock (MatchState2.ion)
			{
				id.Start(MatchState2.ion, MatchState2.b.State, -1);
				MatchState2.ion.WriteByte((byte)MatchState2.PeerState.Quit);
				MatchState2.ion.Send(PacketChannel.Ordered, null, true);
			}
		}
		MatchState2.PostChatLog();
		NetLink.Disconnect();
		MatchState2.PendingDisconnect = 0;
		MatchState2.PendingStart = 0;
		if (reopen && MatchState2.IsHost)
		{
			MatchState2.Status = MatchState2.EStatus.Hosting;
			MatchState2.Send(true, null, null);
			return;
		}
		MatchState2.CloseRoom();
		MatchState2.IsHost = false;
		if (MatchState2.Status != MatchState2.EStatus.Disabled)
		{
			MatchState2.Status = MatchState2.EStatus.Offline;
		}
	}

	internal static void CloseSession()
	{
		MatchState2.Disconnect(false, true);
	}

	internal static void Shutdown(bool wait)
	{
		MatchState2.CloseSession();
		NetSocket.Close(wait);
		MatchState2.Current = null;
	}

	// ---- the server: the room list, hosting, joining, the match's score and result

	private static IEnumerator ServerLoop()
	{
		while (MatchState2.Current != null)
		{
			// A menu asks for the session to end (set [NW_Intern]CloseSession 1): a host's room closes.
			if (ConfigStore.Config.GetInt("NW_Intern", "CloseSession", 0, false) != 0)
			{
				ConfigStore.Config.SetNumber("NW_Intern", "CloseSession", 0.0);
				MatchState2.CloseSession();
			}
			if (MatchState2.Protocol == MatchState2.ServerKind.Http)
			{
				if (MatchState2.HostRoom.Changed)
				{
					// NetHost has set the room: it opens, or is published anew.
					MatchState2.HostRoom.Changed = false;
					if (MatchState2.Status == MatchState2.EStatus.Offline)
					{
						MatchState2.OpenRoom();
					}
					else if (MatchState2.Status == MatchState2.EStatus.Hosting)
					{
						MatchState2.Send(true, null, null);
					}
				}
				else if (MatchState2.Status == MatchState2.EStatus.Offline && ConfigStore.Now >= MatchState2.s_NextListTime)
				{
					MatchState2.s_NextListTime = ConfigStore.Now + MatchState2.ListPeriod;
					WebRequests.Request(MatchState2.ServerListUrl, null, MatchState2.OnRoomList, false);
				}
			}
			yield return null;
		}
	}

	private static void OpenRoom()
	{
		NetSocket.Open();
		MatchState2.IsHost = true;
		MatchState2.FrameDelay = MatchState2.DefaultFrameDelay;
		MatchState2.PendingStart = 0;
		MatchState2.Status = MatchState2.EStatus.Hosting;
		MatchState2.Send(true, null, null);
	}

	// Publishes the host's room (open while Hosting, else shown with its match); without now, at
	// most every 5 s. form adds fields, done hears of the answer.
	internal static void Send(bool now, WWWForm form, MatchState2.r done)
	{
		if (!MatchState2.IsHost || !NetSocket.IsOpen || MatchState2.Protocol != MatchState2.ServerKind.Http || (MatchState2.s_RoomId == 0 && MatchState2.s_RoomPosting))
		{
			return;
		}
		if (!now && ConfigStore.Now < MatchState2.s_NextPostTime)
		{
			return;
		}
		MatchState2.s_NextPostTime = ConfigStore.Now + MatchState2.PostPeriod;
		MatchState2.s_RoomPosting = true;
		form = form ?? new WWWForm();
		MatchState2.h room = MatchState2.HostRoom;
		form.AddField("Action", "Update");
		form.AddField("Id", MatchState2.s_RoomId.ToString());
		form.AddField("Host", MatchState2.LocalName());
		form.AddField("Port", NetSocket.Port.ToString());
		// An open room carries no match title or score.
		bool open = MatchState2.Status == MatchState2.EStatus.Hosting;
		form.AddField("Open", open ? "1" : "0");
		form.AddField("Title", open ? string.Empty : (MatchState2.ijz ?? string.Empty));
		form.AddField("Score", open ? string.Empty : (MatchState2.MatchScore ?? string.Empty));
		form.AddField("Emc", MatchState2.EmailCode.ToString());
		foreach (MatchState2.h.a key in Enum.GetValues(typeof(MatchState2.h.a)))
		{
			form.AddField(key.ToString(), room.Get(key).ToString());
		}
		form.AddField("Elo", room.Elo.ToString());
		form.AddField("NbGame", room.NbGame.ToString());
		form.AddField("Ratio", room.GiveUpPercent.ToString());
		if (MatchState2.HostSettings != null)
		{
			ByteWriter writer = new ByteWriter(64);
			MatchState2.HostSettings.un(writer);
			form.AddField("Settings", BitConverter.ToString(writer.Data, 0, writer.Length).Replace("-", string.Empty));
		}
		WebRequests.Request(MatchState2.ServerUrl, form, delegate(bool success, object data, object state)
		{
			MatchState2.s_RoomPosting = false;
			string id;
			if (success && MatchState2.ParseFields(data as string).TryGetValue("Id", out id))
			{
				int.TryParse(id, out MatchState2.s_RoomId);
			}
			if (done != null)
			{
				done(success, data, state);
			}
		}, false);
	}

	private static void CloseRoom()
	{
		if (MatchState2.s_RoomId == 0)
		{
			return;
		}
		WWWForm form = new WWWForm();
		form.AddField("Action", "Close");
		form.AddField("Id", MatchState2.s_RoomId.ToString());
		WebRequests.Request(MatchState2.ServerUrl, form, null, false);
		MatchState2.s_RoomId = 0;
	}

	// Publishes the match's score (ijz, MatchScore) and stats with the host's room.
	internal static void PostScore(bool now, MatchState2.r done, params StatsEntry[] stats)
	{
		if (!MatchState2.IsHost)
		{
			return;
		}
		WWWForm form = new WWWForm();
		foreach (StatsEntry entry in stats)
		{
			form.AddField("Stat_" + entry.Key, entry.Value.ToString());
		}
		MatchState2.Send(now, form, done);
	}

	// Posts the match's result; args' result slot reads 1 once the server has it. The session goes
	// to its lobby, or ends if the peer has left.
	internal static void PostResult(ScriptHost.ArgList args, int kind, int seconds, bool force)
	{
		WWWForm form = new WWWForm();
		form.AddField("Action", "Result");
		form.AddField("Id", MatchState2.s_RoomId.ToString());
		form.AddField("Emc", MatchState2.EmailCode.ToString());
		form.AddField("Opponent", MatchState2.PeerEmailCode.ToString());
		form.AddField("Kind", kind.ToString());
		form.AddField("Seconds", seconds.ToString());
		form.AddField("Force", force ? "1" : "0");
		form.AddField("Elo", ConfigStore.Config.GetInt("OnlineRanking", "Elo", 1000, true).ToString());
		form.AddField("NbGame", ConfigStore.Config.GetInt("OnlineRanking", "NbGame", 0, true).ToString());
		form.AddField("NbGiveUp", ConfigStore.Config.GetInt("OnlineRanking", "NbGiveUp", 0, true).ToString());
		args.dmu(0.0, -1);
		WebRequests.Request(MatchState2.ServerUrl, form, delegate(bool success, object data, object state)
		{
			args.dmu(success ? 1.0 : 0.0, -1);
		}, true);
		if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			MatchState2.Status = MatchState2.EStatus.Lobby;
		}
		else if (MatchState2.Status == MatchState2.EStatus.Disconnected)
		{
			MatchState2.PendingDisconnect = 1;
		}
	}

	internal static void OnRoomList(bool success, object data, object state)
	{
		if (!success)
		{
			// The server does not answer: ask again later.
			MatchState2.s_NextListTime = ConfigStore.Now + 30.0;
			return;
		}
		List<MatchState2.k> rooms = new List<MatchState2.k>();
		foreach (string line in ((string)data).Split('\n'))
		{
			Dictionary<string, string> fields = MatchState2.ParseFields(line);
			if (!fields.ContainsKey("Id"))
			{
				continue;
			}
			MatchState2.k room = new MatchState2.k();
			room.Id = MatchState2.Number(fields, "Id");
			room.ijz = MatchState2.Text(fields, "Host");
			room.IsOpen = MatchState2.Number(fields, "Open") != 0;
			string title = MatchState2.Text(fields, "Title");
			room.Name = (title.Length == 0) ? room.ijz : (title + " " + MatchState2.Text(fields, "Score")).Trim();
			foreach (MatchState2.h.a key in Enum.GetValues(typeof(MatchState2.h.a)))
			{
				room.RoomSettings.Set(key, MatchState2.Number(fields, key.ToString()));
			}
			room.RoomSettings.Elo = MatchState2.Number(fields, "Elo");
			room.RoomSettings.NbGame = MatchState2.Number(fields, "NbGame");
			room.RoomSettings.GiveUpPercent = MatchState2.Number(fields, "Ratio");
			room.RoomSettings.Reputation = MatchState2.Number(fields, "Reputation");
			string settings = MatchState2.Text(fields, "Settings");
			if (settings.Length > 0 && MatchState2.Current != null)
			{
				try
				{
					byte[] bytes = Convert.FromHexString(settings);
					room.MatchSettings = MatchState2.Current.CreateSettings();
					room.MatchSettings.uo(new ByteReader(bytes, bytes.Length));
				}
				catch (Exception ex)
				{
					Debug.LogWarningFormat("Room {0}: unreadable settings ({1})", new object[] { room.Id, ex.Message });
					room.MatchSettings = null;
				}
			}
			rooms.Add(room);
		}
		MatchState2.Rooms = rooms.ToArray();
		MatchState2.OpenRooms = rooms.FindAll(room => room.IsOpen).ToArray();
		ConfigStore.Config.SetNumber("NW_Intern", "NbRoom", (double)MatchState2.Rooms.Length);
		ConfigStore.Config.SetNumber("NW_Intern", "NbOpenRoom", (double)MatchState2.OpenRooms.Length);
	}

	// The index in Rooms of the row's room: of all rooms, or with openOnly of the open ones (OpenRooms).
	internal static int RoomIndex(int row, bool openOnly)
	{
		if (openOnly && MatchState2.OpenRooms.Length > 0)
		{
			return Array.IndexOf(MatchState2.Rooms, MatchState2.OpenRooms[Mathf.Clamp(row, 0, MatchState2.OpenRooms.Length - 1)]);
		}
		return Mathf.Clamp(row, 0, MatchState2.Rooms.Length - 1);
	}

	// Joins the open room OpenRooms[row]: the server gives the host's address, then the link is asked
	// for; done hears (success, the host's NetClient, state) once the host answers.
	internal static void JoinRoom(int row, MatchState2.r done, object state)
	{
		if (!MatchState2.IsHost && MatchState2.Status >= MatchState2.EStatus.Listening && MatchState2.Status <= MatchState2.EStatus.Joined)
		{
			// A join is under way already.
			return;
		}
		if (row < 0 || row >= MatchState2.OpenRooms.Length)
		{
			done(false, null, state);
			return;
		}
		if (MatchState2.IsHost)
		{
			MatchState2.Disconnect(false, true);
		}
		MatchState2.IsHost = false;
		MatchState2.FrameDelay = MatchState2.DefaultFrameDelay;
		MatchState2.PendingStart = 0;
		MatchState2.Status = MatchState2.EStatus.Listening;
		WWWForm form = new WWWForm();
		form.AddField("Action", "Join");
		form.AddField("Id", MatchState2.OpenRooms[row].Id.ToString());
		WebRequests.Request(MatchState2.ServerUrl, form, delegate(bool success, object data, object unused)
		{
			IPEndPoint host = success ? MatchState2.JoinAddress(data as string) : null;
			if (host == null || MatchState2.Status != MatchState2.EStatus.Listening)
			{
				if (MatchState2.Status == MatchState2.EStatus.Listening)
				{
					MatchState2.Status = MatchState2.EStatus.Offline;
				}
				done(false, null, state);
				return;
			}
			NetLink.Connect(host, MatchState2.LocalName(), done, state);
		}, false);
	}

	// ---- chat

	// message: a preset (0..PresetChatCount-1) or 42 (a screenshot was taken) goes to the peer; -1 blocks or
	// unblocks the peer's messages. close: the chat line closes.
	internal static void SendChat(int message, bool close)
	{
		if (message == -1)
		{
			MatchState2.BlockChat(!MatchState2.ChatBlocked);
			MatchState2.AddChat(Localizer.Translate(MatchState2.ChatBlocked ? "ChatBlock" : "ChatUnblock", true, false), -1, true, false, false);
		}
		else if ((message >= 0 && message < MatchState2.PresetChatCount) || message == 42)
		{
			lock (MatchState2.ion)
			{
				id.Start(MatchState2.ion, MatchState2.b.Chat, message);
				MatchState2.ion.Send(PacketChannel.Ordered, null, false);
			}
			MatchState2.AddChat(MatchState2.ChatText(message), 0, true, true, true);
		}
		if (close)
		{
			MatchState2.ShowChat(false);
		}
	}

	private static string ChatText(int message)
	{
		return Localizer.Translate((message == 42) ? "ChatScreenshot" : ("PresetChat" + (message + 1).ToString("D2")), true, false);
	}

	// sender: -1 the game, 0 this side, 1 the peer. show: the line shows now for a while; log: it
	// goes to the server's chat log; keep: it stays in the chat's lines (shown while paused).
	internal static void AddChat(string text, int sender, bool show, bool log, bool keep)
	{
		string line = (sender == 0) ? ("> " + text) : ((sender == 1) ? ("< " + text) : text);
		if (log)
		{
			MatchState2.s_ChatLog.Append(line).Append('\n');
		}
		MatchState2.s_Chat.RemoveAll(old => !old.Keep && ConfigStore.Now >= old.Time + MatchState2.ChatShowSeconds);
		MatchState2.s_Chat.Add(new MatchState2.ChatLine { Text = line, Time = show ? ConfigStore.Now : 0.0, Keep = keep });
		if (MatchState2.s_Chat.Count > MatchState2.ChatLinesShown)
		{
			MatchState2.s_Chat.RemoveAt(0);
		}
	}

	internal static void BlockChat(bool block)
	{
		MatchState2.ChatBlocked = block;
	}

	internal static void ShowChat(bool show)
	{
		MatchState2.ChatOpen = show;
	}

	// The chat's last lines, bottom left: recent ones, or all while paused or open.
	internal static void DrawChat(bool paused)
	{
		float y = Screen.height - 40f;
		for (int n = MatchState2.s_Chat.Count - 1; n >= 0; n--)
		{
			MatchState2.ChatLine line = MatchState2.s_Chat[n];
			bool recent = ConfigStore.Now < line.Time + MatchState2.ChatShowSeconds;
			if (recent || ((paused || MatchState2.ChatOpen) && line.Keep))
			{
				GUI.Label(new Rect(16f, y, 640f, 22f), line.Text);
				y -= 22f;
			}
		}
	}

	private static void PostChatLog()
	{
		if (MatchState2.s_ChatLog.Length == 0)
		{
			return;
		}
		WWWForm form = new WWWForm();
		form.AddField("Id", MatchState2.s_RoomId.ToString());
		form.AddField("Host", MatchState2.LocalName());
		form.AddField("Text", MatchState2.s_ChatLog.ToString());
		WebRequests.Request(MatchState2.ChatLogUrl, form, null, true);
		MatchState2.s_ChatLog.Clear();
	}

	// ---- helpers

	// This side's first player's name (the host plays slot 0, its client slot 1).
	internal static string LocalName()
	{
		CPlayerBnk bank = CGameTe.MainCourt.Players[MatchState2.IsHost ? 0 : 1].Bank;
		return (bank != null) ? bank.Name : string.Empty;
	}

	private static int CodeOf(string email)
	{
		if (string.IsNullOrEmpty(email))
		{
			return 0;
		}
		int code = 17;
		foreach (char letter in email.Trim().ToLowerInvariant())
		{
			code = code * 31 + letter;
		}
		return (code == 0) ? 1 : code;
	}

	private static Dictionary<string, string> ParseFields(string line)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(line))
		{
			return fields;
		}
		foreach (string pair in line.Trim().Split('&'))
		{
			int at = pair.IndexOf('=');
			if (at > 0)
			{
				fields[pair.Substring(0, at)] = Uri.UnescapeDataString(pair.Substring(at + 1));
			}
		}
		return fields;
	}

	private static string Text(Dictionary<string, string> fields, string key)
	{
		string value;
		return fields.TryGetValue(key, out value) ? value : string.Empty;
	}

	private static int Number(Dictionary<string, string> fields, string key)
	{
		int value;
		return int.TryParse(MatchState2.Text(fields, key), out value) ? value : 0;
	}

	// The host's address in the server's join answer (Address=IP:PORT); only this machine's.
	internal static IPEndPoint JoinAddress(string answer)
	{
		IPEndPoint address;
		return (IPEndPoint.TryParse(MatchState2.Text(MatchState2.ParseFields(answer), "Address"), out address) && IPAddress.IsLoopback(address.Address) && address.Port != 0) ? address : null;
	}
}
