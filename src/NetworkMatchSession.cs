/*
 * Runs a two-peer lockstep match on top of MatchState2. At connection, SendHostState and
 * ReceiveConnectionInfo exchange ranking figures and full player definitions in mirrored slot
 * order, and that exchange splits the four court players into the locally driven FirstPairIndices
 * and the peer-driven PlayerAces. During play, ProcessFrame packs local controls into 16-bit
 * inputs and sends each frame together with the two before it. It then waits for the peer's input
 * for the frame MatchState2.vt + 1 steps back and applies both sides to the players. The packet
 * handlers fill the 64-entry input ring, detect gaps and answer resend requests, sharing static
 * counters with ProcessFrame under SyncLock; ResetSyncState clears that state from the host and
 * join commands.
 */
using System;
using UnityEngine;

/// <summary>
/// Nearly all state lives in static fields, so every instance shares one set of rings, counters and
/// flags.
/// </summary>
internal class NetworkMatchSession : MatchState2
{
	/// <summary>
	/// ProcessFrame calls this with false from its one-millisecond polling loop while it waits for
	/// the peer's input.
	/// </summary>
	internal void PumpNetwork(bool wait)
	{
		base.PumpEvents(wait);
	}

	/// <summary>
	/// Adds 1 so that 0 can mean no point: team 0 travels as Score 1 and team 1 as Score 2.
	/// ProcessFrame moves the value into the next output frame, and later hands Score - 1 to
	/// AwardPoint.
	/// </summary>
	internal static void AddPendingScore(int scoringTeam)
	{
		NetworkMatchSession.PendingScore = scoringTeam + 1;
	}

	/// <summary>
	/// Returns MatchSettings, the type that NetJoin and OnJoinCompleted cast a room's MatchSettings
	/// to.
	/// </summary>
	public override MatchState2.i CreateSettings()
	{
		return new NetworkMatchSession.MatchSettings();
	}

	public override bool IsPacketAccepted(ByteReader reader)
	{
		return base.IsPacketAccepted(reader);
	}

	/// <summary>
	/// Any player event ends the network match: after the base handling, ReturnToMenuState marks
	/// the peer as gone.
	/// </summary>
	public override void OnPlayerEvent(string eventName, object data)
	{
		base.OnPlayerEvent(eventName, data);
		NetworkMatchSession.ReturnToMenuState(true);
	}

	/// <summary>
	/// Only Connect completions are handled here; other kinds go to the base. For Connect, the
	/// round trip and SkillMode are logged and the status becomes Connected, which OnJoinCompleted
	/// requires before it sends this side's data.
	/// </summary>
	public override void OnConnectionCompleted(MatchState2.s connection)
	{
		if (connection.Kind != MatchState2.b.Connect)
		{
			base.OnConnectionCompleted(connection);
			return;
		}
		Debug.LogFormat("\tConnection completed (ping = {0:0} ms ; SkillMode = {1})\n", new object[]
		{
			connection.RoundTrip(),
			ConfigStore.Config.enb("NW_Intern", "SkillMode", -1, true)
		});
		MatchState2.ieg = MatchState2.EStatus.Connected;
	}

	/// <summary>
	/// Reads the header ahead of the base handler and updates session state by packet kind; the
	/// position saved at entry is handed back to reader.dpf before the base call.
	/// </summary>
	public override void OnPacketReceived(ByteReader reader)
	{
		int position = reader.dpe();
		MatchState2.d header = new MatchState2.d(reader.dpl());
		MatchState2.b kind = header.GetKind();
		switch (kind)
		{
		case MatchState2.b.Connect:
			// Connection data is taken in the Listening, Connecting and Connected statuses; in
			// Disconnected only the assertion runs and the payload is not read.
			if (MatchState2.ieg == MatchState2.EStatus.Listening || MatchState2.ieg == MatchState2.EStatus.Connecting || MatchState2.ieg == MatchState2.EStatus.Connected)
			{
				NetworkMatchSession.ReceiveConnectionInfo(reader);
			}
			else
			{
				CAssert.Check(MatchState2.ieg == MatchState2.EStatus.Disconnected, "");
			}
			break;
		case MatchState2.b.State:
		{
			// The State payload is one byte holding a MatchState2.PeerState.
			MatchState2.PeerState state = (MatchState2.PeerState)reader.ReadByte();
			switch (state)
			{
			// Quit always records the peer state, but in trial mode or in the MatchPhase.bju and
			// bjv phases nothing more happens; otherwise a pending net action is queued and
			// TrialSecondsLeft is set to -2.
			case MatchState2.PeerState.Quit:
				NetworkMatchSession.SetPeerState(state);
				if (GameSettings.m_Trial)
				{
					break;
				}
				if (CGameTe.MainCourt.Phase == MatchPhase.bju || CGameTe.MainCourt.Phase == MatchPhase.bjv)
				{
					break;
				}
				CGameTe.PendingNetAction = ConfigStore.dzm(MatchState2.ima) + 1;
				CGameTe.TrialSecondsLeft = -2f;
				break;
			// Restart is ignored in the same two phases; otherwise it queues the same pending
			// action, refreshes the menu flags and records the peer as Playing again.
			case MatchState2.PeerState.Restart:
				if (CGameTe.MainCourt.Phase == MatchPhase.bju || CGameTe.MainCourt.Phase == MatchPhase.bjv)
				{
					break;
				}
				CGameTe.PendingNetAction = ConfigStore.dzm(MatchState2.ima) + 1;
				CGameTe.UpdateMenuFlags();
				NetworkMatchSession.SetPeerState(MatchState2.PeerState.Playing);
				break;
			// Cancel, Rematch and GiveUp only set a flag or a config value; none of them changes
			// the stored peer state.
			case MatchState2.PeerState.Cancel:
				CGameTe.PendingOnlineAction = 2;
				break;
			case MatchState2.PeerState.Rematch:
				ConfigStore.Config.eni("NW_Intern", "OtherRematch", 1.0);
				break;
			case MatchState2.PeerState.GiveUp:
				CGameTe.QuitPenaltyPending = true;
				break;
			// Any other state is stored; Paused and Playing also set PendingOnlineAction from
			// ConfigStore.dzl of whether the state is Paused.
			default:
				NetworkMatchSession.SetPeerState(state);
				if (state == MatchState2.PeerState.Paused || state == MatchState2.PeerState.Playing)
				{
					CGameTe.PendingOnlineAction = ConfigStore.dzl(state == MatchState2.PeerState.Paused);
				}
				break;
			}
			break;
		}
		case MatchState2.b.Ping:
			// A ping exchange counts up, since OnPacketSending answers numbers 0 and 1 with the
			// next number: 0, 1, 2. Number 0 starts a timing and a non-zero number closes it. The
			// elapsed value is rounded by adding 0.5 before the int cast, so 37.6 is stored as 38
			// under InPing. Clearing PingPending lets ProcessFrame ping again one interval later.
			if (MatchState2.ieg == MatchState2.EStatus.Playing)
			{
				if (header.GetNumber() == 0)
				{
					MatchState2.PingTime = reader.ReceivedAt;
					MatchState2.PingPending = true;
				}
				else
				{
					ConfigStore.Config.eni("NW_Intern", "InPing", (double)((int)(reader.ReceivedAt - MatchState2.PingTime + 0.5)));
					MatchState2.PingPending = false;
				}
			}
			break;
		case MatchState2.b.Synchro:
		{
			// The peer's FrameSnapshot is compared entry by entry with a local buffer entry. Each
			// differing int and each position that Fixed.ddr does not match is counted, and any
			// difference is only logged with the frame number in Values[0]; no state is corrected.
			NetworkMatchSession.FrameSnapshot previous = NetworkMatchSession.FrameSnapshotBuffer[NetworkMatchSession.ReceivedSnapshot.Values[0] & 63];
			NetworkMatchSession.ReceivedSnapshot.ReadFrom(reader);
			int valueDiffs = 0;
			int positionDiffs = 0;
			for (int i = 0; i < NetworkMatchSession.ReceivedSnapshot.Values.Length; i++)
			{
				valueDiffs += ConfigStore.dzl(NetworkMatchSession.ReceivedSnapshot.Values[i] != previous.Values[i]);
			}
			for (int j = 0; j < NetworkMatchSession.ReceivedSnapshot.Positions.Length; j++)
			{
				positionDiffs += ConfigStore.dzl(!Fixed.ddr(NetworkMatchSession.ReceivedSnapshot.Positions[j], previous.Positions[j]));
			}
			if (valueDiffs != 0 || positionDiffs != 0)
			{
				Debug.LogFormat("\nError : NbSynchroDiffI = {0:D} DiffF = {1:D} (Process = {2:D})\n", new object[]
				{
					valueDiffs,
					positionDiffs,
					NetworkMatchSession.ReceivedSnapshot.Values[0]
				});
			}
			break;
		}
		case MatchState2.b.Input:
		{
			int frame = header.GetNumber();
			int skipReason = 0;
			// Frames just behind LastSyncFrame, or more than 61 ahead of it, are not stored. With
			// LastSyncFrame 100, frames 90 and 170 are skipped and 150 is kept. A frame far below
			// it passes, as after the 8192 wrap (LastSyncFrame 8190, frame 5), because the first
			// test needs a gap under 67.
			if ((frame < NetworkMatchSession.LastSyncFrame && NetworkMatchSession.LastSyncFrame - frame < 0x43) || frame - NetworkMatchSession.LastSyncFrame > 0x3D)
			{
				skipReason = 1;
			}
			// ReceivedSlot gets up to three frames per peer player, newest first, with
			// ReceivedPlayerCount entries per frame.
			NetworkMatchSession.ReceivedSlot.ReadFrom(reader, header);
			// A packet for frame n carries n, n-1 and n-2, so k walks back through them.
			for (int k = 0; k < 3; k++)
			{
				// Until 63 frames have been stored, k may not pass the header number, so packets 0
				// and 1 do not write to negative frames that would wrap into slots 63 and 62.
				if (NetworkMatchSession.PendingFrameCount >= 0x3F || k <= header.GetNumber())
				{
					NetworkMatchSession.SyncSlot slot = NetworkMatchSession.InputSlots[header.GetNumber() - k & 63];
					// Once k reaches the frame ProcessFrame last consumed, skipReason turns 2 and
					// stays 2, because every older k has been consumed as well.
					if ((frame - k & 8191) == NetworkMatchSession.LastSyncFrame)
					{
						skipReason = 2;
					}
					// A slot whose kind is Ping is empty, because Reset and consumption mark it
					// so. Only empty slots are filled, so a frame that arrives twice in
					// overlapping packets or resends is stored and counted in PendingFrameCount
					// once.
					if (slot.Header.GetKind() == MatchState2.b.Ping && skipReason == 0)
					{
						slot.Header = header;
						ArrayUtil.ckh<long>(slot.Extra);
						if (NetworkMatchSession.ReceivedPlayerCount >= 1)
						{
							// Only frame k's inputs for the one or two peer players are copied,
							// into Inputs 0 and 1; with ReceivedPlayerCount 2 and k 1, entries 2
							// and 3 are read.
							slot.Inputs[0].Data = NetworkMatchSession.ReceivedSlot.Inputs[NetworkMatchSession.ReceivedPlayerCount * k].Data;
							if (NetworkMatchSession.ReceivedPlayerCount >= 2)
							{
								slot.Inputs[1].Data = NetworkMatchSession.ReceivedSlot.Inputs[NetworkMatchSession.ReceivedPlayerCount * k + 1].Data;
							}
						}
						NetworkMatchSession.PendingFrameCount++;
					}
				}
			}
			// Player state saved at a resync frame is copied into all three slots the packet
			// covers, four longs per peer player that is not PlayerRole.fdm. Because written grows
			// by four per player while source grows by one and is read as source * 4 + n, entry i
			// lands in entry i. The assertion checks the total against ExtraLength.
			if (NetworkMatchSession.ReceivedSlot.ExtraLength > 0)
			{
				for (int l = 0; l < 3; l++)
				{
					NetworkMatchSession.SyncSlot slot2 = NetworkMatchSession.InputSlots[header.GetNumber() - l & 63];
					int written = 0;
					int source = 0;
					for (int m = 0; m < 2; m++)
					{
						if (CGameTe.MainCourt.Players[CGameTe.MainCourt.PlayerAces[m]].Profile.Soul != PlayerRole.fdm)
						{
							for (int n = 0; n < 4; n++)
							{
								slot2.Extra[written++] = NetworkMatchSession.ReceivedSlot.Extra[source * 4 + n];
							}
							source++;
						}
					}
					CAssert.Check(written == NetworkMatchSession.ReceivedSlot.ExtraLength, "");
					slot2.ExtraLength = NetworkMatchSession.ReceivedSlot.ExtraLength;
				}
			}
			break;
		}
		}
		reader.dpf(position);
		base.OnPacketReceived(reader);
	}

