using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// The link's socket: one UDP socket on this machine's loopback address, the copies linked to this
// one, and the thread that receives their datagrams and hands what they carry to the session, as
// events that MatchState2.dsg takes on the main thread.
internal static class ic
{
	// Copies of the program in a session, this one included.
	internal static int ihi = 2;

	// The game's key: a Hello with another key is refused.
	internal static string ihk = string.Empty;

	// The linked copies. The array is replaced, never changed, and only on the main thread.
	internal static NetClient[] Peers = new NetClient[0];

	internal static readonly object Lock = new object();

	internal static int Port;

	private static Socket s_Socket;

	private static Thread s_Thread;

	private static volatile bool s_Running;

	private static readonly List<ic.Event> s_Events = new List<ic.Event>();

	internal static int ihj
	{
		get { return ic.Peers.Length; }
	}

	internal static bool IsOpen
	{
		get { return ic.s_Socket != null; }
	}

	// Binds the socket to 127.0.0.1 on a free port and starts the receiving thread.
	internal static void Open()
	{
		if (ic.s_Socket != null)
		{
			return;
		}
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		ic.Port = ((IPEndPoint)socket.LocalEndPoint).Port;
		ic.s_Socket = socket;
		ic.s_Running = true;
		ic.s_Thread = new Thread(ic.Run);
		ic.s_Thread.IsBackground = true;
		ic.s_Thread.Name = "NetLink";
		ic.s_Thread.Start();
	}

	internal static void Close(bool wait)
	{
		if (ic.s_Socket == null)
		{
			return;
		}
		ic.s_Running = false;
		if (wait)
		{
			ic.s_Thread.Join(500);
		}
		ic.s_Socket.Close();
		ic.s_Socket = null;
		ic.Peers = new NetClient[0];
	}

	internal static void AddPeer(NetClient peer)
	{
		lock (ic.Lock)
		{
			List<NetClient> peers = new List<NetClient>(ic.Peers);
			peers.Add(peer);
			ic.Peers = peers.ToArray();
		}
	}

	internal static void RemovePeer(NetClient peer)
	{
		lock (ic.Lock)
		{
			ic.Peers = Array.FindAll(ic.Peers, other => other != peer);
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
		return (address == null) ? null : Array.Find(ic.Peers, other => other.ikl.Equals(address));
	}

	internal static void SendTo(IPEndPoint address, byte[] datagram, int length)
	{
		Socket socket = ic.s_Socket;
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

	internal static void Post(ic.Event e)
	{
		lock (ic.s_Events)
		{
			ic.s_Events.Add(e);
			Monitor.PulseAll(ic.s_Events);
		}
	}

	// The events to handle now, in their order; with holdPackets, the received packets stay queued.
	internal static List<ic.Event> Take(bool holdPackets)
	{
		lock (ic.s_Events)
		{
			List<ic.Event> taken = ic.s_Events.FindAll(e => !holdPackets || e.Kind != ic.EventKind.Packet);
			ic.s_Events.RemoveAll(e => !holdPackets || e.Kind != ic.EventKind.Packet);
			return taken;
		}
	}

	internal static void WaitForEvent(int milliseconds)
	{
		lock (ic.s_Events)
		{
			if (ic.s_Events.Count == 0)
			{
				Monitor.Wait(ic.s_Events, milliseconds);
			}
		}
	}

	private static void Run()
	{
		byte[] buffer = new byte[65536];
		Socket socket = ic.s_Socket;
		while (ic.s_Running)
		{
			try
			{
				if (socket.Poll(5000, SelectMode.SelectRead))
				{
					while (socket.Available > 0)
					{
						EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
						int length = socket.ReceiveFrom(buffer, ref from);
						ic.Receive(buffer, length, (IPEndPoint)from);
					}
				}
				hz.Tick();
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
		ic.Kind kind = (ic.Kind)reader.dpm();
		if (kind == ic.Kind.Hello)
		{
			ic.Post(new ic.Event(ic.EventKind.Hello, null) { From = from, Key = reader.dpp(), Name = reader.dpp() });
			return;
		}
		NetClient peer = ic.Find(from);
		if (peer == null)
		{
			return;
		}
		peer.LastHeard = ConfigStore.dzg();
		switch (kind)
		{
		case ic.Kind.Welcome:
			if (peer.Joining)
			{
				peer.Joining = false;
				ic.Post(new ic.Event(ic.EventKind.Welcome, peer) { Name = reader.dpp() });
			}
			break;
		case ic.Kind.Refuse:
			if (peer.Joining)
			{
				peer.Joining = false;
				ic.Post(new ic.Event(ic.EventKind.Refused, peer));
			}
			break;
		case ic.Kind.Bye:
			if (!peer.Leaving)
			{
				peer.Leaving = true;
				ic.Post(new ic.Event(ic.EventKind.Left, peer));
			}
			break;
		case ic.Kind.Ack:
		{
			hx channel = (hx)reader.dpm();
			hz.OnAck(peer, channel, reader.dpi());
			break;
		}
		case ic.Kind.Data:
		{
			hx channel = (hx)reader.dpm();
			int seq = reader.dpi();
			byte[] payload = new byte[reader.dpg()];
			Buffer.BlockCopy(data, reader.dpe(), payload, 0, payload.Length);
			if (channel != hx.Unreliable)
			{
				hz.SendAck(peer, channel, seq);
			}
			foreach (byte[] packet in hz.Accept(peer, channel, seq, payload))
			{
				ic.Deliver(peer, packet);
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
		reader.igj = ConfigStore.dzg();
		if (session == null || !session.IsPacketAccepted(reader))
		{
			return;
		}
		reader.dpf(0);
		if (session.OnPacketSending(reader))
		{
			reader.dpf(0);
			ic.Post(new ic.Event(ic.EventKind.Packet, peer) { Reader = reader });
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
		internal Event(ic.EventKind kind, NetClient peer)
		{
			this.Kind = kind;
			this.Peer = peer;
		}

		internal ic.EventKind Kind;

		internal NetClient Peer;

		internal IPEndPoint From;

		internal ByteReader Reader;

		internal MatchState2.s Tracker;

		internal string Key;

		internal string Name;
	}
}
