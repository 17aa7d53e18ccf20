/*
 * Holds the state of one court match: match phase and scoring counters, camera rig settings, scene
 * objects and the court texture, all shared as fields across this partial class. The constructor
 * sets a default saved camera and gives each of the four players a court slot. Unload tears down
 * scene objects and resets players, while ApplyCameraLayout picks single or split screen from
 * which sides have human players and derives the view scale and border widths. LoadCourtAssets
 * resolves the court folder, loads the court texture (optionally blended with a "_used" texture),
 * copies HUD positions and then calls BuildCourt. CourtSettings must be set before LoadCourtAssets
 * is called.
 */
using System;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

internal partial class CCourt
{
    /// <summary>
    /// Starts at bjv, which HasMode treats as "no mode set".
    /// </summary>
    internal MatchPhase Phase = MatchPhase.bjv;

    internal MatchPhase LastPhase;

    internal string CourtName;

    internal string FileName;
    /// <summary>
    /// Fixed set count shared by every court instance.
    /// </summary>
    internal const int SetCount = 2;

    internal string MapName = string.Empty;

    internal string BackgroundName;

    internal string Label;

    internal HitResult LeftTeam;

    internal HitResult PendingState;

    internal int NextPointTime;

    internal int BaseX;

    internal int ElapsedTicks;

    internal int GamesRight;

    internal int CallIndex;

    internal int HomeIndex;

    /// <summary>
    /// Timing and layout constants shared by the court code; ScreenWidth is the 640-unit virtual
    /// width that ApplyCameraLayout also uses as a literal.
    /// </summary>
    internal const int RallyTimeout = 137;

    internal const int MatchTimeLimit = 1189;

    internal const int ScreenWidth = 640;

    /// <summary>
    /// LoadCourtAssets compares the chosen court index to this value, so court 7 loads without the
    /// 2D background bundle.
    /// </summary>
    internal const int BaseCourtCount = 7;

    internal const int PlayerSlots2 = 4;

    internal const int BallRadius = 150;

    internal const int BoundaryLength = 1800;

    internal const int BackCourtLength = 1800;

    internal const int MaxSpeed = 800;

    internal const int DistanceScale = 1000;

    internal const int FarDistance = 2000;

    internal const int NetPostDistance = 1850;

    internal const int MinLeftBound = -845;

    internal const int OpponentStartX = 350;

    internal const int LaneCount = 8;

    /// <summary>
    /// Same index that LoadCourtAssets forces in trial mode, where it uses the literal 7.
    /// </summary>
    internal const int TrialCourtIndex = 7;

    /// <summary>
    /// Matches the default of the Intern/AutoNbBaseCourt setting read in CourtFolderPath.
    /// </summary>
    internal const int DefaultCourtCount = 8;

    internal const int BitsPerRow = 32;

    internal const int FrameMask = 31;

    internal const int TeamSize = 2;

    internal const int SideCount = 2;

    internal const int CloseRange = 10;

    internal const float CrowdCapacity = 50f;

    internal const float AngleFactorLow = 0.4f;

    internal const float AngleFactorHigh = 0.8f;

    internal const float ShadeFactor = 0.6f;

    internal const float HalfFactor = 0.5f;

    internal int CourtIndex;

    internal int ScoreTicks;

    internal int ExtraSeconds;

    internal int BounceCount;

    internal int CallKind;

    internal int RandomState;

    internal int ActivePlayerIndex;

    internal CourtFlags Ball;

    internal CameraMode2 CameraMode;

    internal CameraMode2 NextServeState;

    internal Difficulty2 Scoreboard;

    internal BallState Crowd;

    /// <summary>
    /// Set true both here and again in the constructor.
    /// </summary>
    internal bool IsInitialized = true;

    internal bool HasServed;

    internal bool IsServing;

    internal bool IsRallyActive;

    internal bool IsReady;

    internal bool IsBallInPlay;

    internal bool IsNetHit;

    internal bool IsOnline;

    internal bool BallOut;

    internal bool Dropped;

    internal bool IsPaused;

    internal bool IsLastRallyShot;

    internal bool IsChallengeOpen;

    internal bool IsCameraLocked;

    internal bool IsPlaybackPaused;

    internal bool IsRanked;

    internal bool ClockEnabled;

    internal bool IsCrowdCheering;

    internal bool IsDebugLogging;

    internal bool HideIndicator;

    internal bool IsHintShown;

    internal bool ColonVisible;

    internal bool IsSoundOn;

    internal bool IsTrialMode;

    internal bool IsDemoMode;

    internal bool IsFirstFrame;