	/// <summary>
	/// Inspects packets ahead of the base handling. Input packets are checked for gaps that need a
	/// resend request. Resend packets are answered by re-sending stored output frames and return
	/// false without reaching the base. Ping packets get a timestamp and a reply. When
	/// ConfigStore.Config is null, the base result is returned without reading the packet.
	/// </summary>
	public override bool OnPacketSending(ByteReader reader)
	{
		if (ConfigStore.Config == null)
		{
			return base.OnPacketSending(reader);
		}
		int position = reader.dpe();
		MatchState2.d header = new MatchState2.d(reader.dpl());
		switch (header.GetKind())
		{
		case MatchState2.b.Input:
			// SyncLock is the same lock ProcessFrame holds while it builds an output frame and
			// that the resend loop below holds.
			lock (NetworkMatchSession.SyncLock)
			{
				// Packet n carries frames n, n-1 and n-2, so if the last frame seen is n-1, n-2 or
				// n-3, nothing is missing and the mark simply advances. Otherwise the gap is
				// measured modulo 8192: with LastReceivedFrame 10 and packet 15, the gap is 5 and
				// frames 11 and 12 are missing.
				if (NetworkMatchSession.LastReceivedFrame != (header.GetNumber() - 1 & 8191) && NetworkMatchSession.LastReceivedFrame != (header.GetNumber() - 2 & 8191) && NetworkMatchSession.LastReceivedFrame != (header.GetNumber() - 3 & 8191))
				{
					int gap = header.GetNumber() - NetworkMatchSession.LastReceivedFrame;
					if (gap < 0)
					{
						gap += 8192;
					}
					CAssert.Check(gap >= 3 || gap == 0, "");
					// Only a gap up to twice MatchState2.vt + 1 triggers a resend. A larger gap,
					// or a gap of 0 from a repeated packet, leaves LastReceivedFrame as it was.
					if (gap > 0 && gap <= (MatchState2.vt + 1) * 2)
					{
						lock (ConfigStore.Config)
						{
							if (NetworkMatchSession.DropTimeAccumulator < ConfigStore.ive - 0.25)
							{
								NetworkMatchSession.DropTimeAccumulator = ConfigStore.ive - 0.25;
							}
							NetworkMatchSession.DropTimeAccumulator = ConfigStore.ive;
							ConfigStore.Config.eni("NW_Intern", "TimeDrop", NetworkMatchSession.DropTimeAccumulator);
						}
						// The request covers LastReceivedFrame + 1 through n - 3, which is 11 to
						// 12 in the example, and is flushed at once; frames n - 2 to n came in
						// this packet.
						NetworkMatchSession.SendResendRequest(header.GetNumber(), true);
						NetworkMatchSession.LastReceivedFrame = header.GetNumber();
					}
				}
				else
				{
					NetworkMatchSession.LastReceivedFrame = header.GetNumber();
				}
			}
			break;
		case MatchState2.b.Resend:
		{
			// The request holds a first and a last frame. Each pass below re-sends one stored
			// output frame on the reliable channel, and because that frame's packet also holds the
			// two before it, one send covers up to three requested frames.
			int firstFrame = reader.ReadShort();
			int lastFrame = reader.ReadShort();
			for (;;)
			{
				int step = 3;
				lock (NetworkMatchSession.SyncLock)
				{
					// While the phase is Idle, a request starting at OutputCounter or one or two
					// frames before it (compared modulo 64) ends the loop: the next regular
					// packet, for frame OutputCounter, carries those frames. In any other phase
					// ProcessFrame builds no new frame, so the loop goes on.
					if (NetworkMatchSession.ResendPhaseState == NetworkMatchSession.ResendPhase.Idle && ((firstFrame & 63) == (NetworkMatchSession.OutputCounter & 63) || (firstFrame + 1 & 63) == (NetworkMatchSession.OutputCounter & 63) || (firstFrame + 2 & 63) == (NetworkMatchSession.OutputCounter & 63)))
					{
						break;
					}
					int currentFrame = NetworkMatchSession.OutputCounter & 8191;
					// A first frame more than 63 ahead of the current one is taken to lie before
					// the 8192 wrap, so 8191 is added to current for the comparison.
					if (firstFrame > currentFrame + 63)
					{
						currentFrame += 8191;
					}
					CAssert.Check(firstFrame < currentFrame, "");
					// For a request more than two frames behind current, the frame two later is
					// sent instead, since its packet also carries the requested frame and the one
					// after it. Step becomes 1, so the next pass starts right after the sent
					// frame. With current 100 and a request for 50 to 56, frames 52, 55 and 58 are
					// sent.
					if (firstFrame < currentFrame - 2)
					{
						firstFrame = firstFrame + 3 - 1 & 8191;
						step = 1;
					}
				}
				NetworkMatchSession.SyncSlot slot = NetworkMatchSession.OutputSlots[firstFrame & 63];
				CAssert.Check(slot.Header.GetKind() != MatchState2.b.Ping, "");
				if (slot.Header.GetKind() != MatchState2.b.Ping)
				{
					lock (MatchState2.ioo)
					{
						MatchState2.ioo.Start();
						slot.WriteTo(MatchState2.ioo);
						MatchState2.ioo.Send(PacketChannel.Reliable, null, false);
						NetworkMatchSession.ResendDoneCount++;
					}
				}
				// The loop ends once the frame just sent is the last requested one, or one or two
				// past it, since its packet then covers the last one.
				if (firstFrame == lastFrame || (firstFrame - 1 & 8191) == lastFrame || (firstFrame - 2 & 8191) == lastFrame)
				{
					return false;
				}
				firstFrame = firstFrame + step & 8191;
			}
			return false;
		}
		case MatchState2.b.Ping:
			// Only while Playing: the receive time is stamped on the reader, where
			// OnPacketReceived reads it, and numbers 0 and 1 are answered with the next number on
			// the unreliable channel.
			if (MatchState2.ieg == MatchState2.EStatus.Playing)
			{
				reader.ReceivedAt = ConfigStore.dzg();
				if (header.GetNumber() < 2)
				{
					lock (MatchState2.ioo)
					{
						id.Start(MatchState2.ioo, MatchState2.b.Ping, header.GetNumber() + 1);
						MatchState2.ioo.Send(PacketChannel.Unreliable, null, true);
					}
				}
			}
			break;
		}
		reader.dpf(position);
		return base.OnPacketSending(reader);
	}

	/// <summary>
	/// Loads the local players' profiles for the configured layout. Outside PlayerCfg 4, two slots
	/// two apart are loaded, shifted by ConfigStore.dzl(hosting). With PlayerCfg 4, the hosting
	/// side loads slots 0, 1 and 3 and gives player 3 PlayerRole.fdq, while the other side loads
	/// slots 2 and 3. In trial mode Localizer.djy is also called for the OnlineRanking profile
	/// data.
	/// </summary>
	internal static void ApplyPlayerSetup(bool hosting)
	{
		PlayerController[] players = CGameTe.MainCourt.Players;
		if (ConfigStore.Config.enb("NW_Intern", "PlayerCfg", 0, true) != 4)
		{
			CGameTe.MainCourt.LoadPlayer(1 - ConfigStore.dzl(hosting), true, 0);
			CGameTe.MainCourt.LoadPlayer(3 - ConfigStore.dzl(hosting), true, 2);
			players[1 - ConfigStore.dzl(hosting)].ApplyConfigToBank();
			players[3 - ConfigStore.dzl(hosting)].ApplyConfigToBank();
		}
		else if (hosting)
		{
			CGameTe.MainCourt.LoadPlayer(0, true, -1);
			CGameTe.MainCourt.LoadPlayer(1, true, -1);
			CGameTe.MainCourt.LoadPlayer(3, true, -1);
			players[0].ApplyConfigToBank();
			players[1].ApplyConfigToBank();
			players[3].ApplyConfigToBank();
			players[3].Profile.Soul = PlayerRole.fdq;
		}
		else
		{
			CGameTe.MainCourt.LoadPlayer(2, true, 0);
			players[2].ApplyConfigToBank();
			CGameTe.MainCourt.LoadPlayer(3, true, 1);
			players[3].ApplyConfigToBank();
		}
		if (GameSettings.m_Trial)
		{
			Localizer.djy("OnlineRanking", "Profiles/Mana.dat", true, null, false, true, false, true);
		}
	}

	/// <summary>
	/// Callback from JoinRoom; state is the PendingJoin built by NetJoin. On success while
	/// Connected, the host section's Court, Stadium and NbSet are first backed up as CourtBak,
	/// StadiumBak and NbSetBak, then overwritten by the room's settings, which are also copied onto
	/// MainCourt. SendHostState then sends this side's Connect data. The key binding and the dmu
	/// call on the request run whether or not the join worked.
	/// </summary>
	private static void OnJoinCompleted(bool success, object data, object state = null)
	{
		NetworkMatchSession.PendingJoin join = state as NetworkMatchSession.PendingJoin;
		if (success && MatchState2.ieg == MatchState2.EStatus.Connected)
		{
			string hostName = join.HostName;
			int slotIndex = join.SlotIndex;
			NetworkMatchSession.MatchSettings settings = MatchState2.OpenRooms[slotIndex].MatchSettings as NetworkMatchSession.MatchSettings;
			CAssert.Check(settings != null, "");
			if (settings != null)
			{
				ConfigStore.Config.eni("NW_Intern", "CourtBak", (double)ConfigStore.Config.enb(hostName, "Court", 0, true));
				ConfigStore.Config.eni("NW_Intern", "StadiumBak", (double)ConfigStore.Config.enb(hostName, "Stadium", -1, true));
				ConfigStore.Config.eni("NW_Intern", "NbSetBak", (double)ConfigStore.Config.enb(hostName, "NbSet", 1, true));
				ConfigStore.Config.eni(hostName, "Court", (double)settings.Court);
				ConfigStore.Config.eni(hostName, "Stadium", (double)settings.Stadium);
				ConfigStore.Config.eni(hostName, "NbSet", (double)settings.NbSet);
				ConfigStore.Config.eni("NW_Intern", "PlayerCfg", (double)settings.PlayerCfg);
				ConfigStore.Config.eni("NW_Intern", "SkillMode", (double)settings.SkillMode);
				ConfigStore.Config.eni("NW_Intern", "Arcade", (double)settings.Arcade);
				ConfigStore.Config.eni("NW_Intern", "Tiredness", (double)settings.Tiredness);
				// Each setting goes to a MainCourt field of another name: NbSet into FadeFrames,
				// PlayerCfg into Flags, and Tiredness into IsBallInPlay as a non-zero test.
				CGameTe.MainCourt.CourtIndex = settings.Court;
				CGameTe.MainCourt.FadeFrames = settings.NbSet;
				CGameTe.MainCourt.Flags = settings.PlayerCfg;
				CGameTe.MainCourt.DoubleFaults = settings.GamesPerSet;
				CGameTe.MainCourt.Scoreboard = (Difficulty2)settings.TieInLastSet;
				CGameTe.MainCourt.Map = (CCourt.ArcadeMode)settings.Arcade;
				CGameTe.MainCourt.SpeedIndex = settings.Preview;
				CGameTe.MainCourt.IsBallInPlay = (settings.Tiredness != 0);
			}
			Debug.LogFormat("\tConnection in progress with host '{0}' (pData = {1})\n", new object[]
			{
				MatchState2.OpenRooms[slotIndex].ijz,
				settings != null
			});
			NetworkMatchSession.SendHostState(data);
		}
		join.Request.hso.BindKey("JoinSession", -1);
		join.Request.hso.dmu(0.0, -1);
	}

