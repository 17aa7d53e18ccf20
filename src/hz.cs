using System;
using System.Collections.Generic;
using System.Net;

// The link's sending side and its channels (hx): numbers the reliable and ordered packets, resends
// them until the peer acknowledges them, orders what arrives on the ordered channel, says Hello
// until a host answers, keeps idle links alive and ends silent ones.
internal static class hz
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
		hx kind = (hx)channel;
		lock (ic.Lock)
		{
			foreach (NetClient peer in ic.Peers)
			{
				if (!peer.Linked || (target != null && ic.Find(target) != peer))
				{
					continue;
				}
				int seq = (kind == hx.Unreliable) ? 0 : peer.NextSeq[(int)kind]++;
				byte[] datagram = new byte[6 + writer.Length];
				datagram[0] = (byte)ic.Kind.Data;
				datagram[1] = (byte)kind;
				BitConverter.GetBytes(seq).CopyTo(datagram, 2);
				Buffer.BlockCopy(writer.Data, 0, datagram, 6, writer.Length);
				NetClient.Pending pending = new NetClient.Pending(kind, seq, datagram, tracker as MatchState2.s);
				peer.Queue.Add(pending);
				if (kind != hx.Unreliable)
				{
					peer.Unacked.Add(pending);
				}
			}
		}
		if (flush)
		{
			hz.dqj();
		}
	}

	// Sends what is queued.
	internal static void dqj()
	{
		lock (ic.Lock)
		{
			long now = ConfigStore.dzg();
			foreach (NetClient peer in ic.Peers)
			{
				foreach (NetClient.Pending pending in peer.Queue)
				{
					hz.Transmit(peer, pending, now);
				}
				peer.Queue.Clear();
			}
		}
	}

	// The link's quality towards a peer: 0 under 100 ms round trip, one level more per 100 ms, at
	// most 3.
	internal static int dqo(object target)
	{
		NetClient peer = ic.Find(target);
		return (peer == null) ? 0 : Math.Min(3, (int)(peer.Rtt / 100.0));
	}

	// Runs on the link's thread between receives.
	internal static void Tick()
	{
		hz.dqj();
		lock (ic.Lock)
		{
			long now = ConfigStore.dzg();
			foreach (NetClient peer in ic.Peers)
			{
				if (peer.Joining)
				{
					if (now - peer.JoinStarted >= hz.JoinTimeoutMs)
					{
						peer.Joining = false;
						ic.Post(new ic.Event(ic.EventKind.JoinFailed, peer));
					}
					else if (now - peer.LastHello >= hz.HelloMs)
					{
						ByteWriter hello = new ByteWriter(64);
						hello.dpy((byte)ic.Kind.Hello);
						hello.dqe(ic.ihk);
						hello.dqe(peer.LocalName);
						ic.SendTo(peer.ikl, hello.Data, hello.Length);
						peer.LastHello = now;
					}
				}
				if (!peer.Linked || peer.Leaving)
				{
					continue;
				}
				foreach (NetClient.Pending pending in peer.Unacked)
				{
					if (pending.SentAt != 0 && now - pending.SentAt >= hz.ResendMs)
					{
						hz.Transmit(peer, pending, now);
					}
				}
				if (now - peer.LastSent >= hz.AliveMs)
				{
					hz.SendControl(peer.ikl, ic.Kind.Alive, null);
					peer.LastSent = now;
				}
				if (now - peer.LastHeard >= hz.SilenceTimeoutMs)
				{
					peer.Leaving = true;
					ic.Post(new ic.Event(ic.EventKind.Left, peer));
				}
			}
		}
	}

	internal static void OnAck(NetClient peer, hx channel, int seq)
	{
		lock (ic.Lock)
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
				ic.Post(new ic.Event(ic.EventKind.Acked, peer) { Tracker = tracker });
			}
		}
	}

	internal static void SendAck(NetClient peer, hx channel, int seq)
	{
		byte[] ack = new byte[6];
		ack[0] = (byte)ic.Kind.Ack;
		ack[1] = (byte)channel;
		BitConverter.GetBytes(seq).CopyTo(ack, 2);
		ic.SendTo(peer.ikl, ack, ack.Length);
	}

	// What a received data packet makes ready to hand on: itself, nothing (a repeat, or an ordered
	// packet ahead of a missing one), or the ordered packets it completes.
	internal static List<byte[]> Accept(NetClient peer, hx channel, int seq, byte[] payload)
	{
		List<byte[]> ready = new List<byte[]>();
		lock (ic.Lock)
		{
			switch (channel)
			{
			case hx.Unreliable:
				ready.Add(payload);
				break;
			case hx.Reliable:
				if (peer.Received.Add(seq))
				{
					ready.Add(payload);
				}
				break;
			case hx.Ordered:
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
	internal static void SendControl(IPEndPoint address, ic.Kind kind, string name)
	{
		ByteWriter writer = new ByteWriter(64);
		writer.dpy((byte)kind);
		if (name != null)
		{
			writer.dqe(name);
		}
		ic.SendTo(address, writer.Data, writer.Length);
	}

	private static void Transmit(NetClient peer, NetClient.Pending pending, long now)
	{
		ic.SendTo(peer.ikl, pending.Datagram, pending.Datagram.Length);
		pending.SentAt = now;
		peer.LastSent = now;
	}
}