    /// <summary>
    /// Defaults to true, unlike the other flags in this group.
    /// </summary>
    internal bool IsCameraSmoothed = true;

    internal CourtFlags2 CurrentOverlay;

    internal ReplayStopFlags CourtFlags;

    internal float ElapsedSeconds;

    internal float ZoomLevel;

    /// <summary>
    /// Blend amount that the current CourtTexture was built with; LoadCourtAssets compares it to
    /// the configured value to decide whether to rebuild.
    /// </summary>
    internal float AttritionAmount;

    internal ArcadeMode Map;
    internal int SpeedIndex;
    internal int ExpectedSlot;
    internal int PlayerIndex;
    /// <summary>
    /// Reference rig for single screen; ApplyCameraLayout copies it into CameraRig before reading
    /// back the live camera values.
    /// </summary>
    internal CameraRig2 SavedCamera = new CameraRig2();
    /// <summary>
    /// Working rig. Split screen may overwrite it with fixed values, and single screen refills it
    /// from the main camera.
    /// </summary>
    internal CameraRig2 CameraRig = new CameraRig2();
    internal string TextureFolder;
    internal string ClockText;
    internal string ClockTextNoColon;
    internal string ModeName;
    /// <summary>
    /// Path of the texture now in CourtTexture; with AttritionAmount it lets LoadCourtAssets skip
    /// an unneeded reload.
    /// </summary>
    internal string LoadedCourtName;
    internal string[] PlayerNames = new string[2];
    internal string[] PlayerInitials = new string[2];

    internal IniFile CourtSettings;

    internal IniFile.CSection CameraSection;

    internal string ScreenLabel;

    internal string Author;

    internal string Description;

    internal CMenu MainMenu;

    internal CMenu PauseMenu;
    internal CMenu OptionsMenu;
    internal CMenu Menu;
    internal GameSettings.CIniEntry SetCountEntry;
    internal GameSettings.CIniEntry ConfigEntry;

    /// <summary>
    /// Released through ConfigStore.Free together with IsTextureOwned, so the two must always be
    /// updated as a pair.
    /// </summary>
    internal Texture2D CourtTexture;

    internal int Handicap;

    internal int FadeFrames;
    internal int Flags;

    internal global::ActionKind ActionMode;
    internal int CurrentPlayer;
    internal int GamesPlayed;
    internal int DoubleFaults;
    internal int Aces;
    internal int Rank;
    internal int BounceFrame;
    internal int ActiveSideCount;
    internal bool[] FlagsPerPlayer = new bool[2];
    internal int ActivePlayer;
    internal int ActiveIndex;
    internal int[] FirstPairIndices = new int[2];

    internal int[] PlayerAces = new int[2];
    internal int LastHitPlayer;
    internal int LastBounceSide;
    internal int NetCount;
    internal int PrevNextTurn;
    internal int FaultCount;
    internal int[] PlayerScores = new int[2];

    internal int[] CounterBuffer = new int[7];

    /// <summary>
    /// Five rows of two entries, one entry per side.
    /// </summary>
    internal int[][] PointHistory = ArrayUtil.cjx<int>(5, 2, true);

    internal int[][] GameHistory = ArrayUtil.cjx<int>(5, 2, true);

    internal int[] FaultCounts = new int[2];

    internal int[] ReturnBlock = new int[2];

    internal int[] SetTimes = new int[6];

    internal int[] TimeBonus = new int[6];
    internal int SeedTick;
    internal int HitCount;
    internal int VolleyCount;
    internal int DeuceCount;
    internal int HistoryDepth;
    internal int LobCount;

    internal int ActiveIndex2;

    internal int SliceCount;

    internal int VolleyRunCount;

    internal int GoalCount;

    internal int PrevRound;

    internal CourtBehaviour[][] PlayerSlots = ArrayFactory.CreateCourtCellGrid(6, 2);

    internal CourtBehaviour[][] CourtZones = ArrayFactory.CreateCourtCellGrid(8, 2);

    internal CourtBehaviour[] LeftZones = ArrayUtil.cjw<CourtBehaviour>(2, true);

    internal CourtBehaviour[] BaseStats = ArrayUtil.cjw<CourtBehaviour>(2, true);

    internal string AudioBank = string.Empty;

    internal float BallHeight;
    internal float BallDepth;

    internal float BallSpeed;

    internal float SpeedFactor;

    internal float WindZ;

    internal float Gravity;

    internal Fixed CourtZone01;

    internal Fixed CourtZone02;

    internal Fixed CourtZone03;

    internal Fixed CourtZone04;

