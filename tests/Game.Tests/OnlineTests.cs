using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// The tests that point GAME_SERVER_URL at a server of their own run one at a time.
[Collection("GameServer")]
public class OnlineTests
{
	// Two copies of the program and the stand-in server, all on this machine: one copy hosts a room,
	// the other finds it in the list and joins it; once the host has seen its opponent it leaves, which
	// sends the client back to the rooms.
	[Fact]
	public async Task TheClientJoinsTheHostsRoomAndIsBackAtTheRoomsWhenTheHostLeaves()
	{
		using (GameServer server = new GameServer())
		{
			Task<string> hosting = Task.Run(() => ProgramRun.Run("wait 5\nclick Online\nclick Host a room\nwait 300\nclick Player\nwait 30\nclick Leave\nwait 60\n", out string _));
			Task<string> joining = Task.Run(() => ProgramRun.Run("wait 5\nclick Online\nclick Player\nclick Join the room\nwait 600\n", out string _));
			string host = await hosting;
			string client = await joining;
			// The client lists the host's open room, links with it and sees the host's player.
			Assert.Contains("Open rooms\n1\nRoom\nPlayer\n[Join the room]", client);
			Assert.Contains("Linked with host 'Player'", client);
			int inRoom = client.IndexOf("Join the room\nOpponent\nPlayer\n[Leave]");
			Assert.True(inRoom > 0, client);
			// The host has the client's player in its room.
			Assert.Contains("Connection in progress with client 'Player'", host);
			Assert.Contains("Host a room\nOpponent\nPlayer\n[Start the match]", host);
			// The host left: the client is back at the rooms.
			Assert.True(client.IndexOf("Online\n[Host a room]", inRoom) > 0, client);
		}
	}