	/// <summary>
	/// Handles the network script command at host.htm[index]. NetInit, NetHost, NetRoomInfo and any
	/// command not listed reach MenuManager2.uk after the switch. NetJoin, NetCancel, NetRematch
	/// and NetGiveUp return early and are not passed on.
	/// </summary>
	internal static void HandleMenuCommand(ScriptHost host, ref int index, int count, ref bool stop, ref int result, ScriptHost parent = null)
	{
		ScriptHost.ScriptCall call = host.htm[index];
		switch (call.Command)
		{
		case ScriptHost.CommandCode.NetInit:
			CGameTe.TourControl.InitializeSession();
			break;
		case ScriptHost.CommandCode.NetHost:
		{
			// The match options come from the section named by argument 5 and go both into
			// LocalSettings and into the hosted room's settings.
			string section = call.hso.dmw(5);
			MatchState2.h roomSettings = MatchState2.HostRoom;
			int court = ConfigStore.Config.enb(section, "Court", 1, true);
			int stadium = ConfigStore.Config.enb(section, "Stadium", 1, true);
			NetworkMatchSession.ResetSyncState();
			// Court 0 means the stadium's default ground: stadium 3 reads DefaultGround from
			// section Stadium03, with 7 as the fallback.
			if (court == 0)
			{
				court = ConfigStore.Config.enb("Stadium" + stadium.ToString("D2"), "DefaultGround", 7, true);
			}
			NetworkMatchSession.LocalSettings.Court = (sbyte)court;
			// Without 3D stadiums, the stadium number follows the court.
			NetworkMatchSession.LocalSettings.Stadium = (sbyte)(ConfigStore.Config.ena("3dEngine", "Stadium3d", true) ? stadium : court);
			NetworkMatchSession.LocalSettings.NbSet = (sbyte)ConfigStore.Config.enb(section, "NbSet", 1, true);
			NetworkMatchSession.LocalSettings.PlayerCfg = (sbyte)ConfigStore.Config.enb("NW_Intern", "PlayerCfg", 0, true);
			NetworkMatchSession.LocalSettings.GamesPerSet = (sbyte)ConfigStore.Config.enb(section, "GamesPerSet", 6, true);
			NetworkMatchSession.LocalSettings.TieInLastSet = (sbyte)ConfigStore.Config.enb(section, "TieInLastSet", 0, true);
			NetworkMatchSession.LocalSettings.Arcade = (sbyte)ConfigStore.Config.enb("Network", "Arcade", 0, true);
			NetworkMatchSession.LocalSettings.Preview = (sbyte)ConfigStore.Config.enb("Network", "Preview", 3, true);
			NetworkMatchSession.LocalSettings.Tiredness = (sbyte)ConfigStore.Config.enb("Network", "Tiredness", 0, true);
			NetworkMatchSession.LocalSettings.SkillMode = (sbyte)ConfigStore.Config.enb("Network", "SkillMode", 0, true);
			NetworkMatchSession.LocalSettings.Elo = (ushort)ConfigStore.Config.enb("OnlineRanking", "Elo", 1000, true);
			NetworkMatchSession.LocalSettings.NbGame = (ushort)ConfigStore.Config.enb("OnlineRanking", "NbGame", 0, true);
			int nbGiveUp = ConfigStore.Config.enb("OnlineRanking", "NbGiveUp", 0, true);
			// Rounded give-up percentage, adding half of NbGame before dividing: 3 give-ups in 40
			// games give (300 + 20) / 40 = 8. With no games it is 0, so there is no division by
			// zero.
			NetworkMatchSession.LocalSettings.NbGameRatio = (sbyte)((NetworkMatchSession.LocalSettings.NbGame > 0) ? (nbGiveUp * 100 + (NetworkMatchSession.LocalSettings.NbGame >> 1)) / NetworkMatchSession.LocalSettings.NbGame : 0);
			CGameTe.MainCourt.AudioBank = section;
			// The room's Trial value is 0 in trial mode; otherwise it is 2 or 1 depending on
			// call.hso.dmr(3).
			roomSettings.Set(MatchState2.h.a.Trial, GameSettings.m_Trial ? 0 : (call.hso.dmr(3) ? 2 : 1));
			roomSettings.Set(MatchState2.h.a.Court, court);
			roomSettings.Set(MatchState2.h.a.NbSet, (int)NetworkMatchSession.LocalSettings.NbSet);
			roomSettings.Set(MatchState2.h.a.PlayerCfg, (int)NetworkMatchSession.LocalSettings.PlayerCfg);
			roomSettings.Set(MatchState2.h.a.SkillMode, (int)NetworkMatchSession.LocalSettings.SkillMode);
			roomSettings.Set(MatchState2.h.a.GamesPerSet, (int)NetworkMatchSession.LocalSettings.GamesPerSet);
			roomSettings.Set(MatchState2.h.a.Arcade, (int)NetworkMatchSession.LocalSettings.Arcade);
			roomSettings.Set(MatchState2.h.a.Preview, (int)NetworkMatchSession.LocalSettings.Preview);
			roomSettings.Set(MatchState2.h.a.Tiredness, (int)NetworkMatchSession.LocalSettings.Tiredness);
			roomSettings.Elo = NetworkMatchSession.LocalSettings.Elo;
			roomSettings.NbGame = NetworkMatchSession.LocalSettings.NbGame;
			roomSettings.GiveUpPercent = NetworkMatchSession.LocalSettings.NbGameRatio;
			break;
		}
		case ScriptHost.CommandCode.NetJoin:
		{
			string hostName = call.hso.dmw(1);
			int slotIndex = (int)call.hso.dmo(0);
			NetworkMatchSession.MatchSettings settings = MatchState2.OpenRooms[slotIndex].MatchSettings as NetworkMatchSession.MatchSettings;
			NetworkMatchSession.ResetSyncState();
			// Unless a connection is already under way, the room's PlayerCfg is adopted and this
			// side's players are set up as non-hosting before JoinRoom is called; OnJoinCompleted
			// receives the PendingJoin as its state.
			if (MatchState2.ieg != MatchState2.EStatus.Connecting)
			{
				CGameTe.MainCourt.AudioBank = hostName;
				if (settings != null)
				{
					ConfigStore.Config.eni("NW_Intern", "PlayerCfg", (double)settings.PlayerCfg);
					CGameTe.MainCourt.Flags = settings.PlayerCfg;
				}
				NetworkMatchSession.ApplyPlayerSetup(false);
			}
			NetworkMatchSession.PendingJoin join = new NetworkMatchSession.PendingJoin
			{
				Request = call,
				HostName = hostName,
				SlotIndex = slotIndex
			};
			MatchState2.JoinRoom(call.hso.dmp(0), new MatchState2.r(NetworkMatchSession.OnJoinCompleted), join);
			return;
		}
		case ScriptHost.CommandCode.NetRoomInfo:
		{
			// Copies a listed room's settings into the config section named by argument 1 as Sv
			// keys; a negative room argument leaves the section untouched.
			IniFile.CSection csection = ConfigStore.Config.emr(call.hso.dmw(1), false, false);
			int room = (int)call.hso.dmo(0);
			if (room >= 0)
			{
				room = MatchState2.RoomIndex(room, call.hso.dmo(2) != 0.0);
				MatchState2.k roomEntry = MatchState2.Rooms[room];
				MatchState2.h roomSettings = roomEntry.RoomSettings;
				csection.emh("SvTrial", (double)roomSettings.Get(MatchState2.h.a.Trial), ConfigStore.Config);
				csection.emh("SvPlayerCfg", (double)roomSettings.Get(MatchState2.h.a.PlayerCfg), ConfigStore.Config);
				csection.emh("SvNbSet", (double)roomSettings.Get(MatchState2.h.a.NbSet), ConfigStore.Config);
				csection.emh("SvSkillMode", (double)roomSettings.Get(MatchState2.h.a.SkillMode), ConfigStore.Config);
				csection.emh("SvGames", (double)roomSettings.Get(MatchState2.h.a.GamesPerSet), ConfigStore.Config);
				int autoCourtCount = ConfigStore.Config.enb("Intern", "AutoNbCourt", CGame.BaseCourtCount, true);
				int roomCourt = roomSettings.Get(MatchState2.h.a.Court);
				// A court number above AutoNbCourt is shown as the first court after
				// AutoNbBaseCourt; both keys default to CGame.BaseCourtCount.
				if (roomCourt > autoCourtCount)
				{
					csection.emh("SvCourt", (double)(1 + ConfigStore.Config.enb("Intern", "AutoNbBaseCourt", CGame.BaseCourtCount, true)), ConfigStore.Config);
				}
				else
				{
					csection.emh("SvCourt", (double)roomCourt, ConfigStore.Config);
				}
				csection.emh("SvELO", (double)roomSettings.Elo, ConfigStore.Config);
				// SvNbGame is text such as "40 -8%".
				string value = string.Format("{0:D} -{1:D}%", roomSettings.NbGame, roomSettings.GiveUpPercent);
				csection.emg("SvNbGame", value, ConfigStore.Config);
				csection.emh("SvArcade", (double)roomSettings.Get(MatchState2.h.a.Arcade), ConfigStore.Config);
				csection.emh("SvPreview", (double)roomSettings.Get(MatchState2.h.a.Preview), ConfigStore.Config);
				csection.emh("SvTiredness", (double)roomSettings.Get(MatchState2.h.a.Tiredness), ConfigStore.Config);
				csection.emh("SvReputation", (double)roomSettings.Reputation, ConfigStore.Config);
				if (roomEntry.HasName())
				{
					csection.emg("SvName", roomEntry.Name, ConfigStore.Config);
				}
			}
			break;
		}
		// NetCancel is sent only while Connected, NetRematch only while Playing, and NetGiveUp
		// always. All three pass false, so the send is not limited to Playing and PendingPeerState
		// is left alone.
		case ScriptHost.CommandCode.NetCancel:
			if (MatchState2.ieg == MatchState2.EStatus.Connected)
			{
				NetworkMatchSession.SendPeerState(MatchState2.PeerState.Cancel, false);
			}
			return;
		case ScriptHost.CommandCode.NetRematch:
			if (MatchState2.ieg == MatchState2.EStatus.Playing)
			{
				NetworkMatchSession.SendPeerState(MatchState2.PeerState.Rematch, false);
			}
			return;
		case ScriptHost.CommandCode.NetGiveUp:
			NetworkMatchSession.SendPeerState(MatchState2.PeerState.GiveUp, false);
			return;
		}
		CGameTe.MenuManager2.uk(host, ref index, count, ref stop, ref result, parent);
	}

	/// <summary>
	/// Players with fewer games than Network/NbNewPlayerGame (default 10) get level 5. Otherwise
	/// the level counts the thresholds, tried from highest down, that the Elo is below. With the
	/// defaults 3500, 1800, 1300 and 800, Elo 4000 gives 0, 2000 gives 1 and 500 gives 4. Each
	/// threshold can be replaced through its paired NW_Intern key.
	/// </summary>
	internal static int ComputeLevel(int elo, int nbGame)
	{
		if (nbGame < ConfigStore.Config.enb("Network", "NbNewPlayerGame", 10, true))
		{
			return 5;
		}
		int level = 0;
		while (level < NetworkMatchSession.LevelKeys.Length && elo < ConfigStore.Config.enb("NW_Intern", NetworkMatchSession.LevelKeys[level], NetworkMatchSession.LevelThresholds[level], true))
		{
			level++;
		}
		return level;
	}

	/// <summary>
	/// Returns the lockstep state to a fresh session. LastReceivedFrame 8191 is frame -1 modulo
	/// 8192, so the first packet, frame 0, counts as contiguous. Every slot is emptied through
	/// Reset. LastSyncFrame -1 makes OnPacketReceived store only frames 0 to 60 until the first
	/// frame is consumed.
	/// </summary>
	internal static void ResetSyncState()
	{
		NetworkMatchSession.SlowFrameCount = 0;
		NetworkMatchSession.OutputCounter = 0;
		NetworkMatchSession.PendingFrameCount = 0;
		NetworkMatchSession.PrevPendingFrames = (NetworkMatchSession.PrevSlowFrames = 0);
		NetworkMatchSession.LastReceivedFrame = 8191;
		NetworkMatchSession.LastResendFrame = -1;
		NetworkMatchSession.ResendPhaseState = NetworkMatchSession.ResendPhase.Idle;
		NetworkMatchSession.ResendStartTime = 0L;
		NetworkMatchSession.IsBusy = false;
		for (int i = 0; i < NetworkMatchSession.InputSlots.Length; i++)
		{
			NetworkMatchSession.InputSlots[i].Reset();
		}
		for (int j = 0; j < NetworkMatchSession.OutputSlots.Length; j++)
		{
			NetworkMatchSession.OutputSlots[j].Reset();
		}
		for (int k = 0; k < NetworkMatchSession.FrameSnapshotBuffer.Length; k++)
		{
			NetworkMatchSession.FrameSnapshotBuffer[k].ClearSnapshot();
		}
		NetworkMatchSession.LastSyncFrame = -1;
		NetworkMatchSession.PrevResendDoneCount = 0;
		NetworkMatchSession.PrevResendAskedCount = 0;
		NetworkMatchSession.ResendDoneCount = 0;
		NetworkMatchSession.ResendAskedCount = 0;
	}

	/// <summary>
	/// Returns the share of slow frames among the frames received since the previous call: slow 100
	/// to 110 and received 250 to 300 give 10 / 50 = 0.2. With no new frames it returns 1. Each
	/// call moves the baseline forward.
	/// </summary>
	internal static float ComputeSyncRatio()
	{
		float result = (NetworkMatchSession.PendingFrameCount - NetworkMatchSession.PrevPendingFrames > 0) ? ((float)(NetworkMatchSession.SlowFrameCount - NetworkMatchSession.PrevSlowFrames) / (float)(NetworkMatchSession.PendingFrameCount - NetworkMatchSession.PrevPendingFrames)) : 1f;
		NetworkMatchSession.PrevSlowFrames = NetworkMatchSession.SlowFrameCount;
		NetworkMatchSession.PrevPendingFrames = NetworkMatchSession.PendingFrameCount;
		return result;
	}