    internal Fixed CounterBalance;

    internal Fixed CourtZone06;

    internal Fixed CourtZone07;

    internal Fixed BaseSpeed;

    internal Fixed CourtZone09;

    internal Fixed AimBias;

    internal Fixed CourtZone11;

    internal Fixed CourtZone12;

    internal Fixed CourtZone13;

    internal Fixed CourtZone14;

    internal Fixed CourtZone15;

    internal Fixed CourtZone16;

    internal Fixed CourtZone17;

    internal Fixed CourtZone18;

    internal Fixed CourtZone19;

    internal Fixed CourtZone20;

    internal Fixed CourtZone21;

    internal AnnouncementType BallTrail;

    internal AnnouncementType ShadowTrail;

    internal bool IsEvenFrame;

    internal bool CanStrike;

    internal bool BallInPlay;

    internal bool AutoSwing;

    internal bool IsEnabled;

    internal bool IsArmed;

    internal bool IsFlipped;

    /// <summary>
    /// Ownership flag passed to ConfigStore.Free whenever CourtTexture is released or replaced.
    /// </summary>
    internal bool IsTextureOwned;

    internal int ActiveSeat;

    internal int LeftPlayerId;

    internal int ExpectedSeat;

    internal int CameraPreset;

    internal CourtFlags Result;

    internal CCourt.ActionKind LastAction;

    internal CourtOptions Flags2;

    internal int Seed;
    internal int ElapsedFrames;
    internal int MessageY;
    internal int RallyFrames;
    internal int BitmaskEnabled;
    internal int AliveMask;
    internal GameMode Mode3;
    internal ServeKind CurrentServeKind;
    internal BallPhysics Ball2 = new BallPhysics();
    /// <summary>
    /// Four players; the constructor numbers their CourtSlot 0 to 3, and ApplyCameraLayout maps
    /// slot parity to a side.
    /// </summary>
    internal PlayerController[] Players = ArrayUtil.cjw<PlayerController>(4, true);
    internal AnimState[] Actors = ArrayUtil.cjw<AnimState>(18, true);
    internal Sign2 Effects = new Sign2();
    internal float ViewScale;
    internal float DirectionSign;
    internal float ClampLeft;
    internal float ClampRight;
    internal float WideBorderWidth;
    internal GameObject CourtRoot;
    internal CObject3D LeftMarker;
    internal CObject3D Banner;
    internal CObject3D CourtMarker;

    internal CObject3D BallObject;

    internal CObject3D[] BallBoys = new CObject3D[2];

    internal CObject3D NetObject;

    internal CObject3D ShadowObject;

    internal CObject3D[] BallBoyStands = new CObject3D[4];

    internal Transform CameraTarget;
    internal Transform CameraPivot;
    internal Quaternion CameraRotation;

    internal Quaternion PivotRotation;

    internal Vector3 CachedEulerAngles;

    internal CObject3D[] CameraMen = new CObject3D[2];

    internal CObject3D[] CrowdObjects = new CObject3D[10];

    internal CObject3D[] LineJudgeMarkers = new CObject3D[4];

    internal CObject3D[] CrowdAnimObjects = new CObject3D[8];

    internal CAnimator[] Animators = new CAnimator[10];

    internal CCrowdAnimator[] CrowdAnimators = new CCrowdAnimator[8];

    /// <summary>
    /// Four-level grid sized 2x2x2xSeatZoneCount; Unload walks every level and disposes each
    /// non-null cell.
    /// </summary>
    internal CObject3D[][][][] CourtObjectGrid = ArrayUtil.cjz<CObject3D>(2, 2, 2, CStadium.SeatZoneCount, true);

    internal CCourt.ColliderEntry[] ColliderEntries;

    internal CAnim3D[] AnimClips = ArrayUtil.cjw<CAnim3D>(13, true);

    internal CStadium Stadium = new CStadium();

    internal ObjectSet AimController = new ObjectSet();

    internal LinkedPair[][] ShotBuffers = ArrayFactory.CreateCjUnitGrid(32, 2);

    internal TextureSwapper[] CourtParts = ArrayUtil.cjw<TextureSwapper>(5, true);

    internal Texture2D BackdropTexture;

    /// <summary>
    /// Ownership flag for BackdropTexture, passed to ConfigStore.Free in Unload.
    /// </summary>
    internal bool IsBackdropOwned;

    internal int BackdropIndex;

    internal bool IsBackdropReady;

    /// <summary>
    /// 1024 * 1024 = 1048576 bytes.
    /// </summary>
    const int MaxFileSize = 1024 * 1024;

