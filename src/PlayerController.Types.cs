/*
 * Declares the nested helper types of PlayerController, along with two Burst-compiled parallel
 * texture jobs. AiTuning holds Fixed state: Advance derives its coefficients from Wear, Slip,
 * Resistance and Time, and Evaluate maps a distance through those coefficients, so Advance must
 * run after any input changes. The two job managers wrap OutfitPaintJob and BlendNormalJob,
 * schedule them in blocks of 16384 pixels, and release the textures and native arrays the jobs
 * use. FootStateData stores its fields in a fixed order with fixed scales, so Load must read them
 * back in exactly the order Save writes them. Two hand-written iterators step through a few
 * MoveNext calls before calling ApplyImpactIk on their owner.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Burst;

internal partial class PlayerController : SkinMeshRig {
    /// <summary>
    /// Advance writes Slip, Wear, Grip, Stride, Drag, Factor, Bias, Pressure, Curve, Ceiling and
    /// Limit, but only reads Time, Dist, Momentum and Resistance. Evaluate, ComputeSlope and
    /// ComputeDrag read the written fields, so their results stay stale until Advance runs again
    /// after an input changes.
    /// </summary>
    internal class AiTuning {
        internal Fixed Grip;
        internal Fixed Stride;
        internal Fixed Drag;
        internal Fixed Bias;
        internal Fixed Pressure;
        internal Fixed Curve;
        internal Fixed Ceiling;
        internal Fixed Limit;
        internal Fixed Factor;
        internal Fixed Slip;
        internal Fixed Wear;
        internal Fixed Time;
        internal Fixed Dist;
        internal Fixed Acceleration;
        internal Fixed Momentum;
        internal Fixed Resistance;
        /// <summary>
        /// Clears only Resistance, Momentum and Slip. Time, Dist, Wear and every derived
        /// coefficient keep their previous values until the next Advance.
        /// </summary>
        internal void ResetState() {
            this.Resistance = this.Momentum = this.Slip = Fixed.dda(0);
        }
        /// <summary>
        /// Writes only Acceleration. When Fixed.ddc accepts Momentum, Momentum is combined with
        /// Time; otherwise the value is built from Dist and Time alone, and Momentum has no
        /// influence.
        /// </summary>
        internal void UpdateAcceleration() {
            this.Acceleration = Fixed.ddc(this.Momentum) ? Fixed.ddp(this.Momentum, this.Time) : Fixed.ddp(Fixed.deh(2, this.Dist), Fixed.deh(100, FixedMath.dbn(this.Time)));
        }
        internal void Advance(Fixed target, Fixed previous) {
            // The target argument is replaced at once by a combination of previous and target
            // passed through dek with 2. Only that combined value feeds Wear below.
            target = Fixed.ddi(previous, Fixed.dek(Fixed.ddj(target, previous), 2));
            this.Wear = Fixed.ddp(Fixed.ddj(target, this.Slip), this.Time);
            // First derivation of Grip, Stride and Drag. ComputeSlope, a few lines down, reads
            // these three fields, so it needs values built from the current Wear, Slip and
            // Resistance rather than those left by the previous call.
            this.Grip = Fixed.dek(Fixed.deh(100, this.Wear), 6);
            this.Stride = Fixed.dek(Fixed.deh(100, this.Slip), 2);
            this.Drag = Fixed.deh(100, this.Resistance);
            Fixed offset = Fixed.ddo(Fixed.deh(100, this.Resistance), this.Time);
            Fixed slope = Fixed.ddj(ComputeSlope(this.Time), offset);
            // Slip and Wear are rescaled by the same ratio, built from Dist, offset and slope,
            // only when Fixed.ddc accepts slope; otherwise both pass through unchanged. The
            // assertion that later compares ComputeSlope(Time) with Dist relies on this step.
            if (Fixed.ddc(slope)) {
                Fixed ratio = Fixed.ddp(Fixed.ddj(this.Dist, offset), slope);
                this.Slip = Fixed.ddo(this.Slip, ratio);
                this.Wear = Fixed.ddo(this.Wear, ratio);
            }
            // Factor is set before ComputeDrag because ComputeDrag reads it. Without this, the
            // drag value would include the Factor left over from the previous Advance. Factor then
            // falls back to 1 whenever ddc rejects the drag value.
            this.Factor = Fixed.dda(1);
            Fixed drag = Fixed.ddj(ComputeDrag(this.Time), this.Resistance);
            this.Factor = Fixed.ddc(drag) ? Fixed.ddp(this.Momentum, drag) : Fixed.dda(1);
            // A Wear that passes the ddx comparison of its dbi form against ShortRange is forced
            // to zero. That zero then sends the coefficient step below into its constant branch.
            if (Fixed.ddx(FixedMath.dbi(this.Wear), FixedFactory.dey(ShortRange))) {
                this.Wear = Fixed.dda(0);
            }
            // Grip, Stride and Drag are rebuilt because Slip and Wear may have changed since the
            // first pass. ComputeSlope, ComputeDrag and Evaluate all read these fields.
            this.Grip = Fixed.dek(Fixed.deh(100, this.Wear), 6);
            this.Stride = Fixed.dek(Fixed.deh(100, this.Slip), 2);
            this.Drag = Fixed.deh(100, this.Resistance);
            Fixed slopeCheck = ComputeSlope(this.Time);
            // The consistency checks run on the rebuilt fields. ComputeSlope(Time) is compared
            // with Dist, and ComputeDrag(Time) with Resistance combined with Momentum, each
            // against dey(1). They must therefore stay after the second derivation.
            CAssert.Check(Fixed.ddx(FixedMath.dbi(Fixed.ddj(this.Dist, slopeCheck)), FixedFactory.dey(1)));
            Fixed dragCheck = ComputeDrag(this.Time);
            CAssert.Check(Fixed.ddx(FixedMath.dbi(Fixed.ddj(Fixed.ddi(this.Resistance, this.Momentum), dragCheck)), FixedFactory.dey(1)));
            // With Wear at zero, the coefficients take fixed constants (Bias 0, Pressure 1000,
            // Curve 0) instead of the formulas below, which use Grip as the second argument of
            // ddp.
            if (Fixed.ddt(this.Wear, 0)) {
                this.Bias = Fixed.dda(0);
                this.Pressure = Fixed.dda(1000);
                this.Curve = Fixed.dda(0);
            }
            else {
                // Bias, Pressure and Curve are the coefficients Evaluate uses when Grip passes
                // ddc. Each is built only from Stride, Grip and Drag, with the literals 2, 3 and
                // 27.
                this.Bias = Fixed.ddp(Fixed.ddf(this.Stride), Fixed.deh(3, this.Grip));
                this.Pressure = Fixed.ddj(Fixed.ddp(this.Drag, this.Grip), Fixed.dek(FixedMath.dbn(Fixed.ddp(this.Stride, this.Grip)), 3));
                this.Curve = Fixed.ddj(Fixed.ddp(Fixed.ddo(Fixed.deh(2, FixedMath.dbn(Fixed.ddp(this.Stride, this.Grip))), this.Stride), Fixed.deh(27, this.Grip)), Fixed.ddp(Fixed.ddo(this.Stride, this.Drag), Fixed.deh(3, FixedMath.dbn(this.Grip))));
            }
            // Ceiling and Limit are both built from Time and ddn(Time, 5). Evaluate uses them as a
            // second acceptance window for a candidate that misses the window between
            // FixedFactory.him and Time.
            this.Ceiling = Fixed.ddf(Fixed.ddn(Time, 5));
            this.Limit = Fixed.ddi(Time, Fixed.ddn(Time, 5));
        }
        /// <summary>
        /// The path is chosen by Grip and Slip. If both fail ddc, distance is combined directly
        /// with Resistance. If only Grip fails, there is a two-candidate path around dbs. Otherwise
        /// the path uses Curve, Pressure and Bias, with either a three-candidate loop or a Solve
        /// pair.
        /// </summary>
        internal Fixed Evaluate(Fixed distance) {
            if (!Fixed.ddc(this.Grip)) {
                if (!Fixed.ddc(this.Slip)) {
                    return Fixed.ddp(distance, this.Resistance);
                }
                // The discriminant combines dbn(Resistance) with 2, Slip and distance. When deg
                // rejects it against 0, there is no candidate and Evaluate returns 0.
                Fixed discriminant = Fixed.ddi(FixedMath.dbn(this.Resistance), Fixed.ddo(Fixed.deh(2, this.Slip), distance));
                if (Fixed.deg(discriminant, 0)) {
                    discriminant = FixedMath.dbs(discriminant);
                    Fixed first = Fixed.ddp(Fixed.ddi(Fixed.ddf(this.Resistance), discriminant), this.Slip);
                    Fixed second = Fixed.ddp(Fixed.ddj(Fixed.ddf(this.Resistance), discriminant), this.Slip);
                    // The candidates are chosen by their ded test against 0. When exactly one
                    // passes, the one that fails is returned; when both pass, the larger is
                    // returned; when neither passes, the smaller is returned.
                    if (Fixed.ded(first, 0)) {
                        if (!Fixed.ded(second, 0)) {
                            return second;
                        }
                        return FixedMath.Max(first, second);
                    }
                    if (!Fixed.ded(second, 0)) {
                        return FixedMath.Min(first, second);
                    }
                    return first;
                }
                return Fixed.dda(0);
            }
            // shifted folds distance into Curve through Grip. delta combines dbn(shifted) under
            // dek with 4 and Pressure terms under dek with 27. The dee test on delta selects the
            // three-candidate loop; otherwise the Solve pair below is used.
            Fixed shifted = Fixed.ddi(this.Curve, Fixed.ddp(distance, this.Grip));
            Fixed delta = Fixed.ddi(Fixed.dek(FixedMath.dbn(shifted), 4), Fixed.dek(Fixed.ddo(FixedMath.dbn(this.Pressure), this.Pressure), 27));
            if (Fixed.dee(delta, 0)) {
                Fixed radius, angle;
                // When Pressure fails ddu against 0, angle and radius fall back to 1024 and 0 so
                // the loop can still run.
                if (Fixed.ddu(this.Pressure, 0)) {
                    angle = FixedMath.dbz(Fixed.ddp(Fixed.ddf(shifted), Fixed.deh(2, FixedMath.dbs(Fixed.dek(Fixed.ddo(Fixed.ddf(FixedMath.dbn(this.Pressure)), this.Pressure), 27)))));
                    radius = FixedMath.dbs(Fixed.dek(Fixed.ddf(this.Pressure), 3));
                }
                else {
                    angle = Fixed.dda(1024);
                    radius = Fixed.dda(0);
                }
                // Candidates are tried for step 2, then 1, then 0, and the first to land in a
                // window wins. Each candidate is tested against the window from FixedFactory.him
                // to Time before the Ceiling-to-Limit window. A hit in the second window passes
                // through dbj with him and Time before it is returned.
                for (int step = 2; step >= 0; step--) {
                    // All three candidates share radius, angle and Bias. They differ only in the
                    // ddk offset of 2 * step * 2048 applied to angle.
                    Fixed root = Fixed.ddi(Fixed.ddo(Fixed.deh(2, radius), FixedMath.dcb(Fixed.dek(Fixed.ddk(angle, 2 * step * 2048), 3))), this.Bias);
                    if (Fixed.ddv(root, FixedFactory.him) && Fixed.ddy(root, this.Time)) {
                        return root;
                    }
                    if (Fixed.ddv(root, this.Ceiling) && Fixed.ddy(root, this.Limit)) {
                        return FixedMath.dbj(root, FixedFactory.him, this.Time);
                    }
                }
                // Reached only when no candidate falls in either window. The result is then
                // dek(Time, 2).
                return Fixed.dek(this.Time, 2);
            }
            Fixed deltaRoot = FixedMath.dbs(delta);
            // Single-candidate path: Solve runs with sign +1 and -1 on the same deltaRoot, the two
            // results are combined, and Bias shifts the sum just as it shifts the loop candidates.
            return Fixed.ddi(Fixed.ddi(Solve(shifted, Fixed.dda(1), deltaRoot), Solve(shifted, Fixed.dda(-1), deltaRoot)), this.Bias);
        }
        /// <summary>
        /// Builds term from value, sign and root, applies dbr to dbi(term), and combines the result
        /// with dbv(term) through ddo. The sign handling of term is therefore kept apart from the
        /// dbr step.
        /// </summary>
        internal Fixed Solve(Fixed value, Fixed sign, Fixed root) {
            Fixed term = Fixed.ddi(Fixed.dek(Fixed.ddf(value), 2), Fixed.ddo(sign, root));
            return Fixed.ddo(FixedMath.dbv(term), FixedMath.dbr(FixedMath.dbi(term), Fixed.dek(FixedFactory.hin, 3)));
        }
        /// <summary>
        /// Reads Resistance, Slip, Wear and Factor, so the result depends on the Factor left by the
        /// latest Advance. Advance sets Factor to 1 before calling this.
        /// </summary>
        internal Fixed ComputeDrag(Fixed time) {
            return Fixed.ddi(this.Resistance, Fixed.ddo(Fixed.ddi(Fixed.ddo(this.Slip, time), Fixed.dek(Fixed.ddo(this.Wear, FixedMath.dbn(time)), 2)), this.Factor));
        }
        /// <summary>
        /// Combines the Drag, Stride and Grip terms at time, reusing a single dbn(time) for both
        /// the Stride and the Grip term. Advance calls it after each derivation of those fields.
        /// </summary>
        internal Fixed ComputeSlope(Fixed time) {
            Fixed squared = FixedMath.dbn(time);
            return Fixed.ddi(Fixed.ddi(Fixed.ddo(this.Drag, time), Fixed.ddo(this.Stride, squared)), Fixed.ddo(Fixed.ddo(this.Grip, squared), time));
        }
        /// <summary>
        /// Logs the label with Time, Dist and Acceleration, each converted by dde. Acceleration is
        /// only as current as the last UpdateAcceleration call.
        /// </summary>
        internal void Print(string label) {
            Debug.LogFormat("SRun '{0}' : Time = {1:f} ; Dist = {2:f} ; Acc = {3:f}\n", label, this.Time.dde(), this.Dist.dde(), this.Acceleration.dde());
        }
    }
    internal class AnimSlot {
        internal sbyte Fire;
        internal Fixed Start;
        internal Fixed Current;
        internal Fixed Target;
        internal Fixed Previous;
        internal Fixed Default;
        /// <summary>
        /// Sets Fire to 0 and all five Fixed fields to the same FixedFactory.him value in one
        /// chained assignment.
        /// </summary>
        internal void Reset4() {
            this.Fire = 0;
            this.Start = this.Current = this.Target = this.Previous = this.Default = FixedFactory.him;
        }
    }
    /// <summary>
    /// From and To are stored with Court.CallKind added. From doubles as the validity flag, so any
    /// negative stored From, including the -1 set by Invalidate, reads as invalid.
    /// </summary>
    internal struct SegmentBuffer {
        internal int From;
        internal int To;
        internal FixedVector Source;
        internal void Set(int from, int to, FixedVector total) {
            this.From = from + PlayerController.Court.CallKind;
            this.To = to + PlayerController.Court.CallKind;
            // Source is built from total and the inclusive element count to - from + 1; for from 3
            // and to 7, that count is 5. The count uses the arguments before the CallKind offset
            // is added.
            this.Source = FixedVector.cre(total, Fixed.dda(to - from + 1));
        }
        internal bool IsValid() {
            return this.From >= 0;
        }
        internal void Invalidate() {
            this.From = -1;
        }
    }
    internal class AnimRecord {
        internal ClipKind Cache;
        internal string Label;
    }
    internal class AnimSet {
        internal string Title;
        internal int Index;
        internal float Weight3;
        internal bool IsVisible;
    }
    internal class CMirrorAnimation {
        internal SkinMeshRig.BoneEntry Source;
        internal SkinMeshRig.BoneEntry Target;
        internal FixedMath.MotionCurve Curve;
        internal bool IsMirrored;
    }
    /// <summary>
    /// Only the fields written by Save survive a save and load round trip. Pivot and Friction are
    /// not stored, so they keep whatever values the struct held before Load.
    /// </summary>
    internal struct FootStateData {
        private const float MillisecondsScale = 1000f;
        private const float DampScale = 50f;
        private const float MilliToUnit = 0.001f;
        internal Vector3 Position;
        internal Vector3 Velocity;
        internal Vector3 Acceleration;
        internal Vector3 Heading;
        internal Vector3 Offset;
        internal Vector3 Scale;
        internal Vector3 Pivot;
        internal Vector3 Gravity;
        internal float Pitch;
        internal float Roll;
        internal float Yaw;
        internal float Damping;
        internal float Timer;
        internal float Elapsed;
        internal float SpeedFactor;
        internal float Weight4;
        internal float Stiffness;
        internal float Friction;
        internal bool IsActive;
        internal bool IsLooping;
        internal bool IsReversed;
        internal Fixed Turn;
        internal Fixed Lean;
        internal Quaternion Rotation;
        internal int Revision;
        /// <summary>
        /// Resets only IsActive, Timer and Gravity.y. Gravity.x, Gravity.z and every other field
        /// are left as they were.
        /// </summary>
        internal void Reset5() {
            this.IsActive = false;
            this.Timer = 0f;
            this.Gravity.y = -1f;
        }
        /// <summary>
        /// Writes the fields in a fixed order that Load reads back exactly. Adding, removing or
        /// reordering an entry here needs the same change in Load. The owner argument is not read.
        /// </summary>
        internal void Save(BinaryStream stream, PlayerController owner) {
            stream.efo(this.Position, 1000f);
            stream.efo(this.Velocity, 1000f);
            stream.efo(this.Acceleration, 1000f);
            stream.efo(this.Gravity, 1000f);
            stream.efo(this.Heading, 1000f);
            stream.efo(this.Offset, 1000f);
            stream.efo(this.Scale, 1000f);
            // Scalar floats are stored as a short of value * 1000, truncated toward zero. A Pitch
            // of 1.2345 is written as 1234 and loads as 1.234. Values beyond about ±32.767 do not
            // fit in a short and will not come back intact.
            stream.efm((int)((short)(this.Pitch * 1000f)));
            stream.efm((int)((short)(this.Roll * 1000f)));
            stream.efm((int)((short)(this.Yaw * 1000f)));
            // Damping uses a scale of 50 instead of 1000. A value of 0.37 becomes 18 and loads as
            // 0.36, and the range widens to about ±655.
            stream.efm((int)((short)(this.Damping * 50f)));
            stream.efm((int)((short)(this.Timer * 1000f)));
            stream.efm((int)((short)(this.Elapsed * 1000f)));
            stream.efm((int)((short)(this.SpeedFactor * 1000f)));
            stream.efm((int)((short)(this.Stiffness * 1000f)));
            stream.efm((int)((short)(this.Weight4 * 1000f)));
            stream.ega(this.IsActive);
            stream.ega(this.IsLooping);
            stream.ega(this.IsReversed);
            // Turn and Lean are converted to float with dde and then use the same scale-by-1000
            // short encoding. Load rebuilds them through Fixed.dcu.
            stream.efm((int)((short)(this.Turn.dde() * 1000f)));
            stream.efm((int)((short)(this.Lean.dde() * 1000f)));
            stream.efq(this.Rotation);
            stream.efm(this.Revision);
        }
        /// <summary>
        /// Reads the fields in the same order as Save and with the inverse scales. Vectors use efp
        /// with 0.001 to mirror efo with 1000.
        /// </summary>
        internal void Load(BinaryStream stream, PlayerController owner) {
            this.Position = stream.efp(0.001f);
            this.Velocity = stream.efp(0.001f);
            this.Acceleration = stream.efp(0.001f);
            this.Gravity = stream.efp(0.001f);
            this.Heading = stream.efp(0.001f);
            this.Offset = stream.efp(0.001f);
            this.Scale = stream.efp(0.001f);
            this.Pitch = stream.efk() * 0.001f;
            this.Roll = stream.efk() * 0.001f;
            this.Yaw = stream.efk() * 0.001f;
            // Dividing by 50 undoes the Damping scale used by Save.
            this.Damping = (float)stream.efk() / 50f;
            this.Timer = stream.efk() * 0.001f;
            this.Elapsed = stream.efk() * 0.001f;
            this.SpeedFactor = stream.efk() * 0.001f;
            this.Stiffness = stream.efk() * 0.001f;
            this.Weight4 = stream.efk() * 0.001f;
            this.IsActive = stream.egc();
            this.IsLooping = stream.egc();
            this.IsReversed = stream.egc();
            this.Turn = Fixed.dcu((float)stream.efk() * 0.001f);
            this.Lean = Fixed.dcu((float)stream.efk() * 0.001f);
            this.Rotation = stream.efr();
            this.Revision = stream.efk();
        }
    }
    internal class BodyPartRenderer {
        internal Vector3 Normal;
        internal bool IsGrounded;
        internal float Height;
    }
    internal class MaterialEntry {
        internal IniFile Settings;
        internal bool IsEnabled = true;
        /// <summary>
        /// OutfitJobs and OutfitJobList are both created with room for 15 entries, matching
        /// OutfitCapacity.
        /// </summary>
        internal Dictionary<string, PlayerController.CCustomizeOutfitJobManager> OutfitJobs = new Dictionary<string, PlayerController.CCustomizeOutfitJobManager>(15);
        internal PlayerController.CCustomizeOutfitJobManager[] OutfitJobList = new PlayerController.CCustomizeOutfitJobManager[15];
        internal Texture2D Diffuse;
        internal Texture2D Shadow;
        internal Texture2D Normal;
        internal bool HasBase;
        internal bool HasShadow;
        internal bool HasNormal;
        internal bool HasMask;
        private const int OutfitCapacity = 15;
        internal int OutfitCount;
        internal PlayerController.CBlendNormalJobManager BlendJobs;
        internal NativeArray<Color32> BasePixels;
        internal NativeArray<Color32> ShadowPixels;
        internal NativeArray<Color32> NormalPixels;
        internal bool IsBaseReady;
        internal bool IsShadowReady;
        internal bool IsNormalReady;
    }
    /// <summary>
    /// Owns one OutfitPaintJob and its textures. Handle holds the handle from the most recent
    /// scheduling call, and the Owns flags record which textures Dispose hands to ConfigStore.Free
    /// as owned.
    /// </summary>
    internal class CCustomizeOutfitJobManager {
        internal OutfitPaintJob Job;
        internal JobHandle Handle;
        internal NativeArray<JobHandle> Handles;
        internal Texture2D BaseTexture;
        internal Texture2D ShadowTexture;
        internal Texture2D NormalTexture;
        internal Texture2D MaskTexture;
        internal bool OwnsBase;
        internal bool OwnsShadow;
        internal bool OwnsNormal;
        internal bool OwnsMask;
        internal JobHandle ScheduleParallel() {
            // The batch count is the ceiling of Width * Height divided by the 16384-pixel block,
            // with one block per batch. For 1000 x 1000 pixels, (1000000 + 16383) / 16384 = 62
            // blocks, the last one partial.
            int batchCount = (this.Job.Width * this.Job.Height + 16384 - 1) / 16384;
            return this.Handle = this.Job.Schedule(batchCount, 1, default(JobHandle));
        }
        /// <summary>
        /// Uses the same block count as ScheduleParallel, but the job starts only after dependency
        /// completes.
        /// </summary>
        internal JobHandle ScheduleAfter(JobHandle dependency) {
            int batchCount = (this.Job.Width * this.Job.Height + 16384 - 1) / 16384;
            return this.Handle = this.Job.Schedule(batchCount, 1, dependency);
        }
        /// <summary>
        /// Clears the job's image handles first, then passes each texture to ConfigStore.Free with
        /// its own ownership flag, and finally releases the Handles array.
        /// </summary>
        internal void Dispose() {
            this.Job.DisposeTextures();
            ConfigStore.Free(ref this.BaseTexture, this.OwnsBase);
            ConfigStore.Free(ref this.ShadowTexture, this.OwnsShadow);
            ConfigStore.Free(ref this.NormalTexture, this.OwnsNormal);
            ConfigStore.Free(ref this.MaskTexture, this.OwnsMask);
            ConfigStore.ean<JobHandle>(ref this.Handles);
        }
    }
    internal class CBlendNormalJobManager {
        internal BlendNormalJob Job;
        internal JobHandle Handle;
        /// <summary>
        /// One texture slot and one ownership flag for each entry in NormalSuffixes.
        /// </summary>
        internal Texture2D[] Textures = new Texture2D[PlayerController.NormalSuffixes.Length];
        internal bool[] OwnsTextures = new bool[PlayerController.NormalSuffixes.Length];
        internal Texture2D Result;
        internal JobHandle ScheduleParallel() {
            int batchCount = (this.Job.Width * this.Job.Height + 16384 - 1) / 16384;
            return this.Handle = this.Job.Schedule(batchCount, 1, default(JobHandle));
        }
        internal void Upload(bool apply = true) {
            for (int i = 0; i < this.Textures.Length; i++) {
                if (this.Textures[i] != null) {
                    ConfigStore.Free(ref this.Textures[i], this.OwnsTextures[i]);
                }
            }
            if (!apply) {
                @is.dyn(this.Result, this.Job.Output, true, 1.75f, false);
            }
            // Output must hold at least Result's raw data size for its format, or Unity throws
            // instead of loading.
            this.Result.LoadRawTextureData<Color32>(this.Job.Output);
            this.Result.Apply(apply);
            ConfigStore.ean<Color32>(ref this.Job.Output);
        }
        /// <summary>
        /// Only releases the job's Weights array through DisposeWeights; nothing is computed here.
        /// </summary>
        internal void ComputeWeights() {
            this.Job.DisposeWeights();
        }
    }
    internal class ComboStep2 {
        internal int Fire;
        internal int Hits;
    }
    internal class BlendSlot {
        internal float TotalSpeed;
        internal int StrikeCount;
        internal void Reset() {
            this.TotalSpeed = 0f;
            this.StrikeCount = 0;
        }
        internal void Add(float speed) {
            this.TotalSpeed += speed;
            this.StrikeCount++;
        }
        internal void Print(string prefix) {
            // The average is guarded against zero strikes. After Add(100) and Add(120) it prints
            // 110; with no strikes it prints 0.
            Debug.LogFormat("{0}Avr Speed = {1:0.#}km/h\n{0}Nb Strike = {2}", prefix, (this.StrikeCount > 0) ? (this.TotalSpeed / (float)this.StrikeCount) : 0f, this.StrikeCount);
        }
    }
    internal enum Side {
        None,
        Left,
        Right
    }
    internal enum ActionKind {
        None,
        Up,
        Down
    }
    internal enum Quality {
        Idle,
        Walking,
        Running,
        Count
    }
    internal enum Direction {
        None,
        Forward,
        Backward,
        Count
    }
    internal enum SideKind {
        Disabled,
        Enabled,
        Count
    }
    internal enum Mode3 {
        Low,
        Medium,
        High,
        Ultra
    }
    internal enum AnimEventKind {
        None,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6
    }
    internal enum Direction2 {
        Lowest,
        Low,
        Medium,
        High
    }
    internal enum SearchPhase {
        First,
        Second,
        Third
    }
    private enum Lane {
        Drive,
        Second,
        Third,
        Count
    }
    private struct IkEffectorData {
        internal PlayerController.Lane Lane;
        internal int Weight;
    }
    internal enum Bone2 {
        Kind0,
        Kind1,
        Kind2,
        Kind3,
        Kind4,
        Kind5,
        Kind6,
        Kind7,
        Count
    }
    internal enum CurveKind {
        Start,
        Middle,
        End,
        Count
    }
    internal enum Flag {
        Off,
        On,
        Count
    }
    /// <summary>
    /// With Mirrored false, one MoveNext sets the Mirroring flags on both animators and ends
    /// without calling ApplyImpactIk. With Mirrored true, the first call activates Instance and
    /// yields. The second activates it again, sets the flags and yields. The third calls
    /// ApplyImpactIk(ResetOnEnd) and ends. Owner, Mirrored and ResetOnEnd are read on each
    /// MoveNext, so they must be set before the first call, with state 0 to start from the
    /// beginning.
    /// </summary>
    private sealed class MirrorIterator : global::System.Collections.Generic.IEnumerator<object>, global::System.Collections.IEnumerator, global::System.IDisposable {
        private int state;
        private object current;
        public bool Mirrored;
        public PlayerController Owner;
        public bool ResetOnEnd;
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        public MirrorIterator(int state) {
            this.state = state;
        }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void global::System.IDisposable.Dispose() {
        }
        bool global::System.Collections.IEnumerator.MoveNext() {
            PlayerController owner = this.Owner;
            switch (this.state) {
            case 0:
                this.state = -1;
                if (Mirrored) {
                    owner.Instance.SetActive(true);
                    this.current = null;
                    this.state = 1;
                    return true;
                }
                break;
            case 1:
                this.state = -1;
                owner.Instance.SetActive(true);
                break;
            case 2:
                this.state = -1;
                owner.ApplyImpactIk(ResetOnEnd);
                return false;
            default:
                return false;
            }
            // HasNoHand is evaluated separately for each animator: once for the main Animator and
            // once for the SkinLayer animator.
            owner.Animator.AnimatorComponent.SetBool("Mirroring", owner.HasNoHand());
            owner.SkinLayer.animator.AnimatorComponent.SetBool("Mirroring", owner.HasNoHand());
            if (!Mirrored)
                return false;
            this.current = null;
            this.state = 2;
            return true;
        }
        object global::System.Collections.Generic.IEnumerator<object>.Current {
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.current;
            }
        }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void global::System.Collections.IEnumerator.Reset() {
            // Restarting is not supported, so running the sequence again needs a new instance.
            throw new global::System.NotSupportedException();
        }
        object global::System.Collections.IEnumerator.Current {
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.current;
            }
        }
    }
    /// <summary>
    /// Yields once on the first MoveNext, then calls ApplyImpactIk(ResetOnEnd) on the second and
    /// ends. Later calls fall to state -1 and return false, so ApplyImpactIk runs at most once per
    /// instance.
    /// </summary>
    private sealed class ApplyIterator : global::System.Collections.Generic.IEnumerator<object>, global::System.Collections.IEnumerator, global::System.IDisposable {
        private int state;
        private object current;
        public PlayerController Owner;
        public bool ResetOnEnd;
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        public ApplyIterator(int state) {
            this.state = state;
        }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void global::System.IDisposable.Dispose() {
        }
        bool global::System.Collections.IEnumerator.MoveNext() {
            PlayerController owner = this.Owner;
            switch (this.state) {
            case 0:
                this.state = -1;
                this.current = null;
                this.state = 1;
                return true;
            case 1:
                this.state = -1;
                owner.ApplyImpactIk(ResetOnEnd);
                return false;
            }
            return false;
        }
        object global::System.Collections.Generic.IEnumerator<object>.Current {
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.current;
            }
        }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void global::System.Collections.IEnumerator.Reset() {
            throw new global::System.NotSupportedException();
        }
        object global::System.Collections.IEnumerator.Current {
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.current;
            }
        }
    }
    internal enum Anchor3 {
        Top,
        Middle,
        Bottom
    }
    internal enum Layer {
        None,
        Base,
        Overlay,
        Shadow,
        Normal,
        Mask
    }
    internal enum AlphaCopyMode {
        None,
        Soft,
        Hard
    }
}

/// <summary>
/// Each Execute index recolours one 16384-pixel block of the source image and writes it into the
/// output arrays at the OffsetX, OffsetY position.
/// </summary>
[BurstCompile]
struct OutfitPaintJob : IJobParallelFor {
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<byte> BaseAlpha;
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<byte> ShadowAlpha;
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<byte> NormalAlpha;
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<byte> MaskAlpha;
    [NoAlias]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> BaseOutput;
    [NoAlias]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> ShadowOutput;
    [NoAlias]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> NormalOutput;
    [ReadOnly]
    public ImageHandle BaseSource;
    [ReadOnly]
    public ImageHandle ShadowSource;
    [ReadOnly]
    public ImageHandle NormalSource;
    [ReadOnly]
    public ImageHandle BaseTexture;
    [ReadOnly]
    public ImageHandle ShadowTexture;
    [ReadOnly]
    public ImageHandle NormalTexture;
    [ReadOnly]
    public ImageHandle MaskTexture;
    public int Width;
    public int Height;
    public int Channel;
    public int OffsetX;
    public int OffsetY;
    public bool BlendAlpha;
    public bool Invert;
    public bool IsMirrored;
    public bool SkipEdge;
    public bool SkipAlphaEdge;
    public bool ReplaceOutput;
    public bool Fallback;
    public float Hue;
    public float Saturation;
    public float Lightness;
    public float Gamma;
    public float AltHue;
    public float AltSaturation;
    public float AltLightness;
    public float AltGamma;
    public PlayerController.AlphaCopyMode Filter;
    public Color32 Tint;
    public Color32 FallbackColor;
    public const int BlockSize = 16384;

    /// <summary>
    /// The index selects a block in row-major order over Width x Height. With Width 1000, index 2
    /// starts at pixel 32768 (row 32, column 768) and stops at pixel 49152 or at the end of the
    /// image.
    /// </summary>
    public void Execute(int index) {
        int pixel = index * 16384;
        int startRow = pixel / Width;
        int startColumn = pixel % Width;
        int end = pixel + 16384;
        for (int i = startRow; i < Height; i++) {
            for (int j = startColumn; j < Width; j++) {
                if (pixel >= end)
                    return;
                // The colour comes from BaseTexture. When ShadowTexture is set, its channel at
                // index Channel replaces the alpha.
                Color color = ConfigStore.eaj(BaseTexture, (Unity.Collections.NativeSlice<byte>)BaseAlpha, j, i, 0);
                if (ShadowTexture.IsSet)
                    color.a = ConfigStore.eaj(ShadowTexture, (Unity.Collections.NativeSlice<byte>)ShadowAlpha, j, i, 0)[Channel];
                var write = true;
                // A pixel is recoloured when BlendAlpha is off or its alpha exceeds 0.001. With
                // BlendAlpha on, nearly transparent pixels go to the Fallback branch instead.
                if (!BlendAlpha || color.a > 0.001f) {
                    // The SkipEdge flag is passed on only for pixels whose alpha does not round to
                    // the byte value 127. A pixel with alpha 127 always gets false.
                    color = PlayerController.ShiftHueAndSaturation(color, Hue, Saturation, Lightness, Gamma, Invert, SkipEdge && !((double)Mathf.RoundToInt(color.a * byte.MaxValue) == 127.0), Filter, BlendAlpha);
                    // Under BlendAlpha, or when Filter is None, the recoloured pixel takes the
                    // alpha already in BaseOutput at the target position. Under BlendAlpha, the
                    // colour is first lerped from that destination by the new alpha.
                    if (BlendAlpha || Filter == PlayerController.AlphaCopyMode.None) {
                        Color destination = ConfigStore.eah(BaseSource, BaseOutput, OffsetX + j, OffsetY + i, 0);
                        if (BlendAlpha)
                            color = Color.Lerp(destination, color, color.a);
                        // From this point color.a holds the destination alpha. That value is the
                        // weight the ShadowOutput and NormalOutput blends below use.
                        color.a = destination.a;
                    }
                    // ShadowOutput receives the Tint under ReplaceOutput. Otherwise, when
                    // NormalTexture is set, it receives the NormalTexture texel, lerped with the
                    // existing ShadowOutput value under BlendAlpha.
                    if (ReplaceOutput)
                        ConfigStore.eam(ShadowSource, ShadowOutput, OffsetX + j, OffsetY + i, Tint);
                    else if (NormalTexture.IsSet) {
                        var normal = ConfigStore.eak(NormalTexture, NormalAlpha, j, i, 0);
                        if (BlendAlpha)
                            normal = Color32.Lerp(ConfigStore.eal(ShadowSource, ShadowOutput, OffsetX + j, OffsetY + i), normal, color.a);
                        ConfigStore.eam(ShadowSource, ShadowOutput, OffsetX + j, OffsetY + i, normal);
                    }
                    // The MaskTexture texel is written into NormalOutput through NormalSource and
                    // is blended the same way as the normal texel.
                    if (MaskTexture.IsSet) {
                        var mask = ConfigStore.eak(MaskTexture, MaskAlpha, j, i, 0);
                        if (BlendAlpha)
                            mask = Color32.Lerp(ConfigStore.eal(NormalSource, NormalOutput, OffsetX + j, OffsetY + i), mask, color.a);
                        ConfigStore.eam(NormalSource, NormalOutput, OffsetX + j, OffsetY + i, mask);
                    }
                } else {
                    // Fallback recolours with the Alt settings and a Hard filter, forces full
                    // alpha, and writes FallbackColor to ShadowOutput under ReplaceOutput. Without
                    // Fallback, the BaseOutput pixel is left untouched.
                    if (Fallback) {
                        color = PlayerController.ShiftHueAndSaturation(color, AltHue, AltSaturation, AltLightness, AltGamma, IsMirrored, SkipAlphaEdge, PlayerController.AlphaCopyMode.Hard, BlendAlpha);
                        color.a = 1f;
                        if (ReplaceOutput)
                            ConfigStore.eam(ShadowSource, ShadowOutput, OffsetX + j, OffsetY + i, FallbackColor);
                    } else
                        write = false;
                }
                if (write)
                    ConfigStore.eam(BaseSource, BaseOutput, OffsetX + j, OffsetY + i, (Color32)color);
                // pixel counts processed source pixels, so it advances for every column whether or
                // not a write happened. This keeps the block boundary exact.
                pixel++;
            }
            // Only the first row of a block starts mid-row. Every later row starts at column 0.
            startColumn = 0;
        }
    }
    /// <summary>
    /// Clears all seven image handles. The NativeArray fields are not released here.
    /// </summary>
    public void DisposeTextures() {
        BaseSource.Clear();
        ShadowSource.Clear();
        NormalSource.Clear();
        BaseTexture.Clear();
        ShadowTexture.Clear();
        NormalTexture.Clear();
        MaskTexture.Clear();
    }
}

/// <summary>
/// Blends each source colour toward weighted shape targets, one 16384-pixel block per Execute
/// index, using the same block layout as OutfitPaintJob but without offsets.
/// </summary>
[BurstCompile]
struct BlendNormalJob : IJobParallelFor {
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> BaseColors;
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> ShadowColors;
    [NoAlias]
    [ReadOnly]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> NormalColors;
    [NoAlias]
    [ReadOnly]
    public NativeArray<Color32> SourceColors;
    [NoAlias]
    [NativeDisableContainerSafetyRestriction]
    public NativeArray<Color32> Output;
    public int Width;
    public int Height;
    public const int BlockSize = 16384;
    [NoAlias]
    [ReadOnly]
    public NativeArray<float> Weights;

    public void Execute(int index) {
        var source = SourceColors;
        var pixel = index * 16384;
        var startRow = pixel / Width;
        var startColumn = pixel % Width;
        var end = pixel + 16384;
        for (var i = startRow; i < Height; i++) {
            for (var j = startColumn; j < Width; j++) {
                if (pixel >= end)
                    return;
                // Every array is indexed by the same pixel index, so SourceColors, the three
                // target arrays and Output must share the Width x Height row-major layout.
                var color = (Color)source[pixel];
                var blended = color;
                // Each positive weight adds the weight times the difference between its target and
                // the original source colour; the differences are not chained. With a source red
                // of 0.5, a Fat weight of 0.5 and a NormalColors red of 1.0, red becomes 0.75.
                // Weights of 0 or below are skipped.
                for (var k = 0; k < Weights.Length; k++)
                    if (Weights[k] > 0f) {
                        Color32 target;
                        // ShapeSlot Skinny reads ShadowColors, Fat reads NormalColors, and any
                        // other weight index reads BaseColors.
                        switch ((CPlayerDesc.ShapeSlot)k) {
                            case CPlayerDesc.ShapeSlot.Skinny:
                                target = ShadowColors[pixel];
                                break;
                            case CPlayerDesc.ShapeSlot.Fat:
                                target = NormalColors[pixel];
                                break;
                            default:
                                target = BaseColors[pixel];
                                break;
                        }
                        blended += ((Color)target - color) * Weights[k];
                    }

                // Several weights together can push channels outside 0 to 1. The implicit Color to
                // Color32 conversion clamps them when storing.
                Output[pixel] = blended;
                pixel++;
            }
            startColumn = 0;
        }
    }

    /// <summary>
    /// Releases Weights through ConfigStore.ean. CBlendNormalJobManager.ComputeWeights calls only
    /// this.
    /// </summary>
    public void DisposeWeights() {
        ConfigStore.ean<float>(ref Weights);
    }
}