	/// <summary>
	/// Sends this side's Connect packet: ranking figures, CounterBalance, MatchState2.imn, one
	/// block per sent player and ConnectionEndMarker. The field order must match
	/// ReceiveConnectionInfo exactly, because the stream carries no tags. It also sets the status
	/// to Connecting and the stored peer state to Ready.
	/// </summary>
	internal static bool SendHostState(object state = null)
	{
		CCourt court = CGameTe.MainCourt;
		PlayerController[] players = court.Players;
		CAssert.Check(CGameTe.MainCourt.Phase == MatchPhase.bjv, "");
		CGameTe.MainCourt.Phase = MatchPhase.bjv;
		MatchState2.ieg = MatchState2.EStatus.Connecting;
		NetworkMatchSession.SetPeerState(MatchState2.PeerState.Ready);
		// The buffer is sized for the header, three player blocks plus the profile version size,
		// and 12 bytes for the fixed fields.
		ByteWriter writer = new ByteWriter(MatchState2.d.Size() + (NetworkMatchSession.PlayerDataSizing.GetPacketSize() + CoachState.PlayerState.PlayerProfile.GetProfileVersion()) * 3 + 12);
		id.Start(writer, MatchState2.b.Connect, -1);
		int elo = ConfigStore.Config.enb("OnlineRanking", "Elo", 1000, true);
		int nbGame = ConfigStore.Config.enb("OnlineRanking", "NbGame", 0, true);
		int nbGiveUp = ConfigStore.Config.enb("OnlineRanking", "NbGiveUp", -1, true);
		int checksum = ConfigStore.Config.enb("OnlineRanking", "Mana", 0, true);
		// The stored Mana value must equal a check value built from the other figures. When
		// NbGiveUp was never stored and reads -1, that value is ((elo + 1) * (nbGame + 1)) masked
		// to 16 bits and XORed with 4660; otherwise nbGiveUp is added before masking and 4664 is
		// used. Elo 1000 with 9 games gives the product 1001 * 10 = 10010. On a mismatch, all
		// three figures are reset to 1000, 0 and 0 and reported through SendOnlineRanking.
		int expected;
		if (nbGiveUp == -1)
		{
			expected = ((elo + 1) * (nbGame + 1) & 65535 ^ 4660);
		}
		else
		{
			expected = ((elo + 1) * (nbGame + 1) + nbGiveUp & 65535 ^ 4664);
		}
		// Clamped to 0..250 so the value fits the single byte written below.
		court.CounterBalance = Fixed.dda(UnityEngine.Mathf.Clamp(ConfigStore.Config.enb("NW_Intern", "CounterBalance", 50, true), 0, 250));
		if (nbGiveUp == -1)
		{
			nbGiveUp = 0;
		}
		if (checksum != expected)
		{
			elo = 1000;
			nbGame = 0;
			nbGiveUp = 0;
			GameSettings.m_pCurrent.SendOnlineRanking(elo, nbGame, nbGiveUp, false, false, true);
		}
		// The clamps keep Elo and NbGame within the ushort fields; the stored Level uses the
		// clamped values.
		elo = UnityEngine.Mathf.Clamp(elo, 300, 30000);
		nbGame = Mathf.Min(30000, nbGame);
		ConfigStore.Config.eni("OnlineRanking", "Level", (double)NetworkMatchSession.ComputeLevel(elo, nbGame));
		writer.WriteBool(GameSettings.m_Trial);
		writer.WriteUShort((ushort)elo);
		writer.WriteUShort((ushort)nbGame);
		writer.WriteUShort((ushort)nbGiveUp);
		writer.WriteByte((byte)court.CounterBalance.dcm());
		writer.WriteInt(MatchState2.imn);
		// The slots sent depend on PlayerCfg and MatchState2.ima. ReceiveConnectionInfo makes the
		// mirrored choice with MatchState2.ima tested the other way round, so the two loops must
		// change together. PlayerCfg 4 sends slots 2 and 3, or 0, 1 and 3; other layouts send
		// every second slot up to 2 or 4.
		int playerCfg = ConfigStore.Config.enb("NW_Intern", "PlayerCfg", 0, true);
		int first;
		int end;
		int step;
		int skip = -1;
		if (playerCfg == 4)
		{
			if (!MatchState2.ima)
			{
				first = 2;
				end = 4;
			}
			else
			{
				first = 0;
				end = 4;
				skip = 2;
			}
			step = 1;
		}
		else
		{
			first = 1 - ConfigStore.dzl(MatchState2.ima);
			end = ((playerCfg == 0) ? 2 : 4);
			step = 2;
		}
		if (players[first].Profile.Soul != PlayerRole.fdp)
		{
			players[first].Profile.Soul = PlayerRole.fdp;
		}
		NetworkMatchSession.ActivePlayerCount = 0;
		// Every player starts with IsDiving set. The loop clears it for the players this side
		// drives, and the flag later decides which list each player joins.
		for (int i = 0; i < 4; i++)
		{
			players[i].IsDiving = true;
		}
		int slot;
		for (slot = first; slot < end; slot += step)
		{
			if (slot != skip)
			{
				PlayerController player = players[slot];
				// With PlayerCfg 4 on the MatchState2.ima side, slot 3 is still written but is
				// neither cleared nor counted as active.
				if (playerCfg != 4 || slot < 3 || !MatchState2.ima)
				{
					player.IsDiving = false;
					if (player.Profile.Soul == PlayerRole.fdp)
					{
						NetworkMatchSession.ActivePlayerCount++;
					}
				}
				// Per player, the block holds the profile, bank name, grunt and style, animation
				// names, the reload flag, 42 attribute bytes, 38 modifier bytes, the outfit count
				// with that many outfits, and the face features.
				player.Profile.SaveProfile(writer);
				CPlayerBnk bank = player.Bank;
				writer.WriteString(bank.Name);
				writer.WriteString(bank.Grunt);
				writer.WriteByte(bank.GruntFrequency);
				writer.WriteByte((byte)bank.Style);
				for (int k = 0; k < bank.AnimationNames.Length; k++)
				{
					writer.WriteString(bank.AnimationNames[k]);
				}
				writer.WriteBool(player.ReloadRequested);
				for (int l = 0; l < 42; l++)
				{
					byte value = (byte)Fixed.ddb(Fixed.ddi(Fixed.dei(player.Attributes[l], 2), FixedFactory.hiq));
					writer.WriteByte(value);
				}
				for (int m = 0; m < 38; m++)
				{
					byte value2 = (byte)Fixed.ddb(Fixed.dem(player.Modifiers[m].dcm(), FixedFactory.hio));
					writer.WriteByte(value2);
				}
				int outfitCount;
				// Outfits are counted up to the first empty title; entries after it are not sent.
				for (outfitCount = 0; outfitCount < bank.Outfit.Length; outfitCount++)
				{
					if (string.IsNullOrEmpty(bank.Outfit[outfitCount].Title))
					{
						break;
					}
				}
				writer.WriteByte((byte)outfitCount);
				for (int n = 0; n < outfitCount; n++)
				{
					bank.Outfit[n].Write(writer);
				}
				for (int f = 0; f < bank.FaceFeatures.Length; f++)
				{
					writer.WriteSByte(bank.FaceFeatures[f]);
				}
			}
		}
		// After the loop, slot is one step past the last slot sent. In layouts with end 2, that
		// slot (2 or 3) is also cleared so each list gets two players. Starting at 0, players 0
		// and 2 end up local and players 1 and 3 belong to the peer.
		if (playerCfg != 4 && slot < 4)
		{
			players[slot].IsDiving = false;
		}
		int aceCount = 0;
		int firstPairCount = 0;
		// Players still flagged go to PlayerAces, the peer's side used by SyncSlot.ReadFrom and
		// ProcessFrame; the rest go to FirstPairIndices, which are packed into outgoing inputs.
		for (int p = 0; p < 4; p++)
		{
			if (players[p].IsDiving)
			{
				court.PlayerAces[aceCount++] = p;
			}
			else
			{
				court.FirstPairIndices[firstPairCount++] = p;
			}
		}
		CAssert.Check(aceCount == 2 && firstPairCount == 2, "");
		// The marker closes the packet so the receiver can assert it read exactly what was
		// written.
		writer.WriteByte(NetworkMatchSession.ConnectionEndMarker);
		writer.SendWithHeader(PacketChannel.Reliable, new MatchState2.s(MatchState2.b.Connect), state, false);
		return true;
	}

	/// <summary>
	/// Reads the peer's Connect packet in the order SendHostState wrote it and fills the matching
	/// player slots. The peer's Elo goes to MatchState2.imu, and its name, Elo, game record and
	/// level are stored under NW_Intern keys. Career data is then cleared from every player that is
	/// not PlayerRole.fdm.
	/// </summary>
	internal static void ReceiveConnectionInfo(ByteReader reader)
	{
		NetworkMatchSession.IsPeerTrial = reader.dpo();
		// The session counts as offline when either side is in trial mode.
		NetworkMatchSession.IsOfflineMode = (NetworkMatchSession.IsPeerTrial || GameSettings.m_Trial);
		MatchState2.imu = reader.dpl();
		int nbGame = reader.dpl();
		int nbGiveUp = reader.dpl();
		CCourt court = CGameTe.MainCourt;
		court.CounterBalance = Fixed.dda((int)reader.ReadByte());
		MatchState2.PeerEmailCode = reader.dpi();
		// A received code of 0 is stored as -1.
		if (MatchState2.PeerEmailCode == 0)
		{
			MatchState2.PeerEmailCode = -1;
		}
		Debug.LogFormat("ConnectingReceiving: Hosting = {0} ; Current Status = {1} ; NbPeer = {2}", new object[]
		{
			MatchState2.ima,
			MatchState2.ieg,
			NetSocket.PeerCount
		});
		PlayerController[] players = court.Players;
		int playerCfg = ConfigStore.Config.enb("NW_Intern", "PlayerCfg", 0, true);
		int first;
		int end;
		int step;
		int skip = -1;
		if (playerCfg == 4)
		{
			if (MatchState2.ima)
			{
				first = 2;
				end = 4;
			}
			else
			{
				first = 0;
				end = 4;
				skip = 2;
			}
			step = 1;
		}
		else
		{
			first = ConfigStore.dzl(MatchState2.ima);
			end = ((playerCfg == 0) ? 2 : 4);
			step = 2;
		}
		NetworkMatchSession.ReceivedPlayerCount = 0;
		for (int i = first; i < end; i += step)
		{
			if (i != skip)
			{
				PlayerController player = players[i];
				// In layout 4, slot 3 is conditional. On the MatchState2.ima side, a reader.dpq
				// result other than 1 stops reading; on the other side, a slot 3 player with
				// PlayerRole.fdp stops it. Either way the loop ends before the marker check.
				if (playerCfg == 4 && i == 3)
				{
					if (MatchState2.ima)
					{
						if (reader.dpq() != 1)
						{
							break;
						}
					}
					else if (player.Profile.Soul == PlayerRole.fdp)
					{
						break;
					}
				}
				Debug.LogFormat("\tReceiving Player #{0}", new object[]
				{
					player.CourtSlot
				});
				player.Profile.LoadProfile(reader);
				CPlayerBnk bank = player.Bank;
				bank.Name = reader.dpp();
				bank.Grunt = reader.dpp();
				bank.GruntFrequency = reader.ReadByte();
				bank.Style = (PlayStyle)reader.ReadByte();
				for (int j = 0; j < bank.AnimationNames.Length; j++)
				{
					bank.AnimationNames[j] = reader.dpp();
				}
				player.ReloadRequested = reader.dpo();
				for (int k = 0; k < 42; k++)
				{
					player.Attributes[k] = Fixed.ddn(FixedFactory.dew((int)reader.ReadByte()), 1);
				}
				for (int l = 0; l < 38; l++)
				{
					byte value = reader.ReadByte();
					// A modifier byte of 255 is read back as -1.
					player.Modifiers[l] = Fixed.dda((value != byte.MaxValue) ? value : -1);
				}
				// The outfit count is capped at the local outfit array length.
				int outfitCount = Math.Min((int)reader.ReadByte(), bank.Outfit.Length);
				for (int m = 0; m < outfitCount; m++)
				{
					bank.Outfit[m].Read(reader);
				}
				for (int n = 0; n < bank.FaceFeatures.Length; n++)
				{
					bank.FaceFeatures[n] = reader.dpn();
				}
				if (player.Profile.Soul == PlayerRole.fdp)
				{
					NetworkMatchSession.ReceivedPlayerCount++;
				}
				player.LevelFactor = Fixed.dek(new Fixed((int)player.Profile.SubLevel), 250);
				bank.TourNum = -1;
				bank.RefreshNames(true);
				player.SaveBaseline();
			}
		}
		// The marker check catches a player layout or field order that differs between the two
		// sides.
		CAssert.Check(reader.ReadByte() == NetworkMatchSession.ConnectionEndMarker, "es_ConnectingCheck failed !");
		// Same rounded give-up percentage as in NetHost, giving text such as "40 -8%".
		NetworkMatchSession.NbGameEloText = string.Format("{0:0} -{1:0}%", nbGame, (nbGame != 0) ? ((nbGiveUp * 100 + (nbGame >> 1)) / nbGame) : 0);
		ConfigStore.Config.enf("NW_Intern", "Other", players[first].Bank.Name);
		ConfigStore.Config.eni("NW_Intern", "OtherELO", (double)MatchState2.imu);
		ConfigStore.Config.enf("NW_Intern", "OtherNbGameELO", NetworkMatchSession.NbGameEloText);
		ConfigStore.Config.eni("NW_Intern", "OtherLevel", (double)NetworkMatchSession.ComputeLevel(MatchState2.imu, nbGame));
		// Career data is cleared for every non-fdm player on the court, local ones included.
		for (int p = 0; p < players.Length; p++)
		{
			PlayerController other = players[p];
			if (other.Profile.Soul != PlayerRole.fdm)
			{
				CPlayerBnk otherBank = other.Bank;
				ArrayUtil.ckh<float>(otherBank.Skill);
				ArrayUtil.ckh<float>(otherBank.BaseSkills);
				ArrayUtil.ckh<float>(otherBank.Talent);
				ArrayUtil.ckh<float>(otherBank.Potential);
				otherBank.RankPerYear = null;
				ArrayUtil.ckh<short>(otherBank.BirthAndCareerDates);
				otherBank.SingleDoublePerYear = null;
				otherBank.Rank = 0;
				otherBank.JuniorNbDay = 0;
			}
		}
	}