    /// <summary>
    /// Static, so the background bundle is opened once and then reused by every court instance.
    /// </summary>
    private static AssetBundle CourtBundle;

    private static string[] LoadedPaths;

    const string HtmlFooter = "</body>\n</html>\n";

    internal static string DefaultLocale;

    internal static string CurrentSceneName;

    const int NoneCode = -111;

    const int DefaultAlpha = 250;

    const int BaseDelay = 15;

    internal Effect CourtRenderer;

    private static CObject3D SharedObject;

    /// <summary>
    /// -1 means no court index has been set yet.
    /// </summary>
    internal int CurrentCourtIndex = -1;

    /// <summary>
    /// Seeds the saved single-screen camera with fixed angle, height, distance and focal values,
    /// and gives each player a slot.
    /// </summary>
    internal CCourt()
    {
        IsInitialized = true;
        SavedCamera.Angle = 0.3008f;
        SavedCamera.Height = 885f;
        SavedCamera.Dist = 3088f;
        SavedCamera.Focal = 1.4356f;
        SavedCamera.Projection.Set(1);

        // Slot equals array position, so an even slot is side 0 and an odd slot is side 1 in
        // ApplyCameraLayout.
        for (int i = 0; i < 4; i++)
        {
            Players[i].CourtSlot = i;
        }
        CourtZone04 = Fixed.dda(1);
    }

    /// <summary>
    /// Full unload that also frees settings, textures and scene objects.
    /// </summary>
    internal void Reset2()
    {
        Unload(true);
    }

    internal bool HasMode()
    {
        return Phase != MatchPhase.bjv;
    }

    /// <summary>
    /// Returns true when any bit of flag is set in CourtFlags, so a combined flag matches if even
    /// one of its bits is present.
    /// </summary>
    internal bool HasFlag(ReplayStopFlags flag)
    {
        return (CourtFlags & flag) != 0;
    }

    /// <summary>
    /// True only when at least one side is active and neither side has a fault count.
    /// </summary>
    internal bool IsServeReady()
    {
        return ActiveSideCount != 0 && FaultCounts[0] == 0 && FaultCounts[1] == 0;
    }

    /// <summary>
    /// Reset the court's values.
    /// </summary>
    /// <param name="resetMemory">Flag to reset the court memory.</param>
    internal void Unload(bool resetMemory = false)
    {
        int i;
        // With resetMemory false, only the players are reset, and scene objects and textures stay
        // loaded.
        if (resetMemory)
        {
            CourtSettings = null;
            ConfigStore.Free(ref CourtTexture, IsTextureOwned);

            this.Stadium.ClearStadium();
            // Each disposed cell is set to null, so a second full unload skips it rather than
            // disposing it again.
            for (i = 0; i < this.CourtObjectGrid.Length; ++i)
            {
                for (int j = 0; j < this.CourtObjectGrid[i].Length; ++j)
                {
                    for (int m = 0; m < this.CourtObjectGrid[i][j].Length; ++m)
                    {
                        for (int k = 0; k < this.CourtObjectGrid[i][j][m].Length; ++k)
                        {
                            if (this.CourtObjectGrid[i][j][m][k] != null)
                            {
                                this.CourtObjectGrid[i][j][m][k].Dispose();
                                this.CourtObjectGrid[i][j][m][k] = null;
                            }
                        }
                    }
                }
            }

            for (i = 0; i < this.CrowdAnimObjects.Length; ++i)
            {
                if (this.CrowdAnimObjects[i] != null)
                {
                    this.CrowdAnimObjects[i].Dispose();
                    this.CrowdAnimObjects[i] = null;
                }
            }

            for (i = 0; i < this.AnimClips.Length; ++i)
            {
                this.AnimClips[i].ResetSpeed();
            }

            // The two CorridorObjects entries are released only when CourtRoot exists.
            if (CourtRoot != null)
            {
                ConfigStore.dzt(ref CourtRoot);
                ConfigStore.dzt(ref CorridorObjects[0]);
                ConfigStore.dzt(ref CorridorObjects[1]);
            }

            // LeftMarker acts as the guard for the whole group of court-level objects, since all
            // of them are disposed together in this block.
            if (this.LeftMarker != null)
            {
                this.CourtMarker.Dispose();
                this.CourtMarker = null;
                this.LeftMarker.Dispose();
                this.LeftMarker = null;
                this.Banner.Dispose();
                this.Banner = null;
                this.NetObject.Dispose();
                this.NetObject = null;
                this.ShadowObject.Dispose();
                this.ShadowObject = null;
                this.Ball2.Dispose();
                this.Ball2 = null;
                this.BallObject.Dispose();
                this.BallObject = null;
                // BallBoys and CameraMen both have two entries, so one loop handles both arrays.
                for (i = 0; i < 2; ++i)
                {
                    if (this.BallBoys[i] != null)
                    {
                        this.BallBoys[i].Dispose();
                    }
                    if (this.CameraMen[i] != null)
                    {
                        this.CameraMen[i].Dispose();
                    }
                }

                for (i = 0; i < 4; ++i)
                {
                    if (this.BallBoyStands[i] != null)
                    {
                        this.BallBoyStands[i].Dispose();
                    }
                    this.LineJudgeMarkers[i].Dispose();
                }

                ArrayUtil.ckh<CAnimator>(this.Animators);

                ArrayUtil.ckh<CCrowdAnimator>(this.CrowdAnimators);
            }

            // Backdrop is freed according to its own ownership flag, apart from the court texture.
            ConfigStore.Free(ref BackdropTexture, IsBackdropOwned);
        }

        // Runs in both modes and forwards the flag, so each player decides how much of its state
        // to clear.
        for (i = 0; i < 4; ++i)
        {
            this.Players[i].ResetPlayer(resetMemory);
        }

        // Court part textures are released only on a full reset, after the players.
        if (resetMemory)
        {
            for (i = 0; i < 5; ++i)
            {
                this.CourtParts[i].Release();
            }
        }
    }

