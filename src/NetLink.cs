using System.Net;
using UnityEngine;

// The link between this copy and the other one: whether one is linked, its setting up (the client's
// Hello, the host's Welcome or refusal) and its end.
internal static class NetLink
{
	internal static bool IsConnected()
	{
		return ic.Peers.Length > 0;
	}

	// The name the (first) linked client gave in its Hello.
	internal static string GetClientName()
	{
		NetClient[] peers = ic.Peers;
		return (peers.Length > 0) ? peers[0].Name : string.Empty;
	}

	// Says Bye to every linked copy and drops them.
	internal static void Disconnect()
	{
		hz.dqj();
		foreach (NetClient peer in ic.Peers)
		{
			for (int i = 0; i < 3; i++)
			{
				hz.SendControl(peer.ikl, ic.Kind.Bye, null);
			}
		}
		lock (ic.Lock)
		{
			ic.Peers = new NetClient[0];
		}
	}

	// A client's side: says Hello to the host until it answers; done hears of the answer.
	internal static void Connect(IPEndPoint host, string name, MatchState2.r done, object state)
	{
		ic.Open();
		NetLink.Disconnect();
		NetClient peer = new NetClient(host)
		{
			Joining = true,
			LocalName = name,
			JoinDone = done,
			JoinState = state,
			JoinStarted = ConfigStore.dzg()
		};
		ic.AddPeer(peer);
	}

	// The link's events, on the main thread.
	internal static void Handle(MatchState2 session, ic.Event e)
	{
		NetClient peer = e.Peer;
		switch (e.Kind)
		{
		case ic.EventKind.Hello:
		{
			NetClient known = ic.Find(e.From);
			if (known != null)
			{
				// A repeated Hello: the Welcome was lost.
				if (known.Linked)
				{
					hz.SendControl(known.ikl, ic.Kind.Welcome, MatchState2.LocalName());
				}
			}
			else if (MatchState2.Status == MatchState2.EStatus.Hosting && ic.Peers.Length < ic.ihi - 1 && e.Key == ic.ihk)
			{
				ic.AddPeer(new NetClient(e.From) { Name = e.Name, Linked = true });
				hz.SendControl(e.From, ic.Kind.Welcome, MatchState2.LocalName());
			}
			else
			{
				hz.SendControl(e.From, ic.Kind.Refuse, null);
			}
			break;
		}
		case ic.EventKind.Welcome:
			peer.Name = e.Name;
			peer.Linked = true;
			peer.LastSent = peer.LastHeard = ConfigStore.dzg();
			if (MatchState2.Status == MatchState2.EStatus.Listening)
			{
				MatchState2.Status = MatchState2.EStatus.Connected;
			}
			Debug.LogFormat("\tLinked with host '{0}' at {1}\n", new object[] { peer.Name, peer.ikl });
			peer.JoinDone(MatchState2.Status == MatchState2.EStatus.Connected, peer, peer.JoinState);
			break;
		case ic.EventKind.Refused:
		case ic.EventKind.JoinFailed:
			ic.RemovePeer(peer);
			if (MatchState2.Status == MatchState2.EStatus.Listening)
			{
				MatchState2.Status = MatchState2.EStatus.Offline;
			}
			Debug.LogFormat("\tThe host at {0} {1}\n", new object[] { peer.ikl, (e.Kind == ic.EventKind.Refused) ? "refused the link" : "did not answer" });
			peer.JoinDone(false, null, peer.JoinState);
			break;
		case ic.EventKind.Left:
			if (System.Array.IndexOf(ic.Peers, peer) >= 0)
			{
				ic.RemovePeer(peer);
				session.OnPlayerEvent("PeerLeft", peer);
			}
			break;
		}
	}
}
