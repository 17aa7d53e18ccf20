using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// The link's socket: one UDP socket on this machine's loopback address, the copies linked to this
// one, and the thread that receives their datagrams and hands what they carry to the session, as
// events that MatchState2.PumpEvents takes on the main thread.
internal static class NetSocket
{
	// Copies of the program in a session, this one included.
	internal static int SessionSize = 2;

	// The game's key: a Hello with another key is refused.
	internal static string GameKey = string.Empty;

	// The linked copies. The array is replaced, never changed, and only on the main thread.
	internal static NetClient[] Peers = new NetClient[0];

	internal static readonly object Lock = new object();

	internal static int Port;

	private static Socket s_Socket;

	private static Thread s_Thread;

	private static volatile bool s_Running;

	private static readonly List<NetSocket.Event> s_Events = new List<NetSocket.Event>();

	internal static int PeerCount
	{
		get { return NetSocket.Peers.Length; }
	}

	internal static bool IsOpen
	{
		get { return NetSocket.s_Socket != null; }
	}

	// Binds the socket to 127.0.0.1 on a free port and starts the receiving thread.
	internal static void Open()
	{
		if (NetSocket.s_Socket != null)
		{
			return;
		}
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		NetSocket.Port = ((IPEndPoint)socket.LocalEndPoint).Port;
		NetSocket.s_Socket = socket;
		NetSocket.s_Running = true;
		NetSocket.s_Thread = new Thread(NetSocket.Run);
		NetSocket.s_Thread.IsBackground = true;
		NetSocket.s_Thread.Name = "NetLink";
		NetSocket.s_Thread.Start();
	}

	internal static void Close(bool wait)
	{
		if (NetSocket.s_Socket == null)
		{
			return;
		}
		NetSocket.s_Running = false;
		if (wait)
		{
			NetSocket.s_Thread.Join(500);
		}
		NetSocket.s_Socket.Close();
		NetSocket.s_Socket = null;
		NetSocket.Peers = new NetClient[0];
	}

	internal static void AddPeer(NetClient peer)
	{
		lock (NetSocket.Lock)
		{
			List<NetClient> peers = new List<NetClient>(NetSocket.Peers);
			peers.Add(peer);
			NetSocket.Peers = peers.ToArray();
		}
	}

	internal static void RemovePeer(NetClient peer)
	{
		lock (NetSocket.Lock)
		{
			NetSocket.Peers = Array.FindAll(NetSocket.Peers, other => other != peer);
		}
	}

	// The peer a target names: a NetClient, or its address.
	internal static NetClient Find(object target)
	{
		NetClient peer = target as NetClient;
		if (peer != null)
		{
			return peer;
		}
		IPEndPoint address = target as IPEndPoint;
		return (address == null) ? null : Array.Find(NetSocket.Peers, other => other.Address.Equals(address));
	}

	internal static void SendTo(IPEndPoint address, byte[] datagram, int length)
	{
		Socket socket = NetSocket.s_Socket;
		if (socket == null)
		{
			return;
		}
		try
		{
			socket.SendTo(datagram, 0, length, SocketFlags.None, address);
		}
		catch (Exception ex)
		{
			Debug.LogWarningFormat("NetLink: send to {0} failed ({1})", new object[] { address, ex.Message });
		}
	}

	internal static void Post(NetSocket.Event e)
	{
		lock (NetSocket.s_Events)
		{
			NetSocket.s_Events.Add(e);
			Monitor.PulseAll(NetSocket.s_Events);
		}
	}

	// The events to handle now, in their order; with holdPackets, the received packets stay queued.
	internal static List<NetSocket.Event> Take(bool holdPackets)
	{
		lock (NetSocket.s_Events)
		{
			List<NetSocket.Event> taken = NetSocket.s_Events.FindAll(e => !holdPackets || e.Kind != NetSocket.EventKind.Packet);
			NetSocket.s_Events.RemoveAll(e => !holdPackets || e.Kind != NetSocket.EventKind.Packet);
			return taken;
		}
	}

	internal static void WaitForEvent(int milliseconds)
	{
		lock (NetSocket.s_Events)
		{
			if (NetSocket.s_Events.Count == 0)
			{
				Monitor.Wait(NetSocket.s_Events, milliseconds);
			}
		}
	}

