internal partial class PlayerController : SkinMeshRig {
    internal const int ShotLimit = 7;

    internal const int MinShots = 1;

    internal const int ShotStep = 2;

    internal const int ShortRange = 10;

    internal const int LongRange = 40;

    internal const int BodyRadius = 13;

    internal const int BodyHalfWidth = 12;

    internal const int FrictionDamp = 30;

    internal const int BackStep = -5;

    internal const int BlendMedium = 15;

    internal const int NoOffset = 0;

    internal const int BlendShort = 12;

    internal const int BlendMin = 1;

    internal const int MaxSpeed = 250;

    internal const int SpeedDivisor = 2;

    internal const int HalfRange = 50;

    internal const int BlendRate = 0x40;

    internal const int FullTurn = 256;

    internal const int TurnLimit = 215;

    internal const int BaseSpeed = 150;

    internal const int NoCooldown = -125;

    internal const int SpeedStep = 2;

    internal const int SwingRate = 75;

    internal const float SwingSpeed = 75f;

    internal static CCourt Court;

    internal static Limb[] BoneRigs;

    internal static HitSource[] BoneIndexTable;

    internal static string[] ShotNames;

    internal static int[] ForceScales;

    internal static int[] ForceOffsets;

    internal static Fixed SweetSpotMin;

    internal static Fixed SweetSpotMax;

    internal static Fixed SweetSpotBonus;

    internal static Fixed HitRangeBackhand;

    internal static Fixed SpeedBonus;

    internal static Fixed SmashRange;

    internal static Fixed VolleyBallDiff;

    internal static Fixed ServeRange;

    internal static Fixed ServeThreshold;

    internal static Fixed ServeMax;

    internal static Fixed ExtraBonus;

    internal static Fixed StretchLimit;

    internal static Fixed ReturnDelay;

    internal static Fixed[] PlayerSlots;

    internal static Fixed[] SkillCurves;

    internal static Fixed[] ForehandWeights;

    internal static Fixed[] BackhandWeights;

    internal static Fixed[] ServeWeights;

    internal static PlayerState ActiveBody;

    internal static PlayerState PlayerRight;

    internal static UnityEngine.Quaternion BaseRotation;

    internal static bool IsMirrored;

    internal static PlayerController.Mode3 Mode2;

    internal static float LastGap;

    internal static float LastDelta;

    internal static float LastHeight;

    internal static float LastAngle;

    internal static float LastSpin;

    internal static float LastDistance;

    internal static float ResultStage;

    internal static float SavedDepth;

    internal static float SavedWidth;

    internal static float LastStepX;

    internal static float LastStepY;

    internal static PhaseKind SavedKind;

    internal static float LastStartX;

    internal static float LastStartY;

    internal static float LastTargetX;

    internal static float LastTargetY;

    internal static float LastSpeed;

    internal static float LastPrecision;

    internal static Limb LastShotType;

    internal static DataMode LastMode;

    internal static BallState3 LastSeed;

    internal static string[] StateNames;

    /// <summary>
    /// Backing store for PosX, PosY and PosD. Their accessors read and write its components
    /// directly, and the constructor zeroes all three through those properties.
    /// </summary>
    internal FixedVector Anchor2;

    internal CSkinMeshLayer SkinLayer;

    internal UnityEngine.AnimatorOverrideController OverrideController;

    internal const int ArmAngle = 45;

    internal const int AnchorIndex = 17;

    internal const int ProfileBase = 40;

    internal const int AnimOffset = 25;

    internal FixedVector RootOffset = new FixedVector(Fixed.dda(0), Fixed.dda(45), Fixed.dda(0));

    /// <summary>
    /// Base offset that GetRootOffset returns. Only the y component is non-zero, built from 62 and
    /// CCourt.CourtBaseLine through Fixed.dem. GetRootOffset changes only that y for most
    /// animations.
    /// </summary>
    internal FixedVector CourtOffset = new FixedVector(Fixed.dda(0), Fixed.dem(62, CCourt.CourtBaseLine), Fixed.dda(0));

    internal FixedVector HandOffset = new FixedVector(Fixed.dda(-10), Fixed.dda(4), Fixed.dda(0));

    internal CoachState.PlayerState.PlayerStats Profile = new CoachState.PlayerState.PlayerStats();

    /// <summary>
    /// Sized 42 to match the constructor's zeroing loop, which hardcodes the same count.
    /// BaseAttributes and BonusAttributes have the same length but the constructor does not zero
    /// them.
    /// </summary>
    internal Fixed[] Attributes = new Fixed[42];

    internal Fixed[] BaseAttributes = new Fixed[42];

    internal Fixed[] BonusAttributes = new Fixed[42];

    /// <summary>
    /// The constructor's second loop zeroes exactly 38 entries, so this length and that loop bound
    /// must change together.
    /// </summary>
    internal Fixed[] Modifiers = new Fixed[38];

    internal Fixed Boost;

    internal Fixed DefenseStat;

    internal Fixed LevelFactor;

    internal Fixed BaseHeight;

    internal Fixed Stamina;

    internal Fixed Agility;

    internal Fixed Power;

    internal Fixed Precision;

    internal Fixed Speed;

    internal Fixed Reaction;

    internal Fixed Reach;

    internal Fixed BlendTarget;

    internal Fixed BlendSource;

    internal Fixed BlendValue;

    internal CPlayerBnk Bank = new CPlayerBnk();

    internal bool IsReady;

    internal bool ReloadRequested;

    internal bool LastReloadRequested;

