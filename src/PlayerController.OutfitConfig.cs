/*
 * Drives two concerns of the player rig: inverse kinematics (foot grounding, smoothed aim toward
 * the ball, a timed hand-effector pull) and outfit configuration (version-token parsing, preset
 * loading, change detection and HSV recoloring). CaptureAimOffset stores an aim target relative to
 * the anchor bone and zeroes the aim weight, and UpdateIkWeight then eases that weight and target
 * toward the ball each call, keeping AimPosition, SmoothVelocity, IsReturning and PreviousTarget
 * between calls. LoadOutfitConfig fills an SOutfitCfg from the bank and presets,
 * ResolveConfigValue applies versioned token lists to bones or blendshape flags, and
 * FindOutfitIndex compares loaded outfits against the bank.
 */
using System;
using RootMotion.FinalIK;
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// For each foot, takes the lower of the effector and its first child bone and lifts the
    /// effector's offset by that depth when it is below y = 0. Example: effector at -0.02 and child
    /// at 0.01 gives lowest -0.02, so the offset rises by 0.02. Returns true if any foot was moved.
    /// </summary>
    internal bool ClampFeetAboveGround()
    {
        if (this.HeelPlanter.legs[0] == null)
            return false;
        var result = false;
        for (var i = 0; i < this.ColorLayers.Length; i++)
        {
            var foot = i == 0 ? FullBodyBipedEffector.LeftFoot : FullBodyBipedEffector.RightFoot;
            var effector = this.FullBodyIk.solver.GetEffector(foot);
            var ankle = effector.bone.GetChild(0);
            var lowest = Mathf.Min(effector.position.y, ankle.position.y);
            if (lowest >= 0f)
                continue;
            effector.positionOffset -= new Vector3(0f, lowest, 0f);
            result = true;
        }

        return result;
    }

    /// <summary>
    /// World position of the anchor target's bone; aim targets are stored relative to this point.
    /// </summary>
    internal Vector3 GetAnchorPosition()
    {
        var anchorTransform = this.AnchorTarget.bone;
        var position = anchorTransform.position;
        return position;
    }

    /// <summary>
    /// Keeps the current aim target as an offset from the anchor and drops the weight to 0, so the
    /// next UpdateIkWeight starts a fresh blend-in and sets IsReturning.
    /// </summary>
    void CaptureAimOffset()
    {
        if (this.AimIk == null)
            return;
        this.AimPosition = this.AimIk.solver.IKPosition - this.GetAnchorPosition();
        this.AimIk.solver.IKPositionWeight = 0f;
    }

    /// <summary>
    /// fromAnimation picks the source of the target weight: the current animator kind, or the ball
    /// and court state. The weight is eased with SmoothDamp, and the aim target is eased separately
    /// in heading, length and height before the solver runs.
    /// </summary>
    internal void UpdateIkWeight(bool fromAnimation)
    {
        if (AimIk == null)
            return;
        var replaying = false;
        if (CGameTe.ReplaySystem.IsRecording)
        {
            // While recording, the bit for this court slot (masked to 0–31 so the shift stays
            // inside an int) means this player is skipped entirely this call.
            if ((CGameTe.ReplaySystem.Flags & 1 << (this.CourtSlot & 31)) != 0)
                return;
            replaying = true;
        }

        var ball = Court.Ball2;
        var anim = this.GetCurrentAnim();
        var noAim = anim == AnimId.bmw
                    || anim == AnimId.bmx;
        float targetWeight;
        if (fromAnimation)
        {
            targetWeight = this.Animator.CurrentKind == AnimId.bnc ? 1f : 0f;
        }
        else
        {
            // Aim only while the ball is visible, and either replaying, or phase at most 1 with
            // fewer than two bounces, except in phase 0 for the active player.
            targetWeight = !ball.Hidden && (replaying || (int)Court.Phase <= 1 && ball.BounceCount < 2 && ((int)Court.Phase != 0 || this.CourtSlot != Court.ActiveIndex)) ? 1f : 0f;
            if (noAim)
            {
                targetWeight = 0f;
            }
        }

        var currentWeight = this.AimIk.solver.IKPositionWeight;
        var velocity = SmoothVelocity;
        // SmoothDamp with a 0.3 s smooth time; when time is paused, the fixed per-frame step is
        // used so the weight still moves. The velocity is copied out and back because SmoothDamp
        // needs it by ref.
        this.AimIk.solver.IKPositionWeight =
            Mathf.SmoothDamp(currentWeight, targetWeight, ref velocity, 0.3f, Mathf.Infinity,
                Time.timeScale == 0f ? GameSettings.m_SecondByFrame : Time.deltaTime);
        this.SmoothVelocity = velocity;
        CAssert.Check(!float.IsNaN(this.SmoothVelocity), "");
        // Snap near-zero weights to 0 and stop, so nothing is solved when aim is off; near-one
        // weights snap to 1 so IsReturning below can end.
        if (this.AimIk.solver.IKPositionWeight <= 0.001f)
        {
            this.AimIk.solver.IKPositionWeight = 0f;
            return;
        }

        if (this.AimIk.solver.IKPositionWeight >= 0.999f)
        {
            this.AimIk.solver.IKPositionWeight = 1f;
        }

        // Outside the erz mode, or when either condition holds, the ball's current state is the
        // target; otherwise its shot start point is used.
        var ballTarget = CObject3D.ToUnityVector(this.Mode != AnimState2.erz || Fixed.ddv(ball.StepClock, FixedFactory.dey(5)) ||
                                                 ball.HeightLimitA == this.Physics
            ? ball.State
            : ball.ShotStart);
        float blend;
        if (fromAnimation == false)
        {
            // The blend reduces per-bone weights through SetBoneWeights; it is 0 when driven from
            // animation or in other modes.
            blend = this.Mode == AnimState2.ery
                ? ComputeBlendWeight(0.5f, 2f, false, -1f)
                : this.Mode == AnimState2.erz
                    ? ComputeFadeWeight(Animations[(int)anim].ClipLength - this.Animations[(int)anim].Infos[0].dde(), 2f)
                    : 0f;
        }
        else
        {
            blend = 0f;
        }

        this.SetBoneWeights(noAim == false ? 1f - blend : 0f);
        Vector3 aimDirection;
        var forward = this.Transform.forward;
        var anchor = this.GetAnchorPosition();
        var boneAxis = this.GetTargetBone().transform.TransformDirection(this.AimAxis);
        // A ball-directed aim is only built when the weight was already non-zero, the target is
        // non-zero and the call is not animation-driven; all other cases aim straight ahead.
        if (currentWeight != 0f && targetWeight != 0f && fromAnimation != true)
        {
            aimDirection = ballTarget - anchor;
            if (this.Mode != default(AnimState2) && Fixed.ddu(this.Heading, 0))
            {
                var normalized = NormalizeMode(this.GetCurrentAnim());
                var limb = GetBoneRig(normalized);
                var mirrored = limb == Limb.bjy || limb == Limb.bka || normalized == AnimId.bkd;
                // XOR of three conditions: an odd number of them being true selects the side check
                // below.
                if (Fixed.def((CGameTe.ReplaySystem.IsRecording ? Fixed.ddj(this.PosX, this.PreviousTarget) : this.CursorPose.x) * this.Physics, 0)
                    ^ this.HasNoHand() ^ mirrored)
                {
                    // With the bone axis flattened, a target lying behind that axis is either
                    // replaced by forward (when also behind the body) or shifted along the axis;
                    // the shifted direction is used only if it still points forward.
                    boneAxis.y = 0f;
                    var along = Vector3.Dot(boneAxis, aimDirection);
                    if (along < 0f)
                    {
                        if (Vector3.Dot(forward, aimDirection) < 0f)
                        {
                            aimDirection = forward;
                        }
                        else
                        {
                            ballTarget -= boneAxis * along / boneAxis.magnitude;
                            var shifted = ballTarget - anchor;
                            aimDirection = Vector3.Dot(forward, shifted) > 0f ? shifted : forward;
                        }
                    }
                }
            }
        }
        else
        {
            aimDirection = forward;
        }

        var flatTarget = aimDirection;
        var flatCurrent = this.AimPosition;
        var flatAxis = boneAxis;
        // Heading and length are eased on the horizontal plane only; height is eased separately
        // below.
        flatTarget.y = flatCurrent.y = flatAxis.y = 0f;
        // Both angles are measured from the flattened bone axis around up and fed to
        // Quaternion.Euler, so they are treated as degrees.
        var targetAngle = FixedMath.dck(flatAxis, flatTarget, Vector3.up);
        var angle = FixedMath.dck(flatAxis, flatCurrent, Vector3.up);
        // Lerp then MoveTowards: with m_SecondByFrame at 1/60 the angle lerps 1/30 of the gap and
        // then moves at most 1.5 degrees per call; the result is clamped to ±150 degrees.
        var smoothedAngle = Mathf.Lerp(angle, targetAngle, GameSettings.m_SecondByFrame * 2f);
        angle = Mathf.MoveTowards(smoothedAngle, targetAngle, GameSettings.m_SecondByFrame * 90f);
        var clampedAngle = Mathf.Clamp(angle, -150f, 150f);
        var targetLength = flatTarget.magnitude;
        var smoothedLength = Mathf.Lerp(flatCurrent.magnitude, targetLength, GameSettings.m_SecondByFrame * 2f);
        // Length moves by a lerp plus at most 2.5 units per second of frame time, so far targets
        // are reached gradually.
        var length = Mathf.MoveTowards(smoothedLength, targetLength, GameSettings.m_SecondByFrame * 2.5f);
        var rotation = Quaternion.Euler(0f, clampedAngle, 0f);
        // Rebuilds the horizontal target by rotating the bone axis by the eased angle and scaling
        // it by the eased length.
        flatTarget = rotation * flatAxis * length;
        flatTarget.y = Mathf.Lerp(this.AimPosition.y, aimDirection.y, GameSettings.m_SecondByFrame * 2f);
        var height = Mathf.MoveTowards(flatTarget.y, aimDirection.y, GameSettings.m_SecondByFrame * 1.5f);
        flatTarget.y = height;
        this.AimPosition = flatTarget;
        var ikPosition = anchor + this.AimPosition;
        this.AimIk.solver.IKPosition = ikPosition;
        // Starting from zero weight marks a return phase, which ends only once the weight has
        // reached exactly 1.
        if (currentWeight == 0f)
        {
            this.IsReturning = true;
        }

        if (this.IsReturning)
        {
            if (this.AimIk.solver.IKPositionWeight == 1f)
            {
                this.IsReturning = false;
            }

            // During a return, the last two rotation limits get default rotations blended from
            // their current local rotation toward DefaultRotations by the aim weight, so they
            // follow the aim in as it grows.
            var limitIndex = this.RotationLimits.Length - 2;
            var defaultIndex = 0;
            while (limitIndex < this.RotationLimits.Length)
            {
                var limits = this.RotationLimits;
                var limit = limits[limitIndex];
                var blended = Quaternion.Lerp(limit.transform.localRotation,
                    this.DefaultRotations[defaultIndex],
                    this.AimIk.solver.IKPositionWeight);
                limit.SetDefaultLocalRotation(blended);
                limitIndex++;
                defaultIndex++;
            }
        }

        // All other rotation limits are reset to their stored default local rotation before the
        // solve.
        var i = 0;
        while (i < this.RotationLimits.Length - 2)
        {
            this.RotationLimits[i].SetDefaultLocalRotation();
            i += 1;
        }

        this.AimIk.solver.Update();
        // PosX is kept for the recording branch of the side check on the next call.
        this.PreviousTarget = this.PosX;
    }

    /// <summary>
    /// Every solver bone except the last two gets half the given weight.
    /// </summary>
    void SetBoneWeights(float weight)
    {
        var solverBones = AimIk.solver.bones;
        for (var i = 0; i < solverBones.Length - 2; i++)
        {
            solverBones[i].weight = 0.5f * weight;
        }
    }

    /// <summary>
    /// The bone third from the end of the solver chain; its direction of AimAxis is used as the
    /// reference axis for aiming.
    /// </summary>
    IKSolver.Bone GetTargetBone()
    {
        var bones = AimIk.solver.bones;
        var index = bones.Length - 3;
        var bone = bones[index];
        return bone;
    }

    /// <summary>
    /// Negates the X scale when HasNoHand is true; a second call flips it back.
    /// </summary>
    bool MirrorScaleX()
    {
        if (this.HasNoHand())
        {
            var target = this.Transform;
            var scale = target.localScale;
            scale.x *= -1f;
            this.Transform.localScale = scale;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pulls the right effector toward a target built from AnchorPose, by a weight that ramps in
    /// before Infos[1] and out after Infos[2] of animation 51.
    /// </summary>
    internal void ApplyHeadOffset()
    {
        var time = Actor.Clock.dde();
        var startTime = Animations[51].Infos[1].dde();
        var endTime = Animations[51].Infos[2].dde();
        float weight;
        if (time < startTime)
        {
            // Ramp-in reaches 0 at half of startTime. Example: startTime 0.4 and time 0.3 give
            // 2·0.3/0.401 − 1 ≈ 0.50. The 0.001 avoids a division by zero.
            weight = Mathf.Max(0f, (2f * time / (startTime + 0.001f)) - 1f);
        }
        else
        {
            if (time > endTime)
            {
                // Mirror of the ramp-in over the time left in the clip: weight 1 at endTime,
                // reaching 0 halfway to ClipLength.
                weight = Mathf.Max(0f,
                    (2f * (1f - ((time - endTime) / (Animations[51].ClipLength - endTime + 0.001f)))) - 1f);
            }
            else
            {
                weight = 1f;
            }
        }

        var offset = HandOffset;
        var ikEffector = GetRightEffector();
        var anchorPose = this.AnchorPose;
        // X is lagged, signed by Physics and combined with PosX; Y is signed and combined with
        // PosY; both are converted to float before the Unity position is built.
        var laggedX = Fixed.ddo(anchorPose.x, Lag);
        var signedX = laggedX * this.Physics;
        var localX = Fixed.ddi(signedX, this.PosX);
        var targetX = localX.dde();
        var signedY = this.AnchorPose.y * this.Physics;
        var localY = Fixed.ddi(signedY, this.PosY);
        var targetY = localY.dde();
        var target = new Vector3(targetX, targetY, this.AnchorPose.d.dde());
        target = CObject3D.ToUnityPosition(target);
        var headBone = this.GetBone(Bone2.Kind5);
        // HandOffset is scaled by 0.01 · ArmLength / Scale and placed in the bone's space; only
        // the gap from there to the target, times the weight, is added to the effector offset.
        var headPoint = headBone.TransformPoint(FixedFactory.dff(ref offset) * 0.01f * ArmLength / this.Scale);
        var delta = target - headPoint;
        ikEffector.positionOffset = ikEffector.positionOffset + delta * weight;
    }

    /// <summary>
    /// Empties both caches, then resets every outfit so they are rebuilt from scratch.
    /// </summary>
    internal void ClearCaches()
    {
        this.SlotCache.Clear();
        this.MaterialLookup.Clear();
        this.RefreshOutfits();
    }

    internal void RefreshOutfits()
    {
        var outfits = this.Outfits;
        for (var i = 0; i < outfits.Length; i++)
        {
            outfits[i].Reset();
        }
    }

    /// <summary>
    /// Walks source as a list of tokens, each followed by version specs, and applies the first
    /// token whose spec matches version: the result goes to blendshape flags for Normal/Mask, and
    /// to bones for the other layers. Layer.None only tests for a match. The return value and the
    /// ref version report the outcome.
    /// </summary>
    internal bool ResolveConfigValue(out string token, ref string version, string source, Layer layer = Layer.None, IniFile ini = null, IniFile.CSection section = null)
    {
        // With no source, a version of "0" is rewritten to "01" and nothing matches.
        if (source == null)
        {
            if (version == "0")
            {
                version = "01";
            }

            token = string.Empty;
            return false;
        }

        var versionNumber = ConfigStore.ebv(version, 0);
        var suffix = '\0';
        // A DependOn section can choose a bone suffix: each entry named "Model" plus a letter
        // whose value range covers the depended-on key gives its lower-cased letter. The last such
        // entry in the section wins.
        if (section != null)
        {
            var dependOn = section.elz("DependOn", null, true);
            if (dependOn != null)
            {
                var dependSection = ini.emr(dependOn, false, false);
                if (dependSection != null)
                {
                    var dependConfig = new SOutfitCfg();
                    LoadOutfitConfig(dependSection, ref dependConfig);
                    var dependNumber = ConfigStore.ebv(dependConfig.Key, 0);
                    if (dependNumber != 0 || dependConfig.Key == "0")
                    {
                        var entry = section.elx();
                        while (entry != null)
                        {
                            var entryName = entry.lu;
                            if (entryName.Length > 5 && ConfigStore.eci(entryName, "Model", 0))
                            {
                                // OR with 32 lower-cases an ASCII letter, so "ModelA" and "Modela"
                                // give the same suffix.
                                var letter = (char)(entryName[5] | 32);
                                if (letter >= 'a' && letter <= 'z' && entry.ifm != null)
                                {
                                    var entryPosition = 0;
                                    var range = ConfigStore.ebd(entry.ifm, ref entryPosition, true, false);
                                    var dash = range.IndexOf('-');
                                    if (dash >= 0)
                                    {
                                        // Ranges are inclusive: "2-4" matches keys 2, 3 and 4.
                                        if (ConfigStore.ebv(range, 0) <= dependNumber && ConfigStore.ebv(range, dash + 1) >= dependNumber)
                                        {
                                            suffix = letter;
                                        }
                                    }
                                    else
                                    {
                                        if (range.Length > 0 && range[0] == '*' || ConfigStore.ebv(range, 0) == dependNumber)
                                        {
                                            suffix = letter;
                                        }
                                    }
                                }
                            }

                            entry = entry.ggp as IniFile.CEntry;
                        }
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Warning: can't find DependOn Section from '{0}' in '{1}'\n", section.lu, ini.hai);
                }
            }
        }

        var first = true;
        var position = 0;
        while (true)
        {
            // The next item from source, advancing position; an empty item means the list is
            // finished.
            token = ConfigStore.ebd(source, ref position, true, false);
            if (token.Length == 0)
            {
                // Running out of tokens after a #None# match returns true with version "0"; in
                // Overlay it returns true; otherwise false.
                if (layer == Layer.Shadow)
                {
                    version = "0";
                    return true;
                }

                return layer == Layer.Overlay;
            }

            var isNone = token.Equals("#None#", StringComparison.OrdinalIgnoreCase);
            // Only the first token of an unversioned (0) call is special: #None# there means no
            // match for Layer.None, and any other token forces version 1 outside Normal/Mask.
            if (first && versionNumber == 0)
            {
                if (isNone)
                {
                    if (layer == Layer.None)
                    {
                        token = string.Empty;
                        return false;
                    }
                }
                else
                {
                    if (layer != Layer.Normal && layer != Layer.Mask)
                    {
                        versionNumber = 1;
                        version = "1";
                    }
                }
            }

            first = false;
            var matched = false;
            while (true)
            {
                // Peeks with a copy of position, so a spec that turns out to be the next token is
                // not consumed.
                var next = position;
                var spec = ConfigStore.ebd(source, ref next, true, false);
                if (spec.Length == 0)
                {
                    // Specs ran out before a match: the token is applied in its off form (flag
                    // cleared, or bone set without suffix) and the call ends.
                    switch (layer)
                    {
                        case Layer.Normal:
                        case Layer.Mask:
                            if (this.playerDesc != null)
                            {
                                this.playerDesc.SetBlendshapeFlag(token, false, true);
                            }

                            break;
                        case Layer.Base:
                            this.SetBoneWithSuffix(token, true, suffix);
                            break;
                        case Layer.Overlay:
                        case Layer.Shadow:
                            this.SetBoneWithSuffix(token, false, '\0');
                            if (layer == Layer.Shadow)
                            {
                                version = "0";
                                return true;
                            }

                            break;
                    }

                    return layer == Layer.Overlay;
                }

                var lead = spec[0];
                // A ";" or an item not starting with a digit or '*' ends this token's specs. The
                // token is applied off, and the outer loop moves on; ";" is consumed, a plain item
                // is re-read as the next token.
                if (spec == ";" || (lead < '0' || lead > '9') && lead != '*')
                {
                    if (layer == Layer.Normal || layer == Layer.Mask)
                    {
                        if (this.playerDesc != null)
                        {
                            this.playerDesc.SetBlendshapeFlag(token, false, true);
                        }
                    }
                    else if (layer != Layer.None)
                    {
                        this.SetBoneWithSuffix(token, false, '\0');
                    }

                    if (spec == ";")
                    {
                        position = next;
                    }

                    break;
                }

                position = next;
                var dash = spec.IndexOf('-');
                // Range match applies the token and switches to Overlay, but leaves matched false,
                // so parsing continues with the next token. Example: source "hair 1-3 cap 4" at
                // version 2 on Base sets hair with the suffix; "cap" then finds no matching spec
                // and is set without suffix at the end, returning true.
                if (dash >= 0)
                {
                    if (ConfigStore.ebv(spec, 0) > versionNumber)
                    {
                        continue;
                    }

                    if (ConfigStore.ebv(spec, dash + 1) < versionNumber)
                    {
                        continue;
                    }

                    if (layer == Layer.None)
                    {
                        return true;
                    }

                    if (layer == Layer.Normal || layer == Layer.Mask)
                    {
                        if (this.playerDesc != null)
                        {
                            playerDesc.SetBlendshapeFlag(token, layer == Layer.Normal, true);
                        }
                    }
                    else
                    {
                        SetBoneWithSuffix(token, true, suffix);
                        layer = Layer.Overlay;
                    }

                    break;
                }

                // '*' or an exact number (or the literal version string) matches; after it, a
                // #None# token moves the layer to Shadow, others to Overlay.
                if (lead == '*' || (ConfigStore.ebv(spec, 0) == versionNumber || spec == version))
                {
                    matched = true;
                    break;
                }
            }

            if (matched == false)
            {
                continue;
            }

            if (layer == Layer.None)
            {
                return true;
            }

            if (layer == Layer.Normal || layer == Layer.Mask)
            {
                if (this.playerDesc != null)
                {
                    playerDesc.SetBlendshapeFlag(token, layer == Layer.Normal, true);
                }
            }
            else
            {
                SetBoneWithSuffix(token, true, suffix);
                layer = isNone ? Layer.Shadow : Layer.Overlay;
            }
        }
    }

    internal void ApplyConfigToBank()
    {
        this.Bank.LoadOutfits(this.configName, this.Profile.Female);
    }

    /// <summary>
    /// Name comes from UseConfig, or else from the section name minus a trailing '/'. The first of
    /// the 18 bank outfits with that title (case-insensitive) fills config; with no match, defaults
    /// are used (Tint 255, Key "01").
    /// </summary>
    internal void LoadOutfitConfig(IniFile.CSection section, ref SOutfitCfg config)
    {
        var name = section.elz("UseConfig", null, true);
        if (name == null)
        {
            name = section.lu;
            if (String.IsNullOrEmpty(name) == false && name[name.Length - 1] == '/')
            {
                name = name.Substring(0, name.Length - 1);
            }
        }

        name = FileUtil.eiu(name);
        for (var i = 0; i < 18; i++)
        {
            var outfit = this.Bank.Outfit[i];
            if (outfit.Title.Equals(name, StringComparison.OrdinalIgnoreCase) == false)
                continue;
            if (outfit.Grade != 0)
            {
                // Grade 3 gives the section "<name>Preset03".
                var presetName = name + "Preset" + outfit.Grade.ToString("D2");
                var preset = ConfigStore.Config.emr(presetName, false, false);
                if (preset == null)
                {
                    Debug.LogWarningFormat("Warning: couldn't find Preset section '{0}' for outfit '{1}'\n", presetName, name);
                    preset = ConfigStore.Config.emr(presetName, true, false);
                    preset.iys = true;
                }

                config.Title = name;
                config.Grade = outfit.Grade;
                config.Key = preset.elz("Num", outfit.Key, true);
                config.Tint = (byte)preset.emc("Model", 0, true);
                // Hue in degrees maps to 0..4096: 90 gives 1024. Saturation, Brightness and MinSat
                // are stored as percentages, so 1.0 gives 100.
                config.Level = (ushort)(4096f * preset.eme("Hue", 0f, true) / 360f);
                config.Quality = (byte)(100f * preset.eme("Saturation", 1f, true));
                config.Durability = (byte)(100f * preset.eme("Brightness", 1f, true));
                config.Wear = (byte)(100f * preset.eme("MinSat", 0.25f, true));
                config.IsSpecial = preset.emb("Invert", false);
            }
            else
            {
                config.CopyOutfit(outfit);
            }

            // In ranked play, unless the section sets CantWhite, both the bank outfit and config
            // get Quality 0 and Durability from WhiteBrightness (default 1.1 → 110).
            if (Court.IsRanked && section.emb("CantWhite", false) == false)
            {
                outfit.Quality = config.Quality = 0;
                var whiteBrightness = ConfigStore.Config.end("WT_Static", "WhiteBrightness", 1.100000023841858, true);
                outfit.Durability = config.Durability = (byte)(100.0 * whiteBrightness);
            }

            CAssert.Check(TournamentScheduler.IsInitialized, "Outfits can't be loaded if the OutfitBnk isn't Initialized !");
            if (CPlayerBnk.OutfitByName.TryGetValue(name.ToLowerInvariant(), out var formation))
            {
                var slot = ConfigStore.dzl(this.Profile.Female);
                // For a disabled slot, Tint is capped by the slot's Start; if that leaves 0 on an
                // unlocked formation, Tint becomes 1.
                if (formation.IsDisabled(slot))
                {
                    config.Tint = (byte)Mathf.Min(config.Tint, formation.Slots[slot].Start);
                    if (config.Tint <= 0 && formation.IsLocked == false)
                    {
                        config.Tint = 1;
                        return;
                    }
                }
                else
                {
                    // Otherwise Tint is capped by the slot Length when it is non-negative, junior
                    // banks adjust Key and Tint by owner kind, and an unlocked formation never
                    // keeps Key "0".
                    var maxTint = formation.Slots[slot].Length;
                    if (maxTint >= 0)
                    {
                        config.Tint = (byte)Mathf.Min(config.Tint, maxTint);
                    }

                    var junior = this.Bank.IsJunior();
                    if (junior)
                    {
                        var owner = formation.Owner;
                        if (owner == BodyPartKind.fxz)
                        {
                            var replace = this.Profile.Female == false && config.Key == "3";
                            if (replace == true)
                            {
                                config.Key = "1";
                            }
                        }
                        else
                        {
                            if (owner == BodyPartKind.fyi)
                            {
                                config.Key = "0";
                                config.Tint = 0;
                            }
                        }
                    }

                    if (formation.IsLocked == false && config.Key == "0")
                    {
                        config.Key = "1";
                    }
                }
            }

            return;
        }

        config.Tint = 255;
        config.Key = "01";
        config.SetDefaults();
        config.Title = "<Default Outfit Config : " + section.lu;
    }

    /// <summary>
    /// True when the config differs from the loaded outfit; the index found is discarded.
    /// </summary>
    internal bool IsOutfitDifferent(SOutfitCfg config, int slot = -1)
    {
        return this.FindOutfitIndex(config, out var index, slot);
    }

    /// <summary>
    /// Returns true when config differs from what is loaded or from the bank. An empty config gives
    /// false with index -1. With slot set, only that slot is checked, and a title mismatch there
    /// counts as different.
    /// </summary>
    internal bool FindOutfitIndex(SOutfitCfg config, out int index, int slot = -1)
    {
        index = -1;
        if (config.IsEmpty())
        {
            return false;
        }

        for (var i = 0; i < 18; i++)
        {
            var current = slot != -1 ? slot : i;
            var outfit = this.Outfits[current];
            if (outfit.Title.Equals(config.Title, StringComparison.OrdinalIgnoreCase) == false)
            {
                if (slot != -1)
                {
                    return true;
                }

                continue;
            }

            index = current;
            if (outfit.IsEmpty())
            {
                return true;
            }

            var bankOutfit = this.Bank.Outfit[current];
            // Title comparison against the bank is case-sensitive, unlike the search above, so a
            // case change counts as different.
            if (bankOutfit.Title != config.Title)
            {
                return true;
            }

            // Same non-zero grade means a preset outfit, so only the keys are compared.
            if (outfit.Grade != 0 && outfit.Grade == bankOutfit.Grade)
            {
                return outfit.Key != bankOutfit.Key;
            }

            return OutfitBase.AreDifferent(outfit, bankOutfit);
        }

        return true;
    }

    /// <summary>
    /// Recolors in HSV: optional inversion, hue shift wrapped with % 1, saturation and value
    /// scaling, then alpha handling. Returns the input unchanged when disabled.
    /// </summary>
    internal static Color ShiftHueAndSaturation(Color color, float hueShift, float saturation, float brightness, float minSaturation, bool invert, bool enabled, AlphaCopyMode alphaMode, bool keepAlpha)
    {
        if (enabled == false)
        {
            return color;
        }

        float hue;
        float sat;
        float value;
        if (invert)
        {
            var inverted = new Color(1f - color.r, 1f - color.g, 1f - color.b);
            Color.RGBToHSV(inverted, out hue, out sat, out value);
        }
        else
        {
            Color.RGBToHSV(color, out hue, out sat, out value);
        }

        hue = (hue + hueShift) % 1f;
        float valueScale;
        // Below minSaturation, brightness is pulled toward 1 by how unsaturated the color is.
        // Example: sat 0.1, min 0.25, brightness 1.5 gives lack 0.6 and scale 1.5·0.4 + 0.6 = 1.2.
        // sat is never negative, so a minSaturation of 0 never reaches the division.
        if (sat < minSaturation)
        {
            var lack = (minSaturation - sat) / minSaturation;
            valueScale = (brightness * (1f - lack)) + lack;
        }
        else
        {
            valueScale = brightness;
        }

        sat = Mathf.Clamp01(sat * saturation);
        value = Mathf.Clamp01(value * valueScale);
        var result = Color.HSVToRGB(hue, sat, value);
        // HSVToRGB gives alpha 1, so alpha is copied back when asked. In None mode a partial alpha
        // blends original and shifted: a = 0.75 gives t = 0.5, and a = 0.5 gives t = 0, keeping
        // the original color.
        if (keepAlpha || alphaMode == AlphaCopyMode.Soft)
        {
            result.a = color.a;
        }
        else if (alphaMode == AlphaCopyMode.None && color.a != 1f && color.a != 0f)
        {
            var t = color.a > 0.5f ? 2f * (color.a - 0.5f) : 2f * (0.5f - color.a);
            result = Color.Lerp(color, result, t);
        }

        return result;
    }
}