	private static void Run()
	{
		byte[] buffer = new byte[65536];
		Socket socket = NetSocket.s_Socket;
		while (NetSocket.s_Running)
		{
			try
			{
				if (socket.Poll(5000, SelectMode.SelectRead))
				{
					while (socket.Available > 0)
					{
						EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
						int length = socket.ReceiveFrom(buffer, ref from);
						NetSocket.Receive(buffer, length, (IPEndPoint)from);
					}
				}
				NetSender.Tick();
			}
			catch (ObjectDisposedException)
			{
				break;
			}
			catch (Exception ex)
			{
				// A peer's port that closed is not an end: its silence ends the link in time.
				Debug.LogWarning("NetLink: " + ex.Message);
			}
		}
	}

	private static void Receive(byte[] data, int length, IPEndPoint from)
	{
		if (length < 1 || !IPAddress.IsLoopback(from.Address))
		{
			return;
		}
		ByteReader reader = new ByteReader(data, length);
		NetSocket.Kind kind = (NetSocket.Kind)reader.ReadByte();
		if (kind == NetSocket.Kind.Hello)
		{
			NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Hello, null) { From = from, Key = reader.dpp(), Name = reader.dpp() });
			return;
		}
		NetClient peer = NetSocket.Find(from);
		if (peer == null)
		{
			return;
		}
		peer.LastHeard = ConfigStore.dzg();
		switch (kind)
		{
		case NetSocket.Kind.Welcome:
			if (peer.Joining)
			{
				peer.Joining = false;
				NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Welcome, peer) { Name = reader.dpp() });
			}
			break;
		case NetSocket.Kind.Refuse:
			if (peer.Joining)
			{
				peer.Joining = false;
				NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Refused, peer));
			}
			break;
		case NetSocket.Kind.Bye:
			if (!peer.Leaving)
			{
				peer.Leaving = true;
				NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Left, peer));
			}
			break;
		case NetSocket.Kind.Ack:
		{
			PacketChannel channel = (PacketChannel)reader.ReadByte();
			NetSender.OnAck(peer, channel, reader.dpi());
			break;
		}
		case NetSocket.Kind.Data:
		{
			PacketChannel channel = (PacketChannel)reader.ReadByte();
			int seq = reader.dpi();
			byte[] payload = new byte[reader.dpg()];
			Buffer.BlockCopy(data, reader.dpe(), payload, 0, payload.Length);
			if (channel != PacketChannel.Unreliable)
			{
				NetSender.SendAck(peer, channel, seq);
			}
			foreach (byte[] packet in NetSender.Accept(peer, channel, seq, payload))
			{
				NetSocket.Deliver(peer, packet);
			}
			break;
		}
		}
	}

	// Hands a game packet to the session: its filter and its network-thread handler run here; what
	// they let through is queued for OnPacketReceived.
	private static void Deliver(NetClient peer, byte[] packet)
	{
		MatchState2 session = MatchState2.Current;
		ByteReader reader = new ByteReader(packet, packet.Length);
		reader.ReceivedAt = ConfigStore.dzg();
		if (session == null || !session.IsPacketAccepted(reader))
		{
			return;
		}
		reader.dpf(0);
		if (session.OnPacketSending(reader))
		{
			reader.dpf(0);
			NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Packet, peer) { Reader = reader });
		}
	}

	// The first byte of a datagram.
	internal enum Kind : byte
	{
		Hello = 1,
		Welcome,
		Refuse,
		Bye,
		Data,
		Ack,
		Alive
	}

	internal enum EventKind
	{
		Packet,
		Acked,
		Hello,
		Welcome,
		Refused,
		JoinFailed,
		Left
	}

	internal class Event
	{
		internal Event(NetSocket.EventKind kind, NetClient peer)
		{
			this.Kind = kind;
			this.Peer = peer;
		}

		internal NetSocket.EventKind Kind;

		internal NetClient Peer;

		internal IPEndPoint From;

		internal ByteReader Reader;

		internal MatchState2.s Tracker;

		internal string Key;

		internal string Name;
	}
}