    internal bool IsServing;

    internal bool WasAirborne;

    internal bool IsVisible;

    internal bool HasRacket;

    internal bool TurnLatched;

    internal bool IsLocked;

    internal SOutfitCfg[] Outfits = ArrayUtil.cjw<SOutfitCfg>(18, true);

    internal bool ForceHold = true;

    /// <summary>
    /// ResetPlayer's full reset walks indices 0 through 68 with a literal 69, so this length must
    /// stay in step with that loop.
    /// </summary>
    internal CAnim3D[] Animations = ArrayUtil.cjw<CAnim3D>(69, true);

    internal AnimState Actor = new AnimState();

    internal bool PathLatched;

    /// <summary>
    /// IsHandRight reads this as Up and IsHandLeft reads it as Down. Any other value makes both
    /// false, which sends UpdateSwing into its non-right branch.
    /// </summary>
    internal PlayerController.ActionKind ActionState;

    internal PlayerController.ActionKind NextStage;

    internal CAnimator Animator;

    internal CMenuObject3d MenuModel;

    internal AnimState AuxSettings = new AnimState();

    internal IniFile.CSection ModelSection;

    internal global::AnimId AnimState;

    internal SkinMeshRig.BoneEntry PrimaryAction;

    internal SkinMeshRig.BoneEntry SecondaryAction;

    internal SkinMeshRig.BoneEntry AnimContext;

    internal SkinMeshRig.BoneEntry WristBone;

    internal SkinMeshRig.BoneEntry HandBone;

    internal SkinMeshRig.BoneEntry PalmBone;

    internal SkinMeshRig.BoneEntry FingerBone;

    internal SkinMeshRig.BoneEntry AnchorTarget;

    internal SkinMeshRig.BoneEntry ForearmBone;

    internal SkinMeshRig.BoneEntry PartnerChest;

    internal SkinMeshRig.BoneEntry ElbowBone;

    internal SkinMeshRig.BoneEntry UpperArmBone;

    internal SkinMeshRig.BoneEntry ClavicleBone;

    internal SkinMeshRig.BoneEntry SpineBone;

    internal SkinMeshRig.BoneEntry ChestBone;

    internal SkinMeshRig.BoneEntry ShoulderBone;

    internal SkinMeshRig.BoneEntry ImpactBone;

    internal SkinMeshRig.BoneEntry TipBone;

    internal SkinMeshRig.BoneEntry GripBone;

    internal SkinMeshRig.BoneEntry TipRootBone;

    internal SkinMeshRig.BoneEntry NeckBone;

    internal SkinMeshRig.BoneEntry HeadBone;

    internal SkinMeshRig.BoneEntry HeadRootBone;

    internal SkinMeshRig.BoneEntry AnchorNode;

    internal SkinMeshRig.BoneEntry MidNode;

    internal SkinMeshRig.BoneEntry CrouchAction;

    internal SkinMeshRig.BoneEntry CrouchAltAction;

    internal int PitchAxis;

    internal int RollAxis;

    internal int YawAxis;

    internal int HandAxisIndex;

    internal SkinMeshRig.BoneEntry ThrowAltAction;

    internal UnityEngine.Vector3 HandPosition;

    internal UnityEngine.Vector3 HandDirection;

    internal UnityEngine.Vector3 HandUp;

    internal UnityEngine.Quaternion Rotation;

    internal FixedVector[] FrontPoses = ArrayUtil.cjw<FixedVector>(25, true);

    internal FixedVector[] BackPoses = ArrayUtil.cjw<FixedVector>(25, true);

    internal FixedVector[] ReturnPoses = ArrayUtil.cjw<FixedVector>(25, true);

    internal FixedVector MarkerPose;

    internal FixedVector HandThrowStart;

    internal FixedVector HandThrowEnd;

    internal FixedVector AnchorPose;

    internal FixedVector HandBounceStart;

    internal FixedVector HandBounceEnd;

    internal FixedVector ServiceStart;

    internal FixedVector ServiceEnd;

    internal FixedVector Anchor;

    internal FixedVector Reference;

    /// <summary>
    /// Its x drives UpdateSwing. The constructor sets it to zero. UpdateSwing passes it through
    /// FixedMath.dbi for each threshold test, and through FixedMath.dbv when the 1000 marker in
    /// CurrentShot is replaced.
    /// </summary>
    internal FixedVector CursorPose;

    internal FixedVector TargetPose;

    internal FixedVector CurrentState;

    internal FixedVector OutputState;

    internal int[] Counters = new int[4];

    internal int ActionCost;

    internal int LastInputCode;

    internal int HitWindowStart;

    internal int HitOffset;

    internal int[] Offsets = new int[2];

    internal int[] SavedOffsets = new int[2];

    internal float BlendWeight;

    internal float BlendSpeed;

    internal float BlendStart;

    internal float BlendEnd;

    internal float slopeAngle;

    internal Fixed BaseAngleA;

    internal Fixed BaseAngleB;

    internal Fixed BaseAngleC;

    internal Fixed CarryPower;

    internal Fixed Cooldown;

    internal Fixed TurnSpeed;

    internal Fixed TurnAccel;

    internal Fixed TurnDamping;

    internal Fixed Weight;

    internal Fixed BaseSpeed2;

    internal Fixed ComputedSpeed;

    internal Fixed ComputedOffset;

    internal Fixed LastImpact;

    internal Fixed LastImpactTime;

    internal Fixed ShotLift;

    internal Fixed ShotDrift;

    internal Fixed Cooldown2;

