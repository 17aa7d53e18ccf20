/*
 * Records the match frame by frame into one byte buffer and plays those frames back. Each snapshot
 * holds ball, player, animator, camera, crowd and queued-sound state, and an offset table indexes
 * the snapshots so the buffer can be used as a ring. InitializeCapacity and Reset prepare the
 * ring, RecordSnapshot appends one slot per frame, and RecordInput queues sounds that go into the
 * next slot. Start stashes the live state through SwapLiveState and enters playback. Each frame,
 * UpdatePlayback turns input into a speed and a slider position, and ApplyPlaybackPosition maps
 * that position to a slot that RestoreSnapshot decodes. End restores the live frame. Each nested
 * codec must read fields in exactly the order its writer wrote them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------//
/// <summary> CT Replay Package. /// </summary>
internal class ReplayRecorder
{
	/// <summary>
	/// Raw fixed-point values are shifted right by this many bits before writing and shifted left
	/// on reading, so the low 29 bits are lost; a raw value of 3 &lt;&lt; 29 comes back unchanged.
	/// </summary>
	private const int FixedShift = 29;
	internal const int FormatVersion = 7;
	/// <summary>
	/// 10 * 1024 * 1024 = 10,485,760 bytes. This caps both the Buffer size and the end offset of
	/// any snapshot.
	/// </summary>
	internal const int MaxBufferBytes = 10 * 1024 * 1024;
	internal const int SlotCount = 4;
	/// <summary>
	/// Computed once, from the first players array passed to InitializeCapacity, and used only to
	/// derive MaxSnapshots.
	/// </summary>
	internal static int SnapshotSize;
	internal static int MaxSnapshots;

	// snapshots
	internal int[] SnapshotOffsets; // size of snapshots

	// management
	internal int FirstIndex; // first point ( logical )
	/// <summary>
	/// Slot that the next RecordSnapshot writes into; it restarts at 0 when the ring wraps.
	/// </summary>
	internal int WriteIndex;
	internal int SnapshotCount; // point count
	/// <summary>
	/// Stays 0 until the first wrap, then holds the number of physical slots that indices wrap
	/// around at.
	/// </summary>
	internal int WrapIndex; // first point ( physical )
	/// <summary>
	/// Number of InputEntries queued since the last snapshot, at most 4. They are written into the
	/// next snapshot and then cleared.
	/// </summary>
	internal int PendingInputs;
	/// <summary>
	/// Count of players with a nonzero Profile.Soul. Record and restore both assert that they
	/// handled exactly this many players.
	/// </summary>
	internal int PlayerCount;
	/// <summary>
	/// Fixed in Start and used as the modulus and upper bound for slot indices during playback.
	/// </summary>
	internal int Capacity; // point max
	internal int CurrentIndex;

	/// <summary>
	/// Set to -1 in Start so that the first restored slot always counts as a change.
	/// </summary>
	internal int LastIndex;
	/// <summary>
	/// Header bits of the last restored slot: bits 0-3 flag players, bit 4 or bit 5 gives the sign
	/// of HeightLimitA, and bits 6-7 hold the ball state.
	/// </summary>
	internal int Flags;

	// interval
	internal bool IsRecording; // start replay mode
	internal bool HasPendingSeek;

	// property
	internal bool ResultsWereActive;
	/// <summary>
	/// Forces a full restore on the next call; RestoreSnapshot clears it when it finishes.
	/// </summary>
	internal bool NeedsRefresh;
	/// <summary>
	/// When set, snapshots carry StateSnapshot data instead of part poses, and stepping backwards
	/// is refused unless dev mode is on.
	/// </summary>
	internal bool HasSkippedPoint;
	/// <summary>
	/// Read from each restored slot; it selects which per-player branch RestoreSnapshot decodes.
	/// </summary>
	internal bool HasPlayerChanges;
	/// <summary>
	/// True while playback moved during the last frame. A paused single-step that follows it
	/// behaves differently.
	/// </summary>
	internal bool WasScrubbing;

	// speed
	internal float PlaybackSpeed;
	/// <summary>
	/// The effective signed playback rate for this frame: the trigger offset plus PlaybackSpeed,
	/// with 0 meaning paused.
	/// </summary>
	internal float PendingSpeedStep;
	/// <summary>
	/// Last non-zero effective rate. Comparing its sign with the new rate detects a change of
	/// direction.
	/// </summary>
	internal float LastSpeed;
	/// <summary>
	/// Live per-player state held aside by SwapLiveState during playback.
	/// </summary>
	private SavedActor[] SavedActors;
	private SavedState SavedCourt;
	private float SavedTimeScale;

	// static
	private static List<object> SavedObjects;

	/// <summary>
	/// Converts a Fixed to the int written to the stream using dei with factor 10. FromWireInt
	/// reverses it with dew and dek using the same factor.
	/// </summary>
	static internal int ToWireInt(Fixed a)
	{
		return Fixed.dei(a, 10).dcm();
	}

	/// <summary>
	/// Writes x, y, d in that order, which is the order ReadIntPosition reads them.
	/// </summary>
	static internal void WriteIntPosition(BinaryStream a, FixedVector b)
	{
		a.efm(ToWireInt(b.x));
		a.efm(ToWireInt(b.y));
		a.efm(ToWireInt(b.d));
	}

	static internal Fixed FromWireInt(int a)
	{
		return Fixed.dek(FixedFactory.dew(a), 10);
	}

	static internal FixedVector ReadIntPosition(BinaryStream a)
	{
		return new FixedVector
		{
			x = FromWireInt(a.efk(0, true)),
			y = FromWireInt(a.efk(0, true)),
			d = FromWireInt(a.efk(0, true)),
		};
	}

	/// <summary>
	/// Rounds a*b; with the default scale of 100, 1.234 becomes 123, and ReadVector3's default of
	/// 0.01 turns that back into 1.23.
	/// </summary>
	static internal int ScaleToInt(float a, float b)
	{
		return Mathf.RoundToInt(a * b);
	}

	static internal void WriteVector3(BinaryStream a, Vector3 b, float c = 100)
	{
		a.efm(ScaleToInt(b.x, c));
		a.efm(ScaleToInt(b.y, c));
		a.efm(ScaleToInt(b.z, c));
	}

	static internal float ScaleInt(int a, float b)
	{
		return a * b;
	}

	static internal Vector3 ReadVector3(BinaryStream a, float b = 0.01f)
	{
		return new Vector3
		{
			x = ScaleInt(a.efk(0, true), b),
			y = ScaleInt(a.efk(0, true), b),
			z = ScaleInt(a.efk(0, true), b),
		};
	}

	/// <summary>
	/// Maps a unit-range component to a signed integer: 0.5 * 32767.99 rounds to 16384, and
	/// DequantizeComponent gives 16384 / 32767 ≈ 0.50002.
	/// </summary>
	static internal int QuantizeQuaternionComponent(float a)
	{
		return Mathf.RoundToInt(a * 32767.99f);
	}

	/// <summary>
	/// The indexer yields x, y, z, w for 0-3, which matches the field order ReadQuaternion fills.
	/// </summary>
	static internal void WriteQuaternion(BinaryStream a, Quaternion b)
	{
		for (int aa = 0; aa < 4; aa++)
		{
			a.efm(QuantizeQuaternionComponent(b[aa]));
		}
	}

	static internal float DequantizeComponent(int a)
	{
		return a / 32767f;
	}

	static internal Quaternion ReadQuaternion(BinaryStream a)
	{
		return new Quaternion
		{
			x = DequantizeComponent(a.efk(0, true)),
			y = DequantizeComponent(a.efk(0, true)),
			z = DequantizeComponent(a.efk(0, true)),
			w = DequantizeComponent(a.efk(0, true)),
		};
	}

	/// <summary>
	/// Only the first call, while SnapshotOffsets is still null, sizes the table using the rigs of
	/// a[0] and a[1]. Every call recounts PlayerCount. For example, a SnapshotSize of 500 bytes
	/// would give 10,485,760 / 500 = 20,971 slots.
	/// </summary>
	internal void InitializeCapacity(PlayerController[] a)
	{
		if (SnapshotOffsets == null)
		{
			SnapshotSize = AnimStateCodec.AnimStateSize() * 7 + RotationCodec.RotationSize() + PositionCodec.PositionSize() + PositionCodec.PositionSize() + PartPoseCodec.PartPoseSize(a[0]) + PartPoseCodec.PartPoseSize(a[1]) + PlayStateCodec.PlayStateSize() + 2;
			MaxSnapshots = MaxBufferBytes / SnapshotSize;
			SnapshotOffsets = new int[MaxSnapshots + 1];
			Debug.LogFormat("Replay Max Snapshots = {0}", MaxSnapshots);
		}

		PlayerCount = 0;
		for (int aa = 0; aa < a.Length; aa++)
		{
			if (a[aa].Profile.Soul != 0) PlayerCount++;
		}
	}

	/// <summary>
	/// With a false, stashes the live ball, court clock and active players into SavedCourt and
	/// SavedActors, zeroes ElapsedSeconds and puts players in playback form. With true, copies
	/// everything back. Playback needs a false call before the matching true call, and the first
	/// call allocates the stash.
	/// </summary>
	internal void SwapLiveState(bool a)
	{
		if (SavedActors == null)
		{
			SavedActors = ArrayUtil.cjw<SavedActor>(4);
			SavedCourt = new SavedState();
		}

		CCourt court = CGameTe.MainCourt;
		BallPhysics ball = court.Ball2;
		BallPhysics.TrailSample zero = ball.TrailSamples[0];

		if (a)
		{
			ball.State = SavedCourt.StateA.Pos;
			ball.Orientation = SavedCourt.StateA.Rotation;
			ball.AngularVelocityValue = SavedCourt.StateA.AngularVelocity;
			zero.Pos = SavedCourt.StateB.Pos;
			zero.Rotation = SavedCourt.StateB.Rotation;
			zero.AngularVelocity = SavedCourt.StateB.AngularVelocity;
			ball.PrevState = SavedCourt.Pos;
			court.ElapsedSeconds = SavedCourt.Time;
			court.CourtZone12 = SavedCourt.Wt;
			ball.ShotStart = SavedCourt.Velocity;
			ball.StepOffsetCounter = SavedCourt.Frames;
			ball.StepClock = SavedCourt.Ticks;
			ball.BallState = SavedCourt.Phase;
		}
		else
		{
			SavedCourt.StateA.Pos = ball.State;
			SavedCourt.StateA.Rotation = ball.Orientation;
			SavedCourt.StateA.AngularVelocity = ball.AngularVelocityValue;
			SavedCourt.StateB.Pos = zero.Pos;
			SavedCourt.StateB.Rotation = zero.Rotation;
			SavedCourt.StateB.AngularVelocity = zero.AngularVelocity;
			SavedCourt.Pos = ball.PrevState;
			SavedCourt.Time = court.ElapsedSeconds;
			SavedCourt.Wt = court.CourtZone12;
			court.ElapsedSeconds = 0;
			SavedCourt.Velocity = ball.ShotStart;
			SavedCourt.Frames = ball.StepOffsetCounter;
			SavedCourt.Ticks = ball.StepClock;
			SavedCourt.Phase = ball.BallState;
		}

		for (int aa = 0; aa < CGameTe.MainCourt.Players.Length; aa++)
		{
			PlayerController value = CGameTe.MainCourt.Players[aa];
			if (value.Profile.Soul != 0)
			{
				SavedActor fakeBack = SavedActors[aa];
				if (a)
				{
					value.Anchor2 = fakeBack.Position;
					value.Heading = fakeBack.TickX;
					value.Actor.Pending.StartTime = fakeBack.TickY;
					value.AuxSettings.Pending.StartTime = fakeBack.TickD;
					value.FootState = fakeBack.Replay;
					value.AnimTimer = fakeBack.Frames;
					value.Mode = fakeBack.Kind;
					value.Physics.Set(+fakeBack.Keys);
					if (value.SkinLayer != null) value.SkinLayer.Transform.localRotation = fakeBack.Rotation;
					value.ForwardBound = fakeBack.HbA;
					value.BackwardBound = fakeBack.HbB;
				}
				else
				{
					fakeBack.Position = value.Anchor2;
					fakeBack.TickX = value.Heading;
					fakeBack.TickY = value.Actor.Pending.StartTime;
					fakeBack.TickD = value.AuxSettings.Pending.StartTime;
					fakeBack.Replay = value.FootState;
					fakeBack.Frames = value.AnimTimer;
					fakeBack.Kind = value.Mode;
					fakeBack.Keys.Set(+value.Physics);
					// The facing recorded by Reset replaces the live one, and the skin layer is
					// turned to 1024 * (1 + v) * 0.087890625 = 90 * (1 + v) degrees, so v = 1
					// gives 180 and v = -1 gives 0.
					value.Physics.Set(+RecordedKeys[value.CourtSlot]);
					if (value.SkinLayer != null)
					{
						fakeBack.Rotation = value.SkinLayer.Transform.localRotation;
						value.SkinLayer.Transform.localRotation = Quaternion.Euler(0, 1024 * (1 + value.Physics.Value) * 0.087890625f, 0);
					}
					fakeBack.HbA = value.ForwardBound;
					fakeBack.HbB = value.BackwardBound;

					// Foot state is reset on both the main court player and the replay court copy
					// in the same slot.
					value.FootState.Reset5();

					CGameTe.ReplayCourt.Players[aa].FootState.Reset5();
				}

				// Animators run only for live play; during playback, poses come from the
				// snapshots.
				value.Animator.AnimatorComponent.enabled = value.SkinLayer.animator.AnimatorComponent.enabled = a;
				if (!a)
				{
					value.HideSideModels(false);
				}
				else
				{
					// After the live state is back, aim is recomputed and the pose history is
					// recorded and shifted so it starts from the restored pose.
					value.UpdateAimRotation(-1, false);
					value.RecordPose();
					value.ShiftPoses();
				}
			}
		}
	}

	/// <summary>
	/// Sets the 10 court animators and, in that match type, the 8 crowd animators to speed 1 for
	/// true or 0.01 for false. Callers switch it when the playback direction changes sign.
	/// </summary>
	internal void SetAnimatorSpeed(bool a)
	{
		CCourt court = CGameTe.MainCourt;

		for (int aa = 0; aa < 10; aa++)
		{
			court.Animators[aa].AnimatorComponent.speed = a ? 1 : 0.01f;
		}

		if (court.Stadium.Mode4 == MatchType.brw)
		{
			for (int aa = 0; aa < 8; aa++)
			{
				court.CrowdAnimators[aa].AnimatorComponent.speed = a ? 1 : 0.01f;
			}
		}
	}

	/// <summary>
	/// Does nothing with an empty ring. It first records the live frame as a full snapshot (a =
	/// true) so that End can restore it through RestoreSnapshot() before SwapLiveState replaces the
	/// live state.
	/// </summary>
	internal void Start()
	{
		// empty case
		if (SnapshotCount == 0) return;

		// pause game
		if (GameSettings.m_Pause) GameSettings.m_pCurrent.SetPause(false, 1);

		// game replay state
		CGameTe.SetReplayMode(Effect.bsa);

		// object recording processing
		SavedObjects = jg.SaveOrRestore(CGameTe.MainCourt, null);

		// initialize
		RecordSnapshot(true);
		SwapLiveState(false);
		CurrentIndex = FirstIndex;
		IsRecording = true;
		LastSpeed = PlaybackSpeed = 1;

		// save
		SavedTimeScale = GameSettings.cmm();

		NeedsRefresh = true;
		CGameTe.ReplaySpeedEntry.cmh(PlaybackSpeed);
		CGameTe.ReplayPosEntry.cmh(0);

		// recalc count
		Capacity = WrapIndex != 0 ? WrapIndex : SnapshotCount;
		LastIndex = -1;
		CAssert.Check(SnapshotCount >= 2);

		CCourt court = CGameTe.MainCourt;
		// Marker visibility is saved here so End can restore it.
		ResultsWereActive = court.CourtMarker.Instance.activeSelf;
		court.HideTrajectoryMarker();

		ConfigStore.Config.eng("Intern", "ReplaySkippedPoint", HasSkippedPoint);
	}

	/// <summary>
	/// Runs once per playback frame. It reads the speed entry, scans input slots, console buttons
	/// and speed stepping, combines them into PendingSpeedStep, sets the time scale, and then
	/// either applies a pending refresh while paused or marks scrubbing.
	/// </summary>
	internal void UpdatePlayback()
	{
		if (SteamOverlay.m_OverlayOn) return;

		PlaybackSpeed = CGameTe.ReplaySpeedEntry.cmd();
		PendingSpeedStep = 0;

		// input
		int skin = 0;
		for (int aa = 1; aa < 7; aa++)
		{
			// input get
			CTooInterface input = GameSettings.m_pAttachedInput[aa];

			//------------------------------
			if (input.cyh(0) == ButtonState.b.den)
				skin = 1;
			if (input.cyh(1) == ButtonState.b.den)
				skin = -1;

			//------------------------------
			// calc diff
			float diff = input.GetAxis(3) - input.GetAxis(2);

			//------------------------------
			// speed get
			if (Mathf.Abs(diff) > input.AimSpread)
			{
				// At speed 1 the step becomes diff*2 - 1, so after PlaybackSpeed is added at the
				// end the rate is diff*2; for example, diff 0.8 gives 1.6. At other speeds the
				// final rate is diff itself.
				if (PlaybackSpeed == 1)
					PendingSpeedStep = diff * 2 - PlaybackSpeed;
				else
					PendingSpeedStep = diff - PlaybackSpeed;
			}

			// While paused, buttons 4 and 5 step by slots. With SnapshotCount 102 and slider 0.5,
			// the index is round(0.5 * 100) = 50; +1 gives 51, written back as 0.51.
			if (PlaybackSpeed == 0)
			{
				//------------------------------
				// frame skip
				int frame = 0;
				bool click = false;
				if (input.cyh(4) == ButtonState.b.den)
				{
					// When playback moved last frame, button 4 only requests a refresh without
					// stepping.
					if (WasScrubbing)
						click = true;
					else
						frame = 1;
				}

				if (input.cyh(5) == ButtonState.b.den)
				{
					// Stepping back is refused when HasSkippedPoint is set, unless dev mode is on.
					// Directly after scrubbing it steps back two slots.
					if (!HasSkippedPoint || GameSettings.m_pDevMode.cmf())
					{
						if (WasScrubbing)
						{
							WasScrubbing = false;
							frame = -2;
						}
						else
							frame = -1;
					}
				}

				//------------------------------
				// check frame moving
				if (frame != 0 || click)
				{
					// The range is 0 to SnapshotCount-2 because the newest slot is excluded from
					// the slider.
					int nIndex = (int)Mathf.Round(CGameTe.ReplayPosEntry.cmd() * (SnapshotCount - 2));
					nIndex = Mathf.Clamp(nIndex + frame, 0, SnapshotCount - 2);
					CGameTe.ReplayPosEntry.cmh(nIndex / (float)(SnapshotCount - 2));
					NeedsRefresh = true;
				}
			}
			else if (input.cyh(4) == ButtonState.b.den || input.cyh(5) == ButtonState.b.den)
			{
				PlaybackSpeed = 0;
			}

			//------------------------------
			// exit game
			if (input.cyh(7) == ButtonState.b.den && Localizer.hyj != null && Localizer.hyj.hku[3] != null && false == Localizer.diu(null, MessageBoxKind.brp, 1, ScriptHost.d.buz, null, 0))
			{
				GameSettings.m_Menu = MenuState.Boot;
				return;
			}
		}

		//------------------------------
		// button check
		if (ReplayConsole.AnyButtonDown())
		{
			Localizer.dlh();
			// play
			for (ConsoleButton aa = ConsoleButton.pressPAUSE; aa < ConsoleButton.CONSOLE_INPUT_MAX; aa++)
			{
				if (ReplayConsole.GetButtonDown(aa))
					PlaybackSpeed = SpeedSteps[(int)aa - (int)ConsoleButton.pressPAUSE];
			}

			// pressForward moves the slider to 0. pressBackward moves it to 1 and pauses, unless
			// HasSkippedPoint is set.
			if (ReplayConsole.GetButtonDown(ConsoleButton.pressForward))
			{
				CGameTe.ReplayPosEntry.cmh(0);
				NeedsRefresh = true;
			}
			else if (ReplayConsole.GetButtonDown(ConsoleButton.pressBackward) && !HasSkippedPoint)
			{
				CGameTe.ReplayPosEntry.cmh(1);
				NeedsRefresh = true;
				PlaybackSpeed = 0;
			}
		}

		//------------------------------
		// speed step
		if (skin != 0)
		{
			int index;
			bool found = false;
			// Stepping up compares entries 0 to 8 and takes the first one above the current speed:
			// from 0.5 it reaches 1. Stepping down scans 8 to 0: from 0.5 it reaches 0.25. When
			// nothing matches, the index ends at 9 or -1.
			for (index = skin == 1 ? 0 : 8; index != 9 && index != -1; index += skin)
			{
				if (skin == 1 ? PlaybackSpeed < SpeedSteps[index] : PlaybackSpeed > SpeedSteps[index])
				{
					PlaybackSpeed = SpeedSteps[index];
					found = true;
					break;
				}
			}

			// jump to the last or first point
			if (!found)
			{
				// No faster or slower step was found, so the slider jumps to the end (9) or to the
				// start (-1).
				CGameTe.ReplayPosEntry.cmh(index == 9 ? 1 : 0);
				NeedsRefresh = true;
			}
		}

		// Motion stops at either end of the slider. Backward motion also stops when
		// HasSkippedPoint is set and dev mode is off.
		PendingSpeedStep += PlaybackSpeed;
		if (PendingSpeedStep > 0)
		{
			if (CGameTe.ReplayPosEntry.cmd() >= 1f)
				PendingSpeedStep = 0;
		}
		else if (PendingSpeedStep < 0)
		{
			if (HasSkippedPoint && !GameSettings.m_pDevMode.cmf() || CGameTe.ReplayPosEntry.cmd() <= 0)
				PendingSpeedStep = 0;
		}

		// The game time scale follows the rate's magnitude, so a rate of -2 runs time at double
		// speed.
		GameSettings.cmn(Mathf.Abs(PendingSpeedStep));
		CGameTe.ReplaySpeedEntry.cmh(PlaybackSpeed);

		// pause
		if (PendingSpeedStep == 0)
		{
			if (NeedsRefresh)
			{
				ApplyPlaybackPosition();
				WasScrubbing = false;
				return;
			}
		}
		// start
		else
		{
			// A negative product means the direction flipped; reverse play slows the animators to
			// 0.01 and forward play restores 1.
			if (LastSpeed * PendingSpeedStep < 0)
				SetAnimatorSpeed(PendingSpeedStep >= 0);

			LastSpeed = PendingSpeedStep;
			WasScrubbing = true;
		}
	}

	/// <summary>
	/// Maps the slider to a physical slot as FirstIndex + round(position * (SnapshotCount-2)),
	/// passed through FixedMath.dbb with Capacity, and restores that slot. It then moves
	/// CurrentIndex one slot in the playback direction and writes the new position back to the
	/// slider.
	/// </summary>
	internal void ApplyPlaybackPosition()
	{
		if (PendingSpeedStep == 0) CGameTe.fn().UpdatePlayerVisibility();

		// calc now index
		CurrentIndex = FirstIndex + (int)Mathf.Round(CGameTe.ReplayPosEntry.cmd() * (SnapshotCount - 2));
		CurrentIndex = FixedMath.dbb(CurrentIndex, Capacity);

		RestoreSnapshot(CurrentIndex, PendingSpeedStep);
		// Signals the rest of the game only when a different slot was shown.
		CGameTe.NeedsRefresh = LastIndex != CurrentIndex;
		LastIndex = CurrentIndex;

		// speed point update
		if (PendingSpeedStep < 0) // rewind
		{
			// Rewinding stops at FirstIndex, and a negative PlaybackSpeed is cut to 0. Otherwise
			// the index steps back, wrapping below 0 by WrapIndex.
			if (CurrentIndex >= FirstIndex && CurrentIndex - 1 < FirstIndex)
			{
				CurrentIndex = FirstIndex;
				if (PlaybackSpeed < 0) PlaybackSpeed = 0;
			}
			else
			{
				CurrentIndex--;
				if (CurrentIndex < 0) CurrentIndex += WrapIndex;
			}
		}
		else if (PendingSpeedStep > 0) // forward
		{
			// Forward motion stops at WriteIndex-2, the last slot the slider reaches; slot
			// WriteIndex-1 holds the frame Start recorded.
			if (CurrentIndex < WriteIndex && CurrentIndex + 1 >= WriteIndex - 2)
			{
				CurrentIndex = WriteIndex - 2;
				if (PlaybackSpeed > 0) PlaybackSpeed = 0;
			}
			else
			{
				CurrentIndex++;
				if (CurrentIndex >= WrapIndex) CurrentIndex -= WrapIndex;
			}
		}

		// Example: FirstIndex 0, CurrentIndex 50 and SnapshotCount 102 give 50 / 100 = 0.5. With
		// two or fewer slots, the position is 0.
		float normal = FixedMath.dbb(CurrentIndex - FirstIndex, Capacity);
		if (SnapshotCount > 2)
			normal /= SnapshotCount - 2f;
		else
			normal = 0;

		CGameTe.ReplayPosEntry.cmh(normal);
		CGameTe.ReplaySpeedEntry.cmh(PlaybackSpeed);
	}

	/// <summary>
	/// Restores the newest slot (the full snapshot Start took) with force, then brings back the
	/// stashed live state. That slot is then dropped by decrementing WriteIndex and SnapshotCount
	/// so recording continues from before Start.
	/// </summary>
	internal void End()
	{
		// reset jump position
		RestoreSnapshot();

		IsRecording = false;

		// 포인트 복구
		SwapLiveState(true);

		// backup
		WriteIndex--;
		SnapshotCount--;
		if (WriteIndex < 0)
			WriteIndex = WrapIndex;

		// properties update
		CGameTe.MainCourt.CourtMarker.Instance.SetActive(ResultsWereActive);
		// Brings back the time scale saved in Start, and full animator speed if playback was last
		// running backwards.
		GameSettings.cmn(SavedTimeScale);
		if (LastSpeed < 0) SetAnimatorSpeed(true);

		// state restore
		jg.SaveOrRestore(CGameTe.MainCourt, SavedObjects);
	}

	/// <summary>
	/// Empties the ring; SnapshotOffsets must already exist from InitializeCapacity.
	/// HasSkippedPoint follows the current replay mode, and each player's facing is stored for
	/// SwapLiveState.
	/// </summary>
	internal void Reset()
	{
		FirstIndex = WriteIndex = SnapshotCount = WrapIndex = Capacity = 0;
		PendingInputs = 0;
		SnapshotOffsets[WriteIndex] = 0;
		HasSkippedPoint = CGameTe.CurrentReplayMode != 0;

		for (int pi = 0; pi < RecordedKeys.Length; pi++)
		{
			RecordedKeys[pi].Set(+CGameTe.MainCourt.Players[pi].Physics);
		}
	}

	/// <summary>
	/// Appends one slot. With a = true, it writes animator and part-pose data for every player;
	/// Start uses this for the live frame. Players come from MainCourt when its camera is smoothed,
	/// otherwise from ReplayCourt.
	/// </summary>
	internal void RecordSnapshot(bool a = false)
	{
		CCourt court = CGameTe.MainCourt.IsCameraSmoothed ? CGameTe.MainCourt : CGameTe.ReplayCourt;

		//------------------------------
		// key skip auto enable
		bool forceKeyEnable = !HasSkippedPoint && CGameTe.CurrentReplayMode != 0 || HasSkippedPoint && WriteIndex == FirstIndex;

		//------------------------------
		// calc size
		int aa, i;
		// Upper bound for this slot's bytes. It covers the queued inputs, seven anim states, the
		// camera, the ball and a 5-byte header, plus each active player's position and pose (and
		// extra state while skipping) and the crowd. The bytes actually written are asserted
		// against it.
		int size = InputRecord.InputRecordSize() * PendingInputs + AnimStateCodec.AnimStateSize() * 7 + RotationCodec.RotationSize() + PlayStateCodec.PlayStateSize() + 5;
		for (aa = 0; aa < 4; aa++)
		{
			PlayerController body = court.Players[aa];
			if (body.Profile.Soul != 0)
			{
				size += PositionCodec.PositionSize() + PartPoseCodec.PartPoseSize(body);
				if (HasSkippedPoint)
					size += StateSnapshot.SnapshotExtraSize(body);
			}
		}

		if (court.Stadium.IsReady)
		{
			size += CrowdCodec.CrowdSize() * 8;
		}

		// key skip auto enable
		if (forceKeyEnable)
			HasSkippedPoint = true;

		// 맥스 갯수에 걸리거나, 바이트 양이 넘어가면, 스냅샷 지점 옮김
		if (WriteIndex >= MaxSnapshots || SnapshotOffsets[WriteIndex] + size > MaxBufferBytes)
		{
			WrapIndex = WriteIndex;
			WriteIndex = 0;
			FirstIndex = 1;
			SnapshotCount--;
			CAssert.Check(SnapshotOffsets[WriteIndex] == 0);
		}

		// check court
		if (FirstIndex != 0)
		{
			// 설정된 바이트 위치가 다음 바이트와 충돌이 났거나 overflow가 발생했으면 시작 포인트를 이동
			while (SnapshotOffsets[WriteIndex] + size > SnapshotOffsets[FirstIndex] || FirstIndex < WriteIndex + 2)
			{
				FirstIndex++;
				SnapshotCount--;
				if (FirstIndex >= WrapIndex)
				{
					FirstIndex = 0;
					break;
				}
			}
		}

		BinaryStream.efh(SnapshotOffsets[WriteIndex]);
		BinaryStream.efi(0);

		// save bit
		int nextState = 0;
		for (aa = 0; aa < court.Players.Length; aa++)
		{
			PlayerController body = court.Players[aa];
			if (body.Profile.Soul != 0)
			{
				// With no replay mode every active player is flagged. Otherwise only the active
				// slot's player is flagged, and only in phase 0.
				if (CGameTe.CurrentReplayMode == 0 || (court.Phase == 0 && body.CourtSlot == court.ActiveIndex))
					nextState |= 1 << aa;
			}
		}

		if (court.Ball2.HeightLimitA > 0)
		{
			nextState |= 1 << 4;
		}
		else if (court.Ball2.HeightLimitA < 0)
		{
			nextState |= 1 << 5;
		}

		// Bits 6-7 hold the ball state; RestoreSnapshot reads them back as (Flags >> 6) & 3.
		nextState |= ((int)court.Ball2.BallState) << 6;

		// court save
		Buffer.efu(nextState);
		Buffer.ega(HasSkippedPoint);
		Buffer.ega(forceKeyEnable);

		// skin data save
		Buffer.efu((byte)PendingInputs);
		for (aa = 0; aa < PendingInputs; aa++)
		{
			InputEntries[aa].WriteInput(Buffer);
		}

		// character data save
		for (aa = 0; aa < 7; aa++)
		{
			int animID = aa;
			// Indices 0-4 map to themselves, and 5 and 6 map to 8 and 9. RestoreSnapshot uses the
			// same mapping.
			if (aa >= 5) animID += 5 - 2;

			AnimStateCodec.WriteAnimState(Buffer, court.Actors[animID]);
		}

		// Written only when a camera target exists. RestoreSnapshot reads it under the same test,
		// so that condition must match between recording and playback.
		if (court.CameraTarget != null)
		{
			ReplayRecorder.RotationCodec.WriteEuler(Buffer, court.CameraTarget);
		}

		for (aa = i = 0; aa < 4; aa++)
		{
			PlayerController body = court.Players[aa];
			if (body.Profile.Soul != 0)
			{
				PositionCodec.WritePosition(Buffer, body);
				// Full snapshots write animators, part poses and StateSnapshot data. Skipping mode
				// writes animators only on forced slots, plus StateSnapshot data. The plain mode
				// writes only part poses. RestoreSnapshot branches the same way.
				if (HasSkippedPoint | a)
				{
					if (forceKeyEnable | a)
					{
						AnimatorCodec.WriteAnimators(Buffer, body);
						if (a)
							ReplayRecorder.PartPoseCodec.WritePartPoses(Buffer, body);
					}
					StateEntries[aa].WriteSnapshot(Buffer);
				}
				else
				{
					ReplayRecorder.PartPoseCodec.WritePartPoses(Buffer, body);
				}
				i++;
			}
		}

		CAssert.Check(i == PlayerCount);

		// record with ball
		ReplayRecorder.PlayStateCodec.WritePlayState(Buffer, court.Ball2);

		// record crowd data
		ReplayRecorder.CrowdCodec.WriteCrowd(Buffer);

		// prepare snapshot
		PendingInputs = 0;
		WriteIndex++;
		SnapshotCount++;

		// Checks
		CAssert.Check(WriteIndex <= MaxSnapshots);
		CAssert.Check(BinaryStream.iwn <= size);
		SnapshotOffsets[WriteIndex] = SnapshotOffsets[WriteIndex - 1] + BinaryStream.iwn;
	}

	/// <summary>
	/// Ignored during playback or once four entries are queued. A negative d is stored as 255;
	/// otherwise floor(d*254 + 0.5), so 0.5 becomes 127, which plays back as 127 / 254 = 0.5.
	/// </summary>
	internal void RecordInput(HitResult a, int b, int c, float d)
	{
		if (IsRecording || PendingInputs >= 4) return;

		InputRecord entry = InputEntries[PendingInputs++];

		entry.Num = (byte)a;
		entry.Sub = (byte)c;
		entry.Value = (short)b;
		entry.Scale = d < 0 ? (byte)255 : (byte)Mathf.Floor(d * 254 + 0.5f);
	}

	/// <summary>
	/// Decodes slot a into the main court; a = -1 means the newest slot, decoded with force. b is
	/// the playback rate, and queued sounds replay only when it is above 0.25 and the slot is not
	/// the newest. Court time becomes a * m_SecondByFrame.
	/// </summary>
	internal void RestoreSnapshot(int a = -1, float b = 0)
	{
		// pause key
		bool force = false;
		if (a == -1)
		{
			a = WriteIndex - 1;
			NeedsRefresh = true;
			force = true;
		}

		// Checks
		CAssert.Check((uint)a < Capacity);
		a = Mathf.Clamp(a, 0, Capacity - 1);

		// set time
		CCourt court = CGameTe.MainCourt;
		court.ElapsedSeconds = a * GameSettings.m_SecondByFrame;
		court.CourtZone12 = Fixed.deh(a, CGameTe.FrameTimeMs);

		BinaryStream.efh(SnapshotOffsets[a]);
		BinaryStream.efi(0);

		int aa, i;

		// court extract
		Flags = Buffer.efs();
		court.Ball2.HeightLimitA.Set((Flags & (1 << 4)) != 0 ? 1 : (Flags & (1 << 5)) != 0 ? -1 : 0);
		court.Ball2.BallState = (BallPhysics.BallState2)((Flags >> 6) & 3);

		HasPlayerChanges = Buffer.egc();
		bool _bKeyForce = Buffer.egc();

		// 스킨 정보 복구
		int count = Buffer.efs();
		for (aa = 0; aa < count; aa++)
		{
			ScratchEntry.Load(Buffer);

			if (b > 0.25f && a != WriteIndex - 1)
			{
				byte num = ScratchEntry.Num;
				int id = -1;
				// For entry number 47, Sub also carries an id in its top two bits: Sub 130 gives
				// id 2 and a remaining Sub of 2.
				if (num == 47)
				{
					id = ScratchEntry.Sub / 64;
					ScratchEntry.Sub &= 63;
				}

				CGameTe.PlaySound((HitResult)num, ScratchEntry.Value, true, 0, ScratchEntry.Sub, ScratchEntry.Scale == 255 ? -1 : ScratchEntry.Scale / 254f, null, id);
			}
		}

		// 캐릭터 정보 복구
		for (aa = 0; aa < 7; aa++)
		{
			int animID = aa;
			if (aa >= 5) animID += 5 - 2;

			AnimState loaded = court.Actors[animID];
			AnimStateCodec.Load(Buffer, loaded);

			// The clip plays at clock/length. The first three states also drive the animator five
			// slots up with the opposite-side clip at the same time.
			if (loaded.CurrentKind != AnimId.bhx)
			{
				CAnim3D anim = CGameTe.MainCourt.AnimClips[AnimState.ToIndex(loaded.CurrentKind)];
				court.Animators[animID].PlayNow(loaded.CurrentKind, loaded.Clock.dde() / anim.ClipLength, 0);

				// 손
				if (aa <= 2)
				{
					animID += 5;
					AnimId anotherClip = CCourt.GetOppositeSide(loaded.CurrentKind);
					anim = CGameTe.MainCourt.AnimClips[AnimState.ToIndex(anotherClip)];
					court.Animators[animID].PlayNow(anotherClip, loaded.Clock.dde() / anim.ClipLength, 0);
				}
			}
		}

		if (court.CameraTarget != null)
		{
			ReplayRecorder.RotationCodec.Load(Buffer, court.CameraTarget);
		}

		// 캐릭터 정보 복구2
		for (aa = i = 0; aa < 4; aa++)
		{
			PlayerController body = court.Players[aa];
			if (body.Profile.Soul != 0)
			{
				PositionCodec.Load(Buffer, body);
				// Facing is rebuilt from the sign test on PosY rather than being stored.
				body.Physics.Set(Fixed.def(body.PosY, 0) ? 1 : -1);
				body.UpdateAimRotation(-1, true);

				// 리플레이 및 모션 데이터
				if (HasPlayerChanges | force)
				{
					if (_bKeyForce | force)
					{
						((Behaviour)body.Animator.AnimatorComponent).enabled = ((Behaviour)body.SkinLayer.animator.AnimatorComponent).enabled = true;
						AnimatorCodec.Load(Buffer, body);
						if (force)
							ReplayRecorder.PartPoseCodec.Load(Buffer, body, -1f);
					}
					StateEntries[aa].Load(Buffer, body);
					if (force) StateEntries[aa].Restore(body);

					// While paused, animators advance by one frame and the pose is recorded and
					// shifted. While moving, a forced or refresh restore only sets eaj, and
					// otherwise the pose history is just shifted.
					if (PendingSpeedStep == 0)
					{
						body.Animator.Update(GameSettings.m_SecondByFrame);
						if (body.SkinLayer.animator.CurrentKind != AnimId.bhx)
						{
							body.SkinLayer.animator.Update(GameSettings.m_SecondByFrame);
							body.SkinLayer.UpdateLayer(false);
						}
						body.eaj = true;
						body.UpdateFrame(true);
						body.RecordPose();
						body.ShiftPoses();
					}
					else if (force || NeedsRefresh)
					{
						body.eaj = true;
					}
					else
						body.ShiftPoses();
				}
				// 관중석 흉내 모드
				else
				{
					// In the plain mode, animators are switched off while skipping is set, and
					// part poses are applied directly.
					if (HasSkippedPoint)
						((Behaviour)body.Animator.AnimatorComponent).enabled = ((Behaviour)body.SkinLayer.animator.AnimatorComponent).enabled = false;

					ReplayRecorder.PartPoseCodec.Load(Buffer, body, -1f);

					if (PendingSpeedStep == 0)
						body.UpdateFrame(false);
					if (!NeedsRefresh)
						body.AdvanceAndRecord();
					else
					{
						body.RecordPose();
						body.ShiftPoses();
					}
				}

				i++;
			}
		}

		CAssert.Check(i == PlayerCount);

		// ball replay
		{
			BallPhysics pBall = court.Ball2;
			ReplayRecorder.PlayStateCodec.Load(Buffer, pBall);
			// PrevState is not stored; it is rebuilt from the loaded State, the first trail sample
			// and TimeStep.
			pBall.PrevState = FixedVector.cre(FixedVector.cqz(pBall.State, pBall.TrailSamples[0].Pos), pBall.TimeStep);
		}

		// load crowd replay
		ReplayRecorder.CrowdCodec.Load(Buffer, NeedsRefresh);

		NeedsRefresh = false;
	}

	/// <summary>
	/// One stream holds all slots back to back at the offsets in SnapshotOffsets.
	/// </summary>
	internal BinaryStream Buffer = new BinaryStream(MaxBufferBytes);

	internal InputRecord[] InputEntries = ArrayUtil.cjw<InputRecord>(4);
	internal InputRecord ScratchEntry = new InputRecord();

	internal StateSnapshot[] StateEntries = ArrayUtil.cjw<StateSnapshot>(4);
	internal Sign2[] RecordedKeys = ArrayUtil.cjw<Sign2>(4);

	/// <summary>
	/// Ten rates from -2 to 2. Console buttons index them by offset from pressPAUSE, and button
	/// stepping scans them in order.
	/// </summary>
	private static readonly float[] SpeedSteps = new[] { -2.0f, -1.0f, -0.5f, -0.25f, 0f, 0.125f, 0.25f, 0.5f, 1, 2 };

	//----------------------------------------------------------------------------//

	internal class AnimStateCodec
	{
		internal static int AnimStateSize()
		{
			return 2;
		}

		/// <summary>
		/// Writes the clip as a signed byte and the fraction of its length as a byte: the clamped
		/// fraction times 255.9, truncated, so half a clip gives 127. A negative clock with a
		/// previous clip writes that previous clip at its full length.
		/// </summary>
		internal static void WriteAnimState(BinaryStream a, AnimState b)
		{
			CAssert.Check(b.CurrentKind != AnimId.bhx);

			CAnim3D anim;

			AnimId clip = b.CurrentKind;
			float time = b.Clock.dde();
			if (time < 0 && b.LastKind != AnimId.bhx)
			{
				clip = b.LastKind;
				anim = CGameTe.MainCourt.AnimClips[AnimState.ToIndex(clip)];
				time = anim.ClipLength;
			}
			else
			{
				anim = CGameTe.MainCourt.AnimClips[AnimState.ToIndex(clip)];
			}

			a.efy((sbyte)clip);
			a.efu((byte)(Mathf.Clamp01(time / anim.ClipLength) * 255.9f));
		}

		internal static void Load(BinaryStream a, AnimState b)
		{
			b.CurrentKind = (AnimId)a.efw(0, true);
			CAssert.Check(b.CurrentKind != AnimId.bhx);
			CAnim3D anim = CGameTe.MainCourt.AnimClips[(int)b.CurrentKind - 69];
			// The stored byte is scaled by length minus 0.001, so 255 maps to just under the
			// clip's end.
			b.Clock = Fixed.dcu(a.efs(0, true) * (anim.ClipLength - 0.001f) / 255f);
		}
	}

	internal class ActorSizeInfo
	{
		internal static int ActorSize()
		{
			return 6;
		}
	}

	internal class ExtraSizeInfo
	{
		internal static int ExtraSize()
		{
			return 8;
		}
	}

	internal class PositionCodec
	{
		internal static int PositionSize()
		{
			return FixedVector.cqr() + 2;
		}

		/// <summary>
		/// The anchor is written with the factor-10 wire pair and the heading with the same pair at
		/// factor 4; Load reverses both in the same order.
		/// </summary>
		internal static void WritePosition(BinaryStream a, PlayerController b)
		{
			WriteIntPosition(a, b.Anchor2);
			a.efm(Fixed.dei(b.Heading, 4).dcm());
		}

		internal static void Load(BinaryStream a, PlayerController b)
		{
			b.Anchor2 = ReadIntPosition(a);
			b.Heading = Fixed.dek(FixedFactory.dew(a.efk(0, true)), 4);
		}
	}

	internal class PartPoseCodec
	{
		private const int RootCount = 5;
		private const float PositionScale = 10000f;

		/// <summary>
		/// Five root positions plus one rotation per bone from 1 to firstSkinBoneIndex-1. Only
		/// bones flagged startsHidden are written, so this is an upper bound.
		/// </summary>
		internal static int PartPoseSize(SkinMeshRig b)
		{
			return ActorSizeInfo.ActorSize() * 5 + ExtraSizeInfo.ExtraSize() * (b.firstSkinBoneIndex - 1);
		}

		internal static SkinMeshRig.BoneEntry SelectPart(PlayerController a, int b)
		{
			// The pose loops use indices 0-4, and index 0 falls to the default, FingerBone.
			switch (b)
			{
				case 1: return a.AnimContext;
				case 2: return a.UpperArmBone;
				case 3: return a.ClavicleBone;
				case 4: return a.SelectThrowAction();
				case 5: return a.HandBone;
				default: return a.FingerBone;
			}
		}

		internal static void WritePartPoses(BinaryStream a, PlayerController b)
		{
			// root local pos
			for (int aa = 0; aa < 5; aa++)
			{
				// Positions are scaled by 10000, and Load reads them back at 0.0001. Rotations
				// follow only for bones flagged startsHidden, so the flags must match when
				// loading.
				WriteVector3(a, SelectPart(b, aa).bone.localPosition, PositionScale);
			}

			// sub local rot
			for (int aa = 1; aa < b.firstSkinBoneIndex; aa++)
			{
				if (b.bones[aa].startsHidden)
					WriteQuaternion(a, b.bones[aa].bone.localRotation);
			}
		}

		internal static void Load(BinaryStream a, PlayerController b, float c = -1)
		{
			// root
			for (int aa = 0; aa < 5; aa++)
			{
				SkinMeshRig.BoneEntry root = SelectPart(b, aa);
				Vector3 temp = ReadVector3(a, 0.0001f);
				// A non-negative c blends from the current pose toward the stored one; the callers
				// shown pass -1, which sets the pose directly.
				root.bone.localPosition = c >= 0 ? Vector3.Lerp(root.bone.localPosition, temp, c) : temp;
			}

			// sub local rot
			for (int aa = 1; aa < b.firstSkinBoneIndex; aa++)
			{
				SkinMeshRig.BoneEntry sub = b.bones[aa];
				if (sub.startsHidden)
				{
					Quaternion temp = ReadQuaternion(a);
					sub.bone.localRotation = c >= 0 ? Quaternion.Lerp(sub.bone.localRotation, temp, c) : temp;
				}
			}
		}
	}

	internal class AnimatorCodec
	{
		private const float NormalizedScale = 32767f;

		internal static int AnimatorSize()
		{
			return 9;
		}

		internal static void WriteAnimators(BinaryStream a, PlayerController b)
		{
			for (int aa = 0; aa < 2; aa++)
			{
				// When the aux state has a clip, slot 0 takes AuxSettings and slot 1 takes Actor.
				// Otherwise slot 0 takes Actor and slot 1 takes the empty AuxSettings, writing
				// only its kind.
				AnimState loaded = aa == 1 && b.AuxSettings.CurrentKind != AnimId.bhx || aa == 0 && b.AuxSettings.CurrentKind == AnimId.bhx ? b.Actor : b.AuxSettings;
				CAnimator from = aa == 0 ? b.Animator : b.SkinLayer.animator;

				// save type
				a.efy((sbyte)loaded.CurrentKind);

				float normal;
				if (loaded.CurrentKind != AnimId.bhx)
				{
					// The live animator's normalized time is used when the player is active and
					// playing the same clip; otherwise the clock divided by clip length.
					if (b.Instance.activeSelf && from.CurrentKind == loaded.CurrentKind)
						normal = from.GetNormalizedTime(true);
					else
						normal = (loaded.Clock.dde() / b.Animations[(int)loaded.CurrentKind].ClipLength);

					// save time.
					a.efm((short)(normal * NormalizedScale));
				}
			}

			// save gun index with weight.
			a.efu((byte)b.SkinLayer.currentState);
			a.efm((short)(b.SkinLayer.blendWeight * NormalizedScale));

			b.FootState.Save(a, b);
		}

		internal static void Load(BinaryStream a, PlayerController b)
		{
			for (int aa = 0; aa < 2; aa++)
			{
				CAnimator kk = aa == 0 ? b.Animator : b.SkinLayer.animator;
				kk.CurrentKind = (AnimId)a.efw(0, true);

				if (kk.CurrentKind != AnimId.bhx)
				{
					// One frame of normalized time is subtracted so that the one-frame Update
					// RestoreSnapshot runs while paused lands on the stored time.
					float normal = a.efk(0, true) / NormalizedScale - GameSettings.m_SecondByFrame / b.Animations[(int)kk.CurrentKind].ClipLength;
					kk.AnimatorComponent.Play(PlayerController.AnimHashes[(int)kk.CurrentKind], 0, normal);
				}
			}

			b.SkinLayer.currentState = (CSkinMeshLayer.LayerState)a.efs(0, true);
			b.SkinLayer.blendWeight = a.efk(0, true) / NormalizedScale;

			b.FootState.Load(a, b);
		}
	}

	private class SavedActor
	{
		internal FixedVector Position;
		internal Fixed TickX;
		internal Fixed TickY;
		internal Fixed TickD;
		internal PlayerController.FootStateData Replay;
		internal int Frames;
		internal AnimState2 Kind;
		internal Quaternion Rotation;
		internal Fixed HbA;
		internal Fixed HbB;
		internal Sign2 Keys = new Sign2();
	}

	/// <summary>
	/// Per-player state for skipping mode. Set captures it from a player and WriteSnapshot stores
	/// it; Load reads it back, applies it through Restore and resyncs the animators.
	/// </summary>
	internal class StateSnapshot
	{
		internal AnimId CurrentAnim;
		internal short TimeScaled;
		internal sbyte ArgValue;
		internal sbyte Mode;
		internal sbyte HasAlt;
		internal FixedVector PosA;
		internal FixedVector PosB;
		internal Fixed PosC;
		internal Fixed PosD;
		internal short Extra;

		internal static int SnapshotExtraSize(PlayerController a)
		{
			// 16 bytes always, plus 18 when AnimTimer differs from -125, the case in which
			// WriteSnapshot adds positions.
			int size = 13;
			size += 3;
			if (a.AnimTimer != -125)
			{
				size += 18;
			}
			return size;
		}

		internal PendingPlay[] Clips = ArrayUtil.cjw<PendingPlay>(2);

		internal void Set(PlayerController a)
		{
			// dont use fingerIK curve during normal replay mode.
			CCourt court = CGameTe.MainCourt;
			// In phase 0 with ActionMode below 3, pending clips are copied only when they hold a
			// clip, so earlier copies otherwise stay.
			bool eventIk = court.Phase == 0 && (int)court.ActionMode < 3;

			CurrentAnim = a.AuxSettings.CurrentKind;
			if (!eventIk || a.Actor.Pending.PendingKind != AnimId.bhx)
				Clips[0].CopyFrom(a.Actor.Pending);

			if (CurrentAnim != AnimId.bhx)
			{
				if (!eventIk || a.AuxSettings.CurrentKind != AnimId.bhx)
					Clips[1].CopyFrom(a.AuxSettings.Pending);
			}

			// Stored in hundredths of a percent: a scale of 1.25 becomes 12500, and Restore
			// multiplies it by 0.0001.
			TimeScaled = (short)(a.MomentumScale * 10000f);
			ArgValue = (sbyte)Mathf.Min(127, a.AnimTimer);
			Mode = (sbyte)a.Mode;
			HasAlt = (sbyte)ConfigStore.dzl(a.FootState.IsReversed);

			if (a.AnimTimer != -125)
			{
				BallPhysics pBall = CGameTe.MainCourt.Ball2;
				// The ball step ArgValue frames ahead is captured only when it exists. PosB is
				// taken only when AnimTimer is above 2, matching the writer's ArgValue > 2 test.
				if (ArgValue + pBall.StepOffsetCounter < pBall.StepCount)
					PosA = CGameTe.MainCourt.Ball2.GetStep(ArgValue, true, false).Pos;

				// write
				PosC = a.ForwardBound;
				PosD = a.BackwardBound;
				Extra = (short)a.CursorPose.cri().dcm();
				if (a.AnimTimer > 2)
					a.GetPosition(out PosB, Fixed.deh(a.AnimTimer - 1, CGameTe.FrameTimeMs), false);
			}
		}

		internal void Restore(PlayerController a)
		{
			a.AuxSettings.CurrentKind = CurrentAnim;
			a.Actor.Pending.CopyFrom(Clips[0]);

			if (CurrentAnim != AnimId.bhx)
				a.AuxSettings.Pending.CopyFrom(Clips[1]);

			a.MomentumScale = TimeScaled * 0.0001f;
			a.AnimTimer = ArgValue;
			a.Mode = (AnimState2)Mode;
			a.FootState.IsReversed = (HasAlt != 0);
		}

		internal void WriteSnapshot(BinaryStream a)
		{
			a.efy((sbyte)CurrentAnim);
			a.efm(TimeScaled);

			int limit = CurrentAnim != AnimId.bhx ? 2 : 1;
			for (int pi = 0; pi < limit; pi++)
			{
				PendingPlay dk = Clips[pi];

				a.efy((sbyte)dk.PendingKind);
				if (dk.PendingKind != AnimId.bhx)
				{
					// The elapsed time since StartTime is folded into the stored delay. Load then
					// restarts StartTime at the current swing offset.
					float time = Fixed.ddj(CGameTe.MainCourt.GetSwingOffset(), dk.StartTime).dde();
					a.efm((short)(dk.Delay * 1000f + time));
					a.ega(dk.UseCrossFade);
				}
				a.efm((short)(dk.Length * 1000f));
			}

			a.efy(ArgValue);
			a.efy(Mode);
			a.efy(HasAlt);

			if (ArgValue != -125)
			{
				// Each component is written as its raw value shifted right by FixedShift; Load
				// shifts it left again.
				a.efm((int)(PosA.x.bbv >> FixedShift));
				a.efm((int)(PosA.y.bbv >> FixedShift));
				a.efm((int)(PosA.d.bbv >> FixedShift));
				if (ArgValue > 2)
				{
					a.efm((int)(PosB.x.bbv >> FixedShift));
					a.efm((int)(PosB.y.bbv >> FixedShift));
					a.efm((int)(PosB.d.bbv >> FixedShift));
				}
				a.efm((short)(PosC.bbv >> FixedShift));
				a.efm((short)(PosD.bbv >> FixedShift));
				a.efm(Extra);
			}
		}

		internal void Load(BinaryStream a, PlayerController b)
		{
			CurrentAnim = (AnimId)a.efw(0, true);
			TimeScaled = a.efk(0, true);

			b.MomentumScale = TimeScaled * 0.0001f;

			int limit = CurrentAnim != AnimId.bhx ? 2 : 1;
			for (int pi = 0; pi < limit; pi++)
			{
				PendingPlay dk = Clips[pi];

				dk.PendingKind = (AnimId)a.efw(0, true);
				if (dk.PendingKind != AnimId.bhx)
				{
					dk.Delay = a.efk(0, true) * .001f;
					dk.UseCrossFade = a.egc(0, true);
				}
				dk.Length = a.efk(0, true) * .001f;

				dk.StartTime = CGameTe.MainCourt.GetSwingOffset();
			}

			ArgValue = a.efw(0, true);
			Mode = a.efw(0, true);
			HasAlt = a.efw(0, true);

			if (ArgValue != -125)
			{
				PosA.x.bbv = ((long)a.efk(0, true) << FixedShift);
				PosA.y.bbv = ((long)a.efk(0, true) << FixedShift);
				PosA.d.bbv = ((long)a.efk(0, true) << FixedShift);
				if (ArgValue > 2)
				{
					PosB.x.bbv = ((long)a.efk(0, true) << FixedShift);
					PosB.y.bbv = ((long)a.efk(0, true) << FixedShift);
					PosB.d.bbv = ((long)a.efk(0, true) << FixedShift);
				}
				PosC.bbv = ((long)a.efk(0, true) << FixedShift);
				PosD.bbv = ((long)a.efk(0, true) << FixedShift);
				Extra = a.efk(0, true);
			}
			Restore(b);

			b.SyncAnimators(true);
		}
	}

	internal class PlayStateCodec
	{
		private const float AngularScale = 200f;
		private const float BlendScale = 100f;

		internal static int PlayStateSize()
		{
			return BallPhysics.TrailSample.GetSize() * 4 + 16 + BallState3.cox() + 8 + 7;
		}

		internal static void WritePlayState(BinaryStream a, BallPhysics b)
		{
			WriteIntPosition(a, b.State);
			WriteQuaternion(a, b.Orientation);
			// Angular velocity is scaled by 200 and read back at 0.005. The launch state and blend
			// timer follow only when IsRollingStart is false.
			WriteVector3(a, b.AngularVelocityValue, AngularScale);
			a.ega(b.IsRollingStart);
			if (!b.IsRollingStart)
			{
				WriteIntPosition(a, b.LaunchState);
				a.efm(Mathf.RoundToInt(b.BlendTimer * BlendScale));
			}
			for (int aa = 0; aa < 3; aa++)
			{
				BallPhysics.TrailSample ball = b.TrailSamples[aa];
				WriteIntPosition(a, ball.Pos);
				WriteQuaternion(a, ball.Rotation);
				WriteVector3(a, ball.AngularVelocity, AngularScale);
			}
			// The step counter is capped at 255. The shot start follows only when the counter is
			// 0, and Load recomputes StepClock from the counter.
			a.efu(Mathf.Min(255, b.StepOffsetCounter));
			if (b.StepOffsetCounter == 0)
			{
				a.efm((int)(b.ShotStart.x.bbv >> FixedShift));
				a.efm((int)(b.ShotStart.y.bbv >> FixedShift));
				a.efm((int)(b.ShotStart.d.bbv >> FixedShift));
			}
		}

		internal static void Load(BinaryStream a, BallPhysics b)
		{
			b.State = ReadIntPosition(a);
			b.Orientation = ReadQuaternion(a);
			b.AngularVelocityValue = ReadVector3(a, 0.005f);
			b.IsRollingStart = false;
			if (!a.egc(0, true))
			{
				b.LaunchState = ReadIntPosition(a);
				b.BlendTimer = a.efk(0, true) / BlendScale;
			}
			for (int aa = 0; aa < 3; aa++)
			{
				BallPhysics.TrailSample ball = b.TrailSamples[aa];
				ball.Pos = ReadIntPosition(a);
				ball.Rotation = ReadQuaternion(a);
				ball.AngularVelocity = ReadVector3(a, 0.005f);
			}
			b.StepOffsetCounter = a.efs();
			b.StepClock = Fixed.deh(b.StepOffsetCounter, CGameTe.FrameTimeMs);
			if (b.StepOffsetCounter == 0)
			{
				b.ShotStart.x.bbv = ((long)a.efk(0, true) << FixedShift);
				b.ShotStart.y.bbv = ((long)a.efk(0, true) << FixedShift);
				b.ShotStart.d.bbv = ((long)a.efk(0, true) << FixedShift);
			}
		}
	}

	internal class InputRecord
	{
		internal byte Num;
		internal byte Sub;
		internal byte Scale;
		internal short Value;

		internal static int InputRecordSize()
		{
			return 5;
		}

		internal void WriteInput(BinaryStream a)
		{
			a.efu(Num);
			a.efu(Sub);
			a.efu(Scale);
			a.efm(Value);
		}

		internal void Load(BinaryStream a)
		{
			Num = a.efs();
			Sub = a.efs();
			Scale = a.efs();
			Value = a.efk(0, true);
		}
	}

	internal class RotationCodec
	{
		private const float AngleScale = 50f;

		internal static int RotationSize()
		{
			return 2 * 2;
		}

		internal static void WriteEuler(BinaryStream a, Transform b)
		{
			Vector3 temp = b.localEulerAngles;
			// Only z and y are kept, times 50 and truncated; 90.3 degrees becomes 4515 and reads
			// back as 90.3. x is 0 after Load.
			a.efm((short)(temp.z * AngleScale));
			a.efm((short)(temp.y * AngleScale));
		}

		internal static void Load(BinaryStream a, Transform b)
		{
			b.localEulerAngles = new Vector3 { z = a.efk(0, true) / AngleScale, y = a.efk(0, true) / AngleScale };
		}
	}

	internal class CrowdCodec
	{
		private const float WeightScale = 80f;

		internal static int CrowdSize()
		{
			return 2 + (AnimStateCodec.AnimStateSize() + 1) * 8;
		}

		internal static void WriteCrowd(BinaryStream a)
		{
			CCourt court = CGameTe.MainCourt;
			CStadium stadium = court.Stadium;
			if (stadium.IsReady)
			{
				// Audio level is stored in percent with a minimum of 1, and 0 is written when the
				// stadium is not ready; Load multiplies by 0.01. Crowd actors 10-17 each add an
				// anim state and a loop weight times 80.
				a.efu((byte)Mathf.Max(1, stadium.AudioLevel * 100));

				for (int aa = 0; aa < 8; aa++)
				{
					AnimState loaded = court.Actors[10 + aa];
					ReplayRecorder.AnimStateCodec.WriteAnimState(a, loaded);
					a.efu((byte)(loaded.Pending.Length * WeightScale));
				}
			}
			else
			{
				a.efu(0);
			}
		}

		/// <summary>
		/// b requests a hard switch with PlayNow instead of CrossFadeTo. An unchanged clip is
		/// replayed only if it has drifted more than 0.045 seconds from the stored time.
		/// </summary>
		internal static void Load(BinaryStream a, bool b)
		{
			CCourt court = CGameTe.MainCourt;
			CStadium stadium = court.Stadium;

			stadium.SetCrowdAmbience(a.efs(0, true) * 0.01f, true);
			for (int aa = 0; aa < 8; aa++)
			{
				AnimState loaded = court.Actors[10 + aa];
				CCrowdAnimator value = court.CrowdAnimators[aa];

				AnimId clip;
				float time;
				if (stadium.IsReady)
				{
					// 크라우드 애니 정보
					ReplayRecorder.AnimStateCodec.Load(a, loaded);

					// 상태 저장
					clip = loaded.CurrentKind;
					time = loaded.Clock.dde();

					// loop 강도
					value.SetSpeed(a.efs(0, true) / WeightScale, AnimId.bhx);
				}
				else
				{
					clip = AnimId.boa;
					time = 0;
				}

				float length = court.AnimClips[AnimState.ToIndex(clip)].ClipLength;
				if (value != null && value.Root.activeInHierarchy)
				{
					if (clip != value.CurrentKind)
					{
						if (b)
							value.PlayNow(clip, time / length, 0);
						else
							value.CrossFadeTo(court.AnimClips, clip, time / length, AnimId.bkw, true, 0);
					}
					else if (clip != AnimId.boa && Mathf.Abs(time - value.GetNormalizedTime(true) * length) > 0.045f)
					{
						value.PlayNow(clip, time / length, 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Ball and court-clock values stashed by SwapLiveState while playback runs.
	/// </summary>
	private class SavedState
	{
		internal FixedVector Pos;
		internal float Time;
		internal FixedVector Velocity;
		internal int Frames;
		internal Fixed Ticks;
		internal Fixed Wt;
		internal BallPhysics.BallState2 Phase;
		internal BallPhysics.TrailSample StateA = new BallPhysics.TrailSample();
		internal BallPhysics.TrailSample StateB = new BallPhysics.TrailSample();
	}
}