	/// <summary>
	/// A negative frame asks for that single frame, negated and masked to 13 bits. Zero or more
	/// asks for LastReceivedFrame + 1 through frame - 3, the frames that the packet for frame did
	/// not carry. Each request adds to ResendAskedCount, and flush pushes it out at once.
	/// </summary>
	internal static void SendResendRequest(int frame = -1, bool flush = false)
	{
		lock (MatchState2.ioo)
		{
			id.Start(MatchState2.ioo, MatchState2.b.Resend, -1);
			short firstFrame;
			short lastFrame;
			if (frame < 0)
			{
				firstFrame = (lastFrame = (short)(-frame & 8191));
			}
			else
			{
				firstFrame = (short)(NetworkMatchSession.LastReceivedFrame + 1 & 8191);
				lastFrame = (short)(frame - 3 & 8191);
			}
			MatchState2.ioo.WriteShort(firstFrame);
			MatchState2.ioo.WriteShort(lastFrame);
			MatchState2.ioo.Send(PacketChannel.Reliable, null, false);
			NetworkMatchSession.ResendAskedCount++;
		}
		if (flush)
		{
			NetSender.Flush();
		}
	}

	/// <summary>
	/// With onlyWhilePlaying, the default, nothing is sent unless the status is Playing, and the
	/// state is recorded in PendingPeerState. With false, the state is sent in any status and not
	/// recorded. Sending goes out on the ordered channel under the lock on MatchState2.ion.
	/// </summary>
	internal static void SendPeerState(MatchState2.PeerState state, bool onlyWhilePlaying = true)
	{
		if (onlyWhilePlaying)
		{
			if (MatchState2.ieg != MatchState2.EStatus.Playing)
			{
				return;
			}
		}
		lock (MatchState2.ion)
		{
			id.Start(MatchState2.ion, MatchState2.b.State, -1);
			MatchState2.ion.WriteByte((byte)state);
			if (onlyWhilePlaying)
			{
				NetworkMatchSession.PendingPeerState = state;
			}
			MatchState2.ion.Send(PacketChannel.Ordered, null, false);
		}
	}

	/// <summary>
	/// Stores the peer state and mirrors it under NW_Intern/OtherPeerState as a number.
	/// </summary>
	internal static void SetPeerState(MatchState2.PeerState state)
	{
		MatchState2.ilz = state;
		ConfigStore.Config.eni("NW_Intern", "OtherPeerState", (double)((int)state));
	}

	/// <summary>
	/// While Playing, the peer is marked Left. If no net action is queued, the phase is neither bju
	/// nor bjv and a menu manager exists, a net action and TrialSecondsLeft -3 are set and the menu
	/// flags are refreshed; the replay court is also unpaused. MatchState2.OnPeerLeft runs in every
	/// case.
	/// </summary>
	internal static void ReturnToMenuState(bool notify = true)
	{
		if (MatchState2.ieg == MatchState2.EStatus.Playing)
		{
			NetworkMatchSession.SetPeerState(MatchState2.PeerState.Left);
			if (CGameTe.MainCourt.Phase != MatchPhase.bju && CGameTe.MainCourt.Phase != MatchPhase.bjv && CGameTe.PendingNetAction == 0 && GameSettings.m_pMenuManager != null)
			{
				CGameTe.TrialSecondsLeft = -3f;
				CGameTe.PendingNetAction = ConfigStore.dzl(!MatchState2.ima) + 1;
				CGameTe.UpdateMenuFlags();
			}
			CGameTe.ReplayCourt.IsPaused = false;
		}
		MatchState2.OnPeerLeft();
	}

	internal void InitializeSession()
	{
		// Runs once: after the first call HostSettings is set and later calls return here.
		if (MatchState2.HostSettings != null)
		{
			return;
		}
		NetSocket.SessionSize = 2;
		MatchState2.HostSettings = NetworkMatchSession.LocalSettings;
		NetworkMatchSession.PacketLossRate = ConfigStore.Config.ene("Network", "PacketLoss", 0f);
		NetworkMatchSession.CheckSynchro = ConfigStore.Config.ena("Network", "CheckSynchro", false);
		MatchState2.PresetChatCount = 24;
		NetworkMatchSession.ResyncFrame = -1;
		NetSocket.GameKey = "TE4";
		base.Initialize();
		// Each of the 42 skills with a positive category adds its room above level 80: category 2
		// adds the curve difference between 100 and 80, and other categories add 20. Ten such
		// skills with none in category 2 give 200 points.
		int pointsLeft = 0;
		int baseLevel = 80;
		int baseCurve = CCourt.ComputeCurve(Fixed.dda(baseLevel)).dcm();
		int maxCurve = CCourt.ComputeCurve(Fixed.dda(100)).dcm();
		for (int i = 0; i < 42; i++)
		{
			if (CPlayerBnk.SkillCategories[i] > 0)
			{
				if (CPlayerBnk.SkillCategories[i] == 2)
				{
					pointsLeft += maxCurve - baseCurve;
				}
				else
				{
					pointsLeft += 100 - baseLevel;
				}
			}
		}
		ConfigStore.Config.eni("NW_Intern", "NbSkillPointLeft", (double)pointsLeft);
		ConfigStore.Config.enh("NW_Intern", "MaxPlayerTalent", 2UL);
	}

	internal bool UpdateInterface(bool noWait = false)
	{
		// Starting from !IsBusy means a ProcessFrame that throws leaves the busy state unchanged.
		bool ready = !NetworkMatchSession.IsBusy;
		ThreadLocks.Enter(LockKind.Interface);
		try
		{
			ready = this.ProcessFrame(noWait);
			ThreadLocks.dyr(LockKind.Interface);
		}
		catch (Exception ex)
		{
			ThreadLocks.Log("Crashed in InterfaceUpdated()", ex, ScriptHost.dgw() + CGame.WorldTour.DescribeState());
			ThreadLocks.dys(LockKind.Interface, ex);
		}
		NetSender.Flush();
		// The busy state changes only when the result changes: success while busy clears it, and
		// failure while not busy sets it. Each change calls GameSettings.cmn with 0 or 1, and
		// becoming busy also sets NeedsRefresh.
		if (ready == NetworkMatchSession.IsBusy)
		{
			NetworkMatchSession.IsBusy = !ready;
			GameSettings.cmn(NetworkMatchSession.IsBusy ? 0f : 1f);
			if (NetworkMatchSession.IsBusy)
			{
				CGameTe.NeedsRefresh = true;
			}
		}
		return ready;
	}

	internal static bool IsSlotReady(NetworkMatchSession.SyncSlot slot)
	{
		// A Ping kind is the empty marker left by Reset and by consumption in ProcessFrame.
		return slot.Header.GetKind() != MatchState2.b.Ping;
	}