    internal float StrideLength;

    internal float StrideTime;

    internal bool AtFinish;

    internal bool IsTurning;

    internal bool IsSliding;

    internal bool IsStopping;

    internal bool NeedsReset;

    internal bool IsFatigued;

    internal bool IsDiving;

    internal ClassKind playState;

    internal AnimState2 Mode;

    internal global::AnimId CurrentFacing;

    internal int[] ActionCounts = new int[7];

    internal int AnimTimer;

    internal int BackRange;

    internal int IdleTime;

    internal int IdleCount;

    /// <summary>
    /// Identifies this player to Court.RequestSpawn, and appears in the bone lookup warnings,
    /// formatted with D.
    /// </summary>
    internal int CourtSlot;

    /// <summary>
    /// Pending spawn count for UpdateSwing. It is set to 2 on entering the right-hand state or
    /// recomputed from CursorPose.x on a reversal. Each spawn decrements it, and a failed spawn
    /// test zeroes it.
    /// </summary>
    internal int ShotsLeft;

    /// <summary>
    /// Integer timer stamp of the last arming or spawn. UpdateSwing measures both the reversal
    /// window (stamp plus 1000) and the spacing between spawns from this value.
    /// </summary>
    internal int LastShotTime;

    internal int CurrentStep;

    internal int BlockCount;

    internal int RetryCount;

    internal int Phase;

    internal int PhaseTime;

    internal int PhaseCount;

    internal int PhaseTarget;

    internal CObject3D Marker;

    internal CObject3D ShadowObject;

    internal UnityEngine.ParticleSystem DustEffect;

    internal CInterpolableObject3D LeftFootShadow;

    internal CInterpolableObject3D RightFootShadow;

    internal string CommandName;

    internal ShotFlags ControlFlags;

    internal int SegIndex;

    internal Fixed Momentum;

    internal Fixed reachDistance;

    internal Fixed BaseX;

    internal Fixed Friction;

    internal Fixed BasePosition;

    internal Fixed Bonus;

    internal Fixed Bias;

    internal Fixed aimOffset;

    internal Fixed Floor;

    internal Fixed Ceiling;

    internal Fixed SwingTime;

    internal Fixed ForwardSweetSpot;

    internal Fixed BackSweetSpot;

    internal Fixed canJump;

    internal Fixed Cost;

    internal Fixed Drag;

    internal Fixed Charge;

    internal Fixed ChargeRate;

    internal Fixed ChargeMin;

    internal Fixed ChargeMax;

    internal Fixed LockOffset;

    internal Fixed LockTime;

    internal Fixed LockAngle;

    internal Fixed LockDistance;

    internal Fixed ReferenceTime;

    internal Fixed Tick;

    internal Fixed Aim;

    internal Fixed AimX;

    internal Fixed AimY;

    internal Fixed AimDepth;

    internal Fixed Timer;

    internal Fixed[] AimHistory = new Fixed[3];

    internal StatusFlags Status;

    internal GameSettings.CIniEntry SpeedEntry;

    internal GameSettings.CIniEntry PowerEntry;

    internal GameSettings.CIniEntry ReachEntry;

    internal GameSettings.CIniEntry Config;

    internal GameSettings.CIniEntry StyleEntry;

    internal BounceType ComboState;

    internal bool ComboDone;

    internal int ComboStep;

    internal Fixed EffectTime;

    internal global::BallPhysics.PathStep Coach;

    internal RootMotion.FinalIK.AimIK AimIk;

    internal RootMotion.FinalIK.RotationLimit[] RotationLimits;

    internal UnityEngine.Vector3 AimAxis;

    internal static Fixed StepScale;

    internal long StateMask;

    internal int StateCount;

    internal int StateIndex;

    internal int[][] OutfitSlots = ArrayUtil.cjx<int>(2, 18, true);

    internal int[][] OutfitColors = ArrayUtil.cjx<int>(2, 18, true);

    internal GameSettings.CIniEntry[][] OutfitEntries = ArrayUtil.cjx<GameSettings.CIniEntry>(2, 18, true);

    internal GameSettings.CIniEntry HeightEntry;

    internal Fixed RunSpeed;

    internal Fixed WalkSpeed;

    internal Fixed SideSpeed;

    internal Fixed BackSpeed;

    internal Fixed SprintSpeed;

    internal Fixed GroundLevel;

    internal AbilityKind Ability;

    internal bool AbilityActive;

    internal bool AbilityUsed;

    internal const int TuningCount = 7;

    internal PlayerController.AiTuning[] TuningSets = ArrayUtil.cjw<PlayerController.AiTuning>(7, true);

    internal PlayerController.AiTuning EasyTuning = new PlayerController.AiTuning();

    internal PlayerController.AiTuning HardTuning = new PlayerController.AiTuning();

    internal PlayerController.AiTuning tuning = new PlayerController.AiTuning();

    internal Counter StepCount;

    /// <summary>
    /// UpdateSwing multiplies this with Court.CameraRig.Projection. A positive product selects a
    /// spawn factor of 0.65; anything else selects 0.9.
    /// </summary>
    internal Sign2 Physics = new Sign2();

    internal Sign2 PrevContext = new Sign2();

    internal Fixed ForwardBound;

    internal Fixed BackwardBound;

    internal Fixed Heading;

    internal Fixed PrevTargetAngle;

    internal Fixed PendingSteer;

    internal Fixed Momentum2;

    /// <summary>
    /// ComputeHeight returns this value divided by the ratio of 185 to the model height.
    /// </summary>
    internal Fixed Scale2;