	// The link's channels between this copy's socket and another one on the loopback address: an
	// ordered packet that comes early waits for the one before it, repeats are handed on once, and a
	// reliable packet that is not acknowledged is sent again until it is.
	[Fact]
	public void ChannelsOverLoopbackHandOnOnceInOrderAndResendWhatIsLost()
	{
		MatchState2.EStatus status = MatchState2.Status;
		MatchState2.Current = new MatchState2();
		MatchState2.Status = MatchState2.EStatus.Connected;
		ByteWriter.Sender = NetSender.Send;
		NetSocket.Open();
		using (UdpClient other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
		{
			try
			{
				other.Client.ReceiveTimeout = 2000;
				IPEndPoint link = new IPEndPoint(IPAddress.Loopback, NetSocket.Port);
				NetSocket.AddPeer(new NetClient((IPEndPoint)other.Client.LocalEndPoint) { Linked = true });
				NetSocket.Take(false);
				// Ordered 1 before 0, 0 twice, reliable 7 twice: each is acknowledged, 0, 1 and 7 come
				// out once each and 0 before 1.
				foreach (byte[] datagram in new[] { Data(PacketChannel.Ordered, 1, 11), Data(PacketChannel.Ordered, 0, 10), Data(PacketChannel.Ordered, 0, 10), Data(PacketChannel.Reliable, 7, 17), Data(PacketChannel.Reliable, 7, 17) })
				{
					other.Send(datagram, datagram.Length, link);
				}
				List<int> handed = new List<int>();
				Stopwatch clock = Stopwatch.StartNew();
				while (clock.ElapsedMilliseconds < 1000)
				{
					NetSocket.WaitForEvent(20);
					foreach (NetSocket.Event e in NetSocket.Take(false).FindAll(e => e.Kind == NetSocket.EventKind.Packet))
					{
						handed.Add(new MatchState2.d(e.Reader.dpl()).GetNumber());
					}
				}
				Assert.True(handed.IndexOf(10) < handed.IndexOf(11));
				handed.Sort();
				Assert.Equal(new[] { 10, 11, 17 }, handed);
				Assert.Equal(5, Receive(other, NetSocket.Kind.Ack, 5).Count);
				// A reliable chat packet: lost the first time (no ack), sent again with the same
				// number; once acknowledged it is not sent again.
				ByteWriter writer = new ByteWriter(16);
				id.Start(writer, MatchState2.b.Chat, 3);
				writer.Send(PacketChannel.Reliable, null, true);
				List<byte[]> sent = Receive(other, NetSocket.Kind.Data, 2);
				Assert.Equal(2, sent.Count);
				Assert.Equal(sent[0], sent[1]);
				byte[] ack = new byte[6];
				ack[0] = (byte)NetSocket.Kind.Ack;
				Buffer.BlockCopy(sent[0], 1, ack, 1, 5);
				other.Send(ack, ack.Length, link);
				System.Threading.Thread.Sleep(100);
				Assert.Empty(Receive(other, NetSocket.Kind.Data, 1, 600));
			}
			finally
			{
				NetSocket.Close(true);
				ByteWriter.Sender = null;
				MatchState2.Current = null;
				MatchState2.Status = status;
			}
		}
	}

	// The packets' header: the kind in the top 3 bits, a 13-bit number below (a frame counter wraps, -1
	// is the top value), written and read back in the same byte order; an empty slot reads as a Ping.
	[Fact]
	public void PacketHeaderKeepsItsKindAndNumber()
	{
		ByteWriter writer = new ByteWriter(8);
		writer.WriteByte(99);
		id.Start(writer, MatchState2.b.Input, 8192 + 5);
		Assert.Equal(2, writer.Length);
		MatchState2.d header = new MatchState2.d(new ByteReader(writer.Data, writer.Length).dpl());
		Assert.Equal(MatchState2.b.Input, header.GetKind());
		Assert.Equal(5, header.GetNumber());
		header.SetKind(MatchState2.b.Resend);
		Assert.Equal(MatchState2.b.Resend, header.GetKind());
		Assert.Equal(5, header.GetNumber());
		MatchState2.d none = new MatchState2.d(MatchState2.b.State, -1);
		Assert.Equal(MatchState2.b.State, none.GetKind());
		Assert.Equal(8191, none.GetNumber());
		Assert.Equal(MatchState2.b.Ping, default(MatchState2.d).GetKind());
	}

	// What the server lists and answers, as the game reads it: every room and the open ones apart (a
	// list row of the open ones is its room in the whole list), a room in a match by its match and
	// score, the host's settings, escaped names; the join answer's address, only of this machine.
	[Fact]
	public void TheServersRoomListAndJoinAnswerAreReadAsSent()
	{
		NetworkMatchSession.MatchSettings settings = new NetworkMatchSession.MatchSettings { Court = 5, NbSet = 3, Elo = 1234 };
		ByteWriter bytes = new ByteWriter(32);
		settings.un(bytes);
		string hex = BitConverter.ToString(bytes.Data, 0, bytes.Length).Replace("-", string.Empty);
		using (GameServer server = new GameServer())
		{
			server.Post("Action=Update&Id=0&Host=Bob+%26+co&Port=4001&Open=0&Title=Ann+-+Bob&Score=6-4+2-1");
			string id = server.Post("Action=Update&Id=0&Host=Ann&Port=4002&Open=1&Court=5&Elo=1234&Settings=" + hex).Substring(3);
			string list = server.Get("TE4_ServerList.php");
			IniFile config = ConfigStore.Config;
			ConfigStore.Config = new IniFile(string.Empty, false);
			MatchState2.Current = new NetworkMatchSession();
			try
			{
				MatchState2.OnRoomList(true, list, null);
				Assert.Equal(2, MatchState2.Rooms.Length);
				MatchState2.k open = Assert.Single(MatchState2.OpenRooms);
				Assert.Same(MatchState2.Rooms[1], open);
				Assert.Equal(1, MatchState2.RoomIndex(0, true));
				Assert.Equal("Ann", open.Name);
				Assert.Equal("Ann - Bob 6-4 2-1", MatchState2.Rooms[0].Name);
				Assert.Equal("Bob & co", MatchState2.Rooms[0].ijz);
				Assert.Equal(5, open.RoomSettings.Get(MatchState2.h.a.Court));
				Assert.Equal(1234, open.RoomSettings.Elo);
				NetworkMatchSession.MatchSettings read = Assert.IsType<NetworkMatchSession.MatchSettings>(open.MatchSettings);
				Assert.Equal(3, read.NbSet);
				Assert.Equal(1234, read.Elo);
				Assert.Equal(2, ConfigStore.Config.GetInt("NW_Intern", "NbRoom", 0, false));
				Assert.Equal(1, ConfigStore.Config.GetInt("NW_Intern", "NbOpenRoom", 0, false));
				// A server that does not answer leaves the list as it was.
				MatchState2.OnRoomList(false, "error", null);
				Assert.Equal(2, MatchState2.Rooms.Length);
			}
			finally
			{
				MatchState2.Current = null;
				ConfigStore.Config = config;
				MatchState2.Rooms = MatchState2.OpenRooms = new MatchState2.k[0];
			}
			Assert.Equal(new IPEndPoint(IPAddress.Loopback, 4002), MatchState2.JoinAddress(server.Post("Action=Join&Id=" + id)));
		}
		Assert.Null(MatchState2.JoinAddress("Address=" + Uri.EscapeDataString("10.0.0.7:4002")));
		Assert.Null(MatchState2.JoinAddress("Address=127.0.0.1%3A0"));
		Assert.Null(MatchState2.JoinAddress("Error=no+open+room"));
	}

	// A link datagram: its kind (Data), channel, number and a game packet (a chat header).
	private static byte[] Data(PacketChannel channel, int seq, int message)
	{
		byte[] datagram = new byte[8];
		datagram[0] = (byte)NetSocket.Kind.Data;
		datagram[1] = (byte)channel;
		BitConverter.GetBytes(seq).CopyTo(datagram, 2);
		BitConverter.GetBytes(MatchState2.d.RawValue(new MatchState2.d(MatchState2.b.Chat, message))).CopyTo(datagram, 6);
		return datagram;
	}

	// Up to count datagrams of that kind that come within the time (the link's Alive ones aside).
	private static List<byte[]> Receive(UdpClient socket, NetSocket.Kind kind, int count, int milliseconds = 2000)
	{
		List<byte[]> received = new List<byte[]>();
		Stopwatch clock = Stopwatch.StartNew();
		while (received.Count < count && clock.ElapsedMilliseconds < milliseconds)
		{
			if (socket.Available == 0)
			{
				System.Threading.Thread.Sleep(5);
				continue;
			}
			IPEndPoint from = null;
			byte[] datagram = socket.Receive(ref from);
			if (datagram[0] == (byte)kind)
			{
				received.Add(datagram);
			}
		}
		return received;
	}

	// The stand-in for the game's server, in a process of its own on a free port of this machine; the
	// programs started while it runs reach it through GAME_SERVER_URL.
	internal sealed class GameServer : IDisposable
	{
		private readonly Process process;

		private readonly string savedUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

		private readonly HttpClient client = new HttpClient();

		private readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

		internal readonly string Url;

		internal GameServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			this.Url = "http://127.0.0.1:" + port;
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", this.Url);
			ProcessStartInfo start = new ProcessStartInfo("dotnet");
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
			start.ArgumentList.Add(port.ToString());
			start.RedirectStandardOutput = true;
			this.process = Process.Start(start);
			// Its first line says it listens; the next ones are its log.
			this.process.StandardOutput.ReadLine();
			Task.Run(() =>
			{
				for (string line = this.process.StandardOutput.ReadLine(); line != null; line = this.process.StandardOutput.ReadLine())
				{
					lock (this.log)
					{
						this.log.AppendLine(line);
					}
				}
			});
		}

		internal string Log
		{
			get
			{
				lock (this.log)
				{
					return this.log.ToString();
				}
			}
		}

		internal string Get(string page)
		{
			return this.client.GetStringAsync(this.Url + "/tennis/online/" + page).Result;
		}

		internal string Post(string form)
		{
			StringContent content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
			return this.client.PostAsync(this.Url + "/tennis/online/TE4_Server.php", content).Result.Content.ReadAsStringAsync().Result;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", this.savedUrl);
			this.client.Dispose();
			this.process.Kill();
			this.process.WaitForExit();
			this.process.Dispose();
		}
	}
}
