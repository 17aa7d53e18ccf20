/*
 * Aims and places an OverviewCamera for a court match, moving it only part of the way toward a
 * computed target on each call, so repeated calls converge smoothly. UpdateCamera reads the camera
 * mode, zoom setting and follow preset from CGameTe, then takes one of three paths. CourtPhase.btl
 * orbits the ball. Modes from btj up follow one chosen player. Lower modes frame the players and
 * the ball, either by camera-space angles (stadium type brw) or by screen-space bounds on a 640 by
 * 480 frame. The player view keeps its smoothed angles on each PlayerController, and the framing
 * view uses static state in CCourt.Limits, FarView and CourtRect. RequestMode stores the next
 * serve camera mode and notifies the main menu.
 */
using System;
using UnityEngine;

internal partial class CCourt
{
  internal void UpdateCamera(OverviewCamera camera, bool secondView = false)
  {
    // These start at the middle of the 640 by 480 reference frame; the screen-space path
    // overwrites them through ProjectToScreen.
    float screenX = 320f;
    float screenY = 240f;
    // These receive the camera's current shift converted back to pixels, so the new shift can be
    // blended against it.
    float prevShiftX = 0.0f;
    float prevShiftY = 0.0f;
    // These are the share of the old value kept per call: 0.96 keeps 96% and moves 4% toward the
    // target. Branches below raise them (0.98, 0.985) to slow the camera, or lower smoothY (0.92,
    // 0.9) to speed vertical tracking.
    float smoothX = 0.96f;
    float smoothY = 0.96f;
    camera.SaveAndApplyPose();
    CourtPhase mode = (CourtPhase) CGameTe.CameraModeEntry.cmc();
    // The setting is clamped to be non-negative; several branches overwrite it before it is used.
    float zoom = Mathf.Max(0.0f, (float) CGameTe.ZoomEntry.cmc());
    camera.CameraPreset = (CameraPreset) CGameTe.FollowModeEntry.cmc();
    Vector3 ballPos = FixedFactory.dff(ref this.Ball2.State);
    // In the default camera mode this becomes the first player index whose Soul is fdp, and stays
    // 0 when no player matches.
    this.ActiveIndex2 = 0;
    if (this.CameraMode == default (CCourt.CameraMode2))
    {
      for (int index = 0; index < GameSettings.m_MaxPlayers; ++index)
      {
        if (this.Players[index].Profile.Soul == PlayerRole.fdp)
        {
          this.ActiveIndex2 = index;
          break;
        }
      }
    }
    if (CGameTe.CurrentReplayMode != default (Effect))
    {
      if (this.CourtRenderer != default (Effect))
        return;
      mode = CourtPhase.bte;
    }
    this.CourtRenderer = CGameTe.CurrentReplayMode;
    if (mode == CourtPhase.btl)
    {
      Vector3 target = new Vector3();
      Vector3 angles = new Vector3();
      // Ball-orbit path. The direction is the negated PrevState position, and its length serves as
      // the distance below.
      Vector3 direction = -FixedFactory.dff(ref this.Ball2.PrevState);
      float distance = direction.magnitude;
      direction /= distance;
      // With a zero distance, the direction is rebuilt from the current camera offset toward the
      // ball.
      if (distance == 0.0f)
      {
        target = camera.CameraOffset;
        ConfigStore.dzi<float>(ref target.y, ref target.z);
        direction = target - ballPos;
        distance = direction.magnitude;
        direction /= distance;
      }
      if (distance != 0.0f)
      {
        // Example: a distance of 200 clamps to 400, so the target sits 100 units from the ball; a
        // distance of 8000 clamps to 5000, giving 1250.
        distance = Mathf.Clamp(distance, 400f, 5000f);
        target = ballPos + direction * distance * 0.25f;
        target.x = Mathf.Clamp(target.x, -600f, 600f);
        target.y = Mathf.Clamp(target.y, -1400f, 1400f);
        target.z = Mathf.Max(100f, target.z);
        ConfigStore.dzi<float>(ref target.y, ref target.z);
        // The offset moves 2.5% per call on axis 1 and 5% on the other axes, so the camera trails
        // the ball instead of snapping to it.
        for (int index = 0; index < 3; ++index)
          camera.CameraOffset[index] = Mathf.Lerp(camera.CameraOffset[index], target[index], index == 1 ? 0.025f : 0.05f);
        target = camera.CameraOffset;
        ConfigStore.dzi<float>(ref target.y, ref target.z);
        direction = target - ballPos;
        direction.Normalize();
        angles.y = -Mathf.Atan2(-direction.x, -direction.y);
        angles.x = -Mathf.Asin(direction.z);
      }
      else
      {
        // With no usable direction the camera looks level, and the sign of HeightLimitA picks a
        // yaw of 0 or pi.
        angles.x = 0.0f;
        angles.y = +this.Ball2.HeightLimitA > 0.0f ? 0.0f : 3.14159274f;
      }
      angles.z = 0.0f;
      for (int index = 0; index < 3; ++index)
      {
        // Each angle difference is wrapped into [-pi, pi] so the camera turns the short way, and
        // 15% of it is applied. Example: current 6.0 and target 0.2 give -5.8, which wraps to
        // 0.483, so the angle grows by about 0.072 before FixedMath.dbd with 2 pi.
        float delta = angles[index] - camera.CameraEulerRadians[index];
        if (delta > 3.14159274f)
          delta = -(6.28318548f - delta);
        else if (delta < -3.14159274f)
          delta = 6.28318548f + delta;
        camera.CameraEulerRadians[index] = FixedMath.dbd(camera.CameraEulerRadians[index] + delta * 0.15f, 6.28318548f);
      }
    }
    else if (mode >= CourtPhase.btj)
    {
      // Player-following path. sign flips the computed yaw for players with positive Physics.
      float sign = 1f;
      Vector3 ballTarget = ballPos;
      // In btj the zoom setting is inverted; other modes use 1 minus the camera's MinDistance
      // instead.
      zoom = mode != CourtPhase.btj ? 1f - camera.MinDistance : 1f - zoom;
      Vector3 focus = new Vector3();
      int index1;
      // With CameraMode Finished the view index picks player 0 or 1. In the default mode, or for
      // the first view, preset je follows 0, jf follows 1, and other presets follow ActiveIndex2.
      // A second view in other modes swaps je and jf. The partner at index+2 &3 (0 with 2, 1 with
      // 3) is followed instead when the chosen player dives, the partner does not, and the other
      // tests hold.
      if (this.CameraMode == CCourt.CameraMode2.Finished)
      {
        index1 = secondView ? 1 : 0;
      }
      else if (this.CameraMode == default (CCourt.CameraMode2) || !secondView)
      {
        if (camera.CameraPreset == global::CameraPreset.je)
        {
          index1 = 0;
        }
        else if (camera.CameraPreset == global::CameraPreset.jf)
        {
          index1 = 1;
        }
        else
        {
          index1 = this.ActiveIndex2;
          if ((int) MatchState2.ieg == 6 && this.IsFlagSet() && this.Players[index1].IsDiving && !this.Players[index1 + 2 & 3].IsDiving)
            index1 = index1 + 2 & 3;
        }
      }
      else if (camera.CameraPreset == global::CameraPreset.je)
      {
        index1 = 1;
      }
      else if (camera.CameraPreset == global::CameraPreset.jf)
      {
        index1 = 0;
      }
      else
      {
        index1 = secondView ? 1 : 0;
        if ((int) MatchState2.ieg == 6 && this.IsFlagSet() && this.Players[index1].IsDiving && !this.Players[index1 + 2 & 3].IsDiving)
          index1 = index1 + 2 & 3;
      }
      PlayerController playerInfo = this.Players[index1];
      // focus starts as the court point of AnchorTarget, offset by CloseRange scaled by Scale2 on
      // the middle axis.
      playerInfo.ToCourtPoint(playerInfo.AnchorTarget, new FixedVector(FixedFactory.him, Fixed.deh(CCourt.CloseRange, playerInfo.Scale2), FixedFactory.him), out focus);
      if (playerInfo.Actor.CurrentKind == AnimId.bmt)
        focus.x = playerInfo.PosX.dde();
      if (+playerInfo.Physics > 0.0f)
        sign = -1f;
      if (mode == CourtPhase.btk)
      {
        // btk raises focus by MaxDistance*150 and moves it along y toward Physics. Example: zoom
        // 0.5 gives offset 200+450*0.5 = 425.
        focus.z += camera.MaxDistance * 150f;
        float offset = 200f + 450f * zoom;
        focus.y += offset * +playerInfo.Physics;
        // While the ball is live (fewer than two bounces and shown), the first matching case
        // applies. If Fixed.ddw holds, focus.y goes to the ball's CourtMode plus 1.5*offset+200,
        // clamped to ±2000. Otherwise a Fixed.def test on Depth against 300, in a non-default
        // phase, adds half the offset. Otherwise, in the default phase, a player on a flagged side
        // who is neither ActivePlayer nor ActiveIndex is placed at 1439.
        if (this.Ball2.BounceCount < 2 && !this.Ball2.Hidden)
        {
          if (Fixed.ddw(this.Ball2.CourtMode * playerInfo.Physics, Fixed.ddk(playerInfo.PosY * playerInfo.Physics, 50)))
          {
            focus.y = Mathf.Clamp(this.Ball2.CourtMode.dde() + (offset * 1.5f + 200f) * +playerInfo.Physics, -2000f, 2000f);
          }
          else if (Fixed.def(this.Ball2.Depth, 300) && this.Phase != default (MatchPhase))
          {
            focus.y += offset * 0.5f * +playerInfo.Physics;
          }
          else if (this.Phase == default (MatchPhase) && Mathf.Abs(focus.y) < 1439f && this.FlagsPerPlayer[playerInfo.CourtSlot & 1] && playerInfo.CourtSlot != this.ActivePlayer && playerInfo.CourtSlot != this.ActiveIndex)
          {
            focus.y = 1439f * +playerInfo.Physics;
          }
        }
      }
      // ZoomStep slides the focus sideways by 200 units per unit of ZoomStep, scaled by Physics.
      focus.x -= camera.ZoomStep * +playerInfo.Physics * 200f;
      ConfigStore.dzi<float>(ref focus.y, ref focus.z);
      // cameraTarget keeps this point as the position the offset later blends toward; focus is
      // then reused for the look direction.
      Vector3 cameraTarget = focus;
      // btk measures the look direction from the camera's current height rather than from the
      // target height.
      if (mode == CourtPhase.btk)
        focus.z = camera.CameraOffset.z;
      ConfigStore.dzi<float>(ref focus.y, ref focus.z);
      // focus now holds the unit vector from the camera point to the ball.
      focus = ballTarget - focus;
      ConfigStore.dzi<float>(ref focus.y, ref focus.z);
      focus.Normalize();
      // t is the yaw blend rate. It becomes 0.025 when the ball is dead or hidden, where the view
      // points straight along -Physics on z, and 0.075 when the player's Mode is erz.
      float t = mode == CourtPhase.btk ? 0.15f : CCourt.AngleFactorLow;
      if (this.Ball2.BounceCount >= 2 || this.Ball2.Hidden)
      {
        focus.x = focus.y = 0.0f;
        focus.z = -playerInfo.Physics;
        t = 0.025f;
      }
      else if (playerInfo.Mode == AnimState2.erz)
      {
        t = 0.075f;
      }
      float pitchLimit = 0.0f;
      float yaw = -Mathf.Atan2(focus.x, -focus.z * +playerInfo.Physics) * sign;
      if (mode == CourtPhase.btk)
      {
        // pitchLimit is a downward pitch floor in radians. Example: MaxDistance 1 and zoom 0.5
        // give -(20 degrees)*0.75 = -15 degrees, about -0.262. In btk the yaw is held within ±60
        // degrees.
        pitchLimit = -(10f + camera.MaxDistance * 10f) * 3.14159274f / 180f * (1f - zoom * 0.5f);
        yaw = Mathf.Clamp(yaw, -1.04719758f, 1.04719758f);
      }
      // The smoothed yaw and pitch live on the followed player (BlendEnd, BlendStart), so
      // switching players resumes from that player's own blended angles.
      playerInfo.BlendEnd = Mathf.Lerp(playerInfo.BlendEnd, yaw, t);
      camera.CameraEulerRadians.y = playerInfo.BlendEnd;
      float pitch = Mathf.Asin(focus.y);
      if (mode == CourtPhase.btk)
      {
        pitch = Mathf.Max(-0.5235988f, pitch);
        // btk keeps the pitch at -30 degrees or above. With a live ball outside recording it
        // blends at 0.05 when the new pitch rises less than a quarter of Samples[1] above the
        // stored pitch, and at 0.15 otherwise. It blends at 0.01 when the ball is dead or a replay
        // is recording.
        t = this.Ball2.BounceCount < 2 && !this.Ball2.Hidden && !CGameTe.ReplaySystem.IsRecording ? (pitch - playerInfo.BlendStart < camera.Samples[1] * 0.25f ? 0.05f : 0.15f) : 0.01f;
      }
      playerInfo.BlendStart = Mathf.Lerp(playerInfo.BlendStart, pitch, t);
      camera.CameraEulerRadians.x = playerInfo.BlendStart;
      // The yaw is pulled toward zero by at most yawStep, so a yaw no larger than the step
      // vanishes. Players with positive Physics then get a half-turn so the camera faces the other
      // way.
      float yawStep = mode == CourtPhase.btk ? camera.Samples[0] * CCourt.ShadeFactor : 0.5235988f;
      camera.CameraEulerRadians.y = Mathf.MoveTowards(camera.CameraEulerRadians.y, 0.0f, yawStep);
      if (+playerInfo.Physics > 0.0f)
        camera.CameraEulerRadians.y -= 3.1415927f;
      // Outside btk the step is 20 degrees. In btk a downward pitch adds the magnitude of
      // max(pitchLimit, pitch) to the step: pitchLimit -0.26 and pitch -0.1 add 0.1.
      float pitchStep = mode == CourtPhase.btk ? camera.Samples[1] * CCourt.ShadeFactor : 0.34906587f;
      if (mode == CourtPhase.btk)
      {
        if (camera.CameraEulerRadians.x < 0.0f)
          pitchStep -= Mathf.Max(pitchLimit, camera.CameraEulerRadians.x);
        // In btk, x moves 10% per call. y and z move 10% with a live ball outside recording, and
        // 3% otherwise.
        t = this.Ball2.BounceCount < 2 && !this.Ball2.Hidden && !CGameTe.ReplaySystem.IsRecording ? 0.1f : 0.03f;
        for (int index2 = 0; index2 < 3; ++index2)
          camera.CameraOffset[index2] = Mathf.Lerp(camera.CameraOffset[index2], cameraTarget[index2], index2 == 0 ? 0.1f : t);
        // The near clip grows with the distance past 1950: a |z| of 3000 gives 0.01*1050 = 10.5,
        // while any |z| up to 1975 keeps the 0.25 floor.
        camera.ViewCamera.nearClipPlane = Mathf.Max(0.25f, 0.01f * (Mathf.Abs(camera.CameraOffset.z) - 1950f));
      }
      else
      {
        // Outside btk, axis 1 moves 75% per call and the other axes move at AngleFactorLow.
        for (int index3 = 0; index3 < 3; ++index3)
          camera.CameraOffset[index3] = Mathf.Lerp(camera.CameraOffset[index3], cameraTarget[index3], index3 == 1 ? 0.75f : CCourt.AngleFactorLow);
      }
      // The pitch then moves toward pitchLimit by at most pitchStep. Smoother receives -1 when the
      // target lies at positive z, and 1 otherwise.
      camera.CameraEulerRadians.x = Mathf.MoveTowards(camera.CameraEulerRadians.x, pitchLimit, pitchStep);
      camera.Smoother.Set(cameraTarget.z > 0.0f ? -1 : 1);
    }
    else
    {
      if (mode == CourtPhase.btg)
        zoom = 1f;
      // flag selects wide framing. It is set while recording, in a non-default phase below 4, or
      // when CallIndex is 0. From btg up it is also set when ZoomStartEntry is bto, or is btn in
      // the default phase with ActionMode at least 3.
      bool flag = CGameTe.ReplaySystem.IsRecording || this.Phase != default (MatchPhase) && ((int) this.Phase < 4 || this.CallIndex == 0);
      if (mode >= CourtPhase.btg)
      {
        ZoomStartMode zoomStart = (ZoomStartMode) CGameTe.ZoomStartEntry.cmc();
        if (zoomStart == ZoomStartMode.bto || zoomStart == ZoomStartMode.btn && this.Phase == default (MatchPhase) && (int) this.ActionMode >= 3)
          flag = true;
      }
      // An index4 of -1 means no player is followed, and side comes from the preset. In the first
      // view jg gives +1 and any other such preset -1; the second view reverses them. When a
      // player is chosen, side is that player's negated Physics.
      int index4 = -1;
      float side = 0.0f;
      if (this.CameraMode == CCourt.CameraMode2.Finished)
      {
        index4 = secondView ? 1 : 0;
      }
      else if (this.CameraMode == default (CCourt.CameraMode2) || !secondView)
      {
        if (camera.CameraPreset == global::CameraPreset.je)
          index4 = 0;
        else if (camera.CameraPreset == global::CameraPreset.jf)
          index4 = 1;
        else if (camera.CameraPreset == default (CameraPreset))
          index4 = this.ActiveIndex2;
        else if (camera.CameraPreset == global::CameraPreset.jg)
          side = 1f;
        else
          side = -1f;
      }
      else if (camera.CameraPreset == global::CameraPreset.je)
        index4 = 1;
      else if (camera.CameraPreset == global::CameraPreset.jf)
        index4 = 0;
      else if (camera.CameraPreset == default (CameraPreset))
        index4 = secondView ? 1 : 0;
      else if (camera.CameraPreset == global::CameraPreset.jg)
        side = -1f;
      else
        side = 1f;
      if (index4 != -1)
        side = -this.Players[index4].Physics;
      float facing = side * this.DirectionSign;
      // The camera sits on the z side opposite to facing: facing 1 with a z of 1500 gives -1500.
      // The yaw snaps to 0 or pi when it is more than 90 degrees away from the facing direction.
      camera.CameraOffset.z = -Mathf.Abs(camera.CameraOffset.z) * facing;
      if (facing > 0.0f)
      {
        if (Mathf.Abs(camera.CameraEulerRadians.y) > 1.5707964f)
          camera.CameraEulerRadians.y = 0.0f;
      }
      else if (Mathf.Abs(camera.CameraEulerRadians.y - 3.14159274f) > 1.5707964f)
        camera.CameraEulerRadians.y = 3.14159274f;
      camera.Smoother.Set((int) facing);
      // brw framing works in camera space. Each point is transformed by the view matrix and
      // reduced to normalized horizontal (x,z) and vertical (y,z) directions, whose x or y part is
      // the sine of the angle to it. Their minimum and maximum bound the shot. The bounds start at
      // 10 and -10, so the first sample replaces them.
      if (this.Stadium.Mode4 == MatchType.brw)
      {
        float nearest = 0.0f;
        Vector3 spread = new Vector3(0.0f, 0.0f, 0.0f);
        Vector3 minDir = new Vector3(10f, 10f, 10f);
        Vector3 maxDir = new Vector3(-10f, -10f, -10f);
        Vector3 local = new Vector3();
        Vector3 direction = new Vector3();
        Vector3 point = new Vector3();
        // For negative facing the yaw is offset by pi here and restored at the end of this branch,
        // so the framing math runs unflipped.
        if (facing < 0.0f)
          camera.CameraEulerRadians.y -= 3.14159274f;
        if (mode >= CourtPhase.btf)
        {
          // Example: MinDistance 0.2 and MaxDistance 0.1 give follow 0.75*max(0.2, 0.6) = 0.45 and
          // maxStep 300*0.8 = 240.
          float follow = 0.75f * Mathf.Max(camera.MinDistance, (0.25f - camera.MaxDistance) * 4f);
          float maxStep = 300f * Mathf.Max(0.0f, 1f - camera.MinDistance);
          // index5 is 0 when player 0's Physics times facing is negative, and 1 otherwise. On a
          // flagged side, a comparison of the pair's x distances to the ball decides whether
          // ConfigStore.dzi is applied to them, and the step grows by half.
          int index5 = +this.Players[0].Physics * facing < 0.0f ? 0 : 1;
          PlayerController playerInfo1 = this.Players[index5];
          PlayerController playerInfo2 = this.Players[index5 + 2];
          bool flag1 = this.FlagsPerPlayer[facing < 0.0f ? 1 : 0];
          if (flag1)
          {
            if (Fixed.ddx(FixedMath.dbi(Fixed.ddj(playerInfo2.PosX, this.Ball2.PositionX)), FixedMath.dbi(Fixed.ddj(playerInfo1.PosX, this.Ball2.PositionX))))
              ConfigStore.dzi<PlayerController>(ref playerInfo1, ref playerInfo2);
            maxStep *= 1.5f;
          }
          float targetX;
          // The target x is the first player's x, unless the side is flagged and that player's
          // Mode is default. In that case the second player's x is used. If both Modes are
          // default, half of Fixed.ddi of their x values is used with a tenth of the step.
          if (!flag1 || playerInfo1.Mode != default (AnimState2))
          {
            targetX = playerInfo1.PosX.dde();
          }
          else if (playerInfo2.Mode != default (AnimState2))
          {
            targetX = playerInfo2.PosX.dde();
          }
          else
          {
            targetX = Fixed.ddi(playerInfo1.PosX, playerInfo2.PosX).dde() * 0.5f;
            maxStep *= 0.1f;
          }
          // The target is pulled toward center by maxStep (500 with a step of 240 gives 260). It
          // is then scaled by follow, offset by ZoomStep*facing, and blended in at 5% per call.
          targetX = Mathf.MoveTowards(targetX, 0.0f, maxStep);
          camera.CameraOffset.x = Mathf.Lerp(camera.CameraOffset.x, targetX * follow + camera.ZoomStep * facing, 0.05f);
        }
        else
          camera.CameraOffset.x = Mathf.Lerp(camera.CameraOffset.x, camera.ZoomStep * facing, 0.05f);
        // The view matrix applies a half-turn or none by facing, then Tilt converted to degrees,
        // then the negated camera offset.
        Matrix4x4 view = FixedMath.dbh(facing < 0.0f ? 180f : 0.0f);
        view = FixedMath.dbg(camera.Tilt * 57.29578f) * view;
        view *= Matrix4x4.Translate(-camera.CameraOffset);
        for (int index6 = 0; index6 < 4; ++index6)
        {
          PlayerController playerInfo = this.Players[index6];
          if (playerInfo.Profile.Soul != default (PlayerRole))
          {
            // A recording uses the stored Anchor2; otherwise GetPosition with FixedFactory.dey(50)
            // supplies the point.
            if (CGameTe.ReplaySystem.IsRecording)
            {
              point = FixedFactory.dff(ref playerInfo.Anchor2);
            }
            else
            {
              FixedVector predicted;
              playerInfo.GetPosition(out predicted, FixedFactory.dey(50), true);
              point = FixedFactory.dff(ref predicted);
            }
            point.z = 0.0f;
            // The height stays 0 unless the player is on the facing side, or both of these hold:
            // FixedMath.dbi of PosY exceeds the camera distance times AngleFactorHigh, and the
            // camera is above Fixed.ddm of Modifiers[33] and 1. Then Modifiers[33] is the height.
            // y is then pushed out to at least the player's PosY on that player's side.
            if (+playerInfo.Physics * facing > 0.0f || Mathf.Abs(camera.CameraOffset.z) * CCourt.AngleFactorHigh < FixedMath.dbi(playerInfo.PosY).dcm() && camera.CameraOffset.y > Fixed.ddm(playerInfo.Modifiers[33], 1).dcm())
              point.z = playerInfo.Modifiers[33].dde();
            if (+playerInfo.Physics < 0.0f)
              point.y = Mathf.Min(point.y, playerInfo.PosY.dde());
            else
              point.y = Mathf.Max(point.y, playerInfo.PosY.dde());
            ConfigStore.dzi<float>(ref point.y, ref point.z);
            local = view.MultiplyPoint3x4(point);
            direction = new Vector3(local.x, 0.0f, local.z).normalized;
            minDir.x = Mathf.Min(minDir.x, direction.x);
            maxDir.x = Mathf.Max(maxDir.x, direction.x);
            direction = new Vector3(0.0f, local.y, local.z).normalized;
            minDir.y = Mathf.Min(minDir.y, direction.y);
            maxDir.y = Mathf.Max(maxDir.y, direction.y);
            // Only players with Physics times facing negative feed nearest (smallest PosY*facing,
            // starting at 0) and the summed direction spread.
            if (+playerInfo.Physics * facing < 0.0f)
            {
              nearest = Mathf.Min(playerInfo.PosY.dde() * facing, nearest);
              local.Normalize();
              spread += local;
            }
          }
        }
        if (!this.Ball2.Hidden)
        {
          spread.Normalize();
          // When Fixed.ddv finds the time past BounceTime, Fixed.ddj with BounceTime is passed
          // instead, together with flag2.
          Fixed time = Fixed.ddi(this.Ball2.StepClock, CCourt.DefaultMargin);
          bool flag2 = Fixed.ddv(time, this.Ball2.BounceTime);
          if (flag2)
            time = Fixed.ddj(time, this.Ball2.BounceTime);
          // The loop takes at most two ball samples. The first is the prediction (source 1, or 0
          // when TryGetPosition fails). The second is the current state (source 2), after which
          // the loop stops. After two bounces, or while recording, only the current state is used.
          for (int index7 = 0; index7 < 2; ++index7)
          {
            int source = 1;
            if (this.Ball2.BounceCount >= 2 || CGameTe.ReplaySystem.IsRecording || index7 != 0)
            {
              source = 2;
              point = FixedFactory.dff(ref this.Ball2.State);
            }
            else
            {
              FixedVector predicted;
              source = this.Ball2.TryGetPosition(time, out predicted, flag2, false) ? 1 : 0;
              if (source != 0)
                point = FixedFactory.dff(ref predicted);
            }
            if (source != 0)
            {
              point.x = Mathf.Clamp(point.x, -800f, 800f);
              point.y = Mathf.Clamp(point.y, -1800f, 1800f);
              point.z = Mathf.Max(0.0f, point.z);
              ConfigStore.dzi<float>(ref point.y, ref point.z);
              local = view.MultiplyPoint3x4(point);
              direction = new Vector3(0.0f, local.y, local.z).normalized;
              // The ball joins the bounds only as current state, or when its CourtMode lies beyond
              // nearest by more than CrowdCapacity, and only if the vertical, bounce and
              // HeightLimitA sign tests pass. The beyond case also speeds vertical smoothing to
              // 0.92.
              if (source == 2 || this.Ball2.CourtMode.dde() * facing < nearest - CCourt.CrowdCapacity)
              {
                if ((direction.y > -camera.PreviousSamples[1] || this.Ball2.BounceCount <= 2) && (+this.Ball2.HeightLimitA == 0.0f || +this.Ball2.HeightLimitA * this.Ball2.PrevState.y.dde() > 0.0f))
                {
                  if (this.Ball2.CourtMode.dde() * facing < nearest - CCourt.CrowdCapacity)
                    smoothY = 0.92f;
                  minDir.y = Mathf.Min(minDir.y, direction.y);
                  maxDir.y = Mathf.Max(maxDir.y, direction.y);
                  direction = new Vector3(local.x, 0.0f, local.z).normalized;
                  minDir.x = Mathf.Min(minDir.x, direction.x);
                  maxDir.x = Mathf.Max(maxDir.x, direction.x);
                }
              }
              // The predicted ball direction is mixed 50/50 with the players' spread.
              if (index7 == 0)
              {
                float weight = 0.5f;
                local.Normalize();
                spread = local * weight + spread * (1f - weight);
              }
            }
            if (source == 2)
              break;
          }
        }
        // After two bounces both axes hold at 0.985. The wide-framing states hold only y at 0.985,
        // and only on a second bounce. Other states use 0.98 on both axes and force zoom to 1.
        if (this.Ball2.BounceCount >= 2)
        {
          smoothX = smoothY = 0.985f;
        }
        else if ((this.Phase == MatchPhase.bjr || this.CallIndex == 0) | flag)
        {
          if (this.Ball2.IsSecondBounce())
            smoothY = 0.985f;
        }
        else
        {
          smoothX = smoothY = 0.98f;
          zoom = 1f;
        }
        // From bth up the bounds widen by PreviousVelocities times the zoom setting times 0.5; the
        // lower y bound widens half as much. All bounds stay within ±1.
        if (mode >= CourtPhase.bth)
        {
          float zoomSetting = CGameTe.ZoomEntry.cmd();
          for (int index8 = 0; index8 < 2; ++index8)
          {
            float widen = camera.PreviousVelocities[index8] * zoomSetting * 0.5f;
            maxDir[index8] = Mathf.Min(1f, maxDir[index8] + widen);
            if (index8 == 1)
              widen *= 0.5f;
            minDir[index8] = Mathf.Max(-1f, minDir[index8] - widen);
          }
        }
        // The bounds are first clipped to ±PreviousVelocities, with x allowed an extra
        // |ZoomStep|/800 (a ZoomStep of 400 adds 0.5). Without flag and with a small ZoomStep,
        // they are then widened to at least ±PreviousSamples, which overrides the clip wherever
        // the two conflict.
        CCourt.Limits[1] = camera.PreviousVelocities[1];
        CCourt.Limits[0] = camera.PreviousVelocities[0] + Mathf.Abs(camera.ZoomStep) / 800f;
        for (int index9 = 0; index9 < 2; ++index9)
        {
          minDir[index9] = Mathf.Max(minDir[index9], -CCourt.Limits[index9]);
          maxDir[index9] = Mathf.Min(maxDir[index9], CCourt.Limits[index9]);
        }
        if (!flag && Mathf.Abs(camera.ZoomStep) < CCourt.CrowdCapacity)
        {
          CCourt.Limits[1] = camera.PreviousSamples[1];
          CCourt.Limits[0] = camera.PreviousSamples[0] + Mathf.Abs(camera.ZoomStep) / 800f;
          for (int index10 = 0; index10 < 2; ++index10)
          {
            minDir[index10] = Mathf.Min(minDir[index10], -CCourt.Limits[index10]);
            maxDir[index10] = Mathf.Max(maxDir[index10], CCourt.Limits[index10]);
          }
        }
        if (mode > CourtPhase.btf)
        {
          // The sines become angles, and each axis's center and half-span set its zoom through the
          // tangent of the half-span. Example: a half-pitch of 0.2 rad gives tan 0.203, and
          // SensorScale 1 gives zoomY 0.5/0.203 ≈ 2.47. Tangents are floored at 0.01.
          float upper = Mathf.Asin(maxDir.y);
          float pitchCenter = (Mathf.Asin(minDir.y) + upper) * 0.5f;
          float pitchHalf = upper - pitchCenter;
          float tanPitch = Mathf.Max(0.01f, Mathf.Tan(pitchHalf));
          float zoomY = 0.5f / (camera.SensorScale * tanPitch);
          upper = Mathf.Asin(maxDir.x);
          float yawCenter = (Mathf.Asin(minDir.x) + upper) * 0.5f;
          float yawHalf = upper - yawCenter;
          float tanYaw = Mathf.Max(0.01f, Mathf.Tan(yawHalf));
          float zoomX = camera.Aspect * 0.5f / (camera.SensorScale * tanYaw);
          // btg with flag rescales both zooms so the smaller one equals the setting-driven value
          // between DefaultZoom*0.75 and 1.75.
          if (mode == CourtPhase.btg & flag)
          {
            zoom = Mathf.Lerp(camera.DefaultZoom * 0.75f, 1.75f, 1f - CGameTe.ZoomEntry.cmd());
            if (zoomX < zoomY)
              zoom /= zoomX;
            else
              zoom /= zoomY;
            zoomX *= zoom;
            zoomY *= zoom;
          }
          // In bth and btg, the axis with the larger zoom has its center moved toward 0 by half
          // the extra angle it could show at the shared zoom.
          if (mode == CourtPhase.bth || mode == CourtPhase.btg)
          {
            if (zoomX < zoomY)
            {
              float shift = (Mathf.Atan(tanPitch * zoomY / zoomX) - pitchHalf) * 0.5f;
              pitchCenter = Mathf.MoveTowards(pitchCenter, 0.0f, shift);
            }
            else
            {
              float shift = (Mathf.Atan(tanYaw * zoomX / zoomY) - yawHalf) * 0.5f;
              yawCenter = Mathf.MoveTowards(yawCenter, 0.0f, shift);
            }
          }
          // Zoom blends 1-smoothY per call toward the tighter axis (2% at 0.98). The angles move
          // at twice that rate.
          float target = Mathf.Min(zoomX, zoomY);
          camera.Zoom = Mathf.Lerp(camera.Zoom, target, 1f - smoothY);
          camera.CameraEulerRadians.x = Mathf.Lerp(camera.CameraEulerRadians.x, pitchCenter + camera.Tilt, (1f - smoothY) * 2f);
          camera.CameraEulerRadians.y = Mathf.Lerp(camera.CameraEulerRadians.y, -yawCenter, (1f - smoothX) * 2f);
        }
        else
        {
          // Modes up to btf use a fixed 0.75 zoom and Tilt as pitch. A large ZoomStep swings the
          // yaw toward half of atan2(ZoomStep, offset y).
          camera.Zoom = 0.75f;
          camera.CameraEulerRadians.x = camera.Tilt;
          if (Mathf.Abs(camera.ZoomStep) > CCourt.CrowdCapacity)
          {
            float halfAngle = -Mathf.Atan2(camera.ZoomStep, camera.CameraOffset.y) * 0.5f;
            camera.CameraEulerRadians.y = Mathf.Lerp(camera.CameraEulerRadians.y, -halfAngle, (1f - smoothX) * 2f);
          }
        }
        // At the fixed 0.75 zoom, btf aims the yaw at spread's horizontal angle, with a dead zone
        // of Samples[0] and a clamp of ±BaseDistance: 0.3 with a dead zone of 0.1 and a limit of
        // 0.15 gives 0.15. Otherwise a small ZoomStep centers the yaw, and modes up to btf take
        // the zoom from the setting.
        if (Mathf.Approximately(camera.Zoom, 0.75f))
        {
          if (mode == CourtPhase.btf && spread.x != 0.0f)
          {
            spread.y = 0.0f;
            Vector3 vector3 = Vector3.Normalize(spread);
            float a2 = -Mathf.Asin(vector3.x);
            float a3 = a2 >= 0.0f ? Mathf.Clamp(a2 - camera.Samples[0], 0.0f, camera.BaseDistance) : Mathf.Clamp(a2 + camera.Samples[0], -camera.BaseDistance, 0.0f);
            camera.CameraEulerRadians.y = Mathf.Lerp(camera.CameraEulerRadians.y, a3, 1f - smoothX);
          }
          else if (Mathf.Abs(camera.ZoomStep) <= CCourt.CrowdCapacity)
            camera.CameraEulerRadians.y = 0.0f;
          if (mode <= CourtPhase.btf)
            camera.Zoom = Mathf.Lerp(camera.DefaultZoom * 0.75f, 1.75f + Mathf.Abs(0.5f - camera.MaxDistance), 1f - CGameTe.ZoomEntry.cmd());
        }
        if (facing < 0.0f)
          camera.CameraEulerRadians.y += 3.14159274f;
      }
      else
      {
        // The screen-space path uses a 640 by 480 frame. FarView starts inverted, so the first
        // projected point replaces each edge, and ClampLeft widens CourtRect on both sides.
        CCourt.FarView.ivp = 740f;
        CCourt.FarView.ivq = 480f;
        CCourt.FarView.ivr = -100f;
        CCourt.FarView.ivs = 0.0f;
        CCourt.CourtRect.ivp = -this.ClampLeft;
        CCourt.CourtRect.ivr = 640f + this.ClampLeft;
        // The field of view in degrees is 2*atan(0.5/SensorScale); SensorScale 0.5 gives 90.
        camera.ViewCamera.fieldOfView = 114.59156f * Mathf.Atan(0.5f / camera.SensorScale);
        camera.ViewCamera.ResetAspect();
        camera.ViewCamera.ResetProjectionMatrix();
        // Without wide framing, only the active player's position is projected, with 0.98
        // smoothing.
        if (!flag)
        {
          FixedVector focusPosition;
          this.Players[this.ActivePlayer].GetPosition(out focusPosition, FixedFactory.dey(50), true);
          ProjectToScreen(camera, focusPosition.x.dde(), focusPosition.y.dde(), 0.0f, out screenX, out screenY);
          CCourt.FarView.edx(CCourt.CourtRect);
          smoothX = smoothY = 0.98f;
        }
        else
        {
          float sumX = 0.0f;
          float count = 0.0f;
          float minX = 640f;
          float maxX = 0.0f;
          float nearest = 0.0f;
          // Each player adds 15*zoom of room below it. Players opposite facing also feed minX,
          // maxX, nearest and the x average sumX.
          for (int index12 = 0; index12 < 4; ++index12)
          {
            PlayerController current = this.Players[index12];
            if (current.Profile.Soul != default (PlayerRole))
            {
              float height = 0.0f;
              if (+current.Physics * facing > 0.0f || Mathf.Abs(camera.CameraOffset.z) < FixedMath.dbi(current.PosY).dde())
                height = current.Modifiers[33].dde();
              FixedVector position;
              if (CGameTe.ReplaySystem.IsRecording)
                position = current.Anchor2;
              else
                current.GetPosition(out position, FixedFactory.dey(50), true);
              ProjectToScreen(camera, position.x.dde(), position.y.dde(), height, out screenX, out screenY);
              CCourt.FarView.ivp = Mathf.Min(screenX, CCourt.FarView.ivp);
              CCourt.FarView.ivr = Mathf.Max(screenX, CCourt.FarView.ivr);
              CCourt.FarView.ivq = Mathf.Min(screenY, CCourt.FarView.ivq);
              CCourt.FarView.ivs = Mathf.Max(screenY + 15f * zoom, CCourt.FarView.ivs);
              if (+current.Physics * facing < 0.0f)
              {
                minX = Mathf.Min(screenX, minX);
                maxX = Mathf.Max(screenX, maxX);
                nearest = Mathf.Min(current.PosY.dde() * facing, nearest);
                sumX += screenX;
                ++count;
              }
            }
          }
          sumX /= count;
          if (!this.Ball2.Hidden)
          {
            // The ball uses the same two-sample loop as the brw path, with its own time offset.
            // The ball adds 250*zoom of room below, and smoothY drops to 0.9 when the ball is
            // beyond nearest.
            Fixed time = Fixed.ddi(this.Ball2.StepClock, FixedFactory.dey(33));
            bool flag1 = Fixed.ddv(time, this.Ball2.BounceTime);
            Vector3 ballPoint = new Vector3();
            if (flag1)
              time = Fixed.ddj(time, this.Ball2.BounceTime);
            for (int index13 = 0; index13 < 2; ++index13)
            {
              int source = 1;
              if (this.Ball2.BounceCount >= 2 || CGameTe.ReplaySystem.IsRecording || index13 != 0)
              {
                source = 2;
                ballPoint = FixedFactory.dff(ref this.Ball2.State);
              }
              else
              {
                FixedVector predicted;
                source = this.Ball2.TryGetPosition(time, out predicted, flag1, false) ? 1 : 0;
                if (source != 0)
                  ballPoint = FixedFactory.dff(ref predicted);
              }
              if (source != 0)
              {
                ProjectToScreen(camera, ballPoint.x, ballPoint.y, Mathf.Max(0.0f, ballPoint.z), out screenX, out screenY);
                if (source == 2 || this.Ball2.CourtMode.dde() * facing < nearest - CCourt.CrowdCapacity)
                {
                  if ((screenY < 480f || this.Ball2.BounceCount <= 2) && Fixed.def(this.Ball2.HeightLimitA * this.Ball2.PrevState.y, 0))
                  {
                    if (this.Ball2.CourtMode.dde() * facing < nearest - CCourt.CrowdCapacity)
                      smoothY = 0.9f;
                    CCourt.FarView.ivp = Mathf.Min(screenX, CCourt.FarView.ivp);
                    CCourt.FarView.ivr = Mathf.Max(screenX, CCourt.FarView.ivr);
                    CCourt.FarView.ivq = Mathf.Min(screenY, CCourt.FarView.ivq);
                    CCourt.FarView.ivs = Mathf.Max(screenY + 250f * zoom, CCourt.FarView.ivs);
                  }
                }
                if (index13 == 0)
                {
                  float weight = 0.5f;
                  screenX = screenX * weight + (1f - weight) * sumX;
                }
              }
              if (source == 2)
                break;
            }
          }
          else
            screenX = sumX;
          if (screenX > minX)
            screenX = Mathf.Min(screenX, Mathf.Max(minX, maxX - 640f));
          else if (screenX < maxX)
            screenX = Mathf.Max(screenX, Mathf.Min(maxX, minX + 640f));
          // Wide framing pads the box by 250*zoom on each side, 125*zoom above and 62.5*zoom
          // below, then clips it to CourtRect.
          if ((this.Phase == MatchPhase.bjr || this.CallIndex == 0) | flag)
          {
            CCourt.FarView.ivp -= 250f * zoom;
            CCourt.FarView.ivr += 250f * zoom;
            CCourt.FarView.ivq -= 125f * zoom;
            CCourt.FarView.ivs += 62.5f * zoom;
            CCourt.FarView.ClipTo(CCourt.CourtRect);
            if (this.Ball2.IsSecondBounce())
              smoothY = 0.985f;
          }
          else
          {
            smoothX = smoothY = 0.98f;
            CCourt.FarView.edx(CCourt.CourtRect);
          }
        }
        if (mode >= CourtPhase.btf)
        {
          // These undo the pixel-to-projection scaling applied after blending below. The zooms are
          // 640 and 480 over the box size, floored at 1 (a box 320 wide gives zoomX 2). The box is
          // then recentered on the middle of the screen.
          prevShiftX = camera.ShiftX / (camera.Zoom * 2f * this.ViewScale / 640f);
          prevShiftY = camera.ShiftY / (camera.Zoom * 2f / 480f);
          float zoomX = 640f / Math.Max(1f, CCourt.FarView.ivr - CCourt.FarView.ivp);
          float zoomY = 480f / Math.Max(1f, CCourt.FarView.ivs - CCourt.FarView.ivq);
          CCourt.FarView.ivp -= 320f;
          CCourt.FarView.ivr -= 320f;
          CCourt.FarView.ivq -= 240f;
          CCourt.FarView.ivs -= 240f;
          // btg with flag sets zoom to DefaultZoom + 0.75*(1-setting), divides it by the tighter
          // axis zoom, and applies it to both zooms and the box.
          if (mode == CourtPhase.btg & flag)
          {
            zoom = camera.DefaultZoom + 0.75f * (1f - CGameTe.ZoomEntry.cmd());
            if (zoomX < zoomY)
              zoom /= zoomX;
            else
              zoom /= zoomY;
            zoomX *= zoom;
            zoomY *= zoom;
            CCourt.FarView.ivp *= zoom;
            CCourt.FarView.ivr *= zoom;
            CCourt.FarView.ivq *= zoom;
            CCourt.FarView.ivs *= zoom;
          }
          // The looser axis's box is stretched on its shorter side by the smaller of its
          // off-center amount and the extra span the tighter zoom allows, pulling its center
          // toward the middle. When x is the looser axis, zoomX then takes zoomY.
          if (mode == CourtPhase.bth || mode == CourtPhase.btg || mode == CourtPhase.btf)
          {
            if (zoomX < zoomY)
            {
              float extendY = Mathf.Min(Mathf.Abs(CCourt.FarView.ivs + CCourt.FarView.ivq), (CCourt.FarView.ivs - CCourt.FarView.ivq) * (zoomY / zoomX - 1f) / zoomX);
              if (-CCourt.FarView.ivq > CCourt.FarView.ivs)
                CCourt.FarView.ivs += extendY;
              else
                CCourt.FarView.ivq -= extendY;
            }
            else
            {
              float extendX = Mathf.Min(Mathf.Abs(CCourt.FarView.ivr + CCourt.FarView.ivp), (CCourt.FarView.ivr - CCourt.FarView.ivp) * (zoomX / zoomY - 1f) / zoomY);
              if (-CCourt.FarView.ivp > CCourt.FarView.ivr)
                CCourt.FarView.ivr += extendX;
              else
                CCourt.FarView.ivp -= extendX;
              zoomX = zoomY;
            }
          }
          else
            zoomX = Mathf.Min(zoomX, zoomY);
          // Above btf the zoom keeps smoothY of the old value: old 1.0, target 2.0 and 0.98 give
          // 1.02.
          camera.Zoom = mode > CourtPhase.btf ? Mathf.Lerp(zoomX, camera.Zoom, smoothY) : Mathf.Lerp(camera.DefaultZoom, camera.DefaultHeight, 1f - CGameTe.ZoomEntry.cmd());
          bool flag4 = false;
          // Example: ClampLeft 0, DefaultZoom 1 and Zoom 2 allow 160 pixels of shift. The blended
          // pixel shift is then converted back by Zoom*2*ViewScale/640.
          float limit = this.ClampLeft + 320f * (1f - camera.DefaultZoom / camera.Zoom);
          float center = Mathf.Clamp((CCourt.FarView.ivr + CCourt.FarView.ivp) * 0.5f, -limit, limit);
          camera.ShiftX = Mathf.Clamp(Mathf.Lerp(center, prevShiftX, smoothX), -limit, limit);
          camera.ShiftX *= camera.Zoom * 2f * this.ViewScale / 640f;
          // A vertical shift applies only when zoomed past DefaultZoom (with a 0.0005 tolerance),
          // or in SecondServe when zoomY exceeds 1.0005. Otherwise Zoom snaps to DefaultZoom.
          if (mode > CourtPhase.btf)
          {
            if (camera.Zoom > camera.DefaultZoom + 0.0005f || zoomX > camera.DefaultZoom + 0.0005f)
            {
              flag4 = true;
            }
            else
            {
              camera.Zoom = camera.DefaultZoom;
              if (this.CameraMode == CCourt.CameraMode2.SecondServe && zoomY > 1.0005f)
                flag4 = true;
            }
          }
          if (flag4)
          {
            // limitY is 120 at Zoom 2. A box needing less than DefaultZoom pulls the center toward
            // 0 by 120*(DefaultZoom - zoomY).
            float limitY = 240f * (1f - 1f / camera.Zoom);
            float centerY = Mathf.Clamp((CCourt.FarView.ivs + CCourt.FarView.ivq) * 0.5f, -limitY, limitY);
            if (zoomY < camera.DefaultZoom)
            {
              float pull = 120f * (camera.DefaultZoom - zoomY);
              centerY = Mathf.MoveTowards(centerY, 0.0f, pull);
            }
            camera.ShiftY = Mathf.Clamp(Mathf.Lerp(centerY, prevShiftY, smoothY), -limitY, limitY);
            camera.ShiftY *= camera.Zoom * 2f / 480f;
          }
          else
            camera.ShiftY = 0.0f;
        }
        else
        {
          // Below btf the zoom comes only from the setting, and the view is centered.
          camera.Zoom = Mathf.Lerp(camera.DefaultZoom, camera.DefaultHeight, 1f - CGameTe.ZoomEntry.cmd());
          camera.ShiftX = camera.ShiftY = 0.0f;
        }
      }
    }
  }

  internal void RequestMode(CCourt.CameraMode2 mode = CCourt.CameraMode2.FirstServe)
  {
    // Unity's equality also treats a destroyed CourtTexture as null, which leaves NextServeState
    // unchanged and the menu untouched.
    if (!(this.CourtTexture != (UnityEngine.Object) null))
      return;
    this.NextServeState = mode;
    if (this.MainMenu == null)
      return;
    this.MainMenu.dgr(Vector2.zero, true, true, false);
  }
}