    internal Fixed PlayerOffset;

    internal Fixed Elevation;

    internal Fixed BackWallX;

    internal Fixed ForehandOffset;

    internal Fixed HeadingLimit;

    internal Fixed ClimbMinY;

    internal Fixed ClimbMaxY;

    internal Fixed BackMin;

    internal Fixed BackMax;

    internal Fixed NearLeft;

    internal Fixed NearRight;

    internal Fixed FarLeft;

    internal Fixed FarRight;

    internal Fixed lastDepth;

    internal Fixed Peak;

    internal Fixed PeakHold;

    internal float CurrentYaw;

    internal float CurrentRoll;

    internal float YawBase;

    internal float RollBase;

    internal float BodyYaw;

    /// <summary>
    /// Holds the last direction UpdateSwing saw, or 1000 as a marker that the right-hand state was
    /// entered. The left-hand branch replaces the marker from CursorPose.x before comparing.
    /// </summary>
    internal int CurrentShot;

    internal int ActionIndex;

    internal PhaseKind Action;

    internal PhaseKind CurrentAttack;

    internal int ActionTime;

    internal int Delay;

    internal bool IsAirborne;

    internal bool Fast;

    internal string configName;

    internal UnityEngine.Vector3 Pivot = UnityEngine.Vector3.zero;

    /// <summary>
    /// Section name used for every ResolveBoneName lookup in CGameTe.ModelsIni.
    /// </summary>
    internal string ModelName;

    internal IniFile.CSection SettingsSection;

    internal static ControlInput[] ShotInputs;

    internal PlayerController.AnimSlot[] Schedules = ArrayUtil.cjw<PlayerController.AnimSlot>(32, true);

    internal LinkedPair[][] LinkedPairs = global::ArrayFactory.CreateCjUnitGrid(32, 2);

    internal SessionRecord[][] Strikes = global::ArrayFactory.CreateDaUnitGrid(2, 350);

    /// <summary>
    /// Two counters, matching the outer length of Strikes (2 by 350). ResetPlayer passes this array
    /// to ArrayUtil.ckh on every call, whether the reset is full or partial.
    /// </summary>
    internal int[] StrikeCounts = new int[2];

    internal PlayerController.SegmentBuffer PathSegments;

    private static readonly string[][] ServiceHitBaseData;

    private static readonly string[][] ServiceHitDirData;

    private static readonly string[][] ServiceReturnBaseData;

    private static readonly string[][] ServiceReturnDirData;

    private static AnimState SavedLeftSettings;

    private static AnimState SavedRightSettings;

    private const int AnimLimit = 75;

    internal static readonly string[] AnimNames;

    /// <summary>
    /// One flag per entry of the static AnimNames table, so AnimNames must already be assigned when
    /// any instance is created.
    /// </summary>
    internal bool[] AnimDirty = new bool[AnimNames.Length];

    internal static bool[] IsShotEnabled;

    internal static bool[] IsAnimUnused;

    internal static PlayerController.AnimEventKind[] ShotTypes;

    internal static PlayerController.AnimRecord[] AnimEntries;

    internal static int[] AnimHashes;

    internal static int[] SpeedHashes;

    internal static int[][] BaseLegHashes;

    internal static int SpeedParamHash;

    internal static int HeightParamHash;

    internal static CAnimList[][] AnimLists;

    internal static PlayerController.AnimSet[] BoneTable;

    internal double LoadTime;

    internal PlayingHand LoadJob;

    internal bool IsLoaded;

    internal static AssetNode.AssetBundleRef TextureBundle;

    internal PlayerController.CMirrorAnimation[] MirrorAnimations;

    private static readonly Fixed BoneLimit;

    private static readonly SkillKind[][] JointGroups;

    private static readonly float[] JointWeights;

    private static Fixed SmoothFactor;

    private static Fixed MinPower;

    private static readonly Fixed[] RallyLengths;

    private static readonly Fixed[] LobTimes;

    private static readonly Fixed[] ServeTimes;

    private static readonly Fixed[] VolleyTimes;

    private static readonly Fixed[][] CurveTable;

    private static Fixed MinAngle;

    private static readonly AnimState IdleUnit;

    private static readonly Fixed DefaultScale;

    private const int StyleCount = 5;

    internal CTooInterface Interface;

    private static readonly int[] StyleOffsetA;

    private static readonly int[] StyleOffsetB;

    private static readonly int[] ShotCooldowns;

    private static readonly SkillKind[] PrimaryJoints;

    private static readonly Fixed[] StrokeTimes;

    internal static Fixed HitThreshold;

    internal static Fixed HitMargin;

    private static readonly int[][] RandomRoll;

    internal static int[] BounceHeights;

    private static readonly Fixed[] ServeSpeeds;

    private static readonly int[] ComboCounts;

    internal Fixed HitWindow;

    private static readonly int[] HitWindows;

    private static readonly int[] HitWindowsAlt;

    private static readonly Fixed maxCharge;

    private const int ChargeStep = 1;

    private static readonly Fixed BaseBias;

    internal static int[] CostTable;

    internal static byte[] ActionRecoveryTable;

    private static readonly PhaseKind[] BodySides;

    private static readonly PhaseKind[] BodySidesAlt;

    private static readonly int[] ShotGroups;

    private static readonly Fixed[] Durations;

    private static readonly Fixed[][] OffsetTable;

    internal static int[] Priorities;

    internal static int[] Deltas;

    internal static int[] Thresholds;

    internal static int[] Orders;