    /// <summary>
    /// Configures the court cameras for single or split screen.
    /// </summary>
    internal void ApplyCameraLayout(bool initial = false)
    {
        bool splitScreen;
        int i;

        // humanMask collects one bit per side: slot parity (j & 1) picks bit 0 or bit 1. With
        // humans in slots 0 and 3, for example, the mask is 1 | 2 = 3.
        int humanMask = i = 0;
        for (int j = 0; j < 4; j++)
        {
            // When the status is Online, players whose IsDiving is set do not count toward the
            // mask.
            if (Players[j].Profile.Soul == PlayerRole.fdp && (MatchState2.ieg != MatchState2.EStatus.Online || !Players[j].IsDiving))
            {
                humanMask |= 1 << (j & 1);
            }
        }

        Stadium.AspectCropped = false;
        // Outside brw mode, a camera mode setting of 5 or more is reset to 3.
        if (this.Stadium.Mode4 != MatchType.brw)
        {
            if (CGameTe.CameraModeEntry.cme() >= 5)
                CGameTe.CameraModeEntry.cmh(3.0);
        }

        DemoMode m_DemoMode = GameSettings.m_DemoMode;
        int splitMode = CGameTe.SplitScreenEntry.cme();
        // A running demo turns split mode 1 into 0, so demos never split on their own.
        if (m_DemoMode == DemoMode.Running && splitMode == 1)
        {
            splitMode = 0;
        }
        // Split screen applies when split mode is 2. Under mode 1 it needs humans on both sides
        // (mask 3) and either a status other than Online or IsFlagSet.
        splitScreen = (splitMode == 2 || (splitMode == 1 && humanMask == 3 && (MatchState2.ieg != MatchState2.EStatus.Online || IsFlagSet())));
        // Scale against a 4:3 reference. A display ratio of 16/9 gives 1.3333 / 1.7778 = 0.75.
        ViewScale = 1.3333334f / RectUtil.m_Ratio;
        // Court width in virtual units. A scaled aspect of 16/9 gives 640 * 1.7778 / 1.3333 ≈
        // 853.3.
        float courtWidth = 640f * Stadium.GetScaledAspect() / 1.3333334f;
        if (splitScreen)
        {
            // Each split view gets half the height, so the scale is halved.
            ViewScale *= 0.5f;
        }
        // Values within 0.001 of 1 snap to exactly 1 so the later comparisons with 1 behave
        // predictably.
        if (Mathf.Abs(this.ViewScale - 1f) < 0.001f)
        {
            this.ViewScale = 1f;
        }
        // At a scale of 0.75, viewWidth is 853.3, and each border is (853.3 - 640) / 2 ≈ 106.7
        // units; the border is negative when the view is narrower than 640.
        float viewWidth = 640f / this.ViewScale;
        this.WideBorderWidth = (viewWidth - 640f) * 0.5f;
        // Scale of 1 or less means a view at least 640 wide; ClampLeft is kept at 0 or above,
        // while ClampRight may go negative.
        if (this.ViewScale <= 1f)
        {
            this.ClampLeft = Mathf.Max(0f, (courtWidth - viewWidth) * 0.5f);
            this.ClampRight = (courtWidth - viewWidth) * 0.5f;
        }
        else
        {
            // A scale above 1 compares the scaled court against 640, and ClampLeft is floored to a
            // whole unit.
            this.ClampLeft = Mathf.Floor((courtWidth * this.ViewScale - 640f) * 0.5f);
            this.ClampRight = (courtWidth * this.ViewScale - 640f) * 0.5f;
        }
        // Clamps under half a unit are treated as 0.
        if (Mathf.Abs(this.ClampLeft) < 0.5f)
            this.ClampLeft = 0.0f;
        // Passes the border width and three values derived from it (its negative part, the left
        // edge at -border and the right edge at 640 + border) under the Intern section.
        ConfigStore.Config.eni("Intern", "WideBorder", (double)this.WideBorderWidth);
        ConfigStore.Config.eni("Intern", "WideBorderNeg", (double)Mathf.Min(0.0f, this.WideBorderWidth));
        ConfigStore.Config.eni("Intern", "WideBorderLeft", (double)-this.WideBorderWidth);
        ConfigStore.Config.eni("Intern", "WideBorderRight", (double)(640f + this.WideBorderWidth));
        if (splitScreen)
        {
            // Split screen enables the second court camera.
            this.CameraMode = CameraMode2.SecondServe;
            CGameTe.CourtCameras[1].SetActive(true);
            if (Stadium.Mode4 == MatchType.brw || ConfigStore.Config.ena("Camera", "Custom", false))
            {
                // In brw mode, or when Camera/Custom is set, fixed split-screen rig values replace
                // the current ones.
                this.CameraRig.Angle = 0.1492f;
                this.CameraRig.Height = 459f;
                this.CameraRig.Dist = 3293f;
                this.CameraRig.Focal = 1.4859f;
            }
            // SplitScreenSwap flips which half looks from which end of the court.
            bool swap = ConfigStore.Config.ena("Game", "SplitScreenSwap", false);
            for (i = 0; i < 2; i++)
            {
                OverviewCamera gCamera = CGameTe.CourtCameras[i];
                // Unity viewport rects start at the bottom, so camera 0 takes the lower half and
                // camera 1 the upper half.
                gCamera.ViewCamera.rect = ((i != 0) ? new Rect(0f, 0.5f, 1f, 0.5f) : new Rect(0f, 0f, 1f, 0.5f));
                gCamera.CameraOffset.y = this.CameraRig.Height;
                gCamera.CameraEulerRadians.x = -this.CameraRig.Angle;
                // The XOR puts camera 1 at +Dist and camera 0 at -Dist, and swap reverses this.
                // The yaw of pi turns a camera on the positive side to face back across the court.
                gCamera.CameraOffset.z = (((i != 0) ^ swap) ? this.CameraRig.Dist : (-this.CameraRig.Dist));
                gCamera.CameraEulerRadians.y = (((i != 0) ^ swap) ? 3.14159274f : 0f);
                if (gCamera.CameraOffset.z > 0f)
                {
                    gCamera.CameraEulerRadians.y = 3.14159274f;
                }
                if (gCamera.IsOverridingProjection)
                {
                    gCamera.DefaultZoom = 1.5140024f;
                }

                // Split cameras get one fifth of the main camera's maximum distance.
                CGameTe.SetupCamera(gCamera, CGameTe.MainCamera.MaxDistance * 0.2f, CGameTe.MainCamera.MinDistance, false);
                gCamera.CameraPreset = (global::CameraPreset)ConfigStore.Config.enb("Camera", "FollowMode", 0, true);
                gCamera.ApplyStadiumFraming(Stadium);
            }
            // Backgrounds are placed from camera 0 only.
            this.Stadium.PositionBackgrounds(CGameTe.CourtCameras[0], true);
            return;
        }
        else
        {
            OverviewCamera gCamera2 = CGameTe.MainCamera;
            this.CameraRig.CopyFrom(this.SavedCamera);
            CGameTe.CourtCameras[1].SetActive(false);
            // On the initial call the main camera keeps its current setup.
            if (!initial)
            {
                CGameTe.SetupCamera(null, -1f, -1f, false);
            }
            gCamera2.ViewCamera.rect = new Rect(0f, 0f, 1f, 1f);
            // Online without ima and without IsFlagSet uses the Finished camera mode; every other
            // case uses FirstServe.
            if (MatchState2.ieg == MatchState2.EStatus.Online && !MatchState2.ima && !IsFlagSet())
            {
                this.CameraMode = CameraMode2.Finished;
            }
            else
            {
                this.CameraMode = CameraMode2.FirstServe;
            }
            CourtPhase cameraMode = (CourtPhase)CGameTe.CameraModeEntry.cme();
            bool noZoom = Mathf.Abs(gCamera2.ZoomStep) < 0.1f;
            // Yaw is recomputed on every non-initial call. On the initial call this happens only
            // for the listed camera modes, some of which require a near-zero zoom step.
            if (!initial || cameraMode == CourtPhase.btj || cameraMode == CourtPhase.btk || (cameraMode <= default(CourtPhase) && noZoom) || (cameraMode == CourtPhase.btf && noZoom))
            {
                gCamera2.CameraEulerRadians.y = (gCamera2.CameraOffset.z > 0f) ? Mathf.PI : 0f;
            }
            // Reads the rig back from the live camera; Angle stores the negated tilt, matching how
            // the split views use -Angle.
            this.CameraRig.Focal = gCamera2.SensorScale;
            this.CameraRig.Height = gCamera2.CameraOffset.y;
            this.CameraRig.Dist = Mathf.Abs(gCamera2.CameraOffset.z);
            this.CameraRig.Angle = -gCamera2.Tilt;
            gCamera2.CameraPreset = (global::CameraPreset)ConfigStore.Config.enb("Camera", "FollowMode", 0, true);
            gCamera2.ApplyStadiumFraming(this.Stadium);
            this.Stadium.PositionBackgrounds(gCamera2, false);
            if (gCamera2.IsOverridingProjection)
            {
                // Zoom never drops below 1. A camera aspect of 16/9 over a scaled aspect of 4/3
                // gives 1.333.
                gCamera2.DefaultZoom = Mathf.Max(1f, gCamera2.ViewCamera.aspect / this.Stadium.GetScaledAspect());
            }
            return;
        }
    }

