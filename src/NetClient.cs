using System.Collections.Generic;
using System.Net;

// Another copy of the program linked to this one (the host's client, or the host seen from its
// client): its address and name, and the state of the channels towards it (see NetSender).
internal class NetClient
{
	internal NetClient(IPEndPoint address)
	{
		this.Address = address;
		this.LastHeard = ConfigStore.dzg();
	}

	// On the host: the linked clients that the session has not taken yet (it takes the first one
	// by leaving the Hosting status).
	internal static int PendingClients
	{
		get { return (MatchState2.Status == MatchState2.EStatus.Hosting) ? NetSocket.Peers.Length : 0; }
	}

	// The peer's address (127.0.0.1 and its port).
	internal IPEndPoint Address;

	internal string Name = string.Empty;

	// True once the link is up: the host took the client, or the client had the host's Welcome.
	internal bool Linked;

	// Only on a joining client: the join waiting for the host's answer, and what it reports to.
	internal bool Joining;

	internal string LocalName;

	internal MatchState2.r JoinDone;

	internal object JoinState;

	internal long JoinStarted;

	internal long LastHello;

	// A Bye or a timeout has been reported; nothing more is reported for this peer.
	internal bool Leaving;

	// Times in ms (ConfigStore.dzg) of the last datagram heard from the peer and sent to it.
	internal long LastHeard;

	internal long LastSent;

	// Smoothed round trip of acknowledged packets, in ms.
	internal double Rtt;

	// Sequence numbers of the next reliable and ordered packets, by channel.
	internal int[] NextSeq = new int[3];

	// Datagrams waiting to be sent, and the reliable ones not acknowledged yet.
	internal List<NetClient.Pending> Queue = new List<NetClient.Pending>();

	internal List<NetClient.Pending> Unacked = new List<NetClient.Pending>();

	// Received reliable packets, and the ordered ones held until the earlier ones are in.
	internal HashSet<int> Received = new HashSet<int>();

	internal int NextOrdered;

	internal Dictionary<int, byte[]> Held = new Dictionary<int, byte[]>();

	internal bool drm()
	{
		return this.Linked;
	}

	internal class Pending
	{
		internal Pending(PacketChannel channel, int seq, byte[] datagram, MatchState2.s tracker)
		{
			this.Channel = channel;
			this.Seq = seq;
			this.Datagram = datagram;
			this.Tracker = tracker;
		}

		internal PacketChannel Channel;

		internal int Seq;

		internal byte[] Datagram;

		// Set for a packet whose arrival the session wants to hear about.
		internal MatchState2.s Tracker;

		// When it was last sent (0: not yet).
		internal long SentAt;
	}
}