    private static readonly Fixed[] styleScales;

    private static readonly Fixed[] styleOffsets;

    private static Fixed neutralValue;

    private static readonly Fixed[][] ShotCurveA;

    private static readonly Fixed[][] ShotCurveB;

    private static readonly Fixed[][] ShotCurveC;

    private static PlayerController.IkEffectorData[] LimbData;

    internal bool WasOnLeft;

    internal float GroundOffset;

    private static readonly UnityEngine.Vector3 DefaultAxis;

    internal static string[] PartNames;

    internal RootMotion.FinalIK.FullBodyBipedIK FullBodyIk;

    internal PlantHeels HeelPlanter;

    internal UnityEngine.Transform[] BoneTransforms = new UnityEngine.Transform[8];

    internal float ArmLength;

    internal Fixed Lag;

    internal PlayerController.FootStateData FootState;

    private static bool WarnedNoAnim;

    internal const int FootCount = 2;

    internal UnityEngine.Vector3 BodyDelta;

    internal bool HasMoved;

    internal bool IkStarted;

    internal float SmoothVelocity;

    internal UnityEngine.Vector3 AimPosition;

    internal Fixed PreviousTarget;

    internal bool IsReturning;

    internal global::AnimId AnimStateCurrent = global::AnimId.bhx;

    internal UnityEngine.Vector3 SavedPosition = UnityEngine.Vector3.zero;

    internal PlayerController.BodyPartRenderer[] ColorLayers = ArrayUtil.cjw<PlayerController.BodyPartRenderer>(2, true);

    internal UnityEngine.Quaternion[] DefaultRotations = new UnityEngine.Quaternion[2];

    internal System.Collections.Generic.Dictionary<string, PlayerController.MaterialEntry> SlotCache = new System.Collections.Generic.Dictionary<string, PlayerController.MaterialEntry>();

    internal System.Collections.Generic.Dictionary<string, UnityEngine.Material> MaterialLookup = new System.Collections.Generic.Dictionary<string, UnityEngine.Material>();

    private const string TexturePrefix = "Players/Textures/";

    private const string CustomPrefix = "Custom-";

    internal PlayerController.CCustomizeOutfitJobManager[] OutfitJobs = ArrayUtil.cjw<PlayerController.CCustomizeOutfitJobManager>(20, true);

    internal PlayerController.CBlendNormalJobManager BlendJobs = new PlayerController.CBlendNormalJobManager();

    internal static string[] NormalSuffixes;

    private static readonly Fixed[] BodyWeights;

    private static readonly Fixed[] AnchorOffsets;

    private static readonly Fixed[] BodyHeightsLimit;

    internal static PlayerController.ComboStep2[][] ComboTable;

    private const int ComboStart = 1;

    internal static double LastLoadTime;

    internal static int LoadCount;

    private static readonly Fixed MinSpeed;

    private static Fixed ClampMin;

    private static Fixed ClampMax;

    private static Fixed RampLow;

    private static Fixed RampHigh;

    private static readonly float[][] HeatColors;

    private static readonly Fixed[] BoostCurves;

    private static readonly Fixed ReferenceHeight;

    private static readonly Fixed ReferenceWidth;

    private static readonly FixedVector[] corners;

    private static readonly FixedVector[] edgeNormals;

    private static readonly FixedVector[] sweptPoints;

    private static readonly int[] overlapMasks;

    private static readonly Fixed[] Timers;

    private static readonly ClipSelector workMatrix;

    private static readonly global::BallPhysics.SurfaceProfile[] RowResults;

    private static readonly global::BallPhysics.SurfaceProfile[] ColumnResults;

    private static readonly global::BallPhysics.SurfaceProfile[] CellResults;

    private static readonly global::BallPhysics.SurfaceProfile BestCandidate;

    private static readonly global::BallPhysics.SurfaceProfile BestPath;

    private static readonly global::BallPhysics.SurfaceProfile ScratchCandidate;

    private static Fixed Threshold;

    internal PlayerController.BlendSlot[][][] BlendSlots = ArrayUtil.cjy<PlayerController.BlendSlot>(2, 3, 3, false);

    internal const int BlendStep = 1;

    /// <summary>
    /// Maps an animation id to an entry of BoneRigs. Ids fold by AnimOffset (25), so BoneRigs needs
    /// at least 25 entries.
    /// </summary>
    internal static Limb GetBoneRig(global::AnimId anim)
    {
        // The uint cast turns negative ids into large values, so ids below 0 and ids of 50 or more
        // both return Limb.bjy.
        if ((uint) ((int) anim) >= 50u)
        {
            return Limb.bjy;
        }
        else
        {
            // For example, anim 30 and anim 5 both read BoneRigs[5].
            return BoneRigs[(int) anim % AnimOffset];
        }
    }

    /// <summary>
    /// Folds the id by AnimOffset the same way as GetBoneRig, so anim 27 reads BoneIndexTable[2].
    /// There is no 0 to 49 test before indexing, and the entry is returned cast to int.
    /// </summary>
    internal static int GetBoneRigIndex(global::AnimId anim)
    {
        return (int) BoneIndexTable[(int) anim % AnimOffset];
    }

    /// <summary>
    /// Anchor2 is changed in place through the field, so writes through PosX, PosY and PosD change
    /// the stored anchor directly.
    /// </summary>
    internal Fixed PosX
    {
        get
        {
            return Anchor2.x;
        }
        set
        {
            Anchor2.x = value;
        }
    }