	/// <summary>
	/// Performs one lockstep step. While the resend phase is Idle, it builds and sends this side's
	/// next frame. It then takes the peer's frame MatchState2.vt + 1 behind, waiting for it unless
	/// noWait, and applies both sides' inputs, scores and saved state to the players. It returns
	/// false while that frame is missing, and in that case no new frame is built until it arrives.
	/// </summary>
	internal bool ProcessFrame(bool noWait)
	{
		CCourt court = CGameTe.MainCourt;
		double now = ConfigStore.dzg();
		// The host pings every second. While a ping is unanswered (PingPending), it waits 5 seconds before
		// sending another.
		if (MatchState2.ima && now >= MatchState2.PingTime + 1000.0 + 4000.0 * (double)ConfigStore.dzl(MatchState2.PingPending))
		{
			id.Start(MatchState2.ion, MatchState2.b.Ping, 0);
			MatchState2.ion.Send(PacketChannel.Unreliable, null, false);
			MatchState2.PingPending = true;
			MatchState2.PingTime = now;
		}
		lock (NetworkMatchSession.SyncLock)
		{
			if (NetworkMatchSession.ResendPhaseState == NetworkMatchSession.ResendPhase.Idle)
			{
				// Each outgoing packet repeats the previous two frames, so one or two lost packets
				// do not lose input.
				NetworkMatchSession.SyncSlot older = NetworkMatchSession.OutputSlots[NetworkMatchSession.OutputCounter - 2 & 63];
				NetworkMatchSession.SyncSlot previous = NetworkMatchSession.OutputSlots[NetworkMatchSession.OutputCounter - 1 & 63];
				NetworkMatchSession.SyncSlot current = NetworkMatchSession.OutputSlots[NetworkMatchSession.OutputCounter & 63];
				current.Header = new MatchState2.d(MatchState2.b.Input, NetworkMatchSession.OutputCounter);
				current.Inputs[0].Data = 0;
				int count = 0;
				for (int i = 0; i < 2; i++)
				{
					PlayerController player = court.Players[court.FirstPairIndices[i]];
					if (player.Profile.Soul == PlayerRole.fdp)
					{
						current.Inputs[count].Data = 0;
						current.Inputs[count].Button = player.ActionCost;
						current.Inputs[count].Angle = player.PhaseCount;
						current.Inputs[count].Stroke = player.PhaseTarget;
						current.Inputs[count].Button = player.ActionCost;
						// With two active players, current inputs fill entries 0 and 1, previous
						// ones 2 and 3, and older ones 4 and 5.
						current.Inputs[count + NetworkMatchSession.ActivePlayerCount] = previous.Inputs[count];
						current.Inputs[count + NetworkMatchSession.ActivePlayerCount * 2] = older.Inputs[count];
						// Controls are cleared once packed; the players get them back from the
						// delayed local slot further down.
						player.CarryPower = (player.Cooldown = Fixed.dda(player.ActionCost = 0));
						count++;
					}
				}
				CAssert.Check(count == NetworkMatchSession.ActivePlayerCount, "");
				current.Inputs[0].Score = NetworkMatchSession.PendingScore;
				NetworkMatchSession.PendingScore = 0;
				if (current.Inputs[0].Score == 0)
				{
					// The frame after a scored frame carries a resync offset, OutputCounter -
					// PendingFrameCount + 1. It shares bits 1 to 10 of Inputs[0] with Stroke,
					// Button and the low Angle bits, so it overwrites them.
					if (current.Inputs[NetworkMatchSession.ActivePlayerCount].Score == 1 || current.Inputs[NetworkMatchSession.ActivePlayerCount].Score == 2)
					{
						current.Inputs[0].HasResync = true;
						current.Inputs[0].ResyncOffset = NetworkMatchSession.OutputCounter - NetworkMatchSession.PendingFrameCount + 1;
					}
				}
				int extraCount = 0;
				if (court.BallInPlay)
				{
					// At a ball-in-play frame, the stamina, charge and attributes 24 and 25 of
					// each non-fdm local player are saved into Extra, and ResyncFrame remembers
					// the frame.
					NetworkMatchSession.ResyncFrame = NetworkMatchSession.OutputCounter;
					court.BallInPlay = false;
					for (int j = 0; j < 2; j++)
					{
						PlayerController player2 = court.Players[court.FirstPairIndices[j]];
						if (player2.Profile.Soul != PlayerRole.fdm)
						{
							extraCount = current.SaveState(player2, extraCount);
						}
					}
				}
				else if (NetworkMatchSession.ResyncFrame >= 0)
				{
					// For the next two frames the same Extra entries are copied forward. The state
					// then rides in three consecutive packets, and any one of them fills all three
					// slots on the receiving side.
					for (int k = 0; k < 2; k++)
					{
						if (NetworkMatchSession.OutputCounter - 1 - k == NetworkMatchSession.ResyncFrame)
						{
							NetworkMatchSession.SyncSlot source = (k == 0) ? previous : older;
							for (int l = 0; l < 2; l++)
							{
								if (court.Players[court.FirstPairIndices[l]].Profile.Soul != PlayerRole.fdm)
								{
									for (int m = 0; m < 4; m++)
									{
										current.Extra[extraCount] = source.Extra[extraCount];
										extraCount++;
									}
								}
							}
							break;
						}
					}
				}
				current.ExtraLength = extraCount;
				MatchState2.ion.Start();
				current.WriteTo(MatchState2.ion);
				// When NetSender.LinkQuality is 2 or more, only odd frames and the resync frame go
				// out; the three-frame history in each packet still covers the even frames.
				for (int n = 0; n < MatchState2.igh.Length; n++)
				{
					if (MatchState2.igh[n].drm() && (NetSender.LinkQuality(MatchState2.igh[n].Address) < 2 || (NetworkMatchSession.OutputCounter & 1) != 0 || NetworkMatchSession.OutputCounter == NetworkMatchSession.ResyncFrame))
					{
						MatchState2.ion.Send(PacketChannel.Unreliable, MatchState2.igh[n].Address, false);
					}
				}
				// OutputCounter counts the frames built and is not masked; slots use & 63 and
				// frame numbers use & 8191.
				NetworkMatchSession.OutputCounter++;
			}
		}
		// Until more than MatchState2.vt frames exist, nothing is due from the peer, so every
		// player is held still and the call reports ready.
		if (NetworkMatchSession.OutputCounter <= MatchState2.vt)
		{
			for (int p = 0; p < 4; p++)
			{
				PlayerController player3 = court.Players[p];
				player3.CarryPower = Fixed.dda(0);
				player3.Cooldown = Fixed.dda(0);
				player3.ActionCost = 0;
			}
			return true;
		}
		// The due frame is OutputCounter - MatchState2.vt - 1: with MatchState2.vt at 3, the call
		// that builds frame 5 leaves OutputCounter at 6 and consumes frame 2.
		NetworkMatchSession.SyncSlot remote = NetworkMatchSession.InputSlots[NetworkMatchSession.OutputCounter - MatchState2.vt - 1 & 63];
		if (!NetworkMatchSession.IsSlotReady(remote))
		{
			// With noWait, the call returns at once and turns an Idle phase into WaitingForPeers,
			// so the next call skips building and retries this frame.
			if (noWait)
			{
				if (NetworkMatchSession.ResendPhaseState == NetworkMatchSession.ResendPhase.Idle)
				{
					NetworkMatchSession.ResendPhaseState = NetworkMatchSession.ResendPhase.WaitingForPeers;
				}
				return false;
			}
			NetSender.Flush();
			double waitStart = ConfigStore.dzg();
			// Otherwise it polls every millisecond, pumping the network, until ConfigStore.dzg
			// passes the start by m_TimeByFrame * 700.
			float waitTime = GameSettings.m_TimeByFrame * 700f;
			while (ConfigStore.dzg() < waitStart + (double)waitTime)
			{
				System.Threading.Thread.Sleep(1);
				this.PumpNetwork(false);
				if (NetworkMatchSession.IsSlotReady(remote))
				{
					break;
				}
			}
			// If the frame is still missing and the peer is Playing, the slow time is noted, and
			// the frame counts as slow once any frame has arrived and the phase is at most
			// Playing. RequestResend then leaves the phase ResendPending, so no frame is built
			// until this one comes.
			if (!NetworkMatchSession.IsSlotReady(remote))
			{
				if (MatchState2.ilz == MatchState2.PeerState.Playing)
				{
					if (NetworkMatchSession.SlowTimeAccumulator < ConfigStore.ive - 0.5)
					{
						NetworkMatchSession.SlowTimeAccumulator = ConfigStore.ive - 0.5;
					}
					NetworkMatchSession.SlowTimeAccumulator = ConfigStore.ive;
					ConfigStore.Config.eni("NW_Intern", "TimeSlow", NetworkMatchSession.SlowTimeAccumulator);
					if (NetworkMatchSession.PendingFrameCount != 0 && CGameTe.MainCourt.Phase <= MatchPhase.Playing)
					{
						NetworkMatchSession.SlowFrameCount++;
					}
				}
				NetworkMatchSession.RequestResend(false);
				return false;
			}
			// A late arrival moves the slow-time mark to at least ConfigStore.ive - 0.75.
			if (MatchState2.ilz == MatchState2.PeerState.Playing && NetworkMatchSession.SlowTimeAccumulator < ConfigStore.ive - 0.75)
			{
				NetworkMatchSession.SlowTimeAccumulator = ConfigStore.ive - 0.75;
				ConfigStore.Config.eni("NW_Intern", "TimeSlow", NetworkMatchSession.SlowTimeAccumulator);
			}
		}
		// Slow frames as a rounded percentage of received ones: 3 of 200 gives floor(1.5 + 0.5) =
		// 2.
		CGameTe.LagRatioEntry.cmh((double)Mathf.Floor((float)NetworkMatchSession.SlowFrameCount * 100f / (float)NetworkMatchSession.PendingFrameCount + 0.5f));
		NetworkMatchSession.ResendPhaseState = NetworkMatchSession.ResendPhase.Idle;
		NetworkMatchSession.ResendStartTime = 0L;
		NetworkMatchSession.SyncSlot local = NetworkMatchSession.OutputSlots[NetworkMatchSession.OutputCounter - MatchState2.vt - 1 & 63];
		// The consumed input slot is emptied for reuse 64 frames later. The output slot 2 *
		// MatchState2.vt + 2 back is emptied too, so a later resend request for it sends nothing.
		remote.Header.SetKind(MatchState2.b.Ping);
		NetworkMatchSession.OutputSlots[NetworkMatchSession.OutputCounter - MatchState2.vt * 2 - 2 & 63].Header.SetKind(MatchState2.b.Ping);
		// LastSyncFrame is the newest consumed frame, which OnPacketReceived uses to drop stale
		// packets.
		NetworkMatchSession.LastSyncFrame = NetworkMatchSession.OutputCounter - MatchState2.vt - 1 & 8191;
		NetworkMatchSession.FrameSnapshot snapshot = NetworkMatchSession.FrameSnapshotBuffer[NetworkMatchSession.OutputCounter & 63];
		snapshot.Header = new MatchState2.d(MatchState2.b.Synchro, NetworkMatchSession.OutputCounter);
		int savedLocalData = -1;
		int savedRemoteData = -1;
		// In a resync frame the offset bits overlap the input fields, so Data is saved and zeroed
		// while the controls are read. The frame therefore applies no stick or button and has
		// Score 0. The data is restored at the end so the slot still holds the offset for resends.
		if (local.Inputs[0].HasResync)
		{
			savedLocalData = local.Inputs[0].Data;
			local.Inputs[0].Data = 0;
		}
		int inputCount = 0;
		for (int i = 0; i < 2; i++)
		{
			PlayerController localPlayer = court.Players[court.FirstPairIndices[i]];
			if (localPlayer.Profile.Soul == PlayerRole.fdp)
			{
				NetworkMatchSession.PackedPlayerInput input = local.Inputs[inputCount];
				input.GetVector(out localPlayer.CarryPower, out localPlayer.Cooldown);
				localPlayer.ActionCost = input.Button;
				localPlayer.PhaseTarget = input.Stroke;
				localPlayer.PhaseCount = input.Angle;
				// Local data goes to Values index 1 or 2 and remote data to the other, chosen by
				// MatchState2.ima, so two sides with opposite ima values fill each index with the
				// same player's data.
				snapshot.Values[1 + ConfigStore.dzl(MatchState2.ima)] = input.Data;
				inputCount++;
			}
		}
		int resyncDelay = 0;
		// resyncDelay compares this side's OutputCounter - PendingFrameCount with the peer's
		// figure carried in the offset: 20 here against an offset of 12 gives 8.
		if (remote.Inputs[0].HasResync)
		{
			int elapsed = NetworkMatchSession.OutputCounter - NetworkMatchSession.PendingFrameCount;
			int offset = remote.Inputs[0].ResyncOffset;
			resyncDelay = elapsed - offset;
			savedRemoteData = remote.Inputs[0].Data;
			remote.Inputs[0].Data = 0;
		}
		inputCount = 0;
		for (int i = 0; i < 2; i++)
		{
			PlayerController remotePlayer = court.Players[court.PlayerAces[i]];
			if (remotePlayer.Profile.Soul == PlayerRole.fdp)
			{
				NetworkMatchSession.PackedPlayerInput input2 = remote.Inputs[inputCount];
				input2.GetVector(out remotePlayer.CarryPower, out remotePlayer.Cooldown);
				remotePlayer.ActionCost = input2.Button;
				remotePlayer.PhaseTarget = input2.Stroke;
				remotePlayer.PhaseCount = input2.Angle;
				snapshot.Values[2 - ConfigStore.dzl(MatchState2.ima)] = input2.Data;
				inputCount++;
			}
		}
		// At the resync frame, the saved values are written back into the players: the remote
		// values from the peer's slot and the local values from this side's own slot.
		if (NetworkMatchSession.ResyncFrame >= 0 && NetworkMatchSession.ResyncFrame == NetworkMatchSession.OutputCounter - MatchState2.vt - 1)
		{
			int extraIndex = 0;
			for (int i = 0; i < 2; i++)
			{
				PlayerController remotePlayer2 = court.Players[court.PlayerAces[i]];
				if (remotePlayer2.Profile.Soul != PlayerRole.fdm)
				{
					extraIndex = remote.RestoreState(remotePlayer2, extraIndex);
				}
			}
			extraIndex = 0;
			for (int i = 0; i < 2; i++)
			{
				PlayerController localPlayer2 = court.Players[court.FirstPairIndices[i]];
				if (localPlayer2.Profile.Soul != PlayerRole.fdm)
				{
					extraIndex = local.RestoreState(localPlayer2, extraIndex);
				}
			}
		}
		// Different scores for the same frame mean the sides disagree on a point. The court
		// replays through ResyncPlayback, and the resend counters are logged, copied to the Prev
		// fields and zeroed.
		if (inputCount != 0 && local.Inputs[0].Score != remote.Inputs[0].Score)
		{
			CGameTe.MainCourt.ResyncPlayback(NetworkMatchSession.OutputCounter);
			Debug.LogWarningFormat(" ==========================================================> Resync done on Output {0:D} - Score Local : {1:D}; Distant: {2:D} <=== \n NbResendAsked = {3} ; NbResendDone = {4}, PrevNbResendAsked = {5}, PrevNbResendDone = {6}", new object[]
			{
				NetworkMatchSession.OutputCounter,
				local.Inputs[0].Score,
				remote.Inputs[0].Score,
				NetworkMatchSession.ResendAskedCount,
				NetworkMatchSession.ResendDoneCount,
				NetworkMatchSession.PrevResendAskedCount,
				NetworkMatchSession.PrevResendDoneCount
			});
			NetworkMatchSession.PrevResendAskedCount = NetworkMatchSession.ResendAskedCount;
			NetworkMatchSession.PrevResendDoneCount = NetworkMatchSession.ResendDoneCount;
			NetworkMatchSession.ResendAskedCount = 0;
			NetworkMatchSession.ResendDoneCount = 0;
		}
		else if (local.Inputs[0].Score != 0 && local.Inputs[0].Score != 3)
		{
			// Matching scores of 1 or 2 award the point to team Score - 1; a score of 3 is never
			// awarded here.
			Debug.LogFormat("NW-NewPoint on m_NbOutputSent {0} with ScoringTeam {1}", new object[]
			{
				NetworkMatchSession.OutputCounter,
				local.Inputs[0].Score
			});
			court.AwardPoint(local.Inputs[0].Score - 1, false);
		}
		// Values[0] is the frame counter and Values[3] the random state. Positions holds four
		// entries per player (position and anchor, or FixedFactory.him for fdm players), plus the
		// ball state at 16 to 18.
		if (NetworkMatchSession.CheckSynchro)
		{
			snapshot.Values[3] = (int)GameSettings.m_Random.iwf;
			for (int i = 0; i < 4; i++)
			{
				PlayerController player4 = court.Players[i];
				if (player4.Profile.Soul == PlayerRole.fdm)
				{
					snapshot.Positions[i * 4] = (snapshot.Positions[i * 4 + 1] = (snapshot.Positions[i * 4 + 2] = (snapshot.Positions[i * 4 + 3] = FixedFactory.him)));
				}
				else
				{
					snapshot.Positions[i * 4] = player4.PosX;
					snapshot.Positions[i * 4 + 1] = player4.PosY;
					snapshot.Positions[i * 4 + 2] = player4.Anchor.x;
					snapshot.Positions[i * 4 + 3] = player4.Anchor.y;
				}
			}
			snapshot.Positions[16] = court.Ball2.State.x;
			snapshot.Positions[17] = court.Ball2.State.y;
			snapshot.Positions[18] = court.Ball2.State.d;
			snapshot.Values[0] = NetworkMatchSession.OutputCounter;
			// The MatchState2.ima side sends the snapshot from MatchState2.vt + 3 frames back,
			// once that entry holds Synchro data.
			if (MatchState2.ima)
			{
				NetworkMatchSession.FrameSnapshot oldSnapshot = NetworkMatchSession.FrameSnapshotBuffer[NetworkMatchSession.OutputCounter - MatchState2.vt - 3 & 63];
				if (NetworkMatchSession.OutputCounter - MatchState2.vt - 3 >= 0 && oldSnapshot.Header.GetKind() == MatchState2.b.Synchro)
				{
					id.Start(MatchState2.ion, MatchState2.b.Synchro, -1);
					oldSnapshot.WriteTo(MatchState2.ion);
					MatchState2.ion.Send(PacketChannel.Ordered, null, false);
				}
			}
		}
		if (savedLocalData >= 0)
		{
			local.Inputs[0].Data = (ushort)savedLocalData;
		}
		if (savedRemoteData >= 0)
		{
			remote.Inputs[0].Data = (ushort)savedRemoteData;
		}
		// A delay of 8 sleeps for min(8 * 0.33, MatchState2.vt) frame times converted by
		// m_TimeByFrame * 1000, and the timers are reset afterwards.
		if (resyncDelay > 2)
		{
			System.Threading.Thread.Sleep(Mathf.FloorToInt(Mathf.Min((float)resyncDelay * 0.33f, (float)MatchState2.vt) * GameSettings.m_TimeByFrame * 1000f));
			CGameTe.ResetTimers();
		}
		return true;
	}