    /// <summary>
    /// Indices above the base count map to custom folders renumbered from 1. With a base of 8,
    /// index 9 gives "Courts/CustomCourt01/" and index 3 gives "Courts/Court03/"; index 8 itself
    /// stays a base court.
    /// </summary>
    internal static string CourtFolderPath(int index)
    {
        int baseCount = ConfigStore.Config.enb("Intern", "AutoNbBaseCourt", 8, true);
        if (index > baseCount)
        {
            index -= baseCount;
            return "Courts/" + string.Format("CustomCourt{0:D2}/", index);
        }
        return "Courts/" + string.Format("Court{0:D2}/", index);
    }

    /// <summary>
    /// Query the selected court name and build up attrition
    /// </summary>
    internal void LoadCourtAssets()
    {
        // Trial mode always loads court 7, whatever CourtIndex holds.
        bool trial = GameSettings.m_Trial;
        int courtIndex = trial ? 7 : this.CourtIndex;
        string selectedCourtName;
        bool useBackgrounds = false;
        // Texture loading runs only for the default MatchType, while the camera and HUD setup
        // below always runs.
        if (Stadium.Mode4 == default(MatchType))
        {
            useBackgrounds = (courtIndex != BaseCourtCount);
            // Blend amount read from the section named by AudioBank, defaulting to 0 (no
            // blending).
            float attrition = ConfigStore.Config.ene(this.AudioBank, "Attrition", 0f);
            selectedCourtName = CCourt.CourtFolderPath(courtIndex) + "Court";
            if (Stadium.Mode4 == MatchType.brw)
            {
                selectedCourtName += "Tex";
            }
            Texture2D usedTexture = null;
            string usedName = null;
            bool usedOwned = false;
            // Only an exact 1 uses the worn texture directly without blending.
            bool fullAttrition = attrition == 1f;
            if (useBackgrounds)
            {
                // The bundle is opened once and kept in the static field.
                if (CourtBundle == null)
                {
                    CourtBundle = FileUtil.ehj("2d-Backgrounds", true);
                }
                FileUtil.ehg(CourtBundle, !CGameTe.fn().m_UseBundle);
            }
            // The worn texture is loaded only when attrition is nonzero and the texture is
            // missing, the court changed or the amount changed.
            if (attrition != 0f && (CourtTexture == null || selectedCourtName != LoadedCourtName || !Mathf.Approximately(attrition, AttritionAmount)))
            {
                usedName = selectedCourtName + "_used";
                usedTexture = FileUtil.ehc(usedName, ref usedOwned, false, fullAttrition, false, false);
            }

            // Rebuilds when there is no texture, the court changed, or the amount changed and
            // blending is possible or was in use before. For example, going from 0.5 back to 0
            // with no worn texture still reloads the clean texture.
            if (CourtTexture == null || selectedCourtName != LoadedCourtName || (!Mathf.Approximately(attrition, AttritionAmount) && (usedTexture != null || AttritionAmount != 0f)))
            {
                // The old texture is freed before any new one is assigned, using its ownership
                // flag.
                ConfigStore.Free(ref CourtTexture, IsTextureOwned);
                LoadedCourtName = selectedCourtName;
                if (attrition != 0f && usedTexture != null)
                {
                    AttritionAmount = attrition;
                    if (fullAttrition)
                    {
                        // Full attrition takes over the worn texture and its ownership flag.
                        CourtTexture = usedTexture;
                        if (!usedOwned)
                        {
                            CourtTexture.Apply(true, true);
                        }
                        IsTextureOwned = usedOwned;
                    }
                    else
                    {
                        // Partial attrition loads the clean texture and blends every pixel toward
                        // the worn one; at 0.25, each pixel moves a quarter of the way.
                        CourtTexture = FileUtil.ehc(selectedCourtName, ref IsTextureOwned, true, false, false, false);
                        if (usedTexture.width == CourtTexture.width && usedTexture.height == CourtTexture.height)
                        {
                            Color32[] pixels = CourtTexture.GetPixels32();
                            Color32[] pixels2 = usedTexture.GetPixels32();
                            for (int i = 0; i < pixels2.Length; i++)
                            {
                                pixels[i] = Color32.Lerp(pixels[i], pixels2[i], attrition);
                            }
                            int width = usedTexture.width;
                            int height = usedTexture.height;
                            // Both source textures are freed, and the blend goes into a new
                            // mipmapped RGB24 texture created here, marked not owned.
                            ConfigStore.Free(ref CourtTexture, IsTextureOwned);
                            ConfigStore.Free(ref usedTexture, usedOwned);
                            CourtTexture = new Texture2D(width, height, TextureFormat.RGB24, true);
                            CourtTexture.SetPixels32(pixels);
                            CourtTexture.Apply(true, true);
                            IsTextureOwned = false;
                        }
                        else
                        {
                            // When sizes differ, the clean texture stays unblended, yet
                            // AttritionAmount already holds the new value.
                            Debug.LogWarningFormat("Can't do attrition on {0} with {1} because the dimensions don't match ({2}x{3} vs {4}x{5})", selectedCourtName, usedName, CourtTexture.width, CourtTexture.height, usedTexture.width, usedTexture.height);
                        }
                    }
                }
                else
                {
                    // With no worn texture, the amount is recorded as 0 so a later nonzero value
                    // triggers a rebuild.
                    AttritionAmount = 0f;
                }
                // Fallback load of the clean texture if none of the branches above produced one.
                if (CourtTexture == null)
                {
                    CourtTexture = FileUtil.ehc(selectedCourtName, ref IsTextureOwned, true, true, true, false);
                }
            }
            // Runs only when the bundle step above ran for this court.
            if (useBackgrounds)
            {
                FileUtil.ehh();
            }
        }
        // CourtSettings is dereferenced here in every mode, so it must already be loaded.
        this.CameraSection = this.CourtSettings.emr("Camera", false, false);
        // HUD positions come from the court's HUD section with these defaults and are passed on
        // under Intern keys.
        ConfigStore.Config.eni("Intern", "InfoX", this.CourtSettings.end("HUD", "InfoX", 320.0, true));
        ConfigStore.Config.eni("Intern", "InfoY", this.CourtSettings.end("HUD", "InfoY", 0.5, true));
        ConfigStore.Config.eni("Intern", "ServeX", this.CourtSettings.end("HUD", "ServeX", 90.5, true));
        ConfigStore.Config.eni("Intern", "ServeY", this.CourtSettings.end("HUD", "ServeY", 15.0, true));
        ConfigStore.Config.eni("Intern", "TimeX", this.CourtSettings.end("HUD", "TimeX", 537.0, true));
        ConfigStore.Config.eni("Intern", "TimeY", this.CourtSettings.end("HUD", "TimeY", 59.0, true));
        // BuildCourt runs last, after the texture and HUD values are in place.
        this.BuildCourt();
    }

    /// <summary>
    /// The Surface value is cast to an index into CourtParts, which has five entries, so only
    /// Surface values 0 to 4 are valid.
    /// </summary>
    internal void SetOverlay(CObject3D target, CCourt.Surface surface, string texture, string alternate = null)
    {
        this.CourtParts[(int)surface].Set(target, this.Stadium.StadiumKey, texture, alternate);
    }
}