    internal Fixed PosY
    {
        get
        {
            return Anchor2.y;
        }
        set
        {
            Anchor2.y = value;
        }
    }

    internal Fixed PosD
    {
        get
        {
            return Anchor2.d;
        }
        set
        {
            Anchor2.d = value;
        }
    }

    /// <summary>
    /// The right and left views of ActionState are mutually exclusive, and both can be false at
    /// once.
    /// </summary>
    internal bool IsHandRight
    {
        get
        {
            return ActionState == PlayerController.ActionKind.Up;
        }
    }

    internal bool IsHandLeft
    {
        get
        {
            return ActionState == PlayerController.ActionKind.Down;
        }
    }

    /// <summary>
    /// Field initializers have already allocated the arrays when this body runs. The body zeroes
    /// the per-instance state and calls RefreshOutfits last, after every value set here.
    /// </summary>
    public PlayerController()
    {
        Heading = Fixed.dda(0);
        ModelSection = null;
        PrimaryAction = null;
        AnimContext = null;
        StepCount = Counter.esl;
        BlendWeight = (BlendSpeed = 0f);
        // LastImpact and LastImpactTime start at -1 rather than 0, unlike the other Fixed fields
        // set in this constructor.
        LastImpact = (LastImpactTime = Fixed.dda(-1));
        Momentum2 = Fixed.dda(0);
        CursorPose.x = (CursorPose.y = (CursorPose.d = Fixed.dda(0)));
        BaseAngleC = Fixed.dda(0);
        // Goes through the properties, so this zeroes all three components of Anchor2.
        this.PosX = (this.PosY = (this.PosD = Fixed.dda(0)));
        CarryPower = (Cooldown = Fixed.dda(0));
        ActionCost = 0;
        // Only Attributes and Modifiers are zeroed here. BaseAttributes and BonusAttributes keep
        // their default elements.
        for (int i = 0; i < 42; i++)
        {
            Attributes[i] = Fixed.dda(0);
        }

        for (int j = 0; j < 38; j++)
        {
            Modifiers[j] = Fixed.dda(0);
        }

        RefreshOutfits();
    }

    /// <summary>
    /// Runs a small state machine over CurrentShot and ShotsLeft. Entering the right-hand state
    /// arms two spawns. In the other state, a reversed or zero direction can re-arm a count
    /// computed from CursorPose.x. The final block then releases pending spawns one per call, paced
    /// from LastShotTime.
    /// </summary>
    internal void UpdateSwing(int direction)
    {
        if (this.IsHandRight)
        {
            // 1000 marks the right-hand state. While the marker stands, repeated calls do not
            // re-arm ShotsLeft or restamp LastShotTime.
            if (CurrentShot != 1000)
            {
                CurrentShot = 1000;
                ShotsLeft = 2;
                LastShotTime = CGameTe.MatchTimer.dcm();
            }
        }
        else
        {
            // On leaving the right-hand state, the marker is replaced with a value derived from
            // CursorPose.x, so the next comparison uses a real direction instead of 1000.
            if (CurrentShot == 1000)
            {
                CurrentShot = FixedMath.dbv(CursorPose.x).dcm();
            }

            if (direction != CurrentShot)
            {
                // Re-arming needs both Fixed tests to pass: one on CursorPose.x against 350, and
                // one on the match timer against LastShotTime plus 1000. For example, a stamp of
                // 5000 compares the timer with 6000.
                if (Fixed.ddv(FixedMath.dbi(CursorPose.x), FixedFactory.dey(350)) && Fixed.def(CGameTe.MatchTimer, LastShotTime + 1000))
                {
                    // Only a reversal (direction equal to -CurrentShot) or a direction of zero
                    // re-arms. A change to any other direction is just recorded below.
                    if (direction == -CurrentShot || direction == 0)
                    {
                        // The new count comes from CursorPose.x combined with 220 through
                        // Fixed.ddp, then converted with dcm.
                        ShotsLeft = Fixed.ddp(FixedMath.dbi(CursorPose.x), FixedFactory.dey(220)).dcm();
                    }
                }

                // Recorded whether or not the count was re-armed, so the next call compares
                // against this direction.
                CurrentShot = direction;
            }
        }

        // Releases at most one spawn per call. It acts only while ShotsLeft is non-zero and the
        // timer test passes against LastShotTime offset by a term built from CursorPose.x and 40.
        if (ShotsLeft != 0 && Fixed.ddw(CGameTe.MatchTimer, Fixed.dem(LastShotTime, Fixed.dei(FixedMath.dbi(CursorPose.x), 40))))
        {
            // If the CursorPose.x test against 190 fails, or Court.FileName is null, the else
            // branch cancels every pending spawn instead of waiting.
            if (Fixed.ddv(FixedMath.dbi(CursorPose.x), FixedFactory.dey(190)) && Court.FileName != null)
            {
                float factor = Physics * Court.CameraRig.Projection > 0 ? 0.65f : 0.9f;
                ShotsLeft--;
                LastShotTime = CGameTe.MatchTimer.dcm();
                // The spawn position is PosX.dde() divided by 16 and truncated toward zero. For
                // example, 100 gives 6 and -100 gives -6.
                Court.RequestSpawn(CourtSlot, false, global::HitResult.bik, (int) (this.PosX.dde() / 16f), true, 0, -1, factor);
            }
            else
            {
                ShotsLeft = 0;
            }
        }
    }