	/// <summary>
	/// Used while a resend phase is active, which is asserted: it re-checks the due slot and, if it
	/// is still empty, asks again with an immediate flush.
	/// </summary>
	internal static bool CheckCurrentSlot()
	{
		NetworkMatchSession.SyncSlot slot = NetworkMatchSession.InputSlots[NetworkMatchSession.OutputCounter - MatchState2.vt - 1 & 63];
		CAssert.Check(NetworkMatchSession.ResendPhaseState != NetworkMatchSession.ResendPhase.Idle, "");
		if (!NetworkMatchSession.IsSlotReady(slot))
		{
			NetworkMatchSession.RequestResend(true);
			return false;
		}
		return true;
	}

	/// <summary>
	/// A new request goes out when none is pending, or when the pending one started at least 1000
	/// ago while the peer is Playing, or 10000 otherwise. It asks for the single due frame by
	/// passing its negative, and records PendingFrameCount in LastResendFrame.
	/// </summary>
	internal static void RequestResend(bool flush = false)
	{
		long now = ConfigStore.dzg();
		if (NetworkMatchSession.ResendPhaseState != NetworkMatchSession.ResendPhase.ResendPending || (NetworkMatchSession.ResendStartTime != 0L && now >= NetworkMatchSession.ResendStartTime + (long)((MatchState2.ilz == MatchState2.PeerState.Playing) ? 1000 : 10000)))
		{
			NetworkMatchSession.LastResendFrame = NetworkMatchSession.PendingFrameCount;
			NetworkMatchSession.SendResendRequest(-(NetworkMatchSession.OutputCounter - MatchState2.vt - 1), flush);
			NetworkMatchSession.ResendPhaseState = NetworkMatchSession.ResendPhase.ResendPending;
			NetworkMatchSession.ResendStartTime = now;
		}
	}

	/// <summary>
	/// True for Loading, Starting, Resuming and Ending; false for any other state.
	/// </summary>
	internal static bool IsTransitionState(MatchState2.PeerState state)
	{
		return state == MatchState2.PeerState.Loading || state == MatchState2.PeerState.Starting || state == MatchState2.PeerState.Resuming || state == MatchState2.PeerState.Ending;
	}

	/// <summary>
	/// Last state sent through SendPeerState under the Playing-only rule.
	/// </summary>
	internal static MatchState2.PeerState PendingPeerState;

	/// <summary>
	/// ResendAskedCount counts the requests SendResendRequest sent; ResendDoneCount counts the
	/// frames re-sent for the peer. On a score resync, ProcessFrame logs both, copies them to the
	/// Prev fields and zeroes them.
	/// </summary>
	internal static int ResendAskedCount;

	internal static int ResendDoneCount;

	internal static int PrevResendAskedCount;

	internal static int PrevResendDoneCount;

	/// <summary>
	/// Set while the last ProcessFrame run by UpdateInterface could not complete a frame.
	/// </summary>
	internal static bool IsBusy;

	internal static string StatusText;

	/// <summary>
	/// Written last by SendHostState and checked last by ReceiveConnectionInfo.
	/// </summary>
	private const byte ConnectionEndMarker = 109;

	internal static NetworkMatchSession.MatchSettings LocalSettings = new NetworkMatchSession.MatchSettings();

	/// <summary>
	/// InputSlots holds the peer's frames and OutputSlots this side's, both indexed by frame &amp;
	/// 63; a slot whose header kind is Ping is empty.
	/// </summary>
	internal static NetworkMatchSession.SyncSlot[] InputSlots = ArrayFactory.CreateBwEntryArray(64);

	internal static NetworkMatchSession.SyncSlot[] OutputSlots = ArrayFactory.CreateBwEntryArray(64);

	/// <summary>
	/// Newest frame number, modulo 8192, received without a gap; reset to 8191 so frame 0 follows
	/// it.
	/// </summary>
	internal static int LastReceivedFrame = 0;

	/// <summary>
	/// Number of peer frames stored so far in the session; it only grows between resets.
	/// </summary>
	internal static int PendingFrameCount = 0;

	/// <summary>
	/// Number of output frames built; the due peer frame is OutputCounter - MatchState2.vt - 1.
	/// </summary>
	internal static int OutputCounter = 0;

	/// <summary>
	/// ActivePlayerCount counts this side's PlayerRole.fdp players and fixes the input layout in
	/// outgoing slots.
	/// </summary>
	internal static int ActivePlayerCount = 0;

	/// <summary>
	/// Same count for the peer's players, taken from ReceiveConnectionInfo and used to lay out
	/// incoming slots.
	/// </summary>
	internal static int ReceivedPlayerCount = 0;

	/// <summary>
	/// PendingFrameCount at the time of the last resend request.
	/// </summary>
	internal static int LastResendFrame = 0;

	/// <summary>
	/// Newest consumed frame, modulo 8192; -1 after a reset.
	/// </summary>
	internal static int LastSyncFrame = 0;

	/// <summary>
	/// 0 for no point, otherwise scoring team + 1, cleared once packed into a frame.
	/// </summary>
	internal static int PendingScore = 0;

	/// <summary>
	/// Frames that were still missing after the wait in ProcessFrame.
	/// </summary>
	internal static int SlowFrameCount = 0;

	/// <summary>
	/// Output frame at which player state was last saved into Extra; InitializeSession sets it to
	/// -1.
	/// </summary>
	internal static int ResyncFrame = 0;

	internal static int PrevPendingFrames = 0;

	internal static int PrevSlowFrames = 0;

	internal static bool CheckSynchro = false;

	internal static bool IsOfflineMode = false;

	internal static bool IsPeerTrial = false;

	internal static bool PendingReset = false;

	/// <summary>
	/// Both accumulators end up holding ConfigStore.ive and are mirrored under TimeSlow and
	/// TimeDrop.
	/// </summary>
	internal static double SlowTimeAccumulator = 0.0;

	internal static double DropTimeAccumulator = 0.0;

	internal static long ResendStartTime = 0L;

	/// <summary>
	/// Snapshots are indexed by OutputCounter &amp; 63.
	/// </summary>
	internal static NetworkMatchSession.FrameSnapshot[] FrameSnapshotBuffer = ArrayFactory.CreateBwFrameArray(64);

	internal static float PacketLossRate = 0f;

	internal static string NbGameEloText = string.Empty;

	/// <summary>
	/// Scratch objects that incoming Synchro and Input packets are read into before being compared
	/// or copied.
	/// </summary>
	private static NetworkMatchSession.FrameSnapshot ReceivedSnapshot = new NetworkMatchSession.FrameSnapshot();

	private static NetworkMatchSession.SyncSlot ReceivedSlot = new NetworkMatchSession.SyncSlot();

	/// <summary>
	/// Guards OutputCounter, ResendPhaseState and LastReceivedFrame between ProcessFrame and the
	/// packet handlers.
	/// </summary>
	private static object SyncLock = new object();

	/// <summary>
	/// Paired by index with LevelThresholds in ComputeLevel.
	/// </summary>
	private static readonly string[] LevelKeys = new string[]
	{
		"MasterLevel",
		"ProLevel",
		"JuniorLevel",
		"ClubLevel"
	};

	private static readonly int[] LevelThresholds = new int[]
	{
		3500,
		1800,
		1300,
		800
	};

	/// <summary>
	/// While it is not Idle, ProcessFrame builds no new frame and the Resend handler keeps
	/// re-sending.
	/// </summary>
	internal static NetworkMatchSession.ResendPhase ResendPhaseState = NetworkMatchSession.ResendPhase.Idle;

	/// <summary>
	/// Room settings exchanged with the room listing. un writes and uo reads 11 sbytes, then NbGame
	/// and Elo as ushorts, in the same order; a change on one side must be made on the other.
	/// </summary>
	internal class MatchSettings : MatchState2.i
	{
		public override void un(ByteWriter writer)
		{
			base.un(writer);
			writer.WriteSByte(this.PlayerCfg);
			writer.WriteSByte(this.Court);
			writer.WriteSByte(this.Stadium);
			writer.WriteSByte(this.NbSet);
			writer.WriteSByte(this.GamesPerSet);
			writer.WriteSByte(this.TieInLastSet);
			writer.WriteSByte(this.SkillMode);
			writer.WriteSByte(this.NbGameRatio);
			writer.WriteSByte(this.Arcade);
			writer.WriteSByte(this.Preview);
			writer.WriteSByte(this.Tiredness);
			writer.WriteUShort(this.NbGame);
			writer.WriteUShort(this.Elo);
		}

		public override void uo(ByteReader reader)
		{
			base.uo(reader);
			this.PlayerCfg = reader.dpn();
			this.Court = reader.dpn();
			this.Stadium = reader.dpn();
			this.NbSet = reader.dpn();
			this.GamesPerSet = reader.dpn();
			this.TieInLastSet = reader.dpn();
			this.SkillMode = reader.dpn();
			this.NbGameRatio = reader.dpn();
			this.Arcade = reader.dpn();
			this.Preview = reader.dpn();
			this.Tiredness = reader.dpn();
			this.NbGame = reader.dpl();
			this.Elo = reader.dpl();
		}

		internal sbyte PlayerCfg;

		internal sbyte Court;

		internal sbyte Stadium;

		internal sbyte NbSet;

		internal sbyte GamesPerSet;

		internal sbyte TieInLastSet;

		internal sbyte SkillMode;

		internal sbyte NbGameRatio;

		internal sbyte Arcade;

		internal sbyte Preview;

		internal sbyte Tiredness;

		internal ushort NbGame;

		internal ushort Elo;
	}

	/// <summary>
	/// Packs one player's frame input into 16 bits: bit 0 HasResync, bits 1-3 Stroke, bits 4-7
	/// Button, bits 8-13 Angle and bits 14-15 Score. ResyncOffset reuses bits 1-10. Score 2, Angle
	/// 16, Button 3 and Stroke 5 give 32768 + 4096 + 48 + 10 = 36922.
	/// </summary>
	internal struct PackedPlayerInput
	{
		internal int Angle
		{
			get
			{
				return (this.Data & 16128) >> 8;
			}
			set
			{
				// Each setter clears its field and ORs the shifted value without masking it, so
				// Angle must fit 6 bits (0 to 63), Button 4 bits, Stroke 3 bits and Score 2 bits.
				this.Data &= 49407;
				this.Data |= (ushort)(value << 8);
			}
		}

