using System.Net;
using UnityEngine;

// The link between this copy and the other one: whether one is linked, its setting up (the client's
// Hello, the host's Welcome or refusal) and its end.
internal static class NetLink
{
	internal static bool IsConnected()
	{
		return NetSocket.Peers.Length > 0;
	}

	// The name the (first) linked client gave in its Hello.
	internal static string GetClientName()
	{
		NetClient[] peers = NetSocket.Peers;
		return (peers.Length > 0) ? peers[0].Name : string.Empty;
	}

	// Says Bye to every linked copy and drops them.
	internal static void Disconnect()
	{
		NetSender.Flush();
		foreach (NetClient peer in NetSocket.Peers)
		{
			for (int i = 0; i < 3; i++)
			{
				NetSender.SendControl(peer.Address, NetSocket.Kind.Bye, null);
			}
		}
		lock (NetSocket.Lock)
		{
			NetSocket.Peers = new NetClient[0];
		}
	}

	// A client's side: says Hello to the host until it answers; done hears of the answer.
	internal static void Connect(IPEndPoint host, string name, MatchState2.r done, object state)
	{
		NetSocket.Open();
		NetLink.Disconnect();
		NetClient peer = new NetClient(host)
		{
			Joining = true,
			LocalName = name,
			JoinDone = done,
			JoinState = state,
			JoinStarted = ConfigStore.dzg()
		};
		NetSocket.AddPeer(peer);
	}

	// The link's events, on the main thread.
	internal static void Handle(MatchState2 session, NetSocket.Event e)
	{
		NetClient peer = e.Peer;
		switch (e.Kind)
		{
		case NetSocket.EventKind.Hello:
		{
			NetClient known = NetSocket.Find(e.From);
			if (known != null)
			{
				// A repeated Hello: the Welcome was lost.
				if (known.Linked)
				{
					NetSender.SendControl(known.Address, NetSocket.Kind.Welcome, MatchState2.LocalName());
				}
			}
			else if (MatchState2.Status == MatchState2.EStatus.Hosting && NetSocket.Peers.Length < NetSocket.SessionSize - 1 && e.Key == NetSocket.GameKey)
			{
				NetSocket.AddPeer(new NetClient(e.From) { Name = e.Name, Linked = true });
				NetSender.SendControl(e.From, NetSocket.Kind.Welcome, MatchState2.LocalName());
			}
			else
			{
				NetSender.SendControl(e.From, NetSocket.Kind.Refuse, null);
			}
			break;
		}
		case NetSocket.EventKind.Welcome:
			peer.Name = e.Name;
			peer.Linked = true;
			peer.LastSent = peer.LastHeard = ConfigStore.dzg();
			if (MatchState2.Status == MatchState2.EStatus.Listening)
			{
				MatchState2.Status = MatchState2.EStatus.Connected;
			}
			Debug.LogFormat("\tLinked with host '{0}' at {1}\n", new object[] { peer.Name, peer.Address });
			peer.JoinDone(MatchState2.Status == MatchState2.EStatus.Connected, peer, peer.JoinState);
			break;
		case NetSocket.EventKind.Refused:
		case NetSocket.EventKind.JoinFailed:
			NetSocket.RemovePeer(peer);
			if (MatchState2.Status == MatchState2.EStatus.Listening)
			{
				MatchState2.Status = MatchState2.EStatus.Offline;
			}
			Debug.LogFormat("\tThe host at {0} {1}\n", new object[] { peer.Address, (e.Kind == NetSocket.EventKind.Refused) ? "refused the link" : "did not answer" });
			peer.JoinDone(false, null, peer.JoinState);
			break;
		case NetSocket.EventKind.Left:
			if (System.Array.IndexOf(NetSocket.Peers, peer) >= 0)
			{
				NetSocket.RemovePeer(peer);
				session.OnPlayerEvent("PeerLeft", peer);
			}
			break;
		}
	}
}