    /// <summary>
    /// A partial reset only passes StrikeCounts to ArrayUtil.ckh. A full reset first clears caches,
    /// resets every animation's speed, disposes the shadow and unlinks the descriptor's owner, then
    /// calls BlendJobs.ComputeWeights.
    /// </summary>
    internal void ResetPlayer(bool full = false)
    {
        if (full)
        {
            ClearCaches();
            for (int i = 0; i < 69; i++)
            {
                Animations[i].ResetSpeed();
            }

            // Set to null after disposal so a second full reset skips it.
            if (ShadowObject != null)
            {
                ShadowObject.Dispose();
                ShadowObject = null;
            }

            // The UnityEngine.Object cast makes this use Unity's overloaded equality, which also
            // treats a destroyed object as null.
            if ((UnityEngine.Object) playerDesc != (UnityEngine.Object) null)
            {
                playerDesc.m_Owner = null;
            }

            BlendJobs.ComputeWeights();
        }

        ArrayUtil.ckh<int>(StrikeCounts);
    }

    /// <summary>
    /// Every name-based lookup below except SetBoneWithSuffix goes through here. It passes
    /// ModelName and the name to CGameTe.ModelsIni.emz, with the name repeated as the last
    /// argument.
    /// </summary>
    internal string ResolveBoneName(string name)
    {
        return CGameTe.ModelsIni.emz(ModelName, name, name);
    }

    /// <summary>
    /// With no suffix, or when the plain name exists, this sets that bone directly. Otherwise it
    /// first calls itself with active false and no suffix, which hands the plain name to
    /// SetBonesActive as inactive. It then tries suffix letters downward from the given one.
    /// </summary>
    internal void SetBoneWithSuffix(string name, bool active, char suffix = '\0')
    {
        if (suffix != 0 && FindBone(name, false) == null)
        {
            SetBoneWithSuffix(name, false, '\0');
            // For example, name Arm with suffix 'c' tries Armc, then Armb, then Arma, and stops at
            // the first bone found.
            for (; suffix >= 'a'; suffix--)
            {
                string candidate = string.Concat(name, suffix.ToString());
                if (FindBone(candidate, false) != null)
                {
                    name = candidate;
                    break;
                }

                // For a name ending in 't', only the first suffixed candidate is tried. On a miss
                // the method returns without any call beyond the earlier inactive one.
                if (name[name.Length - 1] == 't')
                {
                    return;
                }
            }

            // Reached after a match, or after the loop runs past 'a' with no match. In the second
            // case suffix is below 'a' and this check is false.
            CAssert.Check(suffix >= 'a', "");
        }

        // The name reaching here has not been passed through ResolveBoneName, unlike in
        // SetBoneValue and FindBone2.
        SetBonesActive(name, active, true);
    }

    /// <summary>
    /// Resolves the model-specific name first, then forwards the value and the recursive flag to
    /// SetBoneScale.
    /// </summary>
    internal void SetBoneValue(string name, float value, bool recursive = false)
    {
        name = ResolveBoneName(name);
        SetBoneScale(name, value, recursive);
    }

    /// <summary>
    /// Returns null for a missing bone. must_exist only decides whether the warning is logged, and
    /// the warning shows the resolved name rather than the caller's.
    /// </summary>
    internal SkinMeshRig.BoneEntry FindBone2(string name, bool must_exist = true)
    {
        name = ResolveBoneName(name);
        SkinMeshRig.BoneEntry entry = FindBone(name, false);
        if (entry == null & must_exist)
        {
            UnityEngine.Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[] { name, CourtSlot });
        }

