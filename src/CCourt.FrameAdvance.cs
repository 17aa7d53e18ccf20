/*
 * Advances the court by one frame and runs the serve-phase logic that its phase switch calls.
 * AdvanceFrame clears this frame's ring-buffer slots, handles a retiring player, updates timers
 * and an eased display value, and dispatches on Phase to Service, Rally or ProcessPostPoint. It
 * then starts reaction animations, applies recorded, cheat or live input, and fires timed events.
 * When LobCount is nonzero it re-simulates LobCount frames on CGameTe.ReplayCourt from buffered
 * network inputs, guessing any input not yet confirmed. The static PlayerController.Court, the
 * random state and MatchTimer are switched to the replay court and restored afterwards. Service
 * updates every seated player starting from ActiveIndex, runs serve timeouts, and moves to the
 * rally phase or a fresh serve.
 */
using UnityEngine;

internal partial class CCourt
{
  /// <summary>
  /// Every path ends in return true. The method also runs on the replay court, called from inside
  /// its own prediction loop.
  /// </summary>
  internal bool AdvanceFrame()
  {
    if (!this.IsPaused)
    {
      if (MatchState2.ieg == MatchState2.EStatus.ima)
      {
        // CallKind & FrameMask picks this frame's slot in a ring indexed by the frame counter. The
        // slot is reused each time the masked counter wraps, so it is emptied before this frame
        // writes to it.
        foreach (LinkedPair pair in this.ShotBuffers[this.CallKind & FrameMask])
          pair.Clear();
        for (int index = 0; index < 4; ++index)
        {
          PlayerController player = this.Players[index];
          // Seats whose Profile.Soul is zero are skipped here, as in the other per-player loops
          // that test Soul != 0.
          if (player.Profile.Soul != 0)
          {
            foreach (LinkedPair pair in player.LinkedPairs[this.CallKind & FrameMask])
              pair.Clear();
          }
        }
      }
      if (this.ActivePlayerIndex >= 0)
      {
        PlayerController retiring = this.Players[this.ActivePlayerIndex];
        // FaultCount first holds the retiring player's side, for example index 3 gives 1. The
        // value -1 later means the retirement was turned into training instead.
        this.FaultCount = this.ActivePlayerIndex & 1;
        if (retiring.Bank.TourNum != -1)
        {
          Competitor competitor = CGame.WorldTour.GetPlayer(retiring.Bank.TourNum);
          if (competitor.Human && ConfigStore.Config.ena("WT_Intern", "TrainWhenInjured", false))
          {
            CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(retiring.Bank.TourNum);
            // Skill 26 gains 5 and is capped at 100, so 97 becomes 100.
            bank.Skill[26] = Mathf.Min(100f, bank.Skill[26] + 5f);
            retiring.eaa = Fixed.dcu(CGame.WorldTour.GetZoneCell(competitor).GetEfficiency());
            this.FaultCount = -1;
          }
        }
        if (this.FaultCount != -1)
        {
          // In C# & binds before ^, so this passes the other side: index 2 gives 0 ^ 1 = 1, and
          // index 3 gives 0.
          this.FinishMatch(this.ActivePlayerIndex & 1 ^ 1, true);
          ConfigStore.Config.eng("Intern", "Retired", true);
        }
      }
    }
    // ReadFrame here pairs with ApplyFrame further down in the same demo mode.
    if (GameSettings.m_DemoMode == DemoMode.gpy)
      this.ReadFrame();
    if (this.BitmaskEnabled > 0)
    {
      // AliveMask holds one bit per seat, set when ApplyStrategy returns true. For example, true
      // for seats 1 and 3 only gives 0b1010, which is 10.
      this.AliveMask = 0;
      for (int index = 0; index < 4; ++index)
      {
        PlayerController player = this.Players[index];
        if (player.Profile.Soul == PlayerRole.fdq)
          this.AliveMask |= (player.ApplyStrategy(null, false) ? 1 : 0) << index;
      }
    }
    // CallKind increases even while paused. It is the frame counter that every FrameMask-indexed
    // buffer below relies on.
    ++this.CallKind;
    this.IsEvenFrame = !this.IsEvenFrame;
    // Each entry records the value from before this frame's increment.
    CGameTe.PointTimeEntry.cmh((double) this.CourtZone12.dde());
    this.CourtZone12 = Fixed.ddi(this.CourtZone12, CGameTe.FrameTimeMs);
    CGameTe.OverallPointTimeEntry.cmh((double) this.ElapsedSeconds);
    this.ElapsedSeconds += GameSettings.m_SecondByFrame;
    // BallHeight of -1 means no eased value is running. Otherwise BallHeight is the start time,
    // BallDepth the total length and BallSpeed the length of each ramp.
    if (this.BallHeight != -1f)
    {
      float now = CGameTe.MatchTimer.dde();
      // The end is checked first, then the closing ramp, then the opening ramp. If BallDepth is
      // under twice BallSpeed, the closing ramp wins where the two overlap.
      if (now >= this.BallHeight + this.BallDepth)
      {
        CGameTe.InfoSEntry.cmh(-1.0);
        this.BallHeight = -1f;
      }
      else if (now >= this.BallHeight + this.BallDepth - this.BallSpeed)
      {
        // Closing ramp from 0 down to -1. With BallHeight 10, BallDepth 5 and BallSpeed 1, now
        // 14.5 gives t = 0.5 and sin(0.75π) - 1 ≈ -0.29.
        float t = (now - (this.BallHeight + this.BallDepth - this.BallSpeed)) / this.BallSpeed;
        CGameTe.InfoSEntry.cmh((double) (Mathf.Sin((t + 1f) * 3.1415927f * 0.5f) - 1f));
      }
      else if (now < this.BallHeight + this.BallSpeed)
      {
        // Opening ramp from -1 up to 0. With the same numbers, now 10.5 gives t = 0.5 and sin(π/4)
        // - 1 ≈ -0.29.
        float t = (now - this.BallHeight) / this.BallSpeed;
        CGameTe.InfoSEntry.cmh((double) (Mathf.Sin(t * 3.1415927f * 0.5f) - 1f));
      }
      else
        CGameTe.InfoSEntry.cmh(0.0);
    }
    // This uses Unity's real frame time, not the fixed frame step, and runs even while paused.
    this.Ball2.BlendTimer -= Time.deltaTime;
    switch (this.Phase)
    {
      case MatchPhase.bjq:
        this.Service();
        break;
      case MatchPhase.bjr:
        this.Rally();
        break;
      case MatchPhase.bjw:
        this.ProcessPostPoint();
        break;
      case MatchPhase.bju:
        // Until Fixed.deg holds for MatchTimer against NextPointTime, this phase keeps rallying.
        // After that it writes the quit code once and leaves for bjv.
        if (Fixed.deg(CGameTe.MatchTimer, this.NextPointTime))
        {
          if (MatchState2.ieg == MatchState2.EStatus.ima || MatchState2.ieg == MatchState2.EStatus.iik)
          {
            // The order matters. The -3 case is only reported in status iik, and the code 0, -2
            // and fallback cases apply in both statuses.
            if (MatchState2.ieg == MatchState2.EStatus.iik && CGameTe.TrialSecondsLeft == -3f)
              ConfigStore.Config.enh("NW_Intern", "OtherQuit", 2UL);
            else if (CGameTe.TrialSecondsLeft == 0f)
              ConfigStore.Config.enh("NW_Intern", "OtherQuit", 3UL);
            else if (CGameTe.TrialSecondsLeft == -2f)
              ConfigStore.Config.enh("NW_Intern", "OtherQuit", 4UL);
            else
              ConfigStore.Config.eng("NW_Intern", "OtherQuit", this.FaultCount == ConfigStore.dzl(MatchState2.ima));
            ConfigStore.Config.enh("NW_Intern", "OtherPeerState", 0UL);
          }
          else
            ConfigStore.Config.eni("NW_Intern", "OtherQuit", 0.0);
          if (CGameTe.ShowHudMessage("MatchEnd", 0.0f))
            ConfigStore.Config.eni("Intern", "Replay", CGameTe.ReplaySystem.SnapshotCount != 0 ? 1.0 : 0.0);
          GameSettings.m_pCurrent.Stop((string) null);
          this.Phase = MatchPhase.bjv;
          break;
        }
        this.Rally();
        break;
      case MatchPhase.bjx:
        this.Rally();
        // bjx is a temporary phase. It rallies and returns to LastPhase once the timer test
        // passes.
        if (Fixed.deg(CGameTe.MatchTimer, this.NextPointTime))
        {
          this.Phase = this.LastPhase;
          break;
        }
        break;
    }
    // Since && binds before ||, Phase bju alone is enough. Otherwise ActionMode must be bkv and
    // either Phase is bjw or a nonzero CallIndex meets ShotMode Hazard.
    if (this.ActiveSeat != -1 && (this.ActionMode == global::ActionKind.bkv && (this.Phase == MatchPhase.bjw || this.CallIndex != 0 && this.Ball2.ShotMode == GameMode2.Hazard) || this.Phase == MatchPhase.bju))
    {
      for (int index = 0; index < 4; ++index)
      {
        PlayerController player = this.Players[index];
        if (player.Profile.Soul == PlayerRole.fdp && (player.Mode == 0 || player.Mode == AnimState2.erz) && (int) player.Actor.CurrentKind < 59 && player.ActionCost == 4)
        {
          // The shared static Accumulator is reset for each player before use, so the scaling
          // further down never carries over to the next player.
          CCourt.Accumulator.Set(-player.Physics);
          // The player's side compared with ActiveSeat picks one of two groups of animation ids.
          // Within a group, the Fixed.ddc test on CarryPower picks whether Cooldown or the scaled
          // CarryPower is combined with Accumulator. Fixed.ded and Fixed.def then pick one of two
          // animations, and if neither holds, no animation starts.
          if ((index & 1) != this.ActiveSeat)
          {
            if (!Fixed.ddc(player.CarryPower))
            {
              if (Fixed.ded(player.Cooldown * CCourt.Accumulator, 0))
                player.Actor.StartAnim((AnimId) 62, true);
              else if (Fixed.def(player.Cooldown * CCourt.Accumulator, 0))
                player.Actor.StartAnim((AnimId) 59, true);
            }
            else if (!Fixed.ddc(player.Cooldown))
            {
              // Accumulator is scaled by Modifiers[30] only in the CarryPower branch.
              CCourt.Accumulator.Value *= (sbyte) Fixed.ddb(player.Modifiers[30]);
              if (Fixed.ded(player.CarryPower * CCourt.Accumulator, 0))
                player.Actor.StartAnim((AnimId) 61, true);
              else if (Fixed.def(player.CarryPower * CCourt.Accumulator, 0))
                player.Actor.StartAnim((AnimId) 60, true);
            }
          }
          else if (!Fixed.ddc(player.CarryPower))
          {
            if (Fixed.ded(player.Cooldown * CCourt.Accumulator, 0))
              player.Actor.StartAnim((AnimId) 65, true);
            else if (Fixed.def(player.Cooldown * CCourt.Accumulator, 0))
              player.Actor.StartAnim((AnimId) 66, true);
          }
          else if (!Fixed.ddc(player.Cooldown))
          {
            CCourt.Accumulator.Value *= (sbyte) Fixed.ddb(player.Modifiers[30]);
            if (Fixed.ded(player.CarryPower * CCourt.Accumulator, 0))
              player.Actor.StartAnim((AnimId) 64, true);
            else if (Fixed.def(player.CarryPower * CCourt.Accumulator, 0))
              player.Actor.StartAnim((AnimId) 63, true);
          }
        }
      }
    }
    // Input comes from the recording in demo mode gpy. Otherwise the cheat code is applied and, in
    // mode gpx, the frame is written out.
    if (!this.IsPaused)
    {
      if (GameSettings.m_DemoMode == DemoMode.gpy)
        this.ApplyFrame(false);
      else
      {
        this.ApplyCheatCode(false);
        if (GameSettings.m_DemoMode == DemoMode.gpx)
          this.WriteFrame(false);
      }
      if (Fixed.ddc(this.AimBias) && Fixed.ddy(this.AimBias, CGameTe.MatchTimer))
        this.Applause();
      else if (Fixed.def(this.CourtZone11, 0) && Fixed.ddx(this.CourtZone11, CGameTe.MatchTimer))
      {
        // CourtZone11 is set back to 0, so this action fires once per setting.
        this.ResolveAction(HitResult.bjn, (string) null);
        this.CourtZone11 = Fixed.dda(0);
      }
      if (Fixed.def(this.CourtZone13, 0) && Fixed.ddx(this.CourtZone13, CGameTe.MatchTimer))
      {
        CGameTe.PlaySound(HitResult.bjo, this.ElapsedFrames, true, 0, -1, 1f, (string) null, this.MessageY);
        // CourtZone13 is cleared the same way, so the sound plays once.
        this.CourtZone13 = Fixed.dda(0);
      }
      // IsHintShown keeps ActivePlayerIndex for exactly one more AdvanceFrame call. The flag is
      // cleared now and the index is dropped on the next pass.
      if (!this.IsHintShown)
        this.ActivePlayerIndex = -1;
      else
        this.IsHintShown = false;
    }
    this.UpdateHumanPlayers(false);
    this.UpdateClock();
    // The prediction block runs only on a live, unpaused court outside the end phases bju and bjv.
    if (!this.IsPaused && this.LobCount != 0 && MatchState2.ieg == MatchState2.EStatus.ima && this.Phase != MatchPhase.bju && this.Phase != MatchPhase.bjv)
    {
      CCourt replay = CGameTe.ReplayCourt;
      bool replayPaused = replay.IsPaused;
      for (int index = 0; index < 4; ++index)
      {
        PlayerController source = this.Players[index];
        PlayerController target = replay.Players[index];
        if (source.Profile.Soul != 0)
        {
          // These pose values are read from the replay court before CopyCourtGuarded is called
          // with both courts.
          source.YawBase = target.YawBase;
          source.RollBase = target.RollBase;
          source.StartPosition = target.StartPosition;
          source.StartRotation = target.StartRotation;
          source.StartScale = target.StartScale;
          source.TargetPosition = target.TargetPosition;
          source.TargetRotation = target.TargetRotation;
          source.TargetScale = target.TargetScale;
          source.Pivot = target.Transform.localPosition;
        }
      }
      this.Ball2.DrawScale = replay.Ball2.DrawScale;
      PredictionCopyExtensions.CopyCourtGuarded(replay, this);
      // While the loop runs, code that reads PlayerController.Court and the replay ball's Court
      // sees the replay court. The live court is restored after the loop.
      PlayerController.Court = replay;
      replay.Ball2.Court = replay;
      // With IsPaused set, the replay's own AdvanceFrame skips every !IsPaused block, including
      // this prediction block, so the re-simulation never nests.
      replay.IsPaused = true;
      replay.IsPlaybackPaused = false;
      this.IsChallengeOpen = true;
      // Random state is pushed before re-simulation and popped afterwards (PopState), so predicted
      // frames do not consume the live court's random sequence.
      GameSettings.m_Random.PushState();
      // The loop advances MatchTimer once per predicted frame, and savedTime restores it
      // afterwards.
      Fixed savedTime = CGameTe.MatchTimer;
      for (int index = 0; index < 4; ++index)
      {
        PlayerController source = this.Players[index];
        PlayerController target = replay.Players[index];
        if (source.Profile.Soul != 0)
        {
          CCourt.Zone zone = CCourt.PlayerRallyStates[index];
          zone.Reset3();
          source.GuessedFrames = 0;
          target.IsAirborne = target.Fast = true;
          target.BlendStart = source.BlendStart;
          target.BlendEnd = source.BlendEnd;
          // For a diving player the code counts how many recent frames, going back from CallKind -
          // 1 (this frame's slot, since CallKind was already incremented), kept the same button
          // with input passing the ddw test. MinValue tracks CarryPower and MaxValue tracks
          // Cooldown. Each starts at 1 and the count stops at the first mismatch, so three
          // matching slots give 4.
          if (source.Profile.Soul == PlayerRole.fdp && source.IsDiving)
          {
            zone.MaxValue = 1;
            zone.MinValue = zone.MaxValue;
            for (int back = 0; back < this.LobCount; ++back)
            {
              PlayerController.AnimSlot slot = source.Schedules[this.CallKind - 1 - back & FrameMask];
              if (slot.Fire == source.ActionCost && !Fixed.ddw(FixedMath.dbi(Fixed.ddj(slot.Start, source.CarryPower)), FixedFactory.hip))
                ++zone.MinValue;
              else
                break;
            }
            for (int back = 0; back < this.LobCount; ++back)
            {
              PlayerController.AnimSlot slot = source.Schedules[this.CallKind - 1 - back & FrameMask];
              if (slot.Fire == source.ActionCost && !Fixed.ddw(FixedMath.dbi(Fixed.ddj(slot.Current, source.Cooldown)), FixedFactory.hip))
                ++zone.MaxValue;
              else
                break;
            }
          }
        }
      }
      for (int frame = 0; frame < this.LobCount; ++frame)
      {
        // The buffers form a 64-entry ring, and + and - bind before &. With OutputCounter 70 and
        // vt 8, frame 0 uses slot 62 and frame 3 uses 65 & 63 = 1.
        int slotIndex = NetworkMatchSession.OutputCounter - MatchState2.vt + frame & 63;
        NetworkMatchSession.SyncSlot outputs = NetworkMatchSession.OutputSlots[slotIndex];
        int inputIndex = 0;
        for (int pair = 0; pair < 2; ++pair)
        {
          PlayerController player = replay.Players[this.FirstPairIndices[pair]];
          if (player.Profile.Soul == PlayerRole.fdp)
          {
            // Inputs are packed only for fdp players, so inputIndex advances only for them. A
            // resync entry clears both axes and the button.
            if (outputs.Inputs[inputIndex].HasResync)
            {
              player.ActionCost = 0;
              player.CarryPower = player.Cooldown = Fixed.dda(0);
            }
            else
            {
              outputs.Inputs[inputIndex].GetVector(out player.CarryPower, out player.Cooldown);
              player.ActionCost = outputs.Inputs[inputIndex].Button;
            }
            ++inputIndex;
          }
        }
        NetworkMatchSession.SyncSlot inputs = NetworkMatchSession.InputSlots[slotIndex];
        inputIndex = 0;
        for (int pair = 0; pair < 2; ++pair)
        {
          int playerIndex = this.PlayerAces[pair];
          PlayerController player = replay.Players[playerIndex];
          if (player.Profile.Soul == PlayerRole.fdp)
          {
            CCourt.Zone zone = CCourt.PlayerRallyStates[playerIndex];
            // Header kind 0 means this frame has no confirmed input, so the player's last input is
            // carried forward and trimmed.
            if (inputs.Header.GetKind() == 0)
            {
              if (player.ActionCost != 0)
              {
                // A held button keeps Cooldown. CarryPower is dropped when its ddo combination
                // with BaseAngleA passes the ddw test against the limit chosen by the opposing
                // side's flag.
                Fixed limit = this.FlagsPerPlayer[player.CourtSlot & 1 ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep;
                if (Fixed.ddw(Fixed.ddo(player.CarryPower, player.BaseAngleA), limit))
                  player.CarryPower = Fixed.dda(0);
              }
              else if (this.FlagsPerPlayer[player.CourtSlot & 1] || this.GetServerIndex() != (player.CourtSlot & 1))
              {
                // Extrapolated movement is cut after half the run of matching frames. For example,
                // MinValue 5 zeroes CarryPower once GuessedFrames reaches 3.
                if (player.GuessedFrames > zone.MinValue >> 1)
                  player.CarryPower = Fixed.dda(0);
                // Cooldown is cut after half the run of matching Cooldown frames.
                if (player.GuessedFrames > zone.MaxValue >> 1)
                  player.Cooldown = Fixed.dda(0);
              }
              else if (player.AnimTimer != -125)
              {
                FixedVector trajectory;
                // The trajectory is projected AnimTimer - 1 frame steps ahead. Each axis is
                // dropped when the projected point passes the tests against Anchor.
                player.ComputeTrajectory(out trajectory, false, Fixed.deh(player.AnimTimer - 1, CGameTe.FrameTimeMs));
                if (Fixed.ddy(Fixed.ddj(trajectory.x, player.ForwardBound), player.Anchor.x) && Fixed.ddv(Fixed.ddi(trajectory.x, player.BackwardBound), player.Anchor.x))
                  player.CarryPower = Fixed.dda(0);
                if (Fixed.ded(FixedMath.dbi(Fixed.ddj(trajectory.y, player.Anchor.y)), 75))
                  player.Cooldown = Fixed.dda(0);
              }
              ++player.GuessedFrames;
            }
            else
            {
              if (inputs.Inputs[inputIndex].HasResync)
              {
                player.ActionCost = 0;
                player.CarryPower = player.Cooldown = Fixed.dda(0);
              }
              else
              {
                inputs.Inputs[inputIndex].GetVector(out player.CarryPower, out player.Cooldown);
                player.ActionCost = inputs.Inputs[inputIndex].Button;
              }
              // On every confirmed input, also the first after a stretch of guesses, the run
              // lengths are recomputed from the replay court's own schedule, the frame where
              // confirmation arrived is stored in CurrentValue, and the guess counter restarts.
              {
                zone.MaxValue = 1;
                zone.MinValue = zone.MaxValue;
                for (int back = 0; back < this.LobCount; ++back)
                {
                  // This reads the replay court's own counter without the -1, because the replay
                  // has not yet advanced for this frame.
                  PlayerController.AnimSlot slot = player.Schedules[replay.CallKind - back & FrameMask];
                  if (slot.Fire == player.ActionCost && !Fixed.ddu(slot.Start, Fixed.ddb(player.CarryPower)))
                    ++zone.MinValue;
                  else
                    break;
                }
                for (int back = 0; back < this.LobCount; ++back)
                {
                  PlayerController.AnimSlot slot = player.Schedules[replay.CallKind - back & FrameMask];
                  if (slot.Fire == player.ActionCost && !Fixed.ddu(slot.Current, Fixed.ddb(player.Cooldown)))
                    ++zone.MaxValue;
                  else
                    break;
                }
                // CurrentValue marks the 1-based frame of the latest confirmation.
                zone.CurrentValue = frame + 1;
              }
              player.GuessedFrames = 0;
            }
            // For example, with Delay 2 and confirmation at frame 0 (CurrentValue 1), IsAirborne
            // holds at frame 2 (3 - 1 = 2) but not at frame 3. Fast holds only for frames 0 and 1.
            player.IsAirborne = frame + 1 - zone.CurrentValue <= player.Delay;
            player.Fast = frame + 1 <= player.Delay;
            ++inputIndex;
          }
        }
        // replayPaused was read before IsPaused was forced to true, so this uses the replay's
        // earlier pause state.
        replay.IsCameraLocked = replayPaused && replay.CallKind > 20;
        // Only the final predicted frame sets these flags. Because the replay is paused, its
        // AdvanceFrame then takes the PublishPlayerStats branch for that frame alone.
        replay.IsCameraSmoothed = replay.IsLastRallyShot = frame == this.LobCount - 1;
        replay.AdvanceFrame();
        CGameTe.MatchTimer = Fixed.ddi(CGameTe.MatchTimer, CGameTe.FrameTimeMicro);
      }
      PlayerController.Court = this;
      this.IsChallengeOpen = false;
      // PopState matches the PushState above, so prediction leaves the live random sequence where
      // it was.
      GameSettings.m_Random.PopState();
      CGameTe.MatchTimer = savedTime;
    }
    else if (this.IsCameraSmoothed)
      this.PublishPlayerStats();
    if (!this.IsPaused && this.IsDebugLogging)
    {
      // The full skill and talent dump is written only when Fixed.ddy holds for MatchTimer against
      // FixedFactory.dfa(17). The per-frame lines below are written on every unpaused frame.
      if (Fixed.ddy(CGameTe.MatchTimer, FixedFactory.dfa(17)))
      {
        for (int index = 0; index < 4; ++index)
        {
          PlayerController player = this.Players[index];
          if (player.Profile.Soul != 0)
          {
            UnityEngine.Debug.LogFormat("Player{0:D}\n", (object) index);
            for (int skill = 0; skill < 42; ++skill)
              UnityEngine.Debug.LogFormat("Skill{0:D}; {1:f1}\n", (object) skill, (object) player.Attributes[skill].dde());
            for (int talent = 0; talent < 38; ++talent)
              UnityEngine.Debug.LogFormat("Talent{0:D}; {1:f1}\n", (object) talent, (object) player.Modifiers[talent].dde());
            UnityEngine.Debug.LogFormat("Level = {0:D} - {1:g}\n", (object) player.Profile.Level, (object) player.LevelFactor.dde());
          }
        }

        UnityEngine.Debug.LogFormat("HiDecel: {0:g}; CounterBalance: {1:g}\n", (object) this.CourtZone04.dde(), (object) this.CounterBalance.dde());
      }
      UnityEngine.Debug.LogFormat("\n====== Frame {0:D} =====\n", (object) this.CallKind);
      string ballFormat = "Ball : {0:f1} {1:f1} {2:f1} ; {3:f1} {4:f1} {5:f1}\n";
      object[] ballValues = new object[6];
      ballValues[0] = (object) this.Ball2.PositionX.dde();
      ballValues[1] = (object) this.Ball2.CourtMode.dde();
      ballValues[2] = (object) this.Ball2.Depth.dde();
      ballValues[3] = (object) this.Ball2.PrevState.x.dde();
      ballValues[4] = (object) this.Ball2.PrevState.y.dde();
      ballValues[5] = (object) this.Ball2.PrevState.d.dde();
      UnityEngine.Debug.LogFormat(ballFormat, ballValues);
      for (int index = 0; index < 4; ++index)
      {
        PlayerController player = this.Players[index];
        if (player.Profile.Soul != 0)
        {
          string playerFormat = "Player{0:D} : ({1:g} - {2:g} - {3:D}) {4:f2} {5:f2} {6:f2} ; {7:f2} {8:f2} {9:f2}\n";
          // CloseRange must be at least 10, or the assignments up to index 9 throw
          // IndexOutOfRangeException.
          object[] playerValues = new object[CloseRange];
          playerValues[0] = (object) index;
          playerValues[1] = (object) player.CarryPower.dde();
          playerValues[2] = (object) player.Cooldown.dde();
          playerValues[3] = (object) player.ActionCost;
          playerValues[4] = (object) player.PosX.dde();
          playerValues[5] = (object) player.PosY.dde();
          playerValues[6] = (object) player.PosD.dde();
          playerValues[7] = (object) player.CursorPose.x.dde();
          playerValues[8] = (object) player.CursorPose.y.dde();
          playerValues[9] = (object) player.CursorPose.d.dde();
          UnityEngine.Debug.LogFormat(playerFormat, playerValues);
        }
      }
    }
    return true;
  }

  internal void Service()
  {
    // Ball physics run only from ActionMode bkw onward, so the enum order decides when the ball
    // moves.
    if (this.ActionMode >= global::ActionKind.bkw)
      this.Ball2.AdvanceFrame();
    for (int index = 0; index < 4; ++index)
    {
      // Players are visited starting from ActiveIndex, so ActiveIndex 2 gives the order 2, 3, 0,
      // 1.
      PlayerController player = this.Players[(index + this.ActiveIndex) % 4];
      if (player.Profile.Soul != 0)
      {
        if (player.Profile.Soul == PlayerRole.fdp)
        {
          if (this.ActiveIndex == player.CourtSlot && this.ActionMode < global::ActionKind.bkx)
            player.UpdateMovement2();
          else if (player.ActionCost != 0)
          {
            player.UpdateInput(true);
          }
          else
          {
            // With no button pressed, the two low ShotFlags bits and BaseAngleA are cleared.
            // BaseAngleB and BaseAngleC are cleared too when Physics and HeightLimitA give a
            // negative product.
            player.ControlFlags &= ~(ShotFlags) 3;
            player.BaseAngleA = Fixed.dda(0);
            if (player.Physics * this.Ball2.HeightLimitA < 0)
              player.BaseAngleB = player.BaseAngleC = Fixed.dda(0);
            player.UpdateMovement(MoveFlags.be, false, 0);
          }
        }
        else if (this.ActiveIndex == player.CourtSlot && this.ActionMode < global::ActionKind.bkx)
          player.UpdateStroke();
        else
          player.UpdateMovement();
        if (player.CourtSlot == this.ActiveIndex)
          player.PrepareMove(false);
      }
    }
    this.UpdateCameraRig();
    if (this.ActionMode == global::ActionKind.bks)
    {
      // The server is ActivePlayer if that seat is fdp, otherwise its partner ActivePlayer ^ 2, so
      // 1 becomes 3.
      PlayerController server = this.Players[this.Players[this.ActivePlayer].Profile.Soul == PlayerRole.fdp ? this.ActivePlayer : this.ActivePlayer ^ 2];
      if (Fixed.ded(CGameTe.MatchTimer, this.NextPointTime) && (server.ActionCost == 0 || Fixed.ded(CGameTe.MatchTimer, this.NextPointTime - 9700)))
      {
        // When the test on PosX against Anchor.x passes, the serve goes to the partner. Bit 1 of
        // that side's PlayerScores is flipped and a fresh serve is prepared.
        if (FixedMath.dbm(server.PosX, server.Anchor.x))
        {
          ConfigStore.Config.eni("Intern", "IG_Message", -1.0);
          this.PlayerScores[this.ActivePlayer & 1] ^= 2;
          this.ActivePlayer ^= 2;
          this.PrepareServe(false);
          return;
        }
        ConfigStore.Config.enh("Intern", "IG_Message", 1UL);
        IniFile config = ConfigStore.Config;
        Fixed remaining = Fixed.del(this.NextPointTime, CGameTe.MatchTimer);
        // For example, remaining.dde() of 2600 gives Floor(2.6 + 0.5) = 3.
        config.eni("Intern", "IGM_Param2", (double) Mathf.Floor(remaining.dde() / 1000f + 0.5f));
        this.CourtZone12 = Fixed.dda(0);
      }
      else
      {
        ConfigStore.Config.eni("Intern", "IG_Message", -1.0);
        this.ActionMode = global::ActionKind.bkp;
      }
    }
    if (this.ActionMode == global::ActionKind.bku)
    {
      if (Fixed.deg(CGameTe.MatchTimer, this.NextPointTime))
      {
        // Once the bku wait ends, a ball with ShotMode 0 first gets the default event. A fault may
        // then be resolved as HitResult 41 + BounceFrame, and a new serve is prepared.
        if (this.Ball2.ShotMode == 0)
          this.QueueDefaultEvent();
        if (!this.IsPaused && (this.Ball2.BallState == BallPhysics.BallState2.Bounced && CGameTe.FaultOnSameSideEntry.cmf() || this.Ball2.BallState == BallPhysics.BallState2.Launched && (this.Ball2.ShotMode == 0 || this.Ball2.ShotMode == GameMode2.Recover || CGameTe.FaultOnSameSideEntry.cmf())))
          this.ResolveAction((HitResult) (41 + this.BounceFrame), this.MapName);
        this.PrepareServe(false);
        return;
      }
    }
    else if (this.Ball2.BounceCount != 0)
    {
      // Any bounce first sets bkt. The branches below may replace it with bku or move to the rally
      // phase.
      this.ActionMode = global::ActionKind.bkt;
      if (this.Ball2.ShotMode != 0 || this.Ball2.BallState != 0)
      {
        if (this.BounceFrame != 0 && this.Ball2.ShotMode != 0)
        {
          this.Phase = MatchPhase.bjr;
          this.StartPoint(-1, true);
          return;
        }
        this.ActionMode = global::ActionKind.bku;
        // NextPointTime starts the bku wait. While bku holds, later frames take the branch above
        // instead of this one.
        this.NextPointTime = Fixed.ddk(CGameTe.MatchTimer, DistanceScale).dcm();
        if (this.Ball2.ShotMode != 0)
        {
          // With BounceFrame at 1, the fault resolved after the wait uses HitResult 42 instead of
          // 41.
          this.BounceFrame = 1;
          return;
        }
      }
      else
      {
        this.Phase = MatchPhase.bjr;
        if (this.Ball2.ShotMode == 0)
        {
          // The deuce board is shown only with a nonzero DeuceCount, both FaultCounts at 3 and
          // ActiveSideCount 0. Otherwise the message comes from FaultMessages[CallIndex].
          if (this.DeuceCount != 0 && this.FaultCounts[0] == 3 && this.FaultCounts[1] == 3 && this.ActiveSideCount == 0)
          {
            CGameTe.ShowInfoBoard("Deuce#", (object) this.DeuceCount);
            return;
          }
          CGameTe.ShowInfoBoard(CCourt.FaultMessages[this.CallIndex]);
        }
      }
    }
  }
}
