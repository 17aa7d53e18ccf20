using System;
using System.Collections.Generic;
using System.Net;

// The link's sending side and its channels (PacketChannel): numbers the reliable and ordered packets, resends
// them until the peer acknowledges them, orders what arrives on the ordered channel, says Hello
// until a host answers, keeps idle links alive and ends silent ones.
internal static class NetSender
{
	private const int ResendMs = 150;

	private const int AliveMs = 500;

	private const int HelloMs = 300;

	private const int JoinTimeoutMs = 10000;

	private const int SilenceTimeoutMs = 15000;

	// ByteWriter.Sender: queues the writer's packet for the target (a NetClient, its address, or
	// null for every linked copy); tracker (a MatchState2.s, or null) is told when it arrives.
	internal static void Send(ByteWriter writer, object channel, object tracker, object target, bool flush)
	{
		PacketChannel kind = (PacketChannel)channel;
		lock (NetSocket.Lock)
		{
			foreach (NetClient peer in NetSocket.Peers)
			{
				if (!peer.Linked || (target != null && NetSocket.Find(target) != peer))
				{
					continue;
				}
				int seq = (kind == PacketChannel.Unreliable) ? 0 : peer.NextSeq[(int)kind]++;
				byte[] datagram = new byte[6 + writer.Length];
				datagram[0] = (byte)NetSocket.Kind.Data;
				datagram[1] = (byte)kind;
				BitConverter.GetBytes(seq).CopyTo(datagram, 2);
				Buffer.BlockCopy(writer.Data, 0, datagram, 6, writer.Length);
				NetClient.Pending pending = new NetClient.Pending(kind, seq, datagram, tracker as MatchState2.s);
				peer.Queue.Add(pending);
				if (kind != PacketChannel.Unreliable)
				{
					peer.Unacked.Add(pending);
				}
			}
		}
		if (flush)
		{
			NetSender.Flush();
		}
	}

	// Sends what is queued.
	internal static void Flush()
	{
		lock (NetSocket.Lock)
		{
			long now = ConfigStore.dzg();
			foreach (NetClient peer in NetSocket.Peers)
			{
				foreach (NetClient.Pending pending in peer.Queue)
				{
					NetSender.Transmit(peer, pending, now);
				}
				peer.Queue.Clear();
			}
		}
	}

	// The link's quality towards a peer: 0 under 100 ms round trip, one level more per 100 ms, at
	// most 3.
	internal static int LinkQuality(object target)
	{
		NetClient peer = NetSocket.Find(target);
		return (peer == null) ? 0 : Math.Min(3, (int)(peer.Rtt / 100.0));
	}

	// Runs on the link's thread between receives.
	internal static void Tick()
	{
		NetSender.Flush();
		lock (NetSocket.Lock)
		{
			long now = ConfigStore.dzg();
			foreach (NetClient peer in NetSocket.Peers)
			{
				if (peer.Joining)
				{
					if (now - peer.JoinStarted >= NetSender.JoinTimeoutMs)
					{
						peer.Joining = false;
						NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.JoinFailed, peer));
					}
					else if (now - peer.LastHello >= NetSender.HelloMs)
					{
						ByteWriter hello = new ByteWriter(64);
						hello.WriteByte((byte)NetSocket.Kind.Hello);
						hello.WriteString(NetSocket.GameKey);
						hello.WriteString(peer.LocalName);
						NetSocket.SendTo(peer.Address, hello.Data, hello.Length);
						peer.LastHello = now;
					}
				}
				if (!peer.Linked || peer.Leaving)
				{
					continue;
				}
				foreach (NetClient.Pending pending in peer.Unacked)
				{
					if (pending.SentAt != 0 && now - pending.SentAt >= NetSender.ResendMs)
					{
						NetSender.Transmit(peer, pending, now);
					}
				}
				if (now - peer.LastSent >= NetSender.AliveMs)
				{
					NetSender.SendControl(peer.Address, NetSocket.Kind.Alive, null);
					peer.LastSent = now;
				}
				if (now - peer.LastHeard >= NetSender.SilenceTimeoutMs)
				{
					peer.Leaving = true;
					NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Left, peer));
				}
			}
		}
	}

	internal static void OnAck(NetClient peer, PacketChannel channel, int seq)
	{
		lock (NetSocket.Lock)
		{
			NetClient.Pending pending = peer.Unacked.Find(p => p.Channel == channel && p.Seq == seq);
			if (pending == null)
			{
				return;
			}
			peer.Unacked.Remove(pending);
			long now = ConfigStore.dzg();
			double sample = now - pending.SentAt;
			peer.Rtt = (peer.Rtt == 0.0) ? sample : peer.Rtt * 0.875 + sample * 0.125;
			MatchState2.s tracker = pending.Tracker;
			if (tracker != null && tracker.AckedAt == 0L)
			{
				tracker.SentAt = pending.SentAt;
				tracker.AckedAt = Math.Max(now, pending.SentAt + 1);
				NetSocket.Post(new NetSocket.Event(NetSocket.EventKind.Acked, peer) { Tracker = tracker });
			}
		}
	}

	internal static void SendAck(NetClient peer, PacketChannel channel, int seq)
	{
		byte[] ack = new byte[6];
		ack[0] = (byte)NetSocket.Kind.Ack;
		ack[1] = (byte)channel;
		BitConverter.GetBytes(seq).CopyTo(ack, 2);
		NetSocket.SendTo(peer.Address, ack, ack.Length);
	}

	// What a received data packet makes ready to hand on: itself, nothing (a repeat, or an ordered
	// packet ahead of a missing one), or the ordered packets it completes.
	internal static List<byte[]> Accept(NetClient peer, PacketChannel channel, int seq, byte[] payload)
	{
		List<byte[]> ready = new List<byte[]>();
		lock (NetSocket.Lock)
		{
			switch (channel)
			{
			case PacketChannel.Unreliable:
				ready.Add(payload);
				break;
			case PacketChannel.Reliable:
				if (peer.Received.Add(seq))
				{
					ready.Add(payload);
				}
				break;
			case PacketChannel.Ordered:
				if (seq >= peer.NextOrdered)
				{
					peer.Held[seq] = payload;
				}
				byte[] next;
				while (peer.Held.TryGetValue(peer.NextOrdered, out next))
				{
					peer.Held.Remove(peer.NextOrdered++);
					ready.Add(next);
				}
				break;
			}
		}
		return ready;
	}

	// A link datagram (Welcome, Refuse, Bye, Alive) with an optional name.
	internal static void SendControl(IPEndPoint address, NetSocket.Kind kind, string name)
	{
		ByteWriter writer = new ByteWriter(64);
		writer.WriteByte((byte)kind);
		if (name != null)
		{
			writer.WriteString(name);
		}
		NetSocket.SendTo(address, writer.Data, writer.Length);
	}

	private static void Transmit(NetClient peer, NetClient.Pending pending, long now)
	{
		NetSocket.SendTo(peer.Address, pending.Datagram, pending.Datagram.Length);
		pending.SentAt = now;
		peer.LastSent = now;
	}
}