        return entry;
    }

    /// <summary>
    /// Always requests the warning on a miss, and returns null instead of throwing, so callers must
    /// test the result.
    /// </summary>
    internal UnityEngine.Transform GetBoneTransform(string name)
    {
        SkinMeshRig.BoneEntry entry = FindBone2(name, true);
        if (entry != null)
        {
            return entry.bone;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A negative index is returned unchanged after the warning, so callers must check for it
    /// before indexing.
    /// </summary>
    internal int GetBoneIndex(string name)
    {
        name = ResolveBoneName(name);
        int index = FindBoneIndex(name);
        if (index < 0)
        {
            UnityEngine.Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[] { name, CourtSlot });
        }

        return index;
    }

    /// <summary>
    /// Builds both values from the constant 225 alone, with no instance state, so every call gives
    /// the same pair. ratio is derived from baseValue through Fixed.ddk and Fixed.dej.
    /// </summary>
    internal static void ComputeBaseVectors(out Fixed baseValue, out Fixed ratio)
    {
        baseValue = Fixed.dcv(225);
        ratio = Fixed.dej(2, Fixed.ddk(baseValue, 1));
    }

    /// <summary>
    /// Scales the head, both feet and both hands by one value, and the three racket bones by
    /// another. Each bone name is resolved through ResolveBoneName.
    /// </summary>
    internal void Bozo()
    {
        Fixed baseValue, ratio;
        ComputeBaseVectors(out baseValue, out ratio);
        float bodyScale = baseValue.dde();
        float racketScale = ratio.dde();
        // When the bph flag is clear on CGameTe.MainCourt.Ball, the body scale is inverted. The
        // racket scale then becomes 10 divided by the rig's Scale, replacing the
        // ComputeBaseVectors ratio; for example, Scale 2 gives 5.
        if ((CGameTe.MainCourt.Ball & global::CourtFlags.bph) == 0)
        {
            bodyScale = 1f / bodyScale;
            racketScale = 10f / Scale;
        }

        SetBoneValue("Head", bodyScale, true);
        SetBoneValue("FootL", bodyScale, true);
        SetBoneValue("FootR", bodyScale, true);
        SetBoneValue("HandL", bodyScale, true);
        SetBoneValue("HandR", bodyScale, true);
        SetBoneValue("Racket", racketScale, true);
        SetBoneValue("RacketVisible", racketScale, true);
        SetBoneValue("RacketMirrored", racketScale, true);
    }

    /// <summary>
    /// Turns a Fixed bone-space offset into a court point. The offset is scaled by 0.01, divided by
    /// Scale times the bone's own scale, and transformed by the bone. y and z then go to
    /// ConfigStore.dzi, and the result is multiplied by 100. For example, offset (100, 0, 0) with
    /// Scale 1 and bone scale 2 becomes local (0.5, 0, 0).
    /// </summary>
    internal void ToCourtPoint(SkinMeshRig.BoneEntry entry, FixedVector point, out UnityEngine.Vector3 result)
    {
        UnityEngine.Vector3 local = FixedFactory.dff(ref point) * 0.01f;
        local /= Scale * SkinMeshRig.GetBoneScale(entry);
        result = entry.bone.TransformPoint(local);
        ConfigStore.dzi<float>(ref result.y, ref result.z);
        result = result * 100f;
    }

    /// <summary>
    /// Same conversion as ToCourtPoint, except the supplied matrix replaces the bone's transform.
    /// entry only contributes its scale, and the matrix is passed by ref but only read.
    /// </summary>
    internal void ToCourtPointMatrix(SkinMeshRig.BoneEntry entry, FixedVector point, out UnityEngine.Vector3 result, ref UnityEngine.Matrix4x4 matrix)
    {
        UnityEngine.Vector3 local = FixedFactory.dff(ref point) * 0.01f;
        local /= Scale * SkinMeshRig.GetBoneScale(entry);
        result = matrix.MultiplyPoint3x4(local);
        ConfigStore.dzi<float>(ref result.y, ref result.z);
        result = result * 100f;
    }

    /// <summary>
    /// Converts ToCourtPoint's Vector3 result back to a FixedVector through FixedFactory.dfh.
    /// </summary>
    internal void ToCourtPointGl(SkinMeshRig.BoneEntry entry, FixedVector point, out FixedVector result)
    {
        UnityEngine.Vector3 world;
        ToCourtPoint(entry, point, out world);
        result = FixedFactory.dfh(ref world);
    }

    /// <summary>
    /// Matrix counterpart of ToCourtPointGl, using ToCourtPointMatrix before the FixedFactory.dfh
    /// conversion.
    /// </summary>
    internal void ToCourtPointGlMatrix(SkinMeshRig.BoneEntry entry, FixedVector point, out FixedVector result, ref UnityEngine.Matrix4x4 matrix)
    {
        UnityEngine.Vector3 world;
        ToCourtPointMatrix(entry, point, out world, ref matrix);
        result = FixedFactory.dfh(ref world);
    }

    /// <summary>
    /// Vector3 form of ToCourtPoint. With raw set, the dzi step on y and z and the multiply by 100
    /// are skipped, so the result stays in the transform's own world units.
    /// </summary>
    internal void ToWorldPoint(SkinMeshRig.BoneEntry entry, UnityEngine.Vector3 point, out UnityEngine.Vector3 result, bool raw = false)
    {
        point *= 0.01f;
        point /= Scale * SkinMeshRig.GetBoneScale(entry);
        result = entry.bone.TransformPoint(point);
        if (!raw)
        {
            ConfigStore.dzi<float>(ref result.y, ref result.z);
            result = result * 100f;
        }
    }

    /// <summary>
    /// Matrix form of ToWorldPoint without the raw option, so the dzi step on y and z and the
    /// multiply by 100 are always applied.
    /// </summary>
    internal void ToWorldPointMatrix(SkinMeshRig.BoneEntry entry, UnityEngine.Vector3 point, out UnityEngine.Vector3 result, ref UnityEngine.Matrix4x4 matrix)
    {
        point *= 0.01f;
        point /= Scale * SkinMeshRig.GetBoneScale(entry);
        result = matrix.MultiplyPoint3x4(point);
        ConfigStore.dzi<float>(ref result.y, ref result.z);
        result = result * 100f;
    }

    internal Fixed ComputeHeight()
    {
        // The Height key is read from ModelSection with "185" passed as the text argument to elz.
        // With no ModelSection, the height is 185.
        Fixed height = (object) ModelSection != null
                ? new Fixed(ModelSection.elz("Height", "185", true))
                : FixedFactory.dew(185);
        // Returns the player's height scale (Scale2, height / 185) divided by 185 / model height:
        // a 185 model keeps it. A configured height of zero would divide by zero.
        Fixed ratio = Fixed.dej(185, height);
        return Fixed.ddp(Scale2, ratio);
    }

    /// <summary>
    /// The animations bkd and ble get CourtOffset unchanged. Every other id keeps x and d, and gets
    /// a y that combines CourtOffset.y with 40 plus extra and PlayerOffset, through Fixed.ddi and
    /// Fixed.deh.
    /// </summary>
    internal FixedVector GetRootOffset(global::AnimId anim, int extra = 0)
    {
        if (anim != global::AnimId.bkd && anim != global::AnimId.ble)
        {
            // extra defaults to 0, so the usual term uses 40; for example, extra 5 uses 45.
            return new FixedVector(CourtOffset.x, Fixed.ddi(CourtOffset.y, Fixed.deh(40 + extra, PlayerOffset)), CourtOffset.d);
        }
        else
        {
            return CourtOffset;
        }
    }
}