		internal int Stroke
		{
			get
			{
				return (this.Data & 14) >> 1;
			}
			set
			{
				this.Data &= 65521;
				this.Data |= (ushort)(value << 1);
			}
		}

		internal int Button
		{
			get
			{
				return (this.Data & 240) >> 4;
			}
			set
			{
				this.Data &= 65295;
				this.Data |= (ushort)(value << 4);
			}
		}

		internal int Score
		{
			get
			{
				return (this.Data & 49152) >> 14;
			}
			set
			{
				this.Data &= 16383;
				this.Data |= (ushort)(value << 14);
			}
		}

		internal bool HasResync
		{
			get
			{
				return (this.Data & 1) != 0;
			}
			set
			{
				this.Data &= 65534;
				this.Data |= (ushort)ConfigStore.dzl(value);
			}
		}

		internal int ResyncOffset
		{
			get
			{
				// The ten bits are read as a signed value, from -512 to 511: shifted left 5 into
				// the top of a short, then arithmetically right 6. A stored -3 sets bits 2042;
				// 2042 << 5 is -192 as a short, and -192 >> 6 gives -3 back.
				return (short)((this.Data & 2046) << 5) >> 6;
			}
			set
			{
				this.Data &= 63489;
				this.Data |= (ushort)(value << 1 & 2046);
			}
		}

		internal void Clear()
		{
			this.Data = 0;
		}

		/// <summary>
		/// Both peers rebuild every applied stick vector from the packed Angle and Stroke through
		/// this method.
		/// </summary>
		internal void GetVector(out Fixed x, out Fixed y)
		{
			NetworkMatchSession.PackedPlayerInput.ComputeVector(this.Angle, this.Stroke, out x, out y);
		}

		/// <summary>
		/// Quantises a stick vector into an angle and a strength and writes the quantised vector
		/// back into x and y, so the local value matches what GetVector rebuilds on either side.
		/// Inside the dead zone, both values are 0 and lastMagnitude resets.
		/// </summary>
		internal static void ComputeAim(ref Fixed x, ref Fixed y, float deadZone, out int angle, out int strength, ref float lastMagnitude, ref Fixed lastFullTime)
		{
			float valueX = x.dde();
			float valueY = y.dde();
			float magnitude = Mathf.Min(1f, Mathf.Sqrt(FixedMath.czx(valueX) + FixedMath.czx(valueY)));
			if (magnitude > deadZone)
			{
				// A magnitude above the last one snaps to 1 and records the time. Otherwise, a
				// test of CGameTe.MatchTimer against lastFullTime combined with 40 can still snap
				// it to 1.
				if (magnitude > lastMagnitude)
				{
					magnitude = 1f;
					lastFullTime = CGameTe.MatchTimer;
				}
				else if (magnitude > 0f && Fixed.ddx(CGameTe.MatchTimer, Fixed.ddk(lastFullTime, 40)))
				{
					magnitude = 1f;
				}
				// Strength runs from 1 to 7 outside the dead zone: dead zone 0.2 and magnitude 0.6
				// give 1 + round(6 * 0.4 / 0.8) = 4.
				strength = 1 + Mathf.RoundToInt(6f * (magnitude - deadZone) / (1f - deadZone));
				lastMagnitude = magnitude;
				float direction = Mathf.Atan2(valueY, valueX);
				if (direction < 0f)
				{
					direction += 6.2831855f;
				}
				// There are 64 angle steps per turn, so straight up (π/2) gives 16.
				angle = Mathf.RoundToInt(direction * 64f / 6.2831855f);
			}
			else
			{
				angle = (strength = 0);
				lastMagnitude = 0f;
			}
			NetworkMatchSession.PackedPlayerInput.ComputeVector(angle, strength, out x, out y);
		}

		internal static void ComputeVector(int angle, int strength, out Fixed x, out Fixed y)
		{
			// 64 angle steps map onto 4096 phase units, rounded: angle 16 gives (65536 + 32) >> 6
			// = 1024. Strength 0 gives a zero length.
			int phase = angle * 4096 + 32 >> 6;
			Fixed length = (strength > 0) ? Fixed.ddi(Fixed.dek(Fixed.deh(strength - 1, Fixed.del(1, NetworkMatchSession.PackedPlayerInput.AimSpread)), 6), NetworkMatchSession.PackedPlayerInput.AimSpread) : Fixed.dda(0);
			x = Fixed.ddo(FixedFactory.dex(phase), length);
			// Components that the comparison with FixedFactory.dey(1) flags are forced to exactly
			// zero.
			if (Fixed.ddx(FixedMath.dbi(x), FixedFactory.dey(1)))
			{
				x = Fixed.dda(0);
			}
			y = Fixed.ddo(FixedFactory.Sin(phase), length);
			if (Fixed.ddx(FixedMath.dbi(y), FixedFactory.dey(1)))
			{
				y = Fixed.dda(0);
			}
		}

		public static ushort GetData(NetworkMatchSession.PackedPlayerInput input)
		{
			return input.Data;
		}

		internal static Fixed AimSpread = FixedFactory.dey(40);

		internal ushort Data;

		internal enum PackedShift
		{
			ShiftZero = 0,
			ShiftOne = 1,
			ShiftFour = 4,
			ShiftEight = 8,
			ShiftFourteen = 14,
			ShiftOneAlt = 1,
			ShiftFive = 5
		}

		internal enum PackedBitWidth
		{
			Width1 = 1,
			Width3 = 3,
			Width4 = 4,
			Width6 = 6,
			Width2 = 2,
			Width10 = 10,
			Width16 = 16
		}

		/// <summary>
		/// These masks repeat the constants used in the accessors above.
		/// </summary>
		internal enum PackedMask
		{
			MaskLowBit = 1,
			MaskAngle = 16128,
			MaskStroke = 14,
			MaskButton = 240,
			MaskScore = 49152,
			MaskResync = 2046
		}
	}

	/// <summary>
	/// One frame slot: inputs for up to two players over three frames, plus up to eight longs of
	/// saved player state.
	/// </summary>
	internal class SyncSlot
	{
		internal void Reset()
		{
			for (int i = 0; i < this.Inputs.Length; i++)
			{
				this.Inputs[i].Clear();
			}
			// The Ping kind marks the slot as empty for IsSlotReady and the packet handlers.
			this.Header.SetKind(MatchState2.b.Ping);
			this.ExtraLength = 0;
		}

		/// <summary>
		/// Writes the header, three ushorts per local fdp player (current, previous and older
		/// frame), then ExtraLength longs. ReadFrom expects the same layout with the peer's player
		/// count.
		/// </summary>
		internal void WriteTo(ByteWriter writer)
		{
			CCourt court = CGameTe.MainCourt;
			writer.WriteUShort(MatchState2.d.RawValue(this.Header));
			int count = 0;
			for (int i = 0; i < 2; i++)
			{
				if (court.Players[court.FirstPairIndices[i]].Profile.Soul == PlayerRole.fdp)
				{
					writer.WriteUShort(this.Inputs[count].Data);
					writer.WriteUShort(this.Inputs[count + NetworkMatchSession.ActivePlayerCount].Data);
					writer.WriteUShort(this.Inputs[count + NetworkMatchSession.ActivePlayerCount * 2].Data);
					count++;
				}
			}
			for (int j = 0; j < this.ExtraLength; j++)
			{
				writer.WriteLong(this.Extra[j]);
			}
		}

		/// <summary>
		/// Mirrors WriteTo using the peer's players and ReceivedPlayerCount.
		/// </summary>
		internal void ReadFrom(ByteReader reader, MatchState2.d header)
		{
			CCourt court = CGameTe.MainCourt;
			this.Header = header;
			int count = 0;
			for (int i = 0; i < 2; i++)
			{
				if (court.Players[court.PlayerAces[i]].Profile.Soul == PlayerRole.fdp)
				{
					this.Inputs[count].Data = reader.dpl();
					this.Inputs[count + NetworkMatchSession.ReceivedPlayerCount].Data = reader.dpl();
					this.Inputs[count + NetworkMatchSession.ReceivedPlayerCount * 2].Data = reader.dpl();
					count++;
				}
			}
			// The reader's dpg value is capped at 64 and divided by 8 to give the number of longs:
			// 32 gives 4 entries.
			this.ExtraLength = Math.Min(reader.dpg(), this.Extra.Length * 8) / 8;
			ArrayUtil.ckh<long>(this.Extra);
			for (int j = 0; j < this.ExtraLength; j++)
			{
				this.Extra[j] = reader.dph();
			}
		}

		/// <summary>
		/// Saves four raw values per player; RestoreState reads them in the same order. Both return
		/// the next free index, so two players use entries 0-3 and 4-7.
		/// </summary>
		internal int SaveState(PlayerController player, int index)
		{
			this.Extra[index++] = player.Stamina.bbv;
			this.Extra[index++] = player.Charge.bbv;
			this.Extra[index++] = player.Attributes[24].bbv;
			this.Extra[index++] = player.Attributes[25].bbv;
			return index;
		}

		internal int RestoreState(PlayerController player, int index)
		{
			player.Stamina.bbv = this.Extra[index++];
			player.Charge.bbv = this.Extra[index++];
			player.Attributes[24].bbv = this.Extra[index++];
			player.Attributes[25].bbv = this.Extra[index++];
			return index;
		}

		internal const int SlotCount = 4;

		/// <summary>
		/// Six entries: up to two players times three frames.
		/// </summary>
		internal NetworkMatchSession.PackedPlayerInput[] Inputs = ArrayUtil.cjw<NetworkMatchSession.PackedPlayerInput>(6, true);

		/// <summary>
		/// Eight entries: up to two players times four saved values.
		/// </summary>
		internal long[] Extra = new long[8];

		internal MatchState2.d Header;

		internal int ExtraLength;
	}

	/// <summary>
	/// Per-frame check data that is compared between peers when CheckSynchro is on.
	/// </summary>
	internal class FrameSnapshot
	{
		internal void ClearSnapshot()
		{
			ArrayUtil.ckh<int>(this.Values);
			ArrayUtil.ckh<Fixed>(this.Positions);
		}

		/// <summary>
		/// Both loops run Values.Length times, so four ints and the first four positions are
		/// written; ReadFrom reads the same counts.
		/// </summary>
		internal void WriteTo(ByteWriter writer)
		{
			for (int i = 0; i < this.Values.Length; i++)
			{
				writer.WriteInt(this.Values[i]);
			}
			for (int j = 0; j < this.Values.Length; j++)
			{
				writer.WriteLong(this.Positions[j].bbv);
			}
		}

		internal void ReadFrom(ByteReader reader)
		{
			for (int i = 0; i < this.Values.Length; i++)
			{
				this.Values[i] = reader.dpi();
			}
			for (int j = 0; j < this.Values.Length; j++)
			{
				this.Positions[j].bbv = reader.dph();
			}
		}

		internal int[] Values = new int[4];

		internal Fixed[] Positions = new Fixed[19];

		internal MatchState2.d Header;

		internal enum Sizes
		{
			ValueCount = 4,
			PositionCount = 19
		}
	}

	/// <summary>
	/// Carries NetJoin's request, host section name and room slot to OnJoinCompleted.
	/// </summary>
	internal class PendingJoin
	{
		internal ScriptHost.ScriptCall Request;

		internal string HostName;

		internal int SlotIndex;
	}

	internal class PlayerDataSizing
	{
		/// <summary>
		/// Used to size the Connect packet buffer in SendHostState.
		/// </summary>
		internal static int GetPacketSize()
		{
			return 153 + OutfitBase.GetDefaultLength() * 18;
		}
	}

	internal enum PacketKind
	{
		Begin = 4,
		Sync,
		Input,
		Snapshot
	}

	internal enum PeerState
	{
		Ready = 7,
		Paused,
		Leaving,
		StartPlay,
		RematchRequest,
		Ping,
		StateMask = 64,
		StateLowMask = 63,
		Waiting = 3,
		Disconnected = -4,
		Resyncing = -3,
		Timeout = -2,
		Unknown = -1,
		Connected = 2
	}

	/// <summary>
	/// Idle means frames are being built. ResendPending means RequestResend has asked for the due
	/// frame. WaitingForPeers means a noWait call found the frame missing.
	/// </summary>
	internal enum ResendPhase
	{
		Idle,
		ResendPending,
		WaitingForPeers
	}
}
