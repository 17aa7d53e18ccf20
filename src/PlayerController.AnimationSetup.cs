/*
 * Builds the per-animation data a player rig needs: bone-sampled pose tables, reach ranges,
 * hand-throw vectors, and the animation clips loaded for each shot. ComputeSweetSpots fills the
 * front, back and return pose tables, either from static tables or by playing each animation and
 * reading a bone. It then derives min/max extents and sweet-spot values from those tables, and can
 * log text meant to be pasted into data files. InitAnimHashes runs once to build hash tables and
 * the static AnimLists, which FindPlayerAnimInfo later searches. ApplyAnimations calls
 * InitAnimHashes, then uses the two talent modifiers set by LoadTalent to choose which shot
 * variants to load.
 */
using UnityEngine;
using System;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// Saves the rig state, seeds range fields with defaults, and fills the pose tables from static
    /// data when the service condition holds. If AnimContext is set, it then samples bone points at
    /// fixed animation times, widens the ranges and hand vectors from them, restores the saved
    /// state, and computes ForwardSweetSpot and BackSweetSpot. If AnimContext is null, placeholder
    /// poses are written instead, and the saved state is not reapplied.
    /// </summary>
    internal void ComputeSweetSpots()
    {
        // These values are copied back near the end of the sampling branch, because sampling moves
        // the rig to the origin, zeroes the heading and sets Physics to 1.
        var savedX = PosX;
        var savedY = PosY;
        var savedD = this.PosD;
        var savedHeading = this.Heading;
        var savedSign = +this.Physics;
        SavedLeftSettings.CopyFrom(this.Actor);
        SavedRightSettings.CopyFrom(this.AuxSettings);

        // Seeds for the Min/Max loop further down. That loop can only widen the ranges beyond
        // these values. For example, if every front-pose x lies between -50 and HalfRange,
        // ClimbMinY stays at dda(-50).
        this.HeadingLimit = Fixed.deh(240, this.Scale2);
        // Defaults that are replaced by the d component of back poses 6 and 7 when the sampling
        // branch runs.
        this.Elevation = this.BackWallX = this.ForehandOffset = Fixed.deh(300, this.Scale2);
        this.FarLeft = this.NearLeft = this.ClimbMinY = this.BackMin = Fixed.dda(-50);
        this.FarRight = this.NearRight = this.ClimbMaxY = this.BackMax = Fixed.dda(HalfRange);

        this.AuxSettings.CurrentKind = AnimId.bhx;
        int serviceMode = 0;
        Fixed height = ComputeHeight();
        // Operator precedence makes this (flag bph clear AND Mode2 at its default) OR (online AND
        // Mode2 not High). When it is false, serviceMode stays 0, which later means every
        // animation is sampled and the hand vectors are recomputed.
        if ((Court.Ball & CourtFlags.bph) == 0 && Mode2 == default(Mode3) || (Court.IsOnline && Mode2 != Mode3.High))
        {
            serviceMode = 1;
            // Each of the AnimOffset base animations reads row i of four static tables, each row
            // holding three components.
            for (int i = 0; i < AnimOffset; i++)
            {
                FixedVector hitBase;
                FixedVector hitDir;
                // Slot 8 takes ServiceStart/ServiceEnd instead of the tables when ServiceStart.d
                // passes the def check. serviceMode then becomes -1 for the rest of the method,
                // which skips the bone-sampling loop entirely.
                if (i == 8 && Fixed.def(ServiceStart.d, 0))
                {
                    hitBase = this.ServiceStart;
                    hitDir = this.ServiceEnd;
                    serviceMode = -1;
                }
                else
                {
                    hitBase = new FixedVector(new Fixed(ServiceHitBaseData[i][0]), new Fixed(ServiceHitBaseData[i][1]), new Fixed(ServiceHitBaseData[i][2]));
                    hitDir = new FixedVector(new Fixed(ServiceHitDirData[i][0]), new Fixed(ServiceHitDirData[i][1]), new Fixed(ServiceHitDirData[i][2]));
                }
                // Directions go through crj before they are scaled. Every stored x then goes
                // through Fixed.ddo with Modifiers[FrictionDamp], as with every pose written in
                // this method.
                hitDir.crj();
                // Front pose is the base scaled by height, combined through cqy with the direction
                // scaled by RootOffset.y and PlayerOffset.
                this.FrontPoses[i] = FixedVector.cqy(FixedVector.crd(hitBase, height), FixedVector.crd(FixedVector.crd(hitDir, this.RootOffset.y), this.PlayerOffset));
                this.FrontPoses[i].x = Fixed.ddo(this.FrontPoses[i].x, Modifiers[FrictionDamp]);
                FixedVector returnBase = new FixedVector(new Fixed(ServiceReturnBaseData[i][0]), new Fixed(ServiceReturnBaseData[i][1]), new Fixed(ServiceReturnBaseData[i][2]));
                FixedVector returnDir = new FixedVector(new Fixed(ServiceReturnDirData[i][0]), new Fixed(ServiceReturnDirData[i][1]), new Fixed(ServiceReturnDirData[i][2]));
                returnDir.crj();
                // Return poses use only the base scaled by height, with no direction term.
                this.ReturnPoses[i] = FixedVector.crd(returnBase, height);
                this.ReturnPoses[i].x = Fixed.ddo(this.ReturnPoses[i].x, Modifiers[FrictionDamp]);
                AnimId anim = (AnimId)i;
                // Only animations reported by IsDownAnim pass a -20 shift to GetRootOffset, and
                // only for the back pose.
                int shift = (IsDownAnim(anim) ? -20 : 0);
                this.BackPoses[i] = FixedVector.cqy(FixedVector.crd(returnBase, height),
                        FixedVector.crd(FixedVector.crd(returnDir, this.GetRootOffset(anim, shift).y), this.PlayerOffset));
                this.BackPoses[i].x = Fixed.ddo(this.BackPoses[i].x, Modifiers[FrictionDamp]);
            }
        }
        // Without an animation context no bones can be sampled. Every slot gets a front pose of
        // (125, HalfRange, 20) and a back pose equal to it except x = BaseSpeed. The range fields
        // keep their seeded defaults.
        if (this.AnimContext == null)
        {
            for (int j = 0; j < AnimOffset; j++)
            {
                this.FrontPoses[j].x = Fixed.dda(125);
                this.FrontPoses[j].y = Fixed.dda(HalfRange);
                this.FrontPoses[j].d = Fixed.dda(20);
                this.BackPoses[j] = this.FrontPoses[j];
                this.BackPoses[j].x = Fixed.dda(BaseSpeed);
            }
        }
        else
        {
            Fixed zero;
            // Puts the rig at the origin with zero heading, Physics 1, and a 180-degree yaw on the
            // transform, so every sampled point comes from the same neutral placement.
            this.PosD = (zero = (this.Heading = Fixed.dda(0)));
            this.PosX = (this.PosY = zero);
            this.CurrentYaw = (this.CurrentRoll = 0f);
            this.Physics.Set(1);
            this.Transform.localPosition = Vector3.zero;
            this.Transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            Vector3[] hitBases = null;
            Vector3[] hitDirs = null;
            Vector3[] maxBases = null;
            Vector3[] maxDirs = null;
            FixedVector origin = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(0));
            FixedVector up = new FixedVector(Fixed.dda(0), Fixed.dda(1), Fixed.dda(0));
            ComputeBaseVectors(out Fixed baseX, out Fixed baseScale);
            // These arrays exist only in Ultra mode. Every write to them and the final dump are
            // guarded by the same check.
            if (Mode2 == Mode3.Ultra)
            {
                hitBases = new Vector3[AnimOffset];
                hitDirs = new Vector3[AnimOffset];
                maxBases = new Vector3[AnimOffset];
                maxDirs = new Vector3[AnimOffset];
            }
            // With serviceMode 1 only slot 8 is sampled. j jumps to 8, the slot is measured and
            // logged, and the break ends the loop. With serviceMode 0 all slots from 0 up to
            // AnimOffset are sampled in turn.
            if (serviceMode >= 0)
            {
                BoneEntry throwBone = this.SelectThrowAction();
                int j = 0;
                while (j < AnimOffset)
                {
                    if (serviceMode != 0)
                    {
                        j = 8;
                    }
                    // Plays slot j at the time in Infos[0], then refreshes with a zero-time Update
                    // and UpdateFrame so the bone matches that time before it is read.
                    this.Animator.PlayFixed((AnimId)j, this.Animations[j].Infos[0].dde(), 0);
                    this.Animator.Update(0f);
                    this.UpdateFrame(false);
                    // Court points are scaled by baseScale only when the bph flag is set;
                    // otherwise the factor is dda(1).
                    Fixed courtScale = ((Court.Ball & CourtFlags.bph) != 0) ? baseScale : Fixed.dda(1);
                    this.ToCourtPointGl(throwBone, FixedVector.crd(this.RootOffset, courtScale), out this.FrontPoses[j]);
                    if (Mode2 == Mode3.Ultra)
                    {
                        // Ultra mode records where the bone's origin lands and the unit direction
                        // from that point toward where the bone's up point lands.
                        this.ToCourtPoint(throwBone, origin, out hitBases[j]);
                        this.ToCourtPoint(throwBone, up, out hitDirs[j]);
                        hitDirs[j] -= hitBases[j];
                        hitDirs[j].Normalize();
                        if (Mathf.Abs(hitBases[j].y) > 60f)
                        {
                            Debug.LogWarningFormat("SweetSpot {0}-{1}: is too much in front or in back ({2,6:f1})\n",
                                j,
                                (AnimId)j, this.FrontPoses[j].y.dde());
                        }
                    }
                    // The second time, Infos[1], is played only when ddr holds for the two times.
                    // Otherwise the back pose is read from the pose still applied at Infos[0].
                    if (Fixed.ddr(this.Animations[j].Infos[1], this.Animations[j].Infos[0]))
                    {
                        this.Animator.PlayFixed((AnimId)j, this.Animations[j].Infos[1].dde(), 0);
                        this.Animator.Update(0f);
                        this.UpdateFrame(false);
                    }
                    // Back pose uses the root offset without a shift, combined with PlayerOffset
                    // and the court scale.
                    this.ToCourtPointGl(throwBone, FixedVector.crd(FixedVector.crd(this.GetRootOffset((AnimId)j, 0), this.PlayerOffset), courtScale), out this.BackPoses[j]);
                    if (Mode2 == Mode3.Ultra)
                    {
                        this.ToCourtPoint(throwBone, origin, out maxBases[j]);
                        this.ToCourtPoint(throwBone, up, out maxDirs[j]);
                        maxDirs[j] -= maxBases[j];
                        maxDirs[j].Normalize();
                    }
                    // For serviceMode 1, the bone position divided by height and the normalized
                    // direction are logged, each with x scaled by FrictionDamp. The output is
                    // formatted for copying into a Service file named after
                    // Bank.AnimationNames[0]. The break ends the sampling after this one slot.
                    if (serviceMode != 0)
                    {
                        this.ToCourtPoint(throwBone, origin, out Vector3 spot);
                        this.ToCourtPoint(throwBone, up, out Vector3 spotDir);
                        spotDir -= spot;
                        spot /= height.dde();
                        spotDir.Normalize();
                        Debug.LogFormat("===> Service Sweet Spot : copy the line(s) below to 'Service/{0}.txt' <==\n",
                            this.Bank.AnimationNames[0]);
                        Debug.LogFormat("SweetSpot: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n",
                            spot.x * this.Modifiers[FrictionDamp].dde(), spot.y, spot.z,
                            spotDir.x * this.Modifiers[FrictionDamp].dde(), spotDir.y, spotDir.z);
                        break;
                    }
                    else
                    {
                        ++j;
                    }
                }
            }
            // Widens the extents over all slots. ClimbMinY/ClimbMaxY come from front-pose x, and
            // BackMin/BackMax from back-pose x. Slots 9 and ShortRange feed the Near range; the
            // slots chosen by Modifiers[32] and 3 + Modifiers[31] feed the Far range.
            for (int l = 0; l < AnimOffset; l++)
            {
                this.ClimbMinY = FixedMath.Min(this.ClimbMinY, this.FrontPoses[l].x);
                this.ClimbMaxY = FixedMath.Max(this.ClimbMaxY, this.FrontPoses[l].x);
                this.BackMin = FixedMath.Min(this.BackMin, this.BackPoses[l].x);
                this.BackMax = FixedMath.Max(this.BackMax, this.BackPoses[l].x);
                if (l == 9 || l == ShortRange)
                {
                    this.NearLeft = FixedMath.Min(this.NearLeft, this.FrontPoses[l].x);
                    this.NearRight = FixedMath.Max(this.NearRight, this.FrontPoses[l].x);
                }
                else if (l == Fixed.ddb(Modifiers[32]) || l == 3 +
                        Fixed.ddb(this.Modifiers[31]))
                {
                    this.FarLeft = FixedMath.Min(this.FarLeft, this.FrontPoses[l].x);
                    this.FarRight = FixedMath.Max(this.FarRight, this.FrontPoses[l].x);
                }
                if (l == 6)
                {
                    this.Elevation = (this.BackWallX = this.BackPoses[l].d);
                }
                if (l == 7)
                {
                    this.ForehandOffset = this.BackPoses[l].d;
                }
            }
            // The back extents are then combined with AnimOffset through ddl and ddk.
            this.BackMin = Fixed.ddl(this.BackMin, AnimOffset);
            this.BackMax = Fixed.ddk(this.BackMax, AnimOffset);
            // The hand section runs when either stored start fails the dee check, or when
            // serviceMode is 0. Inside it, each vector pair is rewritten only when its own start.d
            // fails the def check.
            if (Fixed.dee(this.HandThrowStart.d, 0) || Fixed.dee(this.HandBounceStart.d, 0) ||
                serviceMode == 0)
            {
                // unitAxis is 1 on HandAxisIndex, and handOffset has that component zeroed. For
                // example, with index 1, unitAxis is (0, 1, 0) and handOffset is (hx, 0, hz).
                FixedVector unitAxis = new FixedVector();
                FixedVector handOffset = this.HandOffset;
                unitAxis[this.HandAxisIndex] = Fixed.dda(1);
                handOffset[this.HandAxisIndex] = Fixed.dda(0);
                BoneEntry swapBone = this.SelectSwapAction();
                // The precompute requires a player with a hand unless the bph flag is set.
                CAssert.Check(!this.HasNoHand() || (Court.Ball & CourtFlags.bph) != 0,
                    "Should pre-compute with a right-handed player!");
                for (int m = 0; m < 2; m++)
                {
                    // Pass 0 samples animation 8 at time Infos[2]; pass 1 samples animation 51 at
                    // time Infos[3]. Each time is adjusted by ddi using FrameTimeMs combined with
                    // dey(75).
                    AnimId serviceAnim = (AnimId)(m != 0 ? 51 : 8);
                    Fixed time = Fixed.ddi(
                            this.Animations[(int)serviceAnim].Infos[(m != 0) ? 3 : 2],
                            Fixed.ddo(CGameTe.FrameTimeMs, FixedFactory.dey(75)));
                    this.Animator.PlayFixed(serviceAnim, time.dde(), 0);
                    this.Animator.Update(0f);
                    FixedVector handOrigin;
                    if (m == 0)
                    {
                        if (!Fixed.def(this.HandThrowStart.d, 0))
                        {
                            // End is the mapped unit-axis point minus the mapped origin, passed
                            // through crj with x scaled by FrictionDamp. Start is the mapped hand
                            // offset scaled by height, passed through cre with height.
                            this.ToCourtPointGl(swapBone, origin, out handOrigin);
                            this.ToCourtPointGl(swapBone, unitAxis, out this.HandThrowEnd);
                            this.ToCourtPointGl(swapBone, FixedVector.crd(handOffset, height), out this.HandThrowStart);
                            this.HandThrowEnd = FixedVector.cqz(this.HandThrowEnd, handOrigin);
                            this.HandThrowEnd.crj(); this.HandThrowEnd.x = Fixed.ddo(this.HandThrowEnd.x, Modifiers[FrictionDamp]);
                            this.HandThrowStart = FixedVector.cre(this.HandThrowStart, height); this.HandThrowStart.x = Fixed.ddo(this.HandThrowStart.x, Modifiers[FrictionDamp]);
                            // The copy-to-file header is printed only when serviceMode is 0, but
                            // the HandThrow data line is printed every time the vector is
                            // recomputed.
                            if (serviceMode == 0)
                            {
                                Debug.LogFormat(
                                    "===> Service HandThrow : copy the line below to 'Service/{0}.txt' <==\n",
                                    this.Bank.AnimationNames[0]);
                            }
                            Debug.LogFormat("HandThrow: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n",
                                this.HandThrowStart.x.dde(),
                                this.HandThrowStart.y.dde(),
                                this.HandThrowStart.d.dde(), this.HandThrowEnd.x.dde(), this.HandThrowEnd.y.dde(), this.HandThrowEnd.d.dde());
                        }
                    }
                    else if (!Fixed.def(this.HandBounceStart.d, 0))
                    {
                        this.ToCourtPointGl(swapBone, origin, out handOrigin);
                        this.ToCourtPointGl(swapBone, unitAxis, out this.HandBounceEnd);
                        this.ToCourtPointGl(swapBone, FixedVector.crd(handOffset, height), out this.HandBounceStart);
                        this.HandBounceEnd = FixedVector.cqz(this.HandBounceEnd, handOrigin);
                        this.HandBounceEnd.crj(); this.HandBounceEnd.x = Fixed.ddo(this.HandBounceEnd.x, Modifiers[FrictionDamp]);
                        this.HandBounceStart = FixedVector.cre(this.HandBounceStart, height); this.HandBounceStart.x = Fixed.ddo(this.HandBounceStart.x, Modifiers[FrictionDamp]);
                        Debug.LogFormat("===> Service HandBounce : copy the line below to 'ServiceWaiting/{0}.txt' <==\n",
                            this.Bank.AnimationNames[0]);
                        Debug.LogFormat("HandBounce: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n",
                            this.HandBounceStart.x.dde(),
                            this.HandBounceStart.y.dde(),
                            this.HandBounceStart.d.dde(), this.HandBounceEnd.x.dde(), this.HandBounceEnd.y.dde(), this.HandBounceEnd.d.dde());
                    }
                }
            }
            // Local copies receive the FrictionDamp adjustment so that the stored HandThrowEnd and
            // HandBounceEnd themselves are left unchanged here.
            FixedVector throwEnd = this.HandThrowEnd;
            FixedVector bounceEnd = this.HandBounceEnd;
            // MarkerPose is the hand-throw start scaled by height, combined with the throw end
            // scaled by height and by the hand offset along HandAxisIndex.
            throwEnd.x = Fixed.ddo(throwEnd.x, Modifiers[FrictionDamp]); bounceEnd.x = Fixed.ddo(bounceEnd.x, Modifiers[FrictionDamp]); this.MarkerPose = FixedVector.crd(this.HandThrowStart, height);
            this.MarkerPose.x = Fixed.ddo(this.MarkerPose.x, Modifiers[FrictionDamp]);
            this.MarkerPose = FixedVector.cqy(this.MarkerPose, FixedVector.crd(FixedVector.crd(throwEnd, height), this.HandOffset[this.HandAxisIndex]));
            // Only MarkerPose has its d combined with 5 through ddk; AnchorPose is built the same
            // way from the bounce vectors but without this step.
            this.MarkerPose.d = Fixed.ddk(this.MarkerPose.d, 5);
            this.AnchorPose = FixedVector.crd(this.HandBounceStart, height); this.AnchorPose.x = Fixed.ddo(this.AnchorPose.x, Modifiers[FrictionDamp]);
            this.AnchorPose = FixedVector.cqy(this.AnchorPose,
                FixedVector.crd(FixedVector.crd(bounceEnd, height), this.HandOffset[this.HandAxisIndex]));
            // Restores the state saved at entry and re-runs UpdateViewAngle so the view matches
            // the restored heading.
            this.PosX = savedX;
            this.PosY = savedY;
            this.PosD = savedD;
            this.Heading = savedHeading;
            this.Physics.Set(savedSign);
            this.Actor.CopyFrom(SavedLeftSettings);
            this.AuxSettings.CopyFrom(SavedRightSettings);
            this.UpdateViewAngle(-1, false);
            // Ultra mode dumps four blocks (hit base, hit dir, max base, max dir), each with
            // AnimOffset rows formatted as C# string-array initializers. Each new block header
            // closes the previous block with "},", and the last block is closed with "};".
            if (Mode2 == Mode3.Ultra)
            {
                // Bases are divided by ArmLength through this factor; the direction blocks are
                // already unit length and are not scaled.
                float scale = 1f / ArmLength;
                string text = string.Format("m_Scaling = {0:0.##} ; ScaleToDefaultHeight = {1:0.##}\n", this.Scale, scale);
                for (int section = 0; section < 4; section++)
                {
                    switch (section)
                    {
                        case 0:
                            text += "m_RacketHitBase =\n{\n";
                            break;
                        case 1:
                            text += "},\nm_RacketHitDir =\n{\n";
                            break;
                        case 2:
                            text += "},\nm_RacketMaxBase =\n{\n";
                            break;
                        case 3:
                            text += "},\nm_RacketMaxDir =\n{\n";
                            break;
                    }
                    for (int row = 0; row < AnimOffset; row++)
                    {
                        string line = string.Empty;
                        string label = null;
                        switch (section)
                        {
                            case 0:
                                // Scaling in place is harmless, because these arrays are read only
                                // by this dump.
                                hitBases[row] *= scale;
                                line = string.Format("\tnew string[] {{ \"{0:0.##}\", \"{1:0.##}\", \"{2:0.##}\" }},", hitBases[row].x, hitBases[row].y,
                                    hitBases[row].z);
                                break;
                            case 1:
                                line = string.Format("\tnew string[] {{ \"{0:0.##}\", \"{1:0.##}\", \"{2:0.##}\" }},", hitDirs[row].x, hitDirs[row].y,
                                    hitDirs[row].z);
                                break;
                            case 2:
                                maxBases[row] *= scale;
                                line = string.Format("\tnew string[] {{ \"{0:0.##}\", \"{1:0.##}\", \"{2:0.##}\" }},", maxBases[row].x, maxBases[row].y,
                                    maxBases[row].z);
                                break;
                            case 3:
                                line = string.Format("\tnew string[] {{ \"{0:0.##}\", \"{1:0.##}\", \"{2:0.##}\" }},", maxDirs[row].x, maxDirs[row].y,
                                    maxDirs[row].z);
                                break;
                        }
                        switch ((AnimId)row)
                        {
                            case AnimId.bjy:
                                label = "// FH";
                                break;
                            case AnimId.bjz:
                                label = "// BH";
                                break;
                            case AnimId.bkd:
                                label = "// Smashes, Service, Volley";
                                break;
                            case AnimId.blf:
                                label = "// Slide-FH";
                                break;
                            case AnimId.bli:
                                label = "// Slide-BH";
                                break;
                            case AnimId.bll:
                                label = "// Stretch-FH";
                                break;
                            case AnimId.blo:
                                label = "// Stretch-BH";
                                break;
                            case AnimId.blr:
                                label = "// Stretch-Volley-FH";
                                break;
                        }
                        if (label != null)
                        {
                            // Labelled rows get a blank line before them, except row 0, and a
                            // trailing tab-tab comment naming the shot group.
                            text = text + ((row > 0) ? "\n" : string.Empty) + line;
                            text = text + "\t\t" + label;
                        }
                        else
                        {
                            text += line;
                        }
                        text += "\n";
                    }
                }
                text += "};";
                // Line endings are converted to CRLF only at the very end, after the whole text is
                // built.
                Debug.Log(text.Replace("\n", "\r\n"));
            }
            // Uses the same two slot indices that fed the Far range. Each back-pose x goes through
            // dbi, the two are combined by ddj, and the result is adjusted by dey(HalfRange)
            // combined with FrictionDamp.
            this.ForwardSweetSpot = Fixed.ddj(FixedMath.dbi(this.BackPoses[Fixed.ddb(this.Modifiers[32])].x), FixedMath.dbi(this.BackPoses[3 + Fixed.ddb(this.Modifiers[31])].x)); this.ForwardSweetSpot = Fixed.ddo(this.ForwardSweetSpot,
                        Fixed.ddo(FixedFactory.dey(HalfRange), this.Modifiers[FrictionDamp]));
            // Uses slots 9 and ShortRange, the same slots that fed the Near range.
            this.BackSweetSpot = Fixed.ddj(FixedMath.dbi(this.BackPoses[9].x), FixedMath.dbi(this.BackPoses[ShortRange].x)); this.BackSweetSpot = Fixed.ddo(this.BackSweetSpot,
                        Fixed.ddo(FixedFactory.dey(HalfRange), this.Modifiers[FrictionDamp]));
        }
    }

    /// <summary>
    /// Takes the front pose, multiplies x and y by Physics (d is left as is), and combines the
    /// result with Anchor2 through cqy.
    /// </summary>
    internal FixedVector GetPlayerPose(AnimId a)
    {
        FixedVector pose = this.GetFrontPose(a);
        pose.x = pose.x * this.Physics;
        pose.y = pose.y * this.Physics;
        pose = FixedVector.cqy(pose, this.Anchor2);
        return pose;
    }

    /// <summary>
    /// Ids outside 0..49 give None. Other ids read ShotTypes at a modulo AnimOffset, so an extra id
    /// AnimOffset + k below 50 shares entry k with its base.
    /// </summary>
    internal static AnimEventKind GetShotType(AnimId a)
    {
        if ((int)a < 0 || (int)a >= 50)
        {
            return AnimEventKind.None;
        }
        return ShotTypes[(int)a % AnimOffset];
    }

    /// <summary>
    /// Ids past the end of the table count as missing. Otherwise the result is the negation of the
    /// table entry.
    /// </summary>
    internal static bool IsAnimMissing(AnimId a)
    {
        return (int)a >= IsAnimUnused.Length || !IsAnimUnused[(int)a];
    }

    /// <summary>
    /// Same bounds and modulo folding as GetShotType; ids outside 0..49 are never allowed.
    /// </summary>
    internal static bool IsShotAllowed(AnimId a)
    {
        if ((int)a < 0 || (int)a >= 50)
        {
            return false;
        }
        return IsShotEnabled[(int)a % AnimOffset];
    }

    /// <summary>
    /// Extra ids occupy the half-open range from AnimOffset up to HalfRange.
    /// </summary>
    internal static bool IsExtraAnim(AnimId a)
    {
        return (int)a >= AnimOffset && (int)a < HalfRange;
    }

    /// <summary>
    /// Folds an extra id back onto its base by subtracting AnimOffset; other ids pass through
    /// unchanged.
    /// </summary>
    internal static AnimId GetBaseAnim(AnimId a)
    {
        if (!PlayerController.IsExtraAnim(a))
        {
            return a;
        }
        return (AnimId)((int)a - AnimOffset);
    }

    /// <summary>
    /// Searches every list loaded for the base animation and returns the first entry whose name
    /// matches b, ignoring case. The entry's name is m_Name if set, otherwise the strike clip's
    /// name. On a match, c gets the acceleration name (null when empty) and e gets the list's
    /// bundle. On a miss, the search retries once with fallback name f. This relies on AnimLists
    /// having been filled by InitAnimHashes.
    /// </summary>
    internal static CAnimList.CAnimInfo FindPlayerAnimInfo(AnimId a, string b, out string c, string d, out AssetBundle e, string f = null, bool g = false)
    {
        foreach (CAnimList list in AnimLists[(int)PlayerController.GetBaseAnim(a)])
        {
            for (int i = 0; i < list.m_List.Length; i++)
            {
                CAnimList.CAnimInfo info = list.m_List[i];
                string name;
                if (info.m_Name.Length > 0)
                {
                    name = info.m_Name;
                }
                else
                {
                    name = info.m_Strike.name;
                }
                if (name.Equals(b, StringComparison.InvariantCultureIgnoreCase))
                {
                    c = (string.IsNullOrEmpty(info.m_Acceleration) ? null : info.m_Acceleration);
                    e = list.m_AssetBundle;
                    return info;
                }
            }
        }
        // g suppresses only this warning; the fallback retry below still runs.
        if (!g)
        {
            Debug.LogWarningFormat("Can't find Player Anim {0} '{1}' (from '{2}')\n", a, b, (d != null) ? d : "<CAnimList>");
        }
        // The retry passes a null fallback and g false, so it runs at most once and warns if it
        // also misses. The f != b check avoids repeating an identical search.
        if (f != null && f != b)
        {
            return PlayerController.FindPlayerAnimInfo(a, f, out c, d, out e, null, false);
        }
        c = null;
        e = null;
        return null;
    }

    /// <summary>
    /// Writes the placeholder name into the first 69 animation slots; ApplyAnimations compares this
    /// name against the chosen bank name.
    /// </summary>
    internal void ResetAnimNames()
    {
        for (int i = 0; i < 69; i++)
        {
            this.Animations[i].AnimName = "<None>";
        }
    }

    /// <summary>
    /// After reading talents, entries 31 and 32 are cached as Fixed modifiers. They choose between
    /// Level1/Level2 and Level4/Level5 clips in ApplyAnimations, and pick the Far-range slots in
    /// ComputeSweetSpots.
    /// </summary>
    internal void LoadTalent(string a)
    {
        this.Bank.ReadTalents(a);
        this.Modifiers[31] = (Fixed.dcu(this.Bank.Talent[31]));
        this.Modifiers[32] = (Fixed.dcu(this.Bank.Talent[32]));
    }

    /// <summary>
    /// Does all its work only on the first call, while AnimHashes is null, and asserts that there
    /// are 82 names. It hashes each name plain, with "Base." and "Legs." prefixes, and with a
    /// "Speed" prefix, plus two parameter hashes. It then loads animation-list prefabs for each
    /// base id below 69 reported missing by IsAnimMissing.
    /// </summary>
    internal static void InitAnimHashes()
    {
        if (AnimHashes == null)
        {
            AnimHashes = new int[AnimNames.Length];
            BaseLegHashes = ArrayUtil.cjx<int>(2, AnimNames.Length, true);
            CAssert.Check(AnimNames.Length == 82, "");
            for (int i = 0; i < AnimNames.Length; i++)
            {
                AnimHashes[i] = UnityEngine.Animator.StringToHash(AnimNames[i]);
                BaseLegHashes[0][i] = UnityEngine.Animator.StringToHash("Base." + AnimNames[i]);
                BaseLegHashes[1][i] = UnityEngine.Animator.StringToHash("Legs." + AnimNames[i]);
            }
            SpeedHashes = new int[AnimNames.Length];
            for (int j = 0; j < SpeedHashes.Length; j++)
            {
                SpeedHashes[j] = UnityEngine.Animator.StringToHash("Speed" + AnimNames[j]);
            }
            SpeedParamHash = UnityEngine.Animator.StringToHash("Speed");
            HeightParamHash = UnityEngine.Animator.StringToHash("Height");
            for (AnimId anim = AnimId.bjy; (int)anim < 69; anim = (AnimId)((int)anim + 1))
            {
                if (!PlayerController.IsExtraAnim(anim) && PlayerController.IsAnimMissing(anim))
                {
                    int index = (int)anim;
                    string listPath = "Animation/" + AnimNames[index] + "/!List";
                    string animName = AnimNames[index];
                    string assetPath = "Assets/" + listPath + ".prefab";
                    // Pass 0 only counts usable lists so that AnimLists[index] can be sized. Pass
                    // 1 stores them and patches their entries, and the assertion checks both
                    // passes found the same number. For example, if three bundles are searched and
                    // two hold a CAnimList, pass 0 allocates length 2 and pass 1 fills slots 0 and
                    // 1.
                    for (int pass = 0; pass < 2; pass++)
                    {
                        int count = 0;
                        // Bundles are walked node by node through ggq. With no node, bundleCount
                        // is 1, a single Resources.Load is made, and the loop breaks.
                        AssetNode node = FileUtil.ixg != null ? FileUtil.ixg.ggr as AssetNode : null;
                        for (; ; )
                        {
                            int bundleCount = (node != null) ? ((node.Bundles[0] != null) ? node.Bundles[0].Length : 0) : 1;
                            for (int l = 0; l < bundleCount; l++)
                            {
                                string prefabPath = null;
                                AssetNode.AssetBundleRef bundle = null;
                                GameObject prefab;
                                if (node != null)
                                {
                                    bundle = node.Bundles[0][l];
                                    // Each bundle is tried at three paths in order: the
                                    // bundle-named folder, the plain asset path, then the
                                    // MyAnimMod folder.
                                    prefabPath = string.Concat(new string[]
                                    {
                                            "Assets/Animation/",
                                            FileUtil.eiu(bundle.lu),
                                            "/",
                                            AnimNames[index],
                                            "/!List.prefab"
                                    });
                                    prefab = (bundle.Bundle.LoadAsset(prefabPath, typeof(GameObject)) as GameObject);
                                    if (prefab == null)
                                    {
                                        prefabPath = assetPath;
                                        prefab = (bundle.Bundle.LoadAsset(assetPath, typeof(GameObject)) as GameObject);
                                        if (prefab == null)
                                        {
                                            prefabPath = "Assets/Animation/MyAnimMod/" + AnimNames[index] + "/!List.prefab";
                                            prefab = (bundle.Bundle.LoadAsset(prefabPath, typeof(GameObject)) as GameObject);
                                        }
                                    }
                                }
                                else
                                {
                                    prefab = (Resources.Load(listPath, typeof(GameObject)) as GameObject);
                                }
                                if (prefab != null)
                                {
                                    CAnimList list = prefab.GetComponent<CAnimList>();
                                    if (list != null && list.m_List != null)
                                    {
                                        if (pass != 0)
                                        {
                                            PlayerController.AnimLists[index][count] = list;
                                            if (node != null)
                                            {
                                                // Lists from bundles remember their bundle, which
                                                // FindPlayerAnimInfo hands back to its caller.
                                                list.m_AssetBundle = bundle.Bundle;
                                            }
                                            for (int m = 0; m < list.m_List.Length; m++)
                                            {
                                                CAnimList.CAnimInfo info = list.m_List[m];
                                                CAssert.Check(info.m_Strike != null, "Missing Animation in CAnimList");
                                                if (node == null && info.m_Strike != null && !ConfigStore.ecd(info.m_Strike.name, AnimNames[index], 0))
                                                {
                                                    Debug.LogWarningFormat("Wrong Animation '{0}' in CAnimList '{1}'\n", info.m_Strike.name, AnimNames[index]);
                                                }
                                                // An empty entry name is filled from the strike clip
                                                // name. When ConfigStore.eci holds for that name and
                                                // the animation name, the first animName.Length
                                                // characters are cut off.
                                                if (info.m_Name.Length == 0)
                                                {
                                                    info.m_Name = (ConfigStore.eci(info.m_Strike.name, animName, 0) ? info.m_Strike.name.Substring(animName.Length) : info.m_Strike.name);
                                                }
                                            }
                                        }
                                        count++;
                                    }
                                    else
                                    {
                                        if (pass != 0)
                                        {
                                            // The warning is limited to pass 1 so it is printed
                                            // once per prefab rather than once per pass.
                                            Debug.LogWarningFormat("Warning: prefab '{0}' for anim {1} was found in Asset Bundle {2}, but there was no CAnimList component on it\n", prefabPath, anim, (bundle != null) ? bundle.lu : "<MainGame>");
                                        }
                                    }
                                }
                                else
                                {
                                    if (node == null)
                                    {
                                        Debug.LogWarningFormat("Can't find AnimList '{0}'\n", listPath);
                                    }
                                }
                            }
                            if (node == null)
                            {
                                break;
                            }
                            node = ((ListNode)node).ggq as AssetNode;
                        }
                        if (pass == 0)
                        {
                            PlayerController.AnimLists[index] = new CAnimList[count];
                        }
                        else
                        {
                            CAssert.Check(count == PlayerController.AnimLists[index].Length, "");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first call (while Animations[0] has a zero clip length) assigns clip timings from the
    /// controller's clips. Scanning j downward means the highest-index name that matches a clip
    /// wins. Each loadable base animation then gets a bank name, and is reloaded when that name
    /// changes, when a is true, or when ReloadRequested has toggled since the last call.
    /// </summary>
    internal void ApplyAnimations(bool a = false)
    {
        PlayerController.InitAnimHashes();
        if (this.Animations[0].ClipLength == 0f)
        {
            AnimationClip[] animationClips = this.Animator.AnimatorComponent.runtimeAnimatorController.animationClips;
            for (int i = 0; i < animationClips.Length; i++)
            {
                for (int j = 68; j >= 0; j--)
                {
                    AnimationClip animationClip = animationClips[i];
                    if (PlayerController.AnimNames[j] != null && ConfigStore.ecd(animationClip.name, PlayerController.AnimNames[j], 0))
                    {
                        this.Animations[j].SetClipTiming(animationClip, AnimId.bhx);
                        break;
                    }
                }
            }
        }
        for (int k = 0; k < 69; k++)
        {
            AnimId anim = (AnimId)k;
            if (PlayerController.AnimNames[k] != null && !PlayerController.IsExtraAnim(anim) && PlayerController.IsAnimMissing(anim))
            {
                CAnim3D animation = this.Animations[k];
                AnimEventKind shotType = PlayerController.GetShotType(anim);
                // Level1 loads only when ddc(Modifiers[32]) is false, and Level2 only when it is
                // true; Level4 and Level5 follow Modifiers[31] the same way. Other shot types
                // always load, and Ultra mode loads every type.
                if ((shotType != AnimEventKind.Level1 || !Fixed.ddc(this.Modifiers[32])) && ((shotType != AnimEventKind.Level2 || (Fixed.ddc(this.Modifiers[32]))) && ((shotType != AnimEventKind.Level4 || !Fixed.ddc(this.Modifiers[31])) && (shotType != AnimEventKind.Level5 || (Fixed.ddc(this.Modifiers[31]))))) || Mode2 == Mode3.Ultra)
                {
                    // Bank selection: Ultra mode always uses "01". A cache value of 255 uses the
                    // shot's default bank. Otherwise the bank's name is used, with an empty value
                    // or "255" falling back to the default (and to "01" if the default is empty
                    // too), and "0" becoming "01".
                    int bankIndex = (int)AnimEntries[k].Cache;
                    bool useDefault = false;
                    string bankName;
                    if (Mode2 == Mode3.Ultra)
                    {
                        bankName = "01";
                    }
                    else if (bankIndex == 255)
                    {
                        bankName = this.GetBankNameForShot(shotType);
                        useDefault = true;
                    }
                    else
                    {
                        bankName = this.Bank.AnimationNames[bankIndex];
                        if (bankName == CPlayerBnk.EmptyValue || bankName == "255")
                        {
                            bankName = this.GetBankNameForShot(shotType);
                            useDefault = true;
                            if (bankName == CPlayerBnk.EmptyValue)
                            {
                                bankName = "01";
                            }
                        }
                        else if (bankName == "0")
                        {
                            bankName = "01";
                        }
                    }
                    // Pads a single digit to two characters, so "7" becomes "07" and "12" is left
                    // unchanged.
                    if (bankName.Length == 1 && bankName[0] >= '0' && bankName[0] <= '9')
                    {
                        bankName = "0" + bankName;
                    }
                    if (!(bankName == animation.AnimName) || a || this.LastReloadRequested != this.ReloadRequested)
                    {
                        string folder = string.Format("Animation/{0}/", PlayerController.AnimNames[k]);
                        animation.ResetSpeed();
                        string loadedName = animation.Load(folder, bankName, anim, this, "01", useDefault);
                        this.AnimDirty[k] = true;
                        // Only ids from HalfRange up to 58 loop; every other reloaded clip plays
                        // once.
                        this.SetClipWrapMode(anim, (int)anim >= PlayerController.HalfRange && (int)anim < 59);
                        if (anim == AnimId.bmt)
                        {
                            // Animation bmt has its speed adjusted by a factor derived from
                            // CourtSlot.
                            animation.Speed = Fixed.ddo(animation.Speed, Fixed.dem(1, Fixed.deh(this.CourtSlot, FixedFactory.hio)));
                        }
                        // Each base id below AnimOffset also loads its counterpart at k +
                        // AnimOffset, using the loaded name with the AnimNames[k] part removed and
                        // no default fallback. The counterpart's speed is always reset, but it is
                        // reloaded only when a name came back and ReloadRequested is false.
                        if ((int)anim < PlayerController.AnimOffset)
                        {
                            CAnim3D mirrored = this.Animations[k + PlayerController.AnimOffset];
                            mirrored.ResetSpeed();
                            if (loadedName != null && !this.ReloadRequested)
                            {
                                if (ConfigStore.eci(loadedName, PlayerController.AnimNames[k], 0))
                                {
                                    loadedName = loadedName.Substring(PlayerController.AnimNames[k].Length);
                                }
                                mirrored.Load(folder, loadedName, (AnimId)(PlayerController.AnimOffset + k), this, null, false);
                                this.SetClipWrapMode(mirrored.Kind, false);
                            }
                        }
                    }
                }
            }
        }
        // Recording the flag here makes the toggle check above fire only on the first call after
        // ReloadRequested changes.
        this.LastReloadRequested = this.ReloadRequested;
    }

    /// <summary>
    /// Level1 and Level2 share bank slot 1, Level4 and Level5 share slot 2, Level3 uses slot 4,
    /// Level6 uses slot 3, and any other kind falls back to slot 1.
    /// </summary>
    internal string GetBankNameForShot(AnimEventKind a)
    {
        switch (a)
        {
            case AnimEventKind.Level1:
                return this.Bank.AnimationNames[1];
            case AnimEventKind.Level2:
                return this.Bank.AnimationNames[1];
            case AnimEventKind.Level3:
                return this.Bank.AnimationNames[4];
            case AnimEventKind.Level4:
                return this.Bank.AnimationNames[2];
            case AnimEventKind.Level5:
                return this.Bank.AnimationNames[2];
            case AnimEventKind.Level6:
                return this.Bank.AnimationNames[3];
            default:
                return this.Bank.AnimationNames[1];
        }
    }

    /// <summary>
    /// Sets the wrap mode on the clip named after the animation plus "01" in both override
    /// controllers, skipping a controller whose clip is missing. The Looping flag is set even when
    /// neither controller has the clip.
    /// </summary>
    internal void SetClipWrapMode(AnimId a, bool b)
    {
        for (int i = 0; i < 2; i++)
        {
            AnimatorOverrideController controller = (i == 0) ? this.OverrideController : this.SkinLayer.overrideController;
            AnimationClip animationClip = controller[PlayerController.AnimNames[(int)a] + "01"];
            if (animationClip != null)
            {
                animationClip.wrapMode = (b ? WrapMode.Loop : WrapMode.Once);
            }
        }
        this.Animations[(int)a].Looping = b;
    }

    /// <summary>
    /// At quality 0 a simple shadow object is created on first use, scaled by Scale2 and shown; at
    /// higher quality any existing one is hidden. When a is true, shadow casting on the instance is
    /// switched on only for quality 1 and above.
    /// </summary>
    internal void UpdateShadow(bool a = true)
    {
        if (CGameTe.ShadowQuality == 0)
        {
            if (this.ShadowObject == null)
            {
                this.ShadowObject = new CObject3D("ShadowSimple", CObject3D.MaterialMode.None, false);
                this.ShadowObject.PrefixName(this.CourtSlot, null);
            }
            this.ShadowObject.SetUniformScale(this.Scale2.dde());
            this.ShadowObject.SetActive(true);
        }
        else if (this.ShadowObject != null)
        {
            this.ShadowObject.SetActive(false);
        }
        if (a)
        {
            CCourt.SetShadowCasting(this.Instance, (int)CGameTe.ShadowQuality >= 1);
        }
    }

    /// <summary>
    /// The speed limit rises 2.3 per unit of a/2.54 above 60, from a base of 50 (45.5 when b is
    /// true), and never goes below 10. For example, a = 180 with b false gives 50 + 2.3 × 10.87,
    /// about 75.0; a = 100 with b true computes about -1.95 and is clamped to 10.
    /// </summary>
    internal static float CalcBallSpeedLimit(float a, bool b)
    {
        return Mathf.Max(10f, (b ? 45.5f : 50f) + 2.3f * (a / 2.54f - 60f));
    }

    /// <summary>
    /// Without b the range is a - 115 to a - 85. With b the lower bound also drops by 0.3 per unit
    /// of a above 155 and is floored. For example, a = 185 gives c = floor(70.5 - 9) = 61 and d =
    /// 90 with b, or c = 70 and d = 100 without.
    /// </summary>
    internal static void CalcHitRange(float a, bool b, out float c, out float d)
    {
        if (!b)
        {
            c = a - 115f;
            d = a - 85f;
            return;
        }
        c = Mathf.Floor(a - 114.5f - (a - 155f) * 0.3f);
        d = a - 95f;
    }

    /// <summary>
    /// Creates the texture bundle reference on the first call only; later calls keep the same
    /// instance.
    /// </summary>
    internal static void InitTextureBundle()
    {
        if (PlayerController.TextureBundle == null)
        {
            PlayerController.TextureBundle = new AssetNode.AssetBundleRef("Player-Textures", true);
        }
    }
}
