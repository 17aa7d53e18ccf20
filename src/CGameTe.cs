/*
 * Runs the tennis game in Unity: session setup, per-frame input and network work, the fixed-step
 * match simulation, camera fitting, HUD, demo files, crash reports and online ratings. Start calls
 * InitializeGame, then OnGUI raises GameSettings.m_Initializing once per repaint and calls
 * InitializeSession; StartGame2 may defer to a loading scene that Update completes. Update handles
 * menu keys and drives the tour thread through TourRequestEvent and TourDoneEvent.
 * ProcessFixedUpdate steps MainCourt, called by FixedUpdate in normal play and by Update in skip
 * modes. Static fields such as MainCourt, ReplayCourt, InMatchPlay and NeedsRefresh carry state
 * between these callbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

internal class CGameTe : CGame
{
	/// <summary>
	/// Sentinel for PlaySound's position argument, and that argument's default: a sound played with
	/// it gets pan 0 and is never mirrored by the camera side.
	/// </summary>
	internal const int NoPosition = -10000;

	internal const int DefaultSets = 5;

	/// <summary>
	/// Relative folder under GameSettings.m_DataFolder. InitializeSession publishes it as
	/// Intern/DmoFolder, CreateDemoRecording writes LastGame.dmo into it, and OpenDemoFile tries it
	/// as the second place to look for a demo name.
	/// </summary>
	internal const string DemoFolderPath = "Profiles/Demos/";

	/// <summary>
	/// First string of every demo: CreateDemoRecording writes it first, and OpenDemoFile rejects
	/// any file whose first string is different.
	/// </summary>
	internal const string DemoFileHeader = "DemoTEM2-1.0a.0";

	/// <summary>
	/// Height of both the source rectangle and the drawn size of IconSprites[0].
	/// </summary>
	internal const float ButtonHeight = 30f;

	/// <summary>
	/// Second court camera. InitializeGame attaches it to CourtCameras[1] and gives it the main
	/// camera's culling mask, InitializeSession keeps it across scene loads, and Update masks it
	/// together with the main camera.
	/// </summary>
	public Camera m_SplitCam;

	public bool m_Ik = true;

	public bool m_IkStrike = true;

	public bool m_IkSolve = true;

	public bool m_IkLegOnStrike = true;

	public bool m_IkBack = true;

	public bool m_IkHead = true;

	public bool m_IkLegOnRun = true;

	public bool m_IkOffHand = true;

	public bool m_MixUpperBody = true;

	public bool m_MixPelvis = true;

	public bool m_ResyncOnlineAnim = true;

	public bool m_Interpolation = true;

	/// <summary>
	/// When set, InitializeSession turns StackTraceLogging on and switches Log-type messages to
	/// script-only stack traces.
	/// </summary>
	public bool m_LogTeRandom = false;

	public AnimId m_ForceMenuAnimation = AnimId.None;

	/// <summary>
	/// InitializeGame sets this to true at startup, whatever value the inspector holds.
	/// </summary>
	public bool m_UseBundle = false;

	public int m_ComputeOffHandTarget;

	public int m_DebugHelper;

	/// <summary>
	/// Simulation frames run per fixed step in a skip mode while MainCourt.CallKind is positive.
	/// Each time the fps counter updates, ProcessFixedUpdate moves it 66% of the way toward
	/// LoopsPerStep * fps / 15 and clamps it to 3..12000: at 30 fps, starting from 100, the target
	/// is 200 and the new value 166.
	/// </summary>
	private float LoopsPerStep = 100f;

	/// <summary>
	/// Highest LoopsPerStep reached; it is only logged when the application quits.
	/// </summary>
	private float MaxLoopWhenSkipping;

	/// <summary>
	/// Read from Record/AutoRecord by StartGame2. Any value other than None turns a non-playback
	/// match into a recording and makes CloseDemoFile rename the demo after the players and score.
	/// Streamed or above makes CreateDemoRecording open a stream instead of a plain file.
	/// </summary>
	internal static RecordMode AutoRecordMode;

	/// <summary>
	/// Maps a court player index to an index in GameSettings.m_pInput, with -1 for a player that
	/// reads no input. Null means player i reads m_pInput[i]. StartGame2 points it at PlayerSlotMap
	/// for network games, and EndMatchAndSave sets it back to null.
	/// </summary>
	internal static int[] PlayerInputMap = null;

	/// <summary>
	/// GetTextMaterial returns this one when called with false and m_TextMaterialIndoor2D when
	/// called with true.
	/// </summary>
	public Material m_TextMaterialOutdoor2D = null;

	public Material m_TextMaterialIndoor2D = null;

	/// <summary>
	/// ApplyPostProcessProfile hands this profile to every camera when called with false, and
	/// m_PostProcessingIndoor when called with true.
	/// </summary>
	public PostProcessProfile m_PostProcessingOutdoor;

	public PostProcessProfile m_PostProcessingIndoor;

	/// <summary>
	/// Blend factor set by UpdateCameraOutput. It is 1 when no blending applies; otherwise it is
	/// the share of Time.fixedDeltaTime elapsed since the last fixed update, so 0.005 s after a
	/// 0.02 s step gives 0.25.
	/// </summary>
	internal static float InterpolationAlpha;

	/// <summary>
	/// Set by OpenDemoFile when the demo's build byte differs from 84, the byte CreateDemoRecording
	/// writes.
	/// </summary>
	internal static bool DemoIsOldBuild = false;

	/// <summary>
	/// Written only in the rating branch of EndMatchAndSave: true in the branch that rounds the
	/// change with FloorToInt, false in the one that uses CeilToInt.
	/// </summary>
	internal static bool EloChangedPositive = false;

	/// <summary>
	/// True while the match is being simulated and shown. Update clears it when each frame begins
	/// and sets it again from the menu state. During online play ProcessFixedUpdate overwrites it
	/// with TourControl.UpdateInterface, and CheckBufferedMenu clears it for menus without
	/// MenuFlag.RunsGame. It gates time scale, replay updates and off-screen markers.
	/// </summary>
	internal static bool InMatchPlay = false;

	/// <summary>
	/// Holds the value InMatchPlay had when the previous Update began. Together with the current
	/// one it keeps NeedsRefresh set for two frames after play stops.
	/// </summary>
	internal static bool WasInMatch = false;

	internal static bool StackTraceLogging = false;

	/// <summary>
	/// True while Save2dCourt renders its capture. Meanwhile OnGUI draws no HUD and
	/// UpdateCameraOutput skips the court update.
	/// </summary>
	internal static bool RenderingSnapshot = false;

	/// <summary>
	/// Toggled by the HideHud key. While it is set, OnGUI skips the overlay, pause, chat and base
	/// GUI drawing.
	/// </summary>
	internal static bool HudHidden = false;

	/// <summary>
	/// Length of one simulation frame as a raw Fixed value of 1000000 / TargetFps, so 100 fps gives
	/// 10000. MatchTimer grows by it on each frame that MainCourt.AdvanceFrame accepts.
	/// </summary>
	internal static Fixed FrameTimeMicro;

	/// <summary>
	/// FrameTimeMicro divided by 1000.
	/// </summary>
	internal static Fixed FrameTimeMs;

	/// <summary>
	/// Reset to 0 by StartGame2. Update runs the auto-back countdown only once the timer reaches
	/// 0.001. A nonzero timer also moves LastPauseTime back by 5, so the 1.5 unpause grace does not
	/// apply.
	/// </summary>
	internal static Fixed MatchTimer;

	/// <summary>
	/// GameSettings.m_ProcessFps rounded to the nearest integer; InitializeSession asserts the rate
	/// was already within 0.01 of an integer.
	/// </summary>
	internal static int TargetFps;

	/// <summary>
	/// Sum of NbType in Male_Grunt and Female_Grunt, read once by InitializeSession.
	/// </summary>
	internal static int GruntTypeCount;

	/// <summary>
	/// Camera mode read from CameraModeEntry; SetupCamera compares it with CourtPhase values (Free,
	/// FirstPerson, Side, Tv) to choose a fitting path.
	/// </summary>
	internal static CourtPhase CameraShotType;

	/// <summary>
	/// InitializeSession creates each of these entries with its section, key and default; until
	/// then they are null, and SetupCamera returns at once while CameraModeEntry is still null.
	/// </summary>
	internal static GameSettings.CIniEntry MphEntry;

	internal static GameSettings.CIniEntry StrikeSpeedEntry;

	internal static GameSettings.CIniEntry SpeedKmhEntry;

	internal static GameSettings.CIniEntry SpeedMphEntry;

	internal static GameSettings.CIniEntry ReplaySpeedEntry;

	internal static GameSettings.CIniEntry ReplayPosEntry;

	/// <summary>
	/// Cycled by the CycleLod key through 0 to 4.
	/// </summary>
	internal static GameSettings.CIniEntry LodEntry;

	internal static GameSettings.CIniEntry SplitScreenEntry;

	internal static GameSettings.CIniEntry InfoSEntry;

	internal static GameSettings.CIniEntry ScrollXEntry;

	internal static GameSettings.CIniEntry ShowErrorsEntry;

	internal static GameSettings.CIniEntry MouseAimEntry;

	internal static GameSettings.CIniEntry CameraModeEntry;

	/// <summary>
	/// InitializeSession clamps this to at most 1; SetupCamera maps it to field of view or zoom for
	/// the free camera modes.
	/// </summary>
	internal static GameSettings.CIniEntry ZoomEntry;

	internal static GameSettings.CIniEntry ShowStrikeSpeedEntry;

	internal static GameSettings.CIniEntry ZoomStartEntry;

	internal static GameSettings.CIniEntry StrikeCountEntry;

	internal static GameSettings.CIniEntry SimulMatchTimeEntry;

	internal static GameSettings.CIniEntry PresetChat1Entry;

	internal static GameSettings.CIniEntry PresetChat2Entry;

	internal static GameSettings.CIniEntry LagRatioEntry;

	internal static GameSettings.CIniEntry FollowModeEntry;

	internal static GameSettings.CIniEntry StrikeNeedButtonEntry;

	internal static GameSettings.CIniEntry FaultOnSameSideEntry;

	internal static GameSettings.CIniEntry PointTimeEntry;

	internal static GameSettings.CIniEntry OverallPointTimeEntry;

	internal static GameSettings.CIniEntry DmoWaitingEntry;

	/// <summary>
	/// When false, UpdateCameraOutput keeps InterpolationAlpha at 1.
	/// </summary>
	internal static GameSettings.CIniEntry SmoothRenderEntry;

	/// <summary>
	/// Target of ShowInfoBoard, ShowInfoBoardRaw and the dev camera speed text.
	/// </summary>
	internal static GameSettings.CIniEntry InfoBoardEntry;

	/// <summary>
	/// Passed to NetworkMatchSession.IsTransitionState when EndMatchAndSave decides which side gave
	/// up.
	/// </summary>
	internal static MatchState2.PeerState SessionStatusCode;

	/// <summary>
	/// Two bits built by UpdateMenuFlags: bit 1 when the menu state is not InGame, bit 0 when the
	/// game is inactive. Update refreshes LastMenuTime only while it is 0, and EndMatchAndSave
	/// tests whether it is nonzero.
	/// </summary>
	internal static int MenuFlags = 0;

	/// <summary>
	/// A request Update handles on its next frame. -1 means none; 2 closes the online session as
	/// rejected and backs out of the menu; any other value calls SetPause, pausing when the value
	/// is nonzero. Update resets it to -1 afterwards.
	/// </summary>
	internal static int PendingOnlineAction = -1;

	/// <summary>
	/// SeedA stored when a match starts normally; a rematch reseeds the generator from three times
	/// this value and two fixed constants.
	/// </summary>
	internal static int SavedRandomSeed;

	/// <summary>
	/// When nonzero, Update calls MainCourt.FinishMatch with this value minus 1 and then clears it.
	/// ProcessFixedUpdate sets it to 2 on the host and 1 otherwise when trial time runs out.
	/// </summary>
	internal static int PendingNetAction;

	/// <summary>
	/// While this is set, Update calls ApplyQuitPenalty, which clears it.
	/// </summary>
	internal static bool QuitPenaltyPending = false;

	/// <summary>
	/// Set when a ranked network game starts, after an early ranking push with lowered values.
	/// While it stays set, EndMatchAndSave resends the stored values; SendOnlineRanking clears it
	/// once it stores values locally.
	/// </summary>
	internal static bool OnlineRankingPending = false;

	/// <summary>
	/// Seconds of trial play left in an online match, counted down by ProcessFixedUpdate only while
	/// positive. StartGame2 sets 636 when NetworkMatchSession.IsOfflineMode and the trial both
	/// hold, -4 for other online matches and -1 offline. 0 means the time ran out; EndMatchAndSave
	/// also tests for -2.
	/// </summary>
	internal static float TrialSecondsLeft;

	/// <summary>
	/// Menu time allowed during a live online match, set to 60 at match start. Update subtracts
	/// unscaled frame time while such a menu is open and forces play back at 0. Below 20 it also
	/// refuses the menu key with reason 1. TimeOffMenu shows it rounded.
	/// </summary>
	internal static float AutoBackTimer;

	/// <summary>
	/// Time stamp for the away test in EndMatchAndSave, refreshed by Update; StartGame2 sets it at
	/// match start.
	/// </summary>
	internal static double LastMenuTime = 0.0;

	/// <summary>
	/// Time of the last unpause. For 1.5 after it, Update treats the point as blocking (reason 0).
	/// Closing a menu sets it to now, minus 5 once the match timer runs.
	/// </summary>
	internal static double LastPauseTime = 0.0;

	/// <summary>
	/// Refreshed by Update while the peer state is Play; EndMatchAndSave uses a gap of 30 or more
	/// since it as one of its away tests.
	/// </summary>
	internal static double LastPlayTime = 0.0;

	internal static double StartTime = 0.0;

	/// <summary>
	/// Loaded once by InitializeSession. OnGUI draws it with the rounded AutoBackTimer while a menu
	/// covers a live online match, and unloads its data otherwise.
	/// </summary>
	internal static CMenu TimeOffMenu = null;

	/// <summary>
	/// Two split cameras: [0] attaches to the same Unity camera as MainCamera and [1] to
	/// m_SplitCam. Off-screen markers are drawn on both when MainCourt.CameraMode is SecondServe,
	/// and both receive the same post-processing profile as MainCamera.
	/// </summary>
	internal static OverviewCamera[] CourtCameras = ArrayUtil.Create<OverviewCamera>(2, true);

	internal static OverviewCamera MainCamera = new OverviewCamera();

	/// <summary>
	/// Scale for the dev camera keys, doubled or halved per press within 1/32 to 128.
	/// </summary>
	internal static float CameraSpeedFactor = 1f;

	internal static AudioListener GameAudioListener = null;

	/// <summary>
	/// These three are set together by StartReplayMode for SkipPoint and Unchanged; they steer when
	/// ProcessFixedUpdate ends a point skip or fast-forwards.
	/// </summary>
	internal static bool BlockingStrike = false;

	internal static bool ReturnToPrevious;

	internal static bool AllowFastForward = false;

	internal static ShadowQuality ShadowQuality;

	/// <summary>
	/// Culling mask of the main camera at startup. Update restores it on both cameras while the
	/// court is visible and sets both masks to 0 otherwise.
	/// </summary>
	internal static int CullingMaskDefault;

	/// <summary>
	/// None during normal play. A skip mode set through SetReplayMode hides players, mutes most
	/// sounds and runs the simulation from Update. ResumeReplayMode holds a skip mode that
	/// EndReplay restarts after a replay.
	/// </summary>
	internal static Effect CurrentReplayMode = Effect.None;

	internal static Effect ResumeReplayMode = Effect.None;

	/// <summary>
	/// Counter value captured by StartReplayMode; ProcessFixedUpdate ends SkipSet, SkipGame and
	/// SkipMatch as soon as the live counter differs from it.
	/// </summary>
	internal static int ReplayTargetShot;

	/// <summary>
	/// Point counter that a SkipPoint waits to leave, or -1 when none is pending.
	/// </summary>
	internal static int ReplayTargetIndex;

	internal const float CameraMinHeight = 320f;

	internal const float CameraTopDist = 5945f;

	internal const float CameraFarDist = 4161.5f;

	internal const float CameraMinElevation = 400f;

	internal const float CameraMaxElevation = 1500f;

	internal const float CameraMaxHeight = 2300f;

	internal const float CameraSplitRatio = 0.65f;

	internal static bool CrashUploading = false;

	internal static bool QuitDeferred = false;

	internal static string[] JoystickBindings = new string[]
	{
		"Up",
		"AnalogAxeNeg 2",
		"Down",
		"AnalogAxePos 2",
		"Left",
		"AnalogAxeNeg 1",
		"Right",
		"AnalogAxePos 1",
		"MenuAction",
		"Button 1",
		"MenuBack",
		"Button 2",
		"MenuLower",
		"Button 3",
		"MenuOpen",
		"Button 7",
		"Gesture1",
		"Button 8 + AnalogAxeNeg 1",
		"Gesture2",
		"Button 8 + AnalogAxeNeg 2",
		"Gesture3",
		"Button 8 + AnalogAxePos 1",
		"Gesture4",
		"Button 8 + AnalogAxePos 2",
		"Strike1",
		"Button 1",
		"Strike2",
		"Button 2",
		"Strike3",
		"Button 1 + AnalogAxePos 2",
		"Strike4",
		"Button 3",
		"Strike5",
		"Button 4",
		"Strike6",
		"Button 5",
		"Strike7",
		"Button 1 + Button 6",
		"Strike8",
		"Button 2 + Button 6",
		"Strike9",
		"Button 3 + Button 6",
		"ServeSlice",
		"AnalogAxeNeg 2",
		"ServeTopspin",
		"AnalogAxePos 2",
		"ServeNormal",
		"Button 1",
		"ServeSafe",
		"Button 3",
		"ServeStrong",
		"Button 1 + Button 6"
	};

	internal static string[] KeyboardBindings = new string[]
	{
		"Up",
		"UpArrow",
		"Down",
		"DownArrow",
		"Left",
		"LeftArrow",
		"Right",
		"RightArrow",
		"MenuAction",
		"LeftAlt",
		"MenuBack",
		"LeftControl",
		"MenuLower",
		"X",
		"MenuOpen",
		"Return",
		"Gesture1",
		"X+LeftArrow",
		"Gesture2",
		"X+UpArrow",
		"Gesture3",
		"X+RightArrow",
		"Gesture4",
		"X+DownArrow",
		"Strike1",
		"LeftAlt",
		"Strike2",
		"LeftAlt+UpArrow",
		"Strike3",
		"LeftAlt+DownArrow",
		"Strike4",
		"LeftControl",
		"Strike5",
		"LeftControl+UpArrow",
		"Strike6",
		"LeftControl+DownArrow",
		"Strike7",
		"LeftAlt+LeftControl",
		"Strike8",
		"LeftAlt+LeftControl+UpArrow",
		"Strike9",
		"LeftAlt+LeftControl+DownArrow",
		"ServeSlice",
		"UpArrow",
		"ServeTopspin",
		"DownArrow",
		"ServeNormal",
		"LeftAlt",
		"ServeSafe",
		"LeftControl",
		"ServeStrong",
		"LeftAlt+LeftControl"
	};

	private static string PendingStartSection;

	private static string LoadingProfileName;

	private static string DebugText = string.Empty;

	internal static UnityWebRequest CrashUploadRequest;

	internal static bool UploadInProgress = false;

	internal static bool IsClosing = false;

	private static ThreadLocks.CrashKind LastCrashKind = ThreadLocks.CrashKind.None;

	private static string[] TourIniFiles = new string[]
	{
		"Ini/TourCategory.ATP.ini",
		"Ini/Tour.ATP.ini",
		"Ini/Players.ATP.ini"
	};

	internal static Thread TourThread;

	internal static bool ThreadWaitingForMenu = false;

	private static bool IsRematch = false;

	internal static bool IsQuitting = false;

	private static bool ResumedFromLobby = false;

	internal static bool ThreadFinished = false;

	internal static bool NeedsRefresh = false;

	internal static bool PendingPhysicsUpdate = false;

	internal static AutoResetEvent TourRequestEvent = new AutoResetEvent(false);

	internal static AutoResetEvent TourDoneEvent = new AutoResetEvent(false);

	private static RandomSource DemoRandom = new RandomSource();

	internal static CGameTe.IconSprite[] IconSprites = new CGameTe.IconSprite[2];

	private static MenuArtSet IntroArt;

	private static MenuArtSet LoadingArt;

	internal static CGameTe GetCurrent()
	{
		return GameSettings.m_pCurrent as CGameTe;
	}

	internal static void ApplyPostProcessProfile(bool a)
	{
		CGameTe current = GameSettings.m_pCurrent as CGameTe;
		CGameTe.ApplyPostProcessToAllCameras(a ? current.m_PostProcessingIndoor : current.m_PostProcessingOutdoor);
	}

	internal static void ApplyPostProcessFromObject(GameObject a)
	{
		CGameTe.ApplyPostProcessToAllCameras(a.GetComponent<PostProcessVolume>()?.profile);
	}

	internal static void ApplyPostProcessToAllCameras(PostProcessProfile a)
	{
		if (a != null)
		{
			for (int i = -1; i < CGameTe.CourtCameras.Length; i++)
			{
				OverviewCamera camera = (i < 0) ? CGameTe.MainCamera : CGameTe.CourtCameras[i];
				camera.PostProcessProfile = a;
				camera.ApplyDefaults();
			}
		}
	}

	internal static Material GetTextMaterial(bool a)
	{
		if (!a)
		{
			return (GameSettings.m_pCurrent as CGameTe).m_TextMaterialOutdoor2D;
		}
		return (GameSettings.m_pCurrent as CGameTe).m_TextMaterialIndoor2D;
	}

	internal static int RandomInt(int a)
	{
		return (int)(GameSettings.m_Random.NextFloat() * a);
	}

	internal static Fixed RandomHb()
	{
		return new Fixed((long)GameSettings.m_Random.NextRaw());
	}

	internal static Fixed RandomStepClamped(Fixed a, Fixed b)
	{
		// The spread is b - a.
		Fixed left = Fixed.Subtract(b, a);
		// The draw is doubled and shifted down by 1 to centre it on 0 before the curve is applied.
		Fixed right = Fixed.SubtractInt(Fixed.Multiply(CGameTe.RandomHb(), FixedFactory.FromInt(2)), 1);
		Fixed left2 = Fixed.Add2(a, FixedMath.Multiply(FixedMath.Curve(right), left));
		return (!Fixed.GreaterThan(right, 0) ? Fixed.Negate(left2) : left2);
	}

	/// <summary>
	/// Returns a plus a curved random offset scaled by b - a: a value from a to b, most often near
	/// a. It consumes one draw from the shared generator.
	/// </summary>
	internal static Fixed RandomStep(Fixed a, Fixed b)
	{
		Fixed left = Fixed.Subtract(b, a);
		Fixed right = Fixed.SubtractInt(Fixed.Multiply(CGameTe.RandomHb(), FixedFactory.FromInt(2)), 1);
		return Fixed.Add2(a, FixedMath.Multiply(FixedMath.Curve(right), left));
	}

	internal static void UpdateMenuFlags()
	{
		int num;
		if (GameSettings.m_Menu == MenuState.InGame)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		CGameTe.MenuFlags = (num << 1 | (GameSettings.m_Active ? 0 : 1));
	}

	internal static void ApplyCameraSettings()
	{
		CGameTe.MainCamera.SensorScale = CGameTe.MainCourt.SavedCamera.Focal;
		CGameTe.MainCamera.CameraOffset.y = CGameTe.MainCourt.SavedCamera.Height;
		CGameTe.MainCamera.CameraOffset.z = ((CGameTe.MainCamera.CameraOffset.z > 0f) ? CGameTe.MainCourt.SavedCamera.Dist : (-CGameTe.MainCourt.SavedCamera.Dist));
		CGameTe.MainCamera.CameraEulerRadians.x = -CGameTe.MainCourt.SavedCamera.Angle;
		CGameTe.ShadowQuality = (ShadowQuality)ConfigStore.Config.GetInt("3dEngine", "Shadow", 2, true);
	}

	public override bool ApplyMeshLod()
	{
		if (base.ApplyMeshLod())
		{
			CGameTe.MainCourt.Stadium.ChangeMode(CGameTe.GetTrialStadium(), false);
			int num = ConfigStore.Config.GetInt("3dEngine", "MeshLOD", 1, true);
			if (num != GameSettings.m_MeshLod)
			{
				GameSettings.m_MeshLod = num;
				for (int i = 0; i < 4; i++)
				{
					PlayerController player = CGameTe.MainCourt.Players[i];
					if (player.Instance != null)
					{
						float y = player.Animator.GetNormalizedTime(false);
						int layer = player.Instance.layer;
						bool activeSelf = player.Instance.activeSelf;
						player.ApplyPlayerModel(false);
						player.SetLayer(layer);
						player.Instance.SetActive(activeSelf);
						if (player.Animator.CurrentKind != AnimId.None)
						{
							player.Animator.PlayNow(player.Animator.CurrentKind, y, 0);
						}
						player.Animator.Update(0f);
						player.UpdateAimRotation(-1, true);
						player.RecordPose();
						player.ShiftPoses();
					}
				}
			}
		}
		return true;
	}

	public override bool ResetPostProcessing(bool a = false, int b = -1)
	{
		base.ResetPostProcessing(a, -1);
		for (int i = 0; i < CGameTe.CourtCameras.Length; i++)
		{
			CGameTe.CourtCameras[i].ApplyDefaults();
		}
		return true;
	}

	public override void ResetState()
	{
		base.ResetState();
		if (CGameTe.MainCourt.Stadium.Mode4 != MatchType.Flat2d && CGameTe.MainCourt.CourtSettings != null)
		{
			CGameTe.MainCourt.ApplyCameraLayout(false);
		}
		if (CGame.GameOptions != null)
		{
			CGame.GameOptions.FitCamera();
		}
	}

	internal static void ClearOverlay(bool a = false)
	{
	}

	public override bool SelectProfile(string a)
	{
		bool result;
		if (base.SelectProfile(a))
		{
			if (CGameTe.LoadingArt != null && a != CGameTe.LoadingProfileName)
			{
				CGameTe.LoadingArt.Release();
				CGameTe.LoadingArt = null;
			}
			CGameTe.LoadingProfileName = a;
			GameSettings.m_Initializing = GameSettings.GeLevel.LoadingProfile;
			result = true;
		}
		else
		{
			if (CGame.GameOptions != null)
			{
				CGame.GameOptions.Set();
			}
			else
			{
				CAssert.Check(CGame.GameOptions != null, "Coach Center isn't loaded ?!?");
			}
			result = false;
		}
		return result;
	}

	// The scene of the coach center (its root is the StadiumCourtSwitch, CGame.GameOptions).
	internal const string CoachCenterScene = "CoachCenter";

	public override void ShowCoachCenterScene(string a)
	{
		if (SceneManager.GetActiveScene().name == a && CGame.GameOptions != null)
		{
			CGame.GameOptions.Set();
		}
		else
		{
			CAssert.Check(CGame.GameOptions != null, "Coach Center isn't loaded ?!?");
		}
	}

	internal static MatchType GetTrialStadium()
	{
		MatchType result;
		if (GameSettings.m_Trial && GameSettings.m_DayLeft < 0 && MatchState2.Status == MatchState2.EStatus.Playing)
		{
			result = MatchType.Basic;
		}
		else
		{
			result = (MatchType)ConfigStore.Config.GetInt("3dEngine", "Stadium3d", 1, true);
		}
		return result;
	}

	public override void ApplyQualityDefaults()
	{
		base.ApplyQualityDefaults();
		bool flag = Graphics.activeTier >= GraphicsTier.Tier3 && QualitySettings.GetQualityLevel() >= 3;
		bool flag2 = Graphics.activeTier >= GraphicsTier.Tier2 && QualitySettings.GetQualityLevel() >= 2;
		bool flag3 = Graphics.activeTier <= GraphicsTier.Tier1 || QualitySettings.GetQualityLevel() == 0;
		ConfigStore.Config.SetNumber("3dEngine", "MeshLOD", 1.0);
		ConfigStore.Config.SetNumber("3dEngine", "Shadow", flag ? 3.0 : 2.0);
		ConfigStore.Config.SetNumber("3dEngine", "Stadium3d", (double)ConfigStore.ToIntNot(flag3));
		ConfigStore.Config.SetNumber("Game", "LOD", 3.0);
		ConfigStore.Config.SetNumber("Display", "FSAA", (double)(flag ? 2 : (flag2 ? 1 : 0)));
		ConfigStore.Config.SetBool("Display", "AmbientOcclusion", flag2);
	}

	internal static void ShowInfoBoard(string a, params object[] Params)
	{
		CGameTe.InfoBoardEntry.SetText(string.Format(Localizer.Translate(a, true, false), Params));
	}

	internal static void ShowInfoBoardRaw(string a, params object[] Params)
	{
		CGameTe.InfoBoardEntry.SetText(string.Format(a, Params));
	}

	public override bool IsReady(int a)
	{
		bool result;
		if (GameSettings.m_DemoMode == DemoMode.Playing)
		{
			result = false;
		}
		else
		{
			if (a != 0)
			{
				GameSettings.m_NbPlayer = 4;
			}
			else
			{
				GameSettings.m_NbPlayer = 2;
			}
			for (int i = 0; i < GameSettings.m_NbPlayer; i++)
			{
				if (CGameTe.MainCourt.Players[i].Profile.Soul == PlayerRole.Human)
				{
					if (CGameTe.PlayerInputMap != null)
					{
						if (CGameTe.PlayerInputMap[i] != -1 && CGameTe.PlayerInputMap[i] < GameSettings.m_pInput.Length && GameSettings.m_pInput[CGameTe.PlayerInputMap[i]] == GameSettings.m_pAttachedInput[0])
						{
							return true;
						}
					}
					else if (GameSettings.m_pInput[i] == GameSettings.m_pAttachedInput[0])
					{
						return true;
					}
				}
			}
			result = false;
		}
		return result;
	}

	public override void SetPause(bool a, int b = 1)
	{
		if (CGameTe.ReplaySystem.IsRecording)
		{
			return;
		}
		bool wasPaused = GameSettings.m_Pause;
		if (GameSettings.m_Menu == MenuState.Menu && (Localizer.CurrentMenu == null || (Localizer.CurrentMenu.Flags & MenuFlag.RunsGame) == 0))
		{
			GameSettings.m_Pause = a;
		}
		else
		{
			base.SetPause(a, b);
		}
		ConfigStore.Config.SetNumber("Intern", "IG_Message", (double)(a ? 0 : -1));
		if (a != wasPaused)
		{
			if (b != -1)
			{
				b = 1;
			}
			if (!a)
			{
				GameSettings.m_Random.Resume();
				CGameTe.LastPauseTime = ConfigStore.Now;
			}
			else
			{
				GameSettings.m_Random.Pause();
			}
		}
		if (b == 1)
		{
			NetworkMatchSession.SendPeerState(a ? MatchState2.PeerState.Pause : MatchState2.PeerState.Play, true);
			if (MatchState2.OnlineState == MatchState2.PeerState.Pause)
			{
				NetworkMatchSession.SetPeerState(MatchState2.PeerState.Play);
			}
		}
		else if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			if (!a)
			{
				if (NetworkMatchSession.PendingPeerState == MatchState2.PeerState.Pause)
				{
					NetworkMatchSession.PendingPeerState = MatchState2.PeerState.Play;
				}
			}
			else if (NetworkMatchSession.PendingPeerState == MatchState2.PeerState.Play)
			{
				NetworkMatchSession.PendingPeerState = MatchState2.PeerState.Pause;
			}
		}
		GameSettings.m_Pause = a;
	}

	internal static void ApplyTrainingTick(ScriptHost a, ScriptHost.ScriptCall b, int c, ref bool d, ref int e)
	{
		IniFile.CSection section = b.Args.Entry.Section;
		float num;
		float num2 = b.Args.GetFloat(-1);
		int h = b.Args.GetInt(3);
		if (Localizer.EditValue != -1f && (a.Flags & MenuFlag.EditValue) != 0)
		{
			num = Localizer.EditValue;
			c = 0;
			if (Localizer.EditCounter != 0L)
			{
				e = 0;
			}
			Localizer.EditCounter = 1L;
		}
		else
		{
			num = num2;
			num -= b.Args.GetFloat(0);
			float num3 = b.Args.GetFloat(1) - b.Args.GetFloat(0);
			if (Mathf.Abs(num3) != 0f)
			{
				num /= num3;
			}
		}
		int num4 = (int)(b.Args.GetDouble(2) * num + 0.5) + c;
		int num5 = (b.Args.Count > 3) ? b.Args.GetInt(4) : 100;
		if (num5 == 0)
		{
			num5 = 100;
		}
		float num6 = CGameTe.ComputeTrainingValue(section, CPlayerBnk.FindSkillIndex(b.Args.Entry.Name), num2, num4, (float)b.Args.GetInt(0), (float)b.Args.GetInt(1), (float)b.Args.GetInt(2), h, (float)num5);
		b.Args.Entry.SetValue((double)num6);
	}

	internal static float ComputeTrainingValue(IniFile.CSection a, int b, float c, int d, float e, float f, float g, int h, float i)
	{
		EditSheetMode mode = (EditSheetMode)ConfigStore.Config.GetInt("Intern", "EditSheet", 0, true);
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = g;
		float num12;
		float num5 = c - Mathf.Floor(c);
		c = Mathf.Floor(c);
		if (num5 >= 0.5f)
		{
			num4 -= 1f;
			d--;
		}
		float result;
		float num11;
		if (a != null)
		{
			string key = (mode == EditSheetMode.Experience || mode == EditSheetMode.Training) ? "Experience" : "TotalPoints";
			num = a.GetInt(key, 100, true);
		}
		if (mode == EditSheetMode.Creation)
		{
			float num6 = 0f;
			num5 = 0f;
			if (a != null)
			{
				float num7 = 0f;
				float num8 = CPlayerBnk.SkillToScore(100f);
				for (int j = 0; j < 42; j++)
				{
					if (CPlayerBnk.SkillCategories[j] > 0)
					{
						float num9 = a.GetFloat(CPlayerBnk.SkillNames[j], 0f, true);
						if (CPlayerBnk.SkillCategories[j] == 2)
						{
							num6 += CPlayerBnk.SkillToScore(num9);
							num7 += num8;
						}
						else
						{
							num6 += num9;
							num7 += 100f;
						}
					}
				}
				num = num7 - num6;
			}
		}
		else if (mode == EditSheetMode.Experience || mode == EditSheetMode.Training)
		{
			CPlayerBnk bank = CGame.WorldTour.GetBankAt(h % 4, -1);
			if (mode == EditSheetMode.Training)
			{
				num2 = num;
				num = Mathf.Floor(CGame.WorldTour.ModifierState.NbTrainingHour * CGame.WorldTour.ModifierState.Factor + 0.25f);
				if (CPlayerBnk.SkillCategories[b] <= 0)
				{
					num12 = c - Mathf.Floor(bank.Skill[b]);
					if (num12 >= 0f)
					{
						num3 = Mathf.Max(0f, Mathf.Floor(bank.Skill[b]) - num - num12);
						num4 = Mathf.Min(num4, c + num);
					}
					else
					{
						num3 = Mathf.Max(0f, c - num);
						num4 = Mathf.Min(100f, Mathf.Floor(bank.Skill[b]) + num - num12);
					}
				}
				else
				{
					num3 = Mathf.Floor(bank.Skill[b]);
					if (CPlayerBnk.SkillCategories[b] != 2)
					{
						num4 = Mathf.Min(c + num, num4);
					}
				}
			}
			else
			{
				num3 = 0f;
				if (CPlayerBnk.SkillCategories[b] <= 0)
				{
					num4 = 100f;
				}
				else if (CPlayerBnk.SkillCategories[b] != 2)
				{
					num4 = Mathf.Min(c + num, num4);
				}
			}
		}
		else
		{
			CAssert.Check(false, "");
		}
		num4 = Mathf.Min(num4, i);
		if (CPlayerBnk.SkillCategories[b] == 2 && (mode == EditSheetMode.Experience || mode == EditSheetMode.Training))
		{
			num11 = (float)d * (f - e);
			if (g != 0f)
			{
				num11 /= g;
			}
			num11 += e;
			num11 = Mathf.Clamp(num11, num3, num4);
			float num13 = CPlayerBnk.SkillToScore(c + 0.49f);
			while (true)
			{
				num12 = CPlayerBnk.SkillToScore(num11 + 0.49f) - num13;
				if (num12 <= num)
				{
					break;
				}
				num11 -= 1f;
			}
			result = num11 + num5;
		}
		else
		{
			d = (int)Mathf.Clamp((float)d, num3, num4);
			num11 = (float)d * (f - e);
			if (g != 0f)
			{
				num11 /= g;
			}
			num11 += e;
			result = num11 + num5;
			if (CPlayerBnk.SkillCategories[b] == 2)
			{
				num12 = CPlayerBnk.SkillToScore(num11) - CPlayerBnk.SkillToScore(c);
			}
			else
			{
				num12 = num11 - c;
			}
		}
		if (a != null)
		{
			if (mode == EditSheetMode.Training)
			{
				if (CPlayerBnk.SkillCategories[b] <= 0)
				{
					CPlayerBnk bank2 = CGame.WorldTour.GetBankAt(h % 4, -1);
					num12 = Mathf.Abs(num11 - bank2.Skill[b]) - Mathf.Abs(c - bank2.Skill[b]);
				}
				CGame.WorldTour.ModifierState.NbTrainingHour -= num12 / CGame.WorldTour.ModifierState.Factor;
				CGame.WorldTour.ModifierState.NbTrainingDay = Mathf.Ceil(CGame.WorldTour.ModifierState.NbTrainingHour / 6f - 0.01f);
				int num15 = Mathf.FloorToInt(CGame.WorldTour.ModifierState.NbTrainingHour * 60f + 0.5f);
				if (CGame.WorldTour.ModifierState.Notes.Length > 0)
				{
					CGame.WorldTour.ModifierState.Notes = string.Format("{0:D}:{1:D2}", num15 / TournamentScheduler.MinutesPerHour, num15 % TournamentScheduler.MinutesPerHour);
					ConfigStore.Config.SetString("WT_Intern", "NbTrainingHour", CGame.WorldTour.ModifierState.Notes);
				}
				else
				{
					ConfigStore.Config.SetNumber("WT_Intern", "NbTrainingHour", (double)CGame.WorldTour.ModifierState.NbTrainingHour);
				}
				ConfigStore.Config.SetNumber("WT_Intern", "NbTrainingDay", (double)CGame.WorldTour.ModifierState.NbTrainingDay);
				num = num2;
			}
			if ((mode == EditSheetMode.Experience && CPlayerBnk.SkillCategories[b] > 0) || mode == EditSheetMode.Training)
			{
				a.SetNumber("Experience", (double)(num - num12), ConfigStore.Config);
			}
			if (CPlayerBnk.SkillCategories[b] > 0 || mode == EditSheetMode.Training)
			{
				num -= num12;
			}
			a.SetNumber("TotalPoints", (double)num, ConfigStore.Config);
		}
		if (mode == EditSheetMode.Creation && a != null)
		{
			CGameTe.MainCourt.Players[h % 4].SaveDefaultState(a.Name);
		}
		return result;
	}

	internal static void ApplyTrainingToAll(ScriptHost.ScriptCall a)
	{
		IniFile.CSection section = ConfigStore.Config.GetSection(a.Args.GetString(0), false, false);
		int num = (int)a.Args.GetDouble(1);
		for (int i = 0; i < 42; i++)
		{
			if (CPlayerBnk.SkillCategories[i] > 0)
			{
				float num2 = section.GetFloat(CPlayerBnk.SkillNames[i], 0f, true);
				if (num2 < CGame.WorldTour.SkillBuffer[i])
				{
					float value = CGameTe.ComputeTrainingValue(section, i, num2, (int)Mathf.Round(CGame.WorldTour.SkillBuffer[i]), 0f, 100f, 100f, num, 100f);
					section.SetNumber(CPlayerBnk.SkillNames[i], (double)value, ConfigStore.Config);
				}
			}
		}
	}

	internal static void SetupCamera(OverviewCamera a = null, float b = -1f, float c = -1f, bool d = true)
	{
		if (CGameTe.CameraModeEntry == null)
		{
			return;
		}
		if (a == null)
		{
			a = CGameTe.MainCamera;
		}
		CGameTe.MainCourt.Stadium.ForceSunRefresh = ConfigStore.Config.GetBool("Camera", "ForceSunInBack", false);
		CGameTe.MainCourt.Stadium.ForceSunInBack(true);
		if (b < 0f)
		{
			b = ConfigStore.Config.GetFloat("Camera", "Elevation", 0.5f);
		}
		if (c < 0f)
		{
			c = ConfigStore.Config.GetFloat("Camera", "Aperture", 0.5f);
		}
		a.SaveAndApplyPose();
		CGameTe.CameraShotType = (CourtPhase)CGameTe.CameraModeEntry.GetInt();
		bool flag = false;
		if (CGameTe.MainCourt.CameraSection != null && CGameTe.MainCourt.Stadium.Mode4 != MatchType.Flat2d && CGameTe.MainCourt.CameraSection.GetFloat("AutoU1", 0f, true) != 0f)
		{
			IniFile.CSection section = CGameTe.MainCourt.CameraSection;
			float num = CStadium.ParseAspectRatio(section.GetString("AspectRatio", "4:3", true), CGameTe.MainCourt.CourtSettings.DefaultAspect);
			float num2 = (section.GetFloat("AutoU1", 0f, true) - 0.5f) * num;
			float num3 = section.GetFloat("AutoV1", 0f, true) - 0.5f;
			float num4 = (section.GetFloat("AutoU2", 0f, true) - 0.5f) * num;
			float num5 = section.GetFloat("AutoV2", 0f, true) - 0.5f;
			Fixed left;
			if (!section.GetBool("AutoNoCorridor", false))
			{
				left = CCourt.ActiveLineMark;
			}
			else
			{
				left = CCourt.BaseStep;
			}
			float num6 = left.ToFloat();
			float num7 = 1189f;
			float num8 = num6 * (num5 / num4 + num3 / num2) / (2f * num7);
			float f = Mathf.Asin(num8);
			float num9 = Mathf.Cos(f);
			float num10 = FixedMath.Squared(num9) * num7 * (num4 - num2) / (num4 + num2) + num8 * (num7 * num8 - num6 * num5 / num4);
			float num11 = (num6 * num5 / num4 + (num10 - num7) * num8) / num9;
			float num12 = num11 * num8 + (num7 + num10) * num9;
			float num13 = -num2 * num12 / num6;
			section.SetNumber("Focal", (double)num13, ConfigStore.Config);
			section.SetNumber("Height", (double)num11, ConfigStore.Config);
			section.SetNumber("Dist", (double)num10, ConfigStore.Config);
			section.SetNumber("Angle", (double)(-f * 57.29578f), ConfigStore.Config);
		}
		if (ConfigStore.Config.GetBool("Camera", "Custom", false) || (CGameTe.MainCourt.CameraSection != null && CGameTe.MainCourt.Stadium.Mode4 != MatchType.Flat2d))
		{
			IniFile.CSection section2 = CGameTe.MainCourt.CameraSection ?? ConfigStore.Config.GetSection("Camera", true, false);
			float num14 = section2.GetFloat("Focal", -1f, true);
			if (num14 <= 0f)
			{
				num14 = section2.GetFloat("CustomFocal", -1f, true) * 1.3333334f * 0.5f;
			}
			if (num14 > 0f)
			{
				a.SensorScale = num14;
			}
			a.CameraOffset.y = section2.GetFloat("Height", a.CameraOffset.y, true);
			bool flag2 = a.CameraOffset.z < 0f;
			a.CameraOffset.z = section2.GetFloat("Dist", Mathf.Abs(a.CameraOffset.z), true);
			if (flag2)
			{
				a.CameraOffset.z *= -1f;
			}
			a.CameraEulerRadians.y = (flag2 ? 0f : 3.1415927f);
			a.Tilt = (a.CameraEulerRadians.x = section2.GetFloat("Angle", a.CameraEulerRadians.x * 57.29578f, true) * 0.017453292f);
			flag = true;
		}
		if (CGameTe.MainCourt.Stadium.Mode4 == MatchType.Flat2d)
		{
			a.BeginOverview(false);
			a.ShiftX = (a.ShiftY = 0f);
			if (CGameTe.CameraShotType >= CourtPhase.Free)
			{
				if (CGameTe.CameraShotType == CourtPhase.FirstPerson)
				{
					a.MinDistance = 1f;
					a.SensorScale = 0.5f * Mathf.Tan(Mathf.Lerp(85f, 25f, CGameTe.ZoomEntry.GetFloat()) * 0.017453292f);
					a.Zoom = 1f;
				}
				else
				{
					a.MinDistance = c;
					a.SensorScale = 0.8888889f / (c * 1.25f + 0.15f);
					a.Zoom = 1.6f - CGameTe.ZoomEntry.GetFloat() * 0.8f;
				}
				a.DefaultNearClip = 0.1f;
				float num15 = 50f;
				a.DefaultFarClip = CGameTe.MainCourt.Stadium.GetRadius() + 18f + num15;
				a.MaxDistance = b;
				a.DefaultZoom = 1f;
				a.ZoomStep = 0f;
				QualitySettings.shadowDistance = a.DefaultFarClip;
			}
			else
			{
				Vector3 savedEuler = a.CameraEulerRadians;
				Vector3 savedOffset = a.CameraOffset;
				CGameTe.MainCourt.ActiveIndex2 = 0;
				a.CameraOffset.x = 0f;
				if (flag)
				{
					if (a.CameraOffset.y < 1500f)
					{
						a.MaxDistance = 0.65f * (a.CameraOffset.y - 400f) / 1100f;
					}
					else
					{
						a.MaxDistance = 0.35000002f * (a.CameraOffset.y - 1500f) / 800f + 0.65f;
					}
				}
				else
				{
					a.MaxDistance = b;
				}
				float num16 = c;
				float num17;
				float num18;
				float num23;
				if (b < 0.65f)
				{
					num17 = b / 0.65f;
					num18 = -Mathf.Lerp(4161.5f, 5945f, num17);
					num23 = Mathf.Lerp(400f, 1500f, num17);
					num16 *= Mathf.Lerp(0.425f, 0.65f, num17);
				}
				else
				{
					num17 = (b - 0.65f) / 0.35000002f;
					num18 = -Mathf.Lerp(5945f, 320f, num17);
					num23 = Mathf.Lerp(1500f, 2300f, num17);
					num16 *= Mathf.Lerp(0.65f, 0.25f, num17);
				}
				if (flag)
				{
					num16 = 1f - a.CameraOffset.y / num23;
					if (b < 0.65f)
					{
						num16 /= Mathf.Lerp(0.425f, 0.65f, num17);
					}
					else
					{
						num16 /= Mathf.Lerp(0.65f, 0.25f, num17);
					}
					c = num16;
				}
				else
				{
					float num19 = 320f;
					a.CameraOffset.z = Mathf.Lerp(num18, num19, num16);
					a.CameraOffset.y = Mathf.Lerp(num23, 0f, num16);
				}
				a.MinDistance = c;
				a.ZoomStep = ConfigStore.Config.GetFloat("Camera", "Translation", 0f) * 800f * 1.25f;
				Vector3 vector = new Vector3(0f, 0f, -1389f);
				Vector3 vector2 = new Vector3(0f, 300f, 2100f);
				Vector3 a2 = vector - a.CameraOffset;
				Vector3 b2 = vector2 - a.CameraOffset;
				a2.Normalize();
				b2.Normalize();
				Vector3 vector3 = a2 + b2;
				vector3.Normalize();
				a.Tilt = Mathf.Asin(vector3.y);
				float num20 = Mathf.Clamp(a.CameraEulerRadians.x, a.Tilt - 0.1f, a.Tilt + 0.1f);
				a.SensorScale = 1f;
				a.CameraEulerRadians = Vector3.zero;
				a.CameraEulerRadians.x = a.Tilt;
				Rect rect = a.ViewCamera.rect;
				float zoom = a.Zoom;
				a.ViewCamera.rect = new Rect(0f, 0f, 1f, 1f);
				a.Zoom = 1f;
				a.Update(1f, false);
				Vector3 vector4 = new Vector3(FixedFactory.ToFloat(CCourt.ActiveLineMark), -1389f, 200f);
				if (CGameTe.CameraShotType <= CourtPhase.Side)
				{
					vector4.y = -1800f;
				}
				else if (Mathf.Abs(a.Tilt) >= 0.6981317f)
				{
					vector4.y = Mathf.Lerp(vector4.y, -1800f, Mathf.Min(1f, (Mathf.Abs(a.Tilt) - 0.6981317f) / 0.2617994f));
				}
				Vector3 vector5 = a.WorldToViewport(vector4);
				a.SensorScale = 1f / Mathf.Max(Mathf.Abs(vector5.x), Mathf.Abs(vector5.y));
				vector4.z = 0f;
				vector5 = a.WorldToViewport(vector4);
				a.SensorScale = Mathf.Min(a.SensorScale, 1f / Mathf.Max(Mathf.Abs(vector5.x), Mathf.Abs(vector5.y)));
				vector4 = new Vector3(800f, -1389f, 200f);
				vector5 = a.WorldToViewport(vector4);
				float num21 = 1f / Mathf.Max(Mathf.Abs(vector5.x), Mathf.Abs(vector5.y));
				a.DefaultZoom = Mathf.Min(1f, num21 / a.SensorScale);
				vector4.z = 0f;
				vector5 = a.WorldToViewport(vector4);
				num21 = 1f / Mathf.Max(Mathf.Abs(vector5.x), Mathf.Abs(vector5.y));
				a.DefaultZoom = Mathf.Min(a.DefaultZoom, num21 / a.SensorScale);
				vector4.y = -1800f;
				vector5 = a.WorldToViewport(vector4);
				if (vector5.y > -1.063f / a.SensorScale)
				{
					a.DefaultZoom = Mathf.Max(a.DefaultZoom, 1.063f / (a.SensorScale * Mathf.Abs(vector5.y)));
					a.DefaultZoom = Mathf.Min(1f, a.DefaultZoom);
				}
				a.CameraEulerRadians.x = num20;
				a.ViewCamera.rect = rect;
				a.Zoom = zoom;
				if (CGameTe.CameraShotType != CourtPhase.Tv)
				{
					float x = a.CameraEulerRadians.x;
					a.CameraEulerRadians = savedEuler;
					if (CGameTe.CameraShotType <= CourtPhase.Side)
					{
						a.CameraEulerRadians.x = x;
					}
					else
					{
						a.CameraOffset.x = savedOffset.x;
					}
				}
				a.CameraOffset.z = -Mathf.Abs(a.CameraOffset.z) * (+CGameTe.MainCourt.CameraRig.Projection);
				a.CameraOffset.x = a.ZoomStep * (+CGameTe.MainCourt.CameraRig.Projection);
				float num22 = Mathf.Abs(a.CameraOffset.z) - 2020f;
				if (num22 > 0f)
				{
					a.DefaultNearClip = Mathf.Sqrt(FixedMath.Squared(num22) + FixedMath.Squared(Mathf.Max(0f, a.CameraOffset.y - 250f))) * 0.01f;
				}
				else
				{
					a.DefaultNearClip = Mathf.Clamp(a.CameraOffset.y * 0.01f - 6f, 0.5f, 3f);
				}
				a.DefaultFarClip = CGameTe.MainCourt.Stadium.GetRadius() + Mathf.Abs(a.CameraOffset.z) * 0.01f;
				QualitySettings.shadowDistance = a.DefaultFarClip;
				a.Update(1f, true);
			}
			a.Velocities[0] = 2f * Mathf.Atan(a.Aspect * 0.5f / (a.SensorScale * a.DefaultZoom));
			a.Velocities[1] = 2f * Mathf.Atan(0.5f / (a.SensorScale * a.DefaultZoom));
			a.Samples[0] = Mathf.Atan(a.Aspect * 0.5f / a.SensorScale);
			a.Samples[1] = Mathf.Atan(0.5f / a.SensorScale);
			a.BaseDistance = Mathf.Atan(a.Aspect * 0.5f / (a.DefaultZoom * a.SensorScale)) - a.Samples[0];
			for (int i = 0; i < 2; i++)
			{
				a.PreviousSamples[i] = Mathf.Sin(a.Samples[i]);
				a.PreviousVelocities[i] = Mathf.Sin(a.Velocities[i]);
			}
			a.CameraOffset.x = a.SavedLocalPosition.x * 100f;
			a.CameraEulerRadians.y = a.StoredEulerRadians.y;
		}
		else
		{
			a.CameraOffset.x = (a.CameraEulerRadians.y = 0f);
			a.DefaultNearClip = Mathf.Max(0.5f, (Mathf.Abs(a.CameraOffset.z) - 2000f) * 0.01f);
			a.DefaultFarClip = (a.CameraOffset.magnitude + 2250f) * 0.01f;
			Rect rect2 = a.ViewCamera.rect;
			a.ViewCamera.rect = new Rect(0f, 0f, 1f, 1f);
			a.Update(1f, false);
			a.ViewCamera.ResetAspect();
			a.ViewCamera.ResetProjectionMatrix();
			Vector3 vector6 = new Vector3(0f, 1189f, 200f);
			Vector3 vector7 = a.WorldToViewport(vector6);
			a.DefaultHeight = a.Zoom / Mathf.Max(Mathf.Abs(vector7.x), Mathf.Abs(vector7.y));
			vector6.y = -vector6.y;
			vector6.z = 0f;
			vector7 = a.WorldToViewport(vector6);
			a.DefaultHeight = Mathf.Min(a.DefaultHeight, a.Zoom / Mathf.Max(Mathf.Abs(vector7.x), Mathf.Abs(vector7.y)));
			a.ViewCamera.rect = rect2;
			a.Update(1f, true);
		}
		if (d && CGameTe.MainCourt.CourtSettings != null)
		{
			CGameTe.MainCourt.ApplyCameraLayout(true);
		}
		if (!a.IsTransitioning())
		{
			a.ViewCamera.nearClipPlane = a.DefaultNearClip;
			a.ViewCamera.farClipPlane = a.DefaultFarClip;
		}
	}

	private static bool OnWantsToQuit()
	{
		if (CGameTe.CrashUploadRequest != null && CGameTe.CrashUploadRequest.uploadProgress < 1f && CGameTe.MenuManager2 != null && !CGameTe.CrashUploading)
		{
			CGameTe.CrashUploading = true;
			if (Localizer.ShowMessage("CrashLogUploading", 0f, 0f, 0f, 0f, 0f, Localizer.MenuMode.Push))
			{
				CGameTe.QuitDeferred = true;
				return false;
			}
		}
		if (MatchState2.HasPendingRequests())
		{
			ConfigStore.RunCoroutine(CGameTe.WaitForUploads(3f));
			CGameTe.QuitDeferred = true;
			return false;
		}
		CGameTe.QuitDeferred = false;
		return true;
	}

	public static IEnumerator WaitForUploads(float a = 3f)
	{
		double startTime = ConfigStore.Now;
		while (WebRequests.ImportantCount > 0 && ConfigStore.Now < startTime + (double)a)
		{
			yield return null;
		}
		Debug.LogFormat("Info: waited for WWW process to end (important processes left = {0})", new object[]
		{
			WebRequests.ImportantCount
		});
		GameSettings.m_pCurrent.Quit(ErrorCode.None);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void RunOnStart()
	{
		Application.wantsToQuit += new Func<bool>(CGameTe.OnWantsToQuit);
	}

	internal void OnApplicationQuit()
	{
		if (!base.enabled || CGameTe.QuitDeferred)
		{
			return;
		}
		if (GameSettings.m_KeyboardHook != null)
		{
			GameSettings.m_KeyboardHook.Dispose();
			GameSettings.m_KeyboardHook = null;
		}
		Debug.LogFormat("\tm_MaxLoopWhenSkipping = {0:0.#}\n", new object[]
		{
			this.MaxLoopWhenSkipping
		});
		Debug.LogFormat("\tNbImpactPredictionLoop : {0} ; Time Per Loop = {1:0.000}ms", new object[]
		{
			PlayerController.LoadCount,
			PlayerController.LastLoadTime / PlayerController.LoadCount
		});
		CGameTe.IsQuitting = true;
		if (CGameTe.ThreadWaitingForMenu)
		{
			while (!CGameTe.ThreadFinished)
			{
				CGameTe.TourRequestEvent.Set();
				CGameTe.TourDoneEvent.WaitOne();
			}
		}
		bool flag2 = CGameTe.MainCourt.Phase != MatchPhase.Off;
		bool flag3 = CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier;
		bool flag4 = CGame.WorldTour.IsLoaded2 && ConfigStore.Config.GetInt("Game", "Autosave", 3, true) >= 1 && !ConfigStore.Config.GetBool("WT_Intern", "CreatingNewGame", false) && !ConfigStore.Config.GetBool("WT_Intern", "NoSave", false) && (!GameSettings.m_pDevMode.GetBool() || Localizer.AllowSave) && !CGame.TourFileLoaded;
		CGameTe.IsQuitting = false;
		if (flag3)
		{
			if (flag4)
			{
				CGame.WorldTour.SaveWorld("WT_Current.Sav", TournamentScheduler.SaveKind.Negative);
			}
			CGameTe.MainCourt.Phase = MatchPhase.Off;
		}
		if (flag2)
		{
			if (NetLink.IsConnected())
			{
				NetworkMatchSession.SendPeerState(MatchState2.PeerState.Quit, true);
				NetLink.Disconnect();
			}
			this.EndMatchAndSave(!flag3, true);
		}
		if (!flag3)
		{
			if (flag4)
			{
				CGame.WorldTour.SaveWorld("WT_Current.Sav", TournamentScheduler.SaveKind.Zero);
			}
		}
		CGameTe.IsQuitting = true;
		MatchState2.Shutdown(true);
		Localizer.Shutdown();
		CGameTe.MainCourt.Stadium.ClearStadium();
		CGameTe.MainCourt.Unload(true);
		CGameTe.MainCourt.AimController.Release();
		GameSettings.m_pMenuManager.Shutdown();
		GameSettings.m_pMenuManager = null;
		CGameTe.ModelsIni = null;
		if (CGameTe.TourRequestEvent != null)
		{
			CGameTe.TourRequestEvent.Set();
			CGameTe.TourDoneEvent.Set();
		}
		CGameTe.ReplayCourt = null;
		CGame.WorldTour.IsLoaded2 = false;
		base.OnApplicationQuit();
	}

	private void Start()
	{
		Debug.LogFormat("Start - CGameTe\n", new object[0]);
		ThreadLocks.Enter(LockKind.Main);
		try
		{
			this.InitializeGame("Tennis.Ini");
			ThreadLocks.Leave(LockKind.Main);
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("Crashed in CGameTe.Start() : {0}", new object[]
			{
				ex
			});
			ThreadLocks.LeaveWithError(LockKind.Main, ex);
		}
	}

	internal void InitializeGame(string a = "MyGame.ini")
	{
		if (GameSettings.m_pCurrent == null)
		{
			GameSettings.m_pCurrent = this;
		}
		this.m_UseBundle = true;
		CGameTe.MainCamera.Attach(base.GetComponent<Camera>());
		CGameTe.CourtCameras[0].Attach(CGameTe.MainCamera.ViewCamera);
		CGameTe.CourtCameras[1].Attach(this.m_SplitCam);
		CGameTe.CullingMaskDefault = CGameTe.MainCamera.ViewCamera.cullingMask;
		this.m_SplitCam.cullingMask = CGameTe.CullingMaskDefault;
		CGameTe.GameAudioListener = base.GetComponent<AudioListener>();
		string path = "SubBuild-Demo.txt";
		BuildInfo.BuildFlags = uint.Parse(ConfigStore.RemoveChars(FileUtil.ReadText("Specifics/Data/" + path, false), new char[]
		{
			'-',
			'.'
		}));
		BuildInfo.Revision = ConfigStore.ParseVersion(Application.version, 'v');
		if (BuildInfo.BuildFlags < 29990101U)
		{
			BuildInfo.BuildFlags *= 10U;
		}
		GameSettings.m_GameSubBuild = BuildInfo.BuildFlags;
		base.LoadIni(a);
		base.StartCoroutine(this.WaitForFolderKey());
	}

	private IEnumerator WaitForFolderKey()
	{
		while (GameSettings.m_Initializing != GameSettings.GeLevel.Done)
		{
			yield return null;
			if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				ConfigStore.OpenFolder(FileUtil.GetDataFolder(), true);
				yield break;
			}
		}
	}

	internal bool InitializeSession(string a)
	{
		ConfigStore.Clock.Start(true);
		if (this.m_LogTeRandom)
		{
			CGameTe.StackTraceLogging = true;
			Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
		}
		UnityEngine.Object.DontDestroyOnLoad(this.m_SplitCam);
		GameSettings.m_pMenuManager = CGameTe.MenuManager2;
		Localizer.MainMenuName = "MainTe";
		GameSettings.m_MaxDayTrial = -1;
		GameSettings.m_MaxPlayers = 4;
		GameSettings.m_TrialCheckFile = "Menu/Scripts/MenuBase4.Def";
		GameSettings.m_TrialCheckCode = "ABCD";
		GameSettings.m_GameNameNoVersion = "Tennis Elbow 4";
		GameSettings.m_GameUnityName = GameSettings.m_GameNameNoVersion;
		GameSettings.m_GameNameShort = (GameSettings.m_TrialRegKey = "TE4");
		GameSettings.m_GameVersion = BuildInfo.Revision;
		GameSettings.m_GameBuild = 84U;
		GameSettings.m_pKeyForbidList = BuildInfo.DataTable;
		MatchState2.SessionAliveUrl = "http://www.tennis-online.example/tennis/online/TE4_SessionAlive.php";
		MatchState2.ServerListUrl = "http://www.tennis-online.example/tennis/online/TE4_ServerList.php";
		MatchState2.ServerUrl = "http://www.tennis-online.example/tennis/online/TE4_Server.php";
		MatchState2.ChatLogUrl = "http://www.tennis-online.example/tennis/online/TE4_ChatLog.php";
		MatchState2.Protocol = MatchState2.ServerKind.Http;
		GameSettings.m_pTrialAccount = "OnTrAc";
		GameSettings.m_LoadingScreen43 = false;
		GameSettings.m_pJoyIniString = CGameTe.JoystickBindings;
		GameSettings.m_pKeyIniString = CGameTe.KeyboardBindings;
		GameSettings.m_NbInputButtons = 26;
		ConfigStore.Config.SetBool("Intern", "TE4", true);
		if (!ConfigStore.Config.GetBool("Menu", "Human3dMatch", false))
		{
			ConfigStore.Config.SetBool("Menu", "Human3dMatch", true);
		}
		GameSettings.m_SteamAppIdNum = 0U;
		GameSettings.m_CanInitInterface = false;
		if (!this.Initialize("Tennis Elbow 4 v" + BuildInfo.Revision))
		{
			return false;
		}
		GameSettings.m_CanInitInterface = true;
		FixedFactory.LoadSinTable("Data/Sin.Tab");
		CGameTe.TargetFps = Mathf.FloorToInt(GameSettings.m_ProcessFps + 0.5f);
		CGameTe.FrameTimeMicro = FixedFactory.FromRaw(1000000 / CGameTe.TargetFps);
		CGameTe.FrameTimeMs = Fixed.DivideInt(CGameTe.FrameTimeMicro, 1000);
		CAssert.Check(Mathf.Abs((float)CGameTe.TargetFps - GameSettings.m_ProcessFps) < 0.01f, "");
		base.InitInterface();
		if (GameSettings.m_Trial && GameSettings.m_DayLeft < 0)
		{
			ConfigStore.Config.SetNumber("Intern", "Trial7", -1.0);
		}
		else if (GameSettings.m_Trial && GameSettings.m_DayLeft < 7)
		{
			ConfigStore.Config.SetNumber("Intern", "Trial7", 1.0);
		}
		else
		{
			ConfigStore.Config.SetNumber("Intern", "Trial7", 0.0);
		}
		string text = GameSettings.m_DataFolder + CGameTe.DemoFolderPath;
		ConfigStore.Config.SetString("Intern", "DmoFolder", text);
		if (GameSettings.m_1stTimeRun)
		{
			FileUtil.CreateFolder(text);
		}
		CGameTe.ModelsIni = new IniFile("Specifics/Ini/Models.Ini", true, false);
		CGameTe.MainCourt.Ball2.Court = CGameTe.MainCourt;
		PlayerController.Court = CGameTe.MainCourt;
		for (int i = 0; i < 4; i++)
		{
			CGameTe.MainCourt.Players[i].Modifiers[30] = Fixed.FromInt(1);
		}
		CGameTe.MphEntry = GameSettings.CreateIniEntry("Game", "Mph", 0f);
		CGameTe.StrikeSpeedEntry = GameSettings.CreateIniEntry("Intern", "StrikeSpeed", 0f);
		CGameTe.SpeedKmhEntry = GameSettings.CreateIniEntry("Intern", "SpeedKmh", 0f);
		CGameTe.SpeedMphEntry = GameSettings.CreateIniEntry("Intern", "SpeedMph", 0f);
		CGameTe.ReplaySpeedEntry = GameSettings.CreateIniEntry("Intern", "ReplaySpd", 1f);
		CGameTe.ReplayPosEntry = GameSettings.CreateIniEntry("Intern", "ReplayPos", 0f);
		CGameTe.LodEntry = GameSettings.CreateIniEntry("Game", "LOD", 2f);
		CGameTe.SplitScreenEntry = GameSettings.CreateIniEntry("Game", "SplitScreen", 2f);
		CGameTe.InfoSEntry = GameSettings.CreateIniEntry("Intern", "IG_InfoS", 0f);
		CGameTe.ScrollXEntry = GameSettings.CreateIniEntry("Intern", "ScrollX", 0f);
		CGameTe.ShowErrorsEntry = GameSettings.CreateIniEntry("Game", "ShowErrors", 1f);
		CGameTe.MouseAimEntry = GameSettings.CreateIniEntry("Controller", "MouseAim", 1f);
		CGameTe.CameraModeEntry = GameSettings.CreateIniEntry("Camera", "Mode", 1f);
		CGameTe.ZoomStartEntry = GameSettings.CreateIniEntry("Camera", "ZoomStart", 0f);
		CGameTe.ZoomEntry = GameSettings.CreateIniEntry("Camera", "Zoom", 1f);
		CGameTe.StrikeCountEntry = GameSettings.CreateIniEntry("Intern", "StrikeCount", 0f);
		CGameTe.ShowStrikeSpeedEntry = GameSettings.CreateIniEntry("Game", "ShowStrikeSpeed", 0f);
		CGameTe.SimulMatchTimeEntry = GameSettings.CreateIniEntry("Game", "SimulMatchTime", 0f);
		CGameTe.PresetChat1Entry = GameSettings.CreateIniEntry("Menu", "PresetChat1", 0f);
		CGameTe.PresetChat2Entry = GameSettings.CreateIniEntry("Menu", "PresetChat2", 0f);
		CGameTe.LagRatioEntry = GameSettings.CreateIniEntry("NW_Intern", "LagRatio", 0f);
		CGameTe.FollowModeEntry = GameSettings.CreateIniEntry("Camera", "FollowMode", 0f);
		CGameTe.StrikeNeedButtonEntry = GameSettings.CreateIniEntry("Menu", "StrikeNeedButton", 1f);
		CGameTe.FaultOnSameSideEntry = GameSettings.CreateIniEntry("Sound", "FaultOnSameSide", 1f);
		CGameTe.PointTimeEntry = GameSettings.CreateIniEntry("Intern", "PointTime", 0f);
		CGameTe.OverallPointTimeEntry = GameSettings.CreateIniEntry("Intern", "OverallPointTime", 0f);
		CGameTe.DmoWaitingEntry = GameSettings.CreateIniEntry("NW_Intern", "DmoWaitingForData", 0f);
		CGameTe.SmoothRenderEntry = GameSettings.CreateIniEntry("3dEngine", "SmoothRender", 1f);
		CGameTe.InfoBoardEntry = GameSettings.CreateIniEntry("Intern", "InfoBoard", 0f);
		CGameTe.MainCourt.Ball2.MotionBlurEntry = GameSettings.CreateIniEntry("3dEngine", "BallMotionBlur", 1f);
		CGameTe.MainCourt.Ball2.ShadowEntry = GameSettings.CreateIniEntry("3dEngine", "BallShadowReal", 0f);
		if (CGameTe.ZoomEntry.GetFloat() > 1f)
		{
			CGameTe.ZoomEntry.SetValue(1.0);
		}
		CGameTe.CameraShotType = (CourtPhase)(int)CGameTe.CameraModeEntry.GetValue();
		for (int j = 0; j < 4; j++)
		{
			PlayerController player = CGameTe.MainCourt.Players[j];
			string text2 = Localizer.FormatKey("InGame_p" + ((char)(j + 49)).ToString());
			player.SpeedEntry = GameSettings.CreateIniEntry(text2, "Breath", 2f);
			player.PowerEntry = GameSettings.CreateIniEntry(text2, "Energy", 2f);
			player.ReachEntry = GameSettings.CreateIniEntry(text2, "ShortForm", 2f);
			player.Config = GameSettings.CreateIniEntry(text2, "StrikeSpeed", 0f);
			player.StyleEntry = GameSettings.CreateIniEntry(text2, "Stress", 0f);
		}
		BallPhysics.BlurScaleEntry = GameSettings.CreateIniEntry("Ball", "Scale", 2f);
		CGameTe.MainCourt.Ball2.LoadState("Data/BallCurves.Dat");
		ConfigStore.Config.SetNumber("Intern", "IG_Message", -1.0);
		CGameTe.GruntTypeCount = ConfigStore.Config.GetInt("Male_Grunt", "NbType", 0, true) + ConfigStore.Config.GetInt("Female_Grunt", "NbType", 0, true);
		CGameTe.MainCourt.PlayerIndex = ConfigStore.Config.GetInt("Game", "ShowServeImpact", 0, true);
		PlayerController.IsMirrored = ConfigStore.Config.GetBool("Controller", "AllStrikeToServe", false);
		CGameTe.UpdateVolumes();
		ConfigStore.Config.SetBool("Intern", "CommentsAvailable", Commentary.Initialize());
		if (GameSettings.m_Trial || !this.m_LoadTour)
		{
			CGame.WorldTour.LoadConfiguration();
		}
		CGameTe.TimeOffMenu = Localizer.LoadMenu("MenuTimeOff");
		CGameTe.MainCourt.AimController.Body = new CObject3D("MouseAim", CObject3D.MaterialMode.Shared, true);
		CGameTe.MainCourt.AimController.Center = new CObject3D("MouseAimCenter", CObject3D.MaterialMode.Shared, true);
		CGameTe.MainCourt.AimController.Arrow = new CObject3D("MouseAimArrow", CObject3D.MaterialMode.Shared, true);
		MeshRenderer componentInChildren = CGameTe.MainCourt.AimController.Body.Instance.GetComponentInChildren<MeshRenderer>();
		CGameTe.MainCourt.AimController.Material = componentInChildren.sharedMaterial;
		CGameTe.MainCourt.Phase = MatchPhase.Off;
		CGameTe.ApplyCameraSettings();
		Debug.LogFormat("\t===> Total Init Time = " + (ConfigStore.Clock.ElapsedMs() * 0.0010000000474974513).ToString("f1") + "s\n", new object[0]);
		PlayerController.Mode2 = (PlayerController.Mode3)ConfigStore.Config.GetInt("Game", "RealStrikeSpan", 0, true);
		GameSettings.m_Active = true;
		if (GameSettings.m_Modded)
		{
			AchievementTracker.Unlock(EAchievement.Modded);
		}
		Texture2D texture2D = FileUtil.LoadTexture("Menu/Art/Misc_00", true, false, true, false);
		CGameTe.IconSprites[0] = new CGameTe.IconSprite
		{
			SourceRect = new Rect(39f, 0f, 29f, CGameTe.ButtonHeight),
			Pivot = new Vector2(14.5f, 0f),
			IconSize = new Vector2(20f, CGameTe.ButtonHeight)
		};
		CGameTe.IconSprites[0].SetTexture(texture2D);
		CGameTe.IconSprites[1] = new CGameTe.IconSprite
		{
			SourceRect = new Rect(69f, 2f, 58f, 60f),
			Pivot = new Vector2(29f, 64f)
		};
		CGameTe.IconSprites[1].SetTexture(texture2D);
		PlayerController.BaseRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(-90f, Vector3.up);
		if (this.m_StartGame != CGame.StartMode.Unset || GameSettings.m_Menu < MenuState.InGame)
		{
			ConfigStore.Config.SetNumber("Menu", "Tour", 0.0);
			if (this.m_StartGame != CGame.StartMode.Unset)
			{
				ConfigStore.Config.SetNumber("TrainingClub", "GameType", (double)((int)this.m_StartGame));
				ConfigStore.Config.SetNumber("Intern", "GameType", (double)((int)this.m_StartGame));
			}
			this.StartGame2(null, null, true);
		}
		else
		{
			// The menus' scene is the coach center: loaded at the start, shown again when the
			// session is initialised again in it (another profile).
			if (SceneManager.GetActiveScene().name == CGameTe.CoachCenterScene)
			{
				this.ShowCoachCenterScene(CGameTe.CoachCenterScene);
			}
			else
			{
				SceneManager.LoadScene(CGameTe.CoachCenterScene);
			}
			if (!GameSettings.m_Trial)
			{
				CGameTe.PlaySound(HitResult.Music, CGameTe.NoPosition, true, 0, -1, 1f, null, -1);
			}
		}
		Localizer.SetCursorMode(Localizer.CursorMode.Menu, true);
		base.StartCoroutine(this.FixedStepLoop());
		AnimId[] array = new AnimId[]
		{
			AnimId.Gesture1,
			AnimId.Gesture2
		};
		for (int k = 0; k < array.Length; k++)
		{
			CAnim3D.FlagTable[(int)array[k]] = true;
		}
		int num = DateTime.Now.DayOfYear - ConfigStore.Config.GetInt("Menu", "LastAnalytics", -7, true);
		string str = "Demo";
		if (num < 0)
		{
			num += 365;
		}
		AnalyticsResult analyticsResult = Analytics.CustomEvent(str + "-Launch");
		if (num > 0)
		{
			analyticsResult = Analytics.CustomEvent(str);
			ConfigStore.Config.SetNumber("Menu", "LastAnalytics", (double)DateTime.Now.DayOfYear);
			Debug.LogFormat("\tAnalytics Event: {0}\n", new object[]
			{
				analyticsResult
			});
		}
		return true;
	}

	public override bool LoadSubBuildIni(IniFile a)
	{
		bool result = base.LoadSubBuildIni(a);
		if (CGameTe.SubBuildSettings != null)
		{
			result |= GameSettings.ApplySubBuildSettings(a, CGameTe.SubBuildSettings, BuildInfo.BuildFlags, "SubBuildTe");
		}
		return result;
	}

	public override void CheckDemoUpgrade()
	{
		if (!BuildInfo.IsLocked)
		{
			this.LoadSavedTour();
		}
	}

	internal static void ResetAimingView()
	{
		Localizer.SetCursorMode(GameSettings.m_pCurrent.IsReady(CGameTe.MainCourt.Flags) ? Localizer.CursorMode.Default : Localizer.CursorMode.Aim, false);
		CGameTe.MainCourt.AimController.Aiming = AimMode.None;
		CGameTe.MainCourt.AimController.Body.SetActive(false);
		CGameTe.MainCourt.AimController.Center.SetActive(false);
	}

	public override ButtonState.InputFlag GetInputFlags(InputId a)
	{
		ButtonState.InputFlag c = (ButtonState.InputFlag)0;
		if (a == InputId.Left || a == InputId.Right || a == InputId.ServeSlice || a == InputId.ServeTopspin)
		{
			c |= ButtonState.InputFlag.Horizontal;
		}
		else if (a == InputId.Up || a == InputId.Down)
		{
			c |= ButtonState.InputFlag.Vertical;
		}
		if (a <= InputId.Right)
		{
			c |= ButtonState.InputFlag.Direction;
		}
		if (a >= InputId.Gesture1 && a <= InputId.Gesture4)
		{
			c |= ButtonState.InputFlag.Gesture;
		}
		return c;
	}

	public override int GetPlayerSlot(InputId a)
	{
		return ConfigStore.ToInt(a >= InputId.ServeSlice);
	}

	public override int GetNbControllers()
	{
		return 12;
	}

	internal static void ResetTimers()
	{
		GameSettings.ResetClock();
		GameSettings.m_ProcessTime = (GameSettings.m_FixedTime = 0.0);
	}

	public override void UpdateTourState()
	{
		base.UpdateTourState();
		CGameTe.IsClosing = true;
	}

	internal static void StartUploadCrashReport(string a = null, string b = null)
	{
		GameSettings.m_pCurrent.StartCoroutine(CGameTe.SendCrashReport(a, b));
	}

	internal static int AddLimitedBinaryData(WWWForm a, int b, string c, byte[] d, string e = null, string f = null)
	{
		if (d.Length + b > 39845888 || d.Length > 37748736)
		{
			d = Encoding.UTF8.GetBytes(string.Format("File '{0}' is too big (Size = {1}KB ; Current Total Size = {2}KB)", e ?? c, d.Length / 1024, b / 1024));
			d = FileUtil.Pack(d);
			c += "_TooBig.txt";
		}
		a.AddBinaryData(c, d, e, f);
		b += d.Length;
		return b;
	}

	internal static int AddTextData(WWWForm a, int b, string c, string d = null, string e = null)
	{
		return CGameTe.AddLimitedBinaryData(a, b, c, FileUtil.ReadBytes(d, true, 1024), d, e);
	}

	internal static IEnumerator SendCrashReport(string a, string b)
	{
		CGameTe.UploadInProgress = true;
		GC.Collect();
		if (GameSettings.m_CrashScreenshot == null)
		{
			GameSettings.m_pCurrent.TakeScreenshot(null, true);
		}
		while (GameSettings.m_CrashScreenshot == null)
		{
			yield return null;
		}
		byte[] crashScreenshot = GameSettings.m_CrashScreenshot;
		GameSettings.m_CrashScreenshot = null;
		CGameTe.IsClosing = false;
		DateTime now = DateTime.Now;
		string text = (CGameTe.LastCrashKind == ThreadLocks.CrashKind.Bug) ? "Bug" : "Crash";
		string str = string.Format("Crash - {0} - {1}-{2:D2}-{3:D2}_{4:D2}.{5:D2} - ", new object[]
		{
			GameSettings.m_GameNameShort,
			now.Year,
			now.Month,
			now.Day,
			now.Hour,
			now.Minute
		});
		string text2 = string.Format("https://www.tennis-online.example/mail.php", new object[0]);
		text += "-Demo-";
		if (a == null)
		{
			a = (GameSettings.m_Trial ? "Trial" : GameSettings.m_UserEmail);
		}
		else if (a.Length == 0)
		{
			a = "anonymous";
		}
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("subject", string.Format("{0}Report: {1} [{2}]", text, GameSettings.m_GameNameShort, GameSettings.GetBuildString()));
		wwwform.AddField("email", a);
		wwwform.AddField("tag", str);
		if (b != null)
		{
			wwwform.AddField("body", b);
		}
		try
		{
			int num2 = 0;
			if (crashScreenshot != null)
			{
				num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, "screenshot", crashScreenshot, "Screenshot.jpg", "image/jpeg");
			}
			string text3 = CGame.GetActiveTourPath();
			if (text3 != null || ThreadLocks.CurrentLock == LockKind.Main || ConfigStore.Config.GetBool("WT_Intern", "InWT", false))
			{
				for (int i = 0; i < CGameTe.TourIniFiles.Length; i++)
				{
					string text4 = CGame.WorldTour.SwapTourFileGender(CGameTe.TourIniFiles[i]);
					string text5 = FileUtil.FindFile(text4);
					if (text5 != null)
					{
						num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, text4, FileUtil.ReadBytes(text5, true, 1024), null, null);
					}
				}
			}
			if (text3 != null)
			{
				for (int j = 0; j < CGame.WorldTour.ExtraNames.Length + 3; j++)
				{
					if (j < CGame.WorldTour.ExtraNames.Length)
					{
						text3 = CGame.WorldTour.ExtraNames[j];
					}
					else
					{
						if (CGame.WorldTour.ExtraNames[0] == null)
						{
							break;
						}
						int num3 = j - CGame.WorldTour.ExtraNames.Length;
						text3 = FileUtil.ReplaceFileName(CGame.WorldTour.ExtraNames[0], string.Format("Tour{0}.sav", 22 + num3));
						int k;
						for (k = 0; k < CGame.WorldTour.ExtraNames.Length; k++)
						{
							if (text3.Equals(CGame.WorldTour.ExtraNames[k], StringComparison.InvariantCultureIgnoreCase))
							{
								break;
							}
						}
						if (k < CGame.WorldTour.ExtraNames.Length)
						{
							continue;
						}
					}
					if (text3 != null && FileUtil.Exists(text3, true))
					{
						string text6 = FileUtil.ChangeExtension(FileUtil.GetFileName(text3), string.Empty);
						Debug.LogFormat("Label{0} = {1}", new object[]
						{
							j,
							text6
						});
						num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, text6 + ".sav", FileUtil.ReadBytes(text3, true, 1024), null, null);
						string text7 = FileUtil.ChangeExtension(text3, ".ini");
						if (FileUtil.Exists(text7, true))
						{
							num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, text6 + ".ini", FileUtil.ReadBytes(text7, true, 1024), null, null);
						}
						string text8 = FileUtil.ChangeExtension(text3, ".match");
						if (FileUtil.Exists(text8, true))
						{
							num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, text6 + ".match", FileUtil.ReadBytes(text8, true, 1024), null, null);
						}
					}
				}
			}
			if (FileUtil.Exists("Tennis.ini", true))
			{
				num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, "Tennis.ini", FileUtil.ReadBytes("Tennis.ini", true, 1024), null, null);
			}
			if (!string.Equals(FileUtil.GetFileName(GameSettings.m_Profile), "Default", StringComparison.InvariantCultureIgnoreCase) && FileUtil.Exists(GameSettings.m_Profile + ".ini", true))
			{
				num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, FileUtil.GetFileName(GameSettings.m_Profile) + ".ini", FileUtil.ReadBytes(GameSettings.m_Profile + ".ini", true, 1024), null, null);
			}
			if (GameSettings.m_pDemoFile != null)
			{
				GameSettings.m_pDemoFile.Flush();
				num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, "LastGame.dmo", FileUtil.ReadBytes(GameSettings.m_DemoName, true, 1024), null, null);
			}
			else if (!string.IsNullOrEmpty(GameSettings.m_DemoName) && FileUtil.Exists(GameSettings.m_DemoName, true))
			{
				num2 = CGameTe.AddLimitedBinaryData(wwwform, num2, "LastGameDone.dmo", FileUtil.ReadBytes(GameSettings.m_DemoName, true, 1024), null, null);
			}
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("Crashed in SendCrash ! ({0})", new object[]
			{
				ex
			});
		}
		Debug.LogFormat("{0} Tour Base(s) Modded", new object[]
		{
			CGame.WorldTour.TotalModdedBases()
		});
		CGameTe.LogControllerState();
		try
		{
			Debug.Log("=== Menu Stack :");
			int num4 = 0;
			CMenu cmenu = Localizer.CurrentMenu;
			while (cmenu != null)
			{
				string text9 = null;
				for (int l = 0; l < cmenu.Data.Params.Length; l++)
				{
					text9 += string.Format(" ${0} = {1} ;", l + 1, cmenu.Data.Params[l].ToText(false));
				}
				Debug.LogFormat("\t{0}-{1} :{2}", new object[]
				{
					num4++,
					cmenu.Name,
					text9
				});
				cmenu = (((ListNode)cmenu).Next as CMenu);
			}
		}
		catch (Exception ex2)
		{
			Debug.LogWarning("Warning: crash during menu stack gathering => " + ex2);
		}
		string text10 = ConfigStore.GetLogPath();
		string str2 = string.Format("Log '{0}' Not Found", text10);
		if (text10 != null && text10.Length > 0)
		{
			Debug.LogFormat("LogFile = {0}", new object[]
			{
				text10
			});
			CsvHandle handle = FileUtil.Open(text10, true, FileAccess.Read, false, FileShare.ReadWrite) as CsvHandle;
			if (handle != null)
			{
				str2 = handle.ReadAll().Replace('\\', '/');
				handle.Close();
				handle = null;
			}
		}
		wwwform.AddField("atcm", str2);
		CGameTe.CrashUploadRequest = UnityWebRequest.Post(text2, wwwform);
		yield return WebRequests.Wait(CGameTe.CrashUploadRequest);
		if (WebRequests.HasError(CGameTe.CrashUploadRequest))
		{
			Debug.Log(CGameTe.CrashUploadRequest.error);
		}
		else
		{
			Debug.LogFormat("Form upload complete :\n{0}", new object[]
			{
				CGameTe.CrashUploadRequest.downloadHandler.text
			});
		}
		CGameTe.UploadInProgress = false;
	}

	internal static void LogControllerState()
	{
		for (int i = 3; i <= 6; i++)
		{
			CTooInterface ctooInterface = GameSettings.m_pAttachedInput[i];
			Debug.LogFormat("===> Interface #{0} - {1}", new object[]
			{
				i,
				ctooInterface.Name
			});
			ctooInterface.Poll();
			bool flag = true;
			bool flag2 = true;
			if (ctooInterface.HasDevice)
			{
				ctooInterface.Device.Update();
			}
			for (int j = 0; j < ctooInterface.Buttons.Length; j++)
			{
				bool flag3 = ctooInterface.Buttons[j];
				if (flag3)
				{
					Debug.LogFormat("\tButton #{0:D2} = {1}", new object[]
					{
						j,
						flag3
					});
					flag = false;
				}
			}
			if (flag)
			{
				Debug.Log("\tNo Button Pressed");
			}
			for (int k = 0; k < ctooInterface.Axes.Length; k++)
			{
				float num = ctooInterface.Axes[k];
				if (num != 0f)
				{
					Debug.LogFormat("\tAxis #{0:D2} = {1}", new object[]
					{
						k,
						num
					});
					flag2 = false;
				}
			}
			if (flag2)
			{
				Debug.Log("\tNo Axis Pressed");
			}
		}
	}

	internal static bool WaitForMenuThread(string a = null, bool b = true)
	{
		if (CGameTe.IsQuitting)
		{
			return false;
		}
		if (a != null && GameSettings.m_BufferedMenu[0] != null)
		{
			Debug.Log(a);
		}
		CGameTe.TourDoneEvent.Set();
		CGame.WorldTour.IsBusy = false;
		CGameTe.ThreadWaitingForMenu = b;
		CGameTe.TourRequestEvent.WaitOne();
		CGameTe.ThreadWaitingForMenu = false;
		CGame.WorldTour.IsBusy = true;
		return !CGameTe.IsQuitting;
	}

	internal void RunTourThread()
	{
		CGame.WorldTour.IsBusy = true;
		do
		{
			ThreadLocks.Enter(LockKind.Tour);
			try
			{
				CGame.IsInitialized = CGame.WorldTour.CanPlayNextMatch();
				ThreadLocks.Leave(LockKind.Tour);
			}
			catch (Exception exc)
			{
				ThreadLocks.Log("Crashing in Tour", exc, ScriptHost.GetCallStack() + CGame.WorldTour.DescribeState());
				ThreadLocks.LeaveWithError(LockKind.Tour, exc);
			}
		}
		while (CGameTe.WaitForMenuThread(null, false));
		CGameTe.ThreadFinished = true;
		CGameTe.TourDoneEvent.Set();
	}

	internal void StopMatchForMenu()
	{
		if (CGameTe.MainCourt.Phase != MatchPhase.Off)
		{
			this.Stop((CGameTe.MainCourt.CallIndex != 0) ? "SaveMatch" : null);
			Localizer.CloseAll();
			GameSettings.m_Menu = MenuState.Menu;
			NetworkMatchSession.ApplyPlayerSetup(true);
		}
	}

	internal bool ShouldPauseOnFocus()
	{
		if ((CGameTe.MainCourt.IsInitialized || !CGameTe.InMatchPlay) && MatchState2.Status < MatchState2.EStatus.Hosting)
		{
			return CGameTe.CurrentReplayMode != Effect.None;
		}
		return true;
	}

	public override void OnApplicationFocus(bool a)
	{
		base.OnApplicationFocus(a, this.ShouldPauseOnFocus());
	}

	internal bool IsInMenu()
	{
		return !CGameTe.InMatchPlay && GameSettings.m_Menu == MenuState.Menu;
	}

	public override void Update()
	{
		if (ThreadLocks.PendingCrash != ThreadLocks.CrashKind.None)
		{
			bool handled = true;
			if (ThreadLocks.PendingCrash == ThreadLocks.CrashKind.Message)
			{
				if (GameSettings.m_Menu != MenuState.Closed)
				{
					Localizer.ShowMessage("MessageGeneric", 3f, 1f, 0f, 0f, (float)BuildInfo.Level, Localizer.MenuMode.Push);
				}
			}
			else if (GameSettings.m_CrashScreenshot != null)
			{
				string value = CGame.GetActiveTourPath();
				ConfigStore.Config.SetString("Intern", "LastSavedGame", value ?? "-1");
				CGameTe.LastCrashKind = ThreadLocks.PendingCrash;
				if (CGameTe.MenuManager2 == null || !Localizer.ShowMessage("CrashLog", (ThreadLocks.PendingCrash == ThreadLocks.CrashKind.Bug) ? 1f : 0f, 0f, 0f, 0f, 0f, Localizer.MenuMode.Push))
				{
					CGameTe.StartUploadCrashReport(null, null);
				}
			}
			else
			{
				handled = false;
			}
			if (handled)
			{
				ThreadLocks.PendingCrash = ThreadLocks.CrashKind.None;
				GameSettings.m_Initializing = GameSettings.GeLevel.Done;
			}
		}
		if (GameSettings.m_Initializing != GameSettings.GeLevel.Done)
		{
			if (GameSettings.m_Initializing == GameSettings.GeLevel.LoadingScene && !CGameTe.MainCourt.Stadium.LoadScene())
			{
				ThreadLocks.Enter(LockKind.Main);
				try
				{
					this.StartGame2(CGameTe.PendingStartSection, null, false);
					GameSettings.m_Initializing = GameSettings.GeLevel.Done;
					ThreadLocks.Leave(LockKind.Main);
				}
				catch (Exception exc)
				{
					ThreadLocks.Log("Crashed in StartGame()", exc, ScriptHost.GetCallStack() + CGame.WorldTour.DescribeState());
					ThreadLocks.LeaveWithError(LockKind.Main, exc);
				}
			}
			return;
		}
		if (!this.IsInMenu())
		{
			CGameTe.NeedsRefresh = false;
		}
		MenuState menuAtStart = GameSettings.m_Menu;
		CMenu menuBefore = Localizer.CurrentMenu;
		base.Update();
		if (GameSettings.m_Initializing == GameSettings.GeLevel.LoadingScene)
		{
			return;
		}
		if (GameSettings.m_Steam && SteamManager.IsInitialized())
		{
			if (SteamOverlay.m_OverlayOn)
			{
				if (!this.ShouldPauseOnFocus())
				{
					base.OnApplicationFocus(false, false);
					GameSettings.m_PausedFromSteamOverlay = true;
				}
			}
			else if (GameSettings.m_PausedFromSteamOverlay)
			{
				base.OnApplicationFocus(true, false);
				GameSettings.m_PausedFromSteamOverlay = false;
			}
		}
		if (MatchState2.Status == MatchState2.EStatus.Hosting || MatchState2.Status == MatchState2.EStatus.Connecting || MatchState2.Status == MatchState2.EStatus.Joined || MatchState2.Status == MatchState2.EStatus.Playing || CGameTe.PendingNetAction != 0)
		{
			CGameTe.TourControl.PumpNetwork(false);
			if (MatchState2.Status == MatchState2.EStatus.Hosting && !GameSettings.m_HasFocus)
			{
				Thread.Sleep(40);
			}
			if (GameSettings.m_Menu == MenuState.InGame && GameSettings.m_Active && CGameTe.MenuFlags == 0)
			{
				if (MatchState2.OnlineState == MatchState2.PeerState.Play || ConfigStore.Now < CGameTe.LastMenuTime + 19.5)
				{
					CGameTe.LastMenuTime = ConfigStore.Now;
				}
			}
			if (MatchState2.OnlineState == MatchState2.PeerState.Play && CGameTe.MainCourt.Phase < MatchPhase.Changeover && (ConfigStore.Now < CGameTe.LastMenuTime + 1.0 || ConfigStore.Now < CGameTe.LastPlayTime + 19.5))
			{
				CGameTe.LastPlayTime = ConfigStore.Now;
			}
			if (CGameTe.QuitPenaltyPending)
			{
				CGameTe.ApplyQuitPenalty();
			}
			if (MatchState2.IsHost)
			{
				if (NetClient.PendingClients == 1 && MatchState2.Status == MatchState2.EStatus.Hosting)
				{
					GameSettings.PlaySoundFx(HitResult.Connection, true, 0, 0, 0, 1f, -1, null);
					Debug.LogFormat("\tConnection in progress with client '{0}'\n", new object[]
					{
						NetLink.GetClientName()
					});
					this.StopMatchForMenu();
					NetworkMatchSession.SendHostState(null);
					NetworkMatchSession.PendingReset = true;
				}
				if (MatchState2.Status == MatchState2.EStatus.Connecting && MatchState2.PendingStart != 0 && NetworkMatchSession.PendingReset)
				{
					if (MatchState2.PendingStart < 0)
					{
						MatchState2.PendingStart = 0;
					}
					MatchState2.Send(true, null, null);
					NetworkMatchSession.PendingReset = false;
				}
			}
			if (CGameTe.PendingNetAction != 0)
			{
				CGameTe.MainCourt.FinishMatch(CGameTe.PendingNetAction - 1, true);
				CGameTe.PendingNetAction = 0;
			}
			if (CGameTe.PendingOnlineAction != -1)
			{
				if (CGameTe.PendingOnlineAction == 2)
				{
					ConfigStore.Config.SetNumber("NW_Intern", "Rejected", 1.0);
					ConfigStore.Config.SetNumber("NW_Intern", "CloseSession", 0.0);
					MatchState2.CloseSession();
					Localizer.MenuBack(true, true);
				}
				else
				{
					this.SetPause(CGameTe.PendingOnlineAction != 0, -1);
				}
				CGameTe.PendingOnlineAction = -1;
			}
			if (MatchState2.Status != MatchState2.EStatus.Playing || CGameTe.MainCourt.Phase == MatchPhase.Off || GameSettings.m_Menu != MenuState.InGame || GameSettings.m_Pause)
			{
				MatchState2.Send(false, null, null);
			}
		}
		else
		{
			if (NetLink.IsConnected())
			{
				CGameTe.TourControl.PumpNetwork(false);
			}
			if (MatchState2.PendingDisconnect != 0)
			{
				MatchState2.Disconnect(true, false);
				if (!GameSettings.m_Active)
				{
					return;
				}
			}
		}
		if (!GameSettings.m_Active && MatchState2.Status != MatchState2.EStatus.Playing && CGameTe.CurrentReplayMode == Effect.None)
		{
			Thread.Sleep(10);
			return;
		}
		int num = -1;
		bool pressed = CGameTe.InMatchPlay;
		CGameTe.InMatchPlay = false;
		bool flag = true;
		bool flag2 = false;
		bool flag3 = false;
		bool flag6 = false;
		if (GameSettings.m_Menu <= MenuState.InGame && MatchState2.Status == MatchState2.EStatus.Playing && !CGameTe.ReplaySystem.IsRecording && !GameSettings.m_Pause && MatchState2.OnlineState == MatchState2.PeerState.Play)
		{
			flag3 = (CGameTe.MainCourt.Phase != MatchPhase.Rally && (CGameTe.MainCourt.Phase != MatchPhase.Ready || CGameTe.MainCourt.ActionMode != ActionKind.Swing || Fixed.GreaterThan(CGameTe.MainCourt.CourtZone12, 1000)) && CGameTe.MainCourt.Ball2.BounceCount < 2) || ConfigStore.Now - CGameTe.LastPauseTime < 1.5;
			if (CGameTe.MainCourt.Phase != MatchPhase.Off && (CGameTe.AutoBackTimer < 20f | flag3))
			{
				num = (flag3 ? 0 : 1);
			}
		}
		bool flag5 = (GameSettings.m_Menu <= MenuState.InGame || Localizer.IsOverlayMenu()) && num == -1;
		if (InputKeys.HasInput() || Localizer.BackRequested)
		{
			if (MatchState2.Status == MatchState2.EStatus.Playing)
			{
				if (InputKeys.IsPressed(KeyAction.ChatBlock))
				{
					MatchState2.SendChat(-1, false);
					if (MatchState2.ChatBlocked)
					{
						this.SetPause(false, 1);
					}
				}
				else if (MatchState2.ChatOpen)
				{
					MatchState2.SendChat(41, true);
				}
				else
				{
					for (KeyAction key = KeyAction.PresetChat01; key <= KeyAction.PresetChat24; key++)
					{
						if (InputKeys.IsPressed(key))
						{
							if (!flag3 && num < 0)
							{
								MatchState2.SendChat((int)(key - KeyAction.PresetChat01), false);
							}
							else
							{
								flag2 = true;
							}
						}
					}
				}
			}
			else if (pressed)
			{
				CGameTe.MainCourt.HandleCheatKeys();
			}
			flag6 = InputKeys.IsPressed(KeyAction.Menu) || Localizer.BackRequested;
			if (InputKeys.IsPressed(KeyAction.MatchStat))
			{
				if (flag5)
				{
					if (CGameTe.ShowHudMessage("MatchStat", 0f))
					{
						ConfigStore.Config.SetNumber("Intern", "MatchBoardSet", (double)(CGameTe.MainCourt.CurrentPlayer + 1));
						NetworkMatchSession.SendPeerState(MatchState2.PeerState.Stats, true);
					}
				}
				else if (Localizer.IsMenuOpen("MatchStat"))
				{
					Localizer.MenuBack(false, true);
				}
				else
				{
					flag2 = true;
				}
			}
			int num2 = -1;
			int num3 = 0;
			for (int i = 0; i < 4; i++)
			{
				if (CGameTe.MainCourt.Players[i].Profile.Soul != PlayerRole.None)
				{
					if (InputKeys.IsPressed(KeyAction.PlayerStat1 + i))
					{
						num2 = num3;
					}
					num3++;
				}
			}
			if (num2 >= 0)
			{
				if (flag5)
				{
					ConfigStore.Config.SetNumber("Intern", "NbStatPlayer", (double)num3);
					if (CGameTe.ShowHudMessage("PlayerStat", 0f))
					{
						NetworkMatchSession.SendPeerState(MatchState2.PeerState.Stats, true);
					}
					ConfigStore.Config.SetNumber("Intern", "StatPlayer", (double)num2);
				}
				else if (Localizer.IsMenuOpen("PlayerStat"))
				{
					if (num2 == ConfigStore.Config.GetInt("Intern", "StatPlayer", -1, true))
					{
						Localizer.MenuBack(false, true);
					}
					else
					{
						ConfigStore.Config.SetNumber("Intern", "StatPlayer", (double)num2);
					}
				}
				else
				{
					flag2 = true;
				}
			}
			if (InputKeys.IsPressed(KeyAction.Pause))
			{
				if (flag5)
				{
					if (MatchState2.ChatOpen)
					{
						MatchState2.SendChat(41, true);
					}
					else
					{
						this.SetPause(!GameSettings.m_Pause, 1);
						if (!GameSettings.m_Pause)
						{
							CGameTe.LastPauseTime = ConfigStore.Now - 0.5;
						}
					}
				}
				else
				{
					flag2 = true;
				}
			}
		}
		if (menuAtStart == MenuState.Menu)
		{
			if (flag6 && (GameSettings.m_Menu == MenuState.InGame || Localizer.CurrentMenu != menuBefore))
			{
				flag6 = false;
			}
			if (GameSettings.m_Menu == MenuState.Menu && CGameTe.MainCourt.Phase != MatchPhase.Off && MatchState2.Status == MatchState2.EStatus.Playing && MatchState2.OnlineState != MatchState2.PeerState.Menu && CGameTe.MatchTimer.ToFloat() >= 0.001f)
			{
				CGameTe.AutoBackTimer -= Time.unscaledDeltaTime;
				if (CGameTe.AutoBackTimer <= 0f)
				{
					Debug.LogFormat("\tAutoback: GS {0:D} ; OPS {1:D} ; Time {2:g}", new object[]
					{
						CGameTe.MainCourt.Phase,
						MatchState2.OnlineState,
						CGameTe.MatchTimer.ToFloat()
					});
					Localizer.Back();
					CGameTe.AutoBackTimer = 0f;
					GameSettings.m_Menu = MenuState.InGame;
				}
			}
			if (GameSettings.m_Menu == MenuState.InGame)
			{
				CGameTe.ResetAimingView();
				this.SetPause(GameSettings.m_Pause, 1);
				CGameTe.LastPauseTime = ConfigStore.Now;
				if (!Fixed.IsZero(CGameTe.MatchTimer))
				{
					CGameTe.LastPauseTime -= 5.0;
				}
			}
			else if (Localizer.IsOverlayMenu())
			{
				CGameTe.InMatchPlay = true;
			}
		}
		else
		{
			if (GameSettings.m_Menu != MenuState.Menu)
			{
				CGameTe.InMatchPlay = true;
			}
			if (CGameTe.IsMatchPaused())
			{
				flag = false;
			}
			for (int j = 0; j < GameSettings.m_MaxPlayers; j++)
			{
				if (CGameTe.MainCourt.Players[j].Profile.Soul == PlayerRole.Human && (flag || (GameSettings.m_pInput[j] != GameSettings.m_pAttachedInput[1] && GameSettings.m_pInput[j] != GameSettings.m_pAttachedInput[2])) && GameSettings.m_pInput[j].GetButtonState(7) == ButtonState.Phase.Pressed)
				{
					if (num == -1)
					{
						flag6 = true;
					}
					else
					{
						ConfigStore.Config.SetNumber("NW_Intern", "CantNum", (double)num);
						ConfigStore.Config.SetNumber("NW_Intern", "CantTime", ConfigStore.Now + 0.5);
					}
				}
			}
		}
		this.CheckBufferedMenu();
		if (CGame.IsInitialized && !CGameTe.IsClosing)
		{
			if (!CGame.WorldTour.IsBusy)
			{
				GameSettings.m_OnAnotherThread = true;
				if (CGameTe.TourThread == null)
				{
					CGameTe.TourThread = new Thread(new ThreadStart(this.RunTourThread));
					CGameTe.TourThread.Start();
				}
				else
				{
					CGameTe.TourDoneEvent.Reset();
					CGameTe.TourRequestEvent.Set();
				}
				if (CGameTe.TourDoneEvent.WaitOne(1000))
				{
					GameSettings.m_OnAnotherThread = false;
					this.CheckBufferedMenu();
				}
				else
				{
					Debug.LogWarning("ThreadedTourProcess() Timed out");
				}
			}
		}
		else if (GameSettings.m_OnAnotherThread && !CGame.WorldTour.IsBusy)
		{
			GameSettings.m_OnAnotherThread = false;
		}
		CGame.WorldTour.ResetMatchState();
		if (GameSettings.m_BufferedSound != null)
		{
			GameSettings.PlayBufferedSound(GameSettings.m_BufferedSound, -1, GameSettings.m_BufferedSoundSubPath, GameSettings.m_BufferSoundAllowDuplicate, 0, 0, 0, 1f);
			GameSettings.m_BufferedSound = null;
		}
		if (GameSettings.m_DoScreenShot)
		{
			GameSettings.m_DoScreenShot = false;
			base.StartCoroutine(GameSettings.m_pCurrent.CaptureScreenshot(GameSettings.m_ScreenShotFileName, GameSettings.m_ScreenShotForCrashLog));
		}
		bool flag7 = CGameTe.IsMatchPaused() || CGameTe.MainCourt.Phase == MatchPhase.Off;
		if (GameSettings.GetTimeScale() == 0f)
		{
			if (GameSettings.m_Menu == MenuState.Menu && !Localizer.IsFullScreen && Localizer.ShowCourt)
			{
				this.UpdateServePosition();
			}
			if (CGameTe.InMatchPlay && !flag7 && !CGameTe.ReplaySystem.IsRecording && !GameSettings.m_Pause && !SteamOverlay.m_OverlayOn && !NetworkMatchSession.IsBusy)
			{
				GameSettings.SetTimeScale(1f);
			}
		}
		else if (CGameTe.InMatchPlay & flag7)
		{
			GameSettings.SetTimeScale(0f);
		}
		if (GameSettings.m_pDevMode.GetBool() && CGameTe.InMatchPlay && InputKeys.HasDevInput())
		{
			bool flag8 = false;
			bool flag9 = false;
			if (InputKeys.IsPressed(KeyAction.CamFaster))
			{
				CGameTe.CameraSpeedFactor = Mathf.Min(128f, CGameTe.CameraSpeedFactor * 2f);
				flag9 = true;
			}
			if (InputKeys.IsPressed(KeyAction.CamSlower))
			{
				CGameTe.CameraSpeedFactor = Mathf.Max(0.03125f, CGameTe.CameraSpeedFactor * 0.5f);
				flag9 = true;
			}
			if (flag9)
			{
				GameSettings.CIniEntry cIniEntry = CGameTe.InfoBoardEntry;
				string text3;
				if (CGameTe.CameraSpeedFactor < 1f)
				{
					text3 = "Camera Speed x1/" + (1f / CGameTe.CameraSpeedFactor).ToString("0");
				}
				else
				{
					text3 = "Camera Speed x" + CGameTe.CameraSpeedFactor.ToString("0");
				}
				cIniEntry.SetText(text3);
			}
			if (InputKeys.IsPressed(KeyAction.SpeedUp) && MatchState2.Status != MatchState2.EStatus.Playing)
			{
				GameSettings.SetTimeScale(Mathf.Min(100f, GameSettings.GetTimeScale() * 1.333f));
			}
			if (InputKeys.IsPressed(KeyAction.SlowDown) && MatchState2.Status != MatchState2.EStatus.Playing)
			{
				GameSettings.SetTimeScale(Mathf.Max(0.001f, GameSettings.GetTimeScale() / 1.333f));
			}
			if (InputKeys.IsPressed(KeyAction.TiltDown))
			{
				CGameTe.MainCamera.CameraEulerRadians.x = CGameTe.MainCamera.CameraEulerRadians.x - 0.01f * CGameTe.CameraSpeedFactor;
				CGameTe.MainCamera.Tilt = CGameTe.MainCamera.Tilt - 0.01f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.TiltUp))
			{
				CGameTe.MainCamera.CameraEulerRadians.x = CGameTe.MainCamera.CameraEulerRadians.x + 0.01f * CGameTe.CameraSpeedFactor;
				CGameTe.MainCamera.Tilt = CGameTe.MainCamera.Tilt + 0.01f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.ZoomIn))
			{
				CGameTe.MainCamera.SensorScale *= 1.025f;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.ZoomOut))
			{
				CGameTe.MainCamera.SensorScale /= 1.025f;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.CamUp))
			{
				CGameTe.MainCamera.CameraOffset.y = CGameTe.MainCamera.CameraOffset.y + 1f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.CamDown))
			{
				CGameTe.MainCamera.CameraOffset.y = CGameTe.MainCamera.CameraOffset.y - 1f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.CamForward))
			{
				CGameTe.MainCamera.CameraOffset.z = CGameTe.MainCamera.CameraOffset.z + 1f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.CamBack))
			{
				CGameTe.MainCamera.CameraOffset.z = CGameTe.MainCamera.CameraOffset.z - 1f * CGameTe.CameraSpeedFactor;
				flag8 = true;
			}
			if (InputKeys.IsPressed(KeyAction.ToggleCustomCamera) || InputKeys.IsPressed(KeyAction.SaveCamera))
			{
				bool flag10 = ConfigStore.Config.GetBool("Camera", "Custom", false);
				if (InputKeys.IsPressed(KeyAction.SaveCamera) | flag10)
				{
					ConfigStore.Config.SetNumber("Camera", "Custom", 1.0);
					ConfigStore.Config.SetNumber("Camera", "CustomFocal", (double)CGameTe.MainCamera.SensorScale);
					ConfigStore.Config.SetNumber("Camera", "Height", (double)CGameTe.MainCamera.CameraOffset.y);
					ConfigStore.Config.SetNumber("Camera", "Dist", (double)Mathf.Abs(CGameTe.MainCamera.CameraOffset.z));
					ConfigStore.Config.SetNumber("Camera", "Angle", (double)(CGameTe.MainCamera.CameraEulerRadians.x * 57.29578f));
					string text = string.Format("{0}{1}{2}{3}", new object[]
					{
						ConfigStore.FormatIniFloat("Focal", CGameTe.MainCamera.SensorScale, 0),
						ConfigStore.FormatIniFloat("Angle", CGameTe.MainCamera.CameraEulerRadians.x * 57.29578f, 0),
						ConfigStore.FormatIniFloat("Dist", Mathf.Abs(CGameTe.MainCamera.CameraOffset.z), 0),
						ConfigStore.FormatIniFloat("Height", CGameTe.MainCamera.CameraOffset.y, 0)
					});
					Debug.Log("Camera for 2D Court: put this in your Court.ini, under [Camera]:\n" + text);
				}
				if (!flag10)
				{
					CGameTe.MainCourt.CameraSection = ((CGameTe.MainCourt.CourtSettings != null) ? CGameTe.MainCourt.CourtSettings.GetSection("Camera", false, false) : null);
				}
				else
				{
					CGameTe.MainCourt.CameraSection = null;
				}
				if (InputKeys.IsPressed(KeyAction.ToggleCustomCamera))
				{
					ConfigStore.Config.SetBool("Camera", "Custom", !flag10);
					CGameTe.SetupCamera(null, -1f, -1f, true);
				}
				else if (CGameTe.MainCourt.CourtSettings != null)
				{
					CGameTe.MainCourt.ApplyCameraLayout(true);
				}
			}
			if (InputKeys.IsPressed(KeyAction.ResetCamera))
			{
				ConfigStore.Config.SetNumber("Camera", "Custom", 0.0);
				CGameTe.MainCourt.CameraSection = ((CGameTe.MainCourt.CourtSettings != null) ? CGameTe.MainCourt.CourtSettings.GetSection("Camera", false, false) : null);
				CGameTe.SetupCamera(null, -1f, -1f, true);
			}
			if (InputKeys.IsPressed(KeyAction.ReloadAnims))
			{
				for (int k = 0; k < 4; k++)
				{
					PlayerController player = CGameTe.MainCourt.Players[k];
					if (player.Profile.Soul == PlayerRole.Human)
					{
						player.ApplyAnimations(true);
					}
				}
			}
			if (flag8 && CGameTe.MainCourt.CourtSettings != null)
			{
				CGameTe.MainCourt.ApplyCameraLayout(true);
			}
		}
		if (InputKeys.HasInput())
		{
			if ((InputKeys.IsKeyDown(KeyAction.Replay) && CGameTe.InMatchPlay) & flag)
			{
				if (flag5)
				{
					CGameTe.StartReplay();
				}
				else
				{
					flag2 = true;
				}
			}
			if (InputKeys.IsKeyDown(KeyAction.BugReport))
			{
				if (flag5 || MatchState2.Status != MatchState2.EStatus.Playing)
				{
					ThreadLocks.RequestReport(ThreadLocks.CrashKind.Bug);
				}
				else
				{
					flag2 = true;
				}
			}
			if (InputKeys.IsKeyDown(KeyAction.SwapSides) && CGameTe.CameraModeEntry.GetInt() < 5)
			{
				CGameTe.MainCourt.SwapSides();
			}
			if (InputKeys.IsKeyDown(KeyAction.ToggleMph))
			{
				CGameTe.MphEntry.SetBool(!CGameTe.MphEntry.GetBool());
			}
			if (InputKeys.IsKeyDown(KeyAction.ServeImpact))
			{
				CCourt ccourt = CGameTe.MainCourt;
				int num4 = ccourt.PlayerIndex + 1;
				ccourt.PlayerIndex = num4;
				if (num4 > 2)
				{
					CGameTe.MainCourt.PlayerIndex = 0;
				}
			}
			if (InputKeys.IsKeyDown(KeyAction.CycleLod))
			{
				int num5 = (CGameTe.LodEntry.GetInt() + 1) % 5;
				CGameTe.LodEntry.SetValue((double)num5);
				CGameTe.ShowInfoBoard("LOD_0" + ((char)(49 + num5)).ToString(), new object[0]);
				CGameTe.MainCourt.ApplyVisibility(-111, false);
			}
			if (GameSettings.m_DemoMode == DemoMode.Playing)
			{
				if (InputKeys.IsKeyDown(KeyAction.SkipSet))
				{
					CGameTe.StartReplayMode(Effect.SkipSet, false, false, false, CourtFlagKind.Default);
				}
				if (InputKeys.IsKeyDown(KeyAction.SkipGame))
				{
					CGameTe.StartReplayMode(Effect.SkipGame, false, false, false, CourtFlagKind.Default);
				}
				if (InputKeys.IsKeyDown(KeyAction.SkipPoint))
				{
					CGameTe.StartReplayMode(Effect.SkipPoint, false, false, false, CourtFlagKind.Default);
				}
				if (InputKeys.IsKeyDown(KeyAction.SkipMatch))
				{
					CGameTe.StartReplayMode(Effect.SkipMatch, false, false, false, CourtFlagKind.Default);
				}
			}
			if (InputKeys.IsKeyDown(KeyAction.Screenshot))
			{
				string text2 = FileUtil.MakeUniqueName(GameSettings.m_GameNameShort + "_Screenshot.png", 9999);
				ScreenCapture.CaptureScreenshot(text2, ConfigStore.Config.GetInt("Game", "ScreenshotSizeX", 1, true));
				base.TakeScreenshot(FileUtil.ChangeExtension(text2, ".jpg"), false);
				if (MatchState2.Status == MatchState2.EStatus.Playing)
				{
					MatchState2.SendChat(42, false);
				}
			}
			if (InputKeys.IsKeyDown(KeyAction.Save2dCourt) && MatchState2.Status != MatchState2.EStatus.Playing)
			{
				base.StartCoroutine(this.Save2dCourt());
			}
			if (InputKeys.IsKeyDown(KeyAction.HideHud))
			{
				CGameTe.HudHidden = !CGameTe.HudHidden;
			}
		}
		if ((flag2 | flag6) && num != -1)
		{
			flag6 = false;
			ConfigStore.Config.SetNumber("NW_Intern", "CantNum", (double)num);
			ConfigStore.Config.SetNumber("NW_Intern", "CantTime", ConfigStore.Now + 0.5);
		}
		// The notice shows over the match (HudAbove) while it lasts, in the words of its reason.
		ConfigStore.Config.SetText("NW_Intern", "CantText", (ConfigStore.Now < ConfigStore.Config.GetDouble("NW_Intern", "CantTime")) ? Localizer.Translate("CantNum" + ConfigStore.Config.GetInt("NW_Intern", "CantNum"), true, false) : "");
		if (flag6)
		{
			if (GameSettings.m_Menu <= MenuState.InGame || Localizer.IsOverlayMenu())
			{
				if (GameSettings.m_Pause && MatchState2.Status == MatchState2.EStatus.Playing)
				{
					this.SetPause(false, 1);
				}
				else
				{
					CGameTe.MainCourt.AimController.Aiming = AimMode.None;
					this.SetPause(false, 1);
					CGameTe.SetReplayMode(Effect.None);
					if (CGameTe.MainCourt.Phase == MatchPhase.Off)
					{
						CGameTe.ShowHudMessage("MatchEnd", 0f);
					}
					else if (CGameTe.ShowHudMessage("InGame", 0f))
					{
						NetworkMatchSession.SendPeerState(MatchState2.PeerState.Menu, true);
						ConfigStore.Config.SetBool("Intern", "Replay", CGameTe.ReplaySystem.SnapshotCount > 0);
					}
					CGameTe.InMatchPlay = false;
				}
				Localizer.BackRequested = false;
			}
		}
		if (GameSettings.m_Menu <= MenuState.InGame || (!Localizer.IsFullScreen && Localizer.ShowCourt))
		{
			if (!GameSettings.m_Quitted)
			{
				CGameTe.UpdateCameraOutput();
			}
			CGameTe.MainCamera.ViewCamera.cullingMask = CGameTe.CullingMaskDefault;
			this.m_SplitCam.cullingMask = CGameTe.CullingMaskDefault;
		}
		else
		{
			CGameTe.MainCamera.ViewCamera.cullingMask = (this.m_SplitCam.cullingMask = 0);
		}
		if (CGameTe.InMatchPlay)
		{
			if (NetworkMatchSession.IsBusy)
			{
				if (MatchState2.Status != MatchState2.EStatus.Playing || NetworkMatchSession.CheckCurrentSlot())
				{
					NetworkMatchSession.IsBusy = false;
					GameSettings.SetTimeScale(1f);
				}
				else
				{
					CGameTe.NeedsRefresh = true;
				}
			}
			if (CGameTe.ReplaySystem.IsRecording)
			{
				CGameTe.ReplaySystem.UpdatePlayback();
			}
			else if (CGameTe.CurrentReplayMode != Effect.None)
			{
				this.UpdatePlayerVisibility();
				this.SafeFixedUpdate();
				this.RefreshPlayerPoses(true);
			}
			else
			{
				CGameTe.MainCourt.UpdateAnimators(Time.deltaTime);
			}
		}
		else
		{
			if (pressed || CGameTe.WasInMatch)
			{
				CGameTe.NeedsRefresh = true;
			}
			this.UpdatePlayerVisibility();
		}
		CGameTe.WasInMatch = pressed;
	}

	private void CheckBufferedMenu()
	{
		for (int i = 0; i < GameSettings.m_BufferedMenu.Length; i++)
		{
			if (GameSettings.m_BufferedMenu[i] == null)
			{
				break;
			}
			bool onAnotherThread = GameSettings.m_OnAnotherThread;
			GameSettings.m_OnAnotherThread = false;
			Debug.Log("Set Buffered Menu " + GameSettings.m_BufferedMenu[i]);
			ThreadLocks.Enter(LockKind.BufferedMenu);
			try
			{
				Localizer.SetMenu(GameSettings.m_BufferedMenu[i], Localizer.MenuMode.Push);
				if ((Localizer.CurrentMenu.Flags & MenuFlag.RunsGame) == 0)
				{
					CGameTe.InMatchPlay = false;
				}
				ThreadLocks.Leave(LockKind.BufferedMenu);
			}
			catch (Exception exc)
			{
				ThreadLocks.Log("Crashed in CheckBufferedMenu()", exc, ScriptHost.GetCallStack() + CGame.WorldTour.DescribeState());
				ThreadLocks.LeaveWithError(LockKind.BufferedMenu, exc);
				Localizer.IsBusy = false;
			}
			GameSettings.m_BufferedMenu[i] = null;
			GameSettings.m_OnAnotherThread = onAnotherThread;
		}
	}

	private void LateUpdate()
	{
		if (CGameTe.InMatchPlay)
		{
			CGameTe.MainCourt.SyncCrowdPoses();
			return;
		}
		if (GameSettings.m_Menu == MenuState.Menu)
		{
			this.RefreshPlayerPoses(false);
		}
	}

	internal static bool IsMatchPaused()
	{
		return MatchState2.Status == MatchState2.EStatus.Playing && GameSettings.m_Menu != MenuState.Menu && (GameSettings.m_Pause || MatchState2.OnlineState == MatchState2.PeerState.Pause || CGameTe.MainCourt.Phase == MatchPhase.Off);
	}

	internal void UpdatePlayerVisibility()
	{
		CCourt ccourt = (CGameTe.MainCourt.IsCameraSmoothed ? CGameTe.MainCourt : CGameTe.ReplayCourt);
		PlayerController[] players = ccourt.Players;
		PlayerController.Court = ccourt;
		bool flag = (CGameTe.ReplaySystem.IsRecording && !CGameTe.ReplaySystem.HasPlayerChanges) || (!CGameTe.ReplaySystem.IsRecording && GameSettings.m_Menu == MenuState.Menu && CGameTe.MainCourt.HasMode() && !CGameTe.InMatchPlay);
		for (int i = 0; i < players.Length; i++)
		{
			PlayerController player = players[i];
			if (player.Instance != null && player.Instance.activeSelf)
			{
				player.UpdateBodyLean(flag);
			}
		}
		PlayerController.Court = CGameTe.MainCourt;
	}

	internal static void UpdatePlayers(bool a = false)
	{
		CCourt ccourt = (CGameTe.MainCourt.IsCameraSmoothed ? CGameTe.MainCourt : CGameTe.ReplayCourt);
		PlayerController[] players = ccourt.Players;
		PlayerController.Court = ccourt;
		for (int i = 0; i < players.Length; i++)
		{
			PlayerController player = players[i];
			if (player.Instance != null && player.Instance.activeSelf)
			{
				if (!CGameTe.ReplaySystem.IsRecording || CGameTe.ReplaySystem.HasPlayerChanges)
				{
					player.SkinLayer.UpdateLayer(a);
				}
				if (!a)
				{
					player.UpdateFrame(true);
					player.UpdateSweetSpot();
					player.RecordPose();
					if (player.NeedsShift)
					{
						player.ShiftPoses();
						player.NeedsShift = false;
					}
				}
			}
		}
		if (!a && ccourt.Ball2.Shadow != null && !CGameTe.ReplaySystem.IsRecording)
		{
			ccourt.Ball2.Shadow.ApplyAnchorPose();
		}
		PlayerController.Court = CGameTe.MainCourt;
	}

	public override void OnPreRender()
	{
		base.OnPreRender();
		if (CGameTe.MainCourt.Stadium.AspectCropped && (CGameTe.InMatchPlay || !Localizer.IsDrawing(null)))
		{
			RectUtil.ResetColor(false, 1f);
		}
	}

	private IEnumerator FixedStepLoop()
	{
		WaitForFixedUpdate wff = new WaitForFixedUpdate();
		while (true)
		{
			yield return wff;
			if (CGameTe.CurrentReplayMode == Effect.None)
			{
				this.RefreshPlayerPoses(false);
			}
		}
	}

	private void RefreshPlayerPoses(bool a = false)
	{
		if (CGameTe.NeedsRefresh)
		{
			CGameTe.UpdatePlayers(a);
		}
		if (CGameTe.PendingPhysicsUpdate)
		{
			CGameTe.PendingPhysicsUpdate = false;
			CGameTe.ReplaySystem.RecordSnapshot(false);
		}
	}

	private void FixedUpdate()
	{
		if (CGameTe.CurrentReplayMode == Effect.None)
		{
			this.SafeFixedUpdate();
		}
	}

	private void SafeFixedUpdate()
	{
		ThreadLocks.Enter(LockKind.FixedUpdate);
		try
		{
			this.ProcessFixedUpdate();
			ThreadLocks.Leave(LockKind.FixedUpdate);
		}
		catch (Exception exc)
		{
			ThreadLocks.Log("Crashed in FixedUpdate()", exc, ScriptHost.GetCallStack() + CGame.WorldTour.DescribeState());
			ThreadLocks.LeaveWithError(LockKind.FixedUpdate, exc);
		}
	}

	private void ProcessFixedUpdate()
	{
		if (!GameSettings.m_Active && MatchState2.Status != MatchState2.EStatus.Playing)
		{
			return;
		}
		GameSettings.m_LastFixedTime = Time.time;
		if (!GameSettings.m_Pause && CGameTe.InMatchPlay)
		{
			float fixedDeltaTime = Time.fixedDeltaTime;
			int num = 0;
			int num2 = 0;
			if (CGameTe.CurrentReplayMode != Effect.None && GameSettings.m_Fps.Updated())
			{
				float num3 = GameSettings.m_Fps.Get();
				float num5 = this.LoopsPerStep * num3 / 15f;
				this.LoopsPerStep = Mathf.Clamp(Mathf.Lerp(this.LoopsPerStep, num5, 0.66f), 3f, 12000f);
				if (this.LoopsPerStep >= this.MaxLoopWhenSkipping)
				{
					this.MaxLoopWhenSkipping = this.LoopsPerStep;
				}
			}
			GameSettings.m_ProcessTime += (double)fixedDeltaTime;
			do
			{
				if (CGameTe.CurrentReplayMode != Effect.None && (GameSettings.m_Menu <= MenuState.InGame || Localizer.CurrentMenu == null || (Localizer.CurrentMenu.Flags & MenuFlag.RunsGame) != 0))
				{
					num = ((CGameTe.MainCourt.CallKind > 0) ? ((int)this.LoopsPerStep) : 1);
				}
				else if (CGameTe.AllowFastForward && !CGameTe.ReplaySystem.IsRecording && ((CGameTe.MainCourt.Phase >= MatchPhase.InPlay && (CGameTe.MainCourt.Ball2.BounceCount >= ((CGameTe.MainCourt.Ball2.ShotMode != 0) ? 2 : 3) || CGameTe.MainCourt.Ball2.Hidden)) || CGameTe.MainCourt.ActionMode < ActionKind.Hit))
				{
					num = 1000;
				}
				else
				{
					num = 1;
				}
				if (CGame.IsInitialized)
				{
					num = 1;
				}
				if (num2 >= num)
				{
					GameSettings.m_ProcessTime = GameSettings.m_FixedTime;
					break;
				}
				if (num2 > 0)
				{
					if (CGameTe.CurrentReplayMode == Effect.None)
					{
						for (int i = 0; i < 4; i++)
						{
							PlayerController player = CGameTe.MainCourt.Players[i];
							if (player.Profile.Soul != PlayerRole.None)
							{
								player.Animator.Update(Time.fixedDeltaTime);
								if (player.SkinLayer.currentState != 0)
								{
									player.SkinLayer.animator.Update(Time.fixedDeltaTime);
								}
							}
						}
					}
					this.RefreshPlayerPoses(CGameTe.CurrentReplayMode != Effect.None);
				}
				if (MatchState2.Status == MatchState2.EStatus.Playing && InputKeys.LastChatKey != CGameTe.LastQuickChatKey)
				{
					string text = string.Empty;
					if (InputKeys.LastChatKey != 0)
					{
						for (KeyAction key = KeyAction.ChatBlock; key <= KeyAction.PresetChat24; key++)
						{
							if (InputKeys.Keys[(int)key].Code == InputKeys.LastChatKey)
							{
								if (text.Length > 0)
								{
									text += "\n";
								}
								string name = (key == KeyAction.ChatBlock) ? (MatchState2.ChatBlocked ? "ChatUnblock" : "ChatBlock") : ("PresetChat" + ((int)(key - KeyAction.PresetChat01) + 1).ToString("D2"));
								text = string.Concat(new object[]
								{
									text,
									InputKeys.Keys[(int)key].Name,
									" ⇨ ",
									Localizer.Translate(name, true, false)
								});
							}
						}
					}
					if (text.Length == 0)
					{
						ConfigStore.Config.SetNumber("NW_Intern", "QuickChatKeys", -1.0);
					}
					else
					{
						ConfigStore.Config.SetString("NW_Intern", "QuickChatKeys", text);
					}
					CGameTe.LastQuickChatKey = InputKeys.LastChatKey;
				}
				for (int j = 0; j < 4; j++)
				{
					PlayerController player2 = CGameTe.MainCourt.Players[j];
					if (player2.Profile.Soul == PlayerRole.Human)
					{
						if (CGameTe.PlayerInputMap != null)
						{
							if (CGameTe.PlayerInputMap[j] != -1)
							{
								player2.ProcessInput(GameSettings.m_pInput[CGameTe.PlayerInputMap[j]]);
							}
						}
						else
						{
							player2.ProcessInput(GameSettings.m_pInput[j]);
						}
					}
				}
				if (GameSettings.m_Menu == MenuState.InGame && MatchState2.Status == MatchState2.EStatus.Playing && CGameTe.MainCourt.Phase != MatchPhase.PointEnd && CGameTe.MainCourt.Phase != MatchPhase.Off)
				{
					CGameTe.InMatchPlay = CGameTe.TourControl.UpdateInterface(num2 > 0);
					if (CGameTe.InMatchPlay)
					{
						if (CGameTe.TrialSecondsLeft > 0f)
						{
							CGameTe.TrialSecondsLeft -= GameSettings.m_SecondByFrame;
							if (CGameTe.TrialSecondsLeft <= 0f)
							{
								CGameTe.TrialSecondsLeft = 0f;
								CGameTe.PendingNetAction = (MatchState2.IsHost ? 2 : 1);
								CGameTe.UpdateMenuFlags();
								NetworkMatchSession.SetPeerState(MatchState2.PeerState.TrialOver);
								NetworkMatchSession.SendPeerState(MatchState2.PeerState.TrialOver, true);
							}
							int num6 = (int)CGameTe.TrialSecondsLeft;
							string value = (num6 / 60).ToString("D2") + "'" + (num6 % 60).ToString("D2");
							ConfigStore.Config.SetString("NW_Intern", "TrialTime", value);
						}
						if (Fixed.GreaterThan(CGameTe.MainCourt.CourtZone12, 20) && MatchState2.OnlineState == MatchState2.PeerState.Replay)
						{
							NetworkMatchSession.SetPeerState(MatchState2.PeerState.Play);
						}
					}
					else
					{
						for (int k = 0; k < 4; k++)
						{
							CGameTe.ReplayCourt.Players[k].DeferOrStart(false);
						}
					}
				}
				if (CGameTe.InMatchPlay)
				{
					if (CGameTe.ReplaySystem.IsRecording)
					{
						CGameTe.ReplaySystem.ApplyPlaybackPosition();
					}
					else if (CGameTe.MainCourt.AdvanceFrame())
					{
						CGameTe.MatchTimer = Fixed.Add(CGameTe.MatchTimer, CGameTe.FrameTimeMicro);
						if (CGameTe.MainCourt.Phase == MatchPhase.Serve || CGameTe.MainCourt.Phase == MatchPhase.Rally || CGameTe.MainCourt.Phase == MatchPhase.PointEnd || (CGameTe.MainCourt.Phase == MatchPhase.Ready && CGameTe.MainCourt.ActionMode >= ActionKind.Hit))
						{
							CGameTe.PendingPhysicsUpdate = true;
						}
						else
						{
							CGameTe.ReplaySystem.PendingInputs = 0;
						}
					}
				}
				num2++;
				if (num2 > 2)
				{
					fixedDeltaTime -= GameSettings.m_TimeByFrame;
					if (CGameTe.InMatchPlay)
					{
						CGameTe.MainCourt.UpdateFrame(GameSettings.m_TimeByFrame);
					}
				}
				if (GameSettings.m_ProcessTime - GameSettings.m_FixedTime < 0.0 && CGameTe.CurrentReplayMode != Effect.None)
				{
					GameSettings.m_ProcessTime += (double)GameSettings.m_TimeByFrame;
				}
				GameSettings.m_FixedTime += (double)GameSettings.m_TimeByFrame;
				if (CGameTe.CurrentReplayMode != Effect.None && CGameTe.MainCourt.CallIndex != 0)
				{
					if (CGameTe.MainCourt.Phase == MatchPhase.PointEnd || CGameTe.MainCourt.Phase == MatchPhase.Off)
					{
						CGameTe.SetReplayMode(Effect.None);
					}
					else
					{
						switch (CGameTe.CurrentReplayMode)
						{
						case Effect.SkipSet:
							if (CGameTe.MainCourt.CurrentPlayer != CGameTe.ReplayTargetShot)
							{
								CGameTe.SetReplayMode(Effect.None);
							}
							break;
						case Effect.SkipGame:
							if (CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0] + CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1] != CGameTe.ReplayTargetShot)
							{
								CGameTe.SetReplayMode(Effect.None);
							}
							break;
						case Effect.SkipPoint:
							if (CGameTe.BlockingStrike && CGameTe.ReplayTargetIndex >= 0 && CGameTe.MainCourt.CallKind == 0)
							{
								if (CGameTe.ReplayTargetIndex != CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0] + CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1])
								{
									if (CGameTe.ReturnToPrevious)
									{
										CGameTe.ResumeReplayMode = CGameTe.CurrentReplayMode;
									}
									CGameTe.SetReplayMode(Effect.None);
									CGameTe.StartReplay();
								}
								CGameTe.ReplayTargetIndex = -1;
							}
							if (CGameTe.MainCourt.CanCallHand())
							{
								if (CGameTe.BlockingStrike && !CGameTe.MainCourt.IsServeReady())
								{
									CGameTe.ReplayTargetIndex = CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0] + CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1];
								}
								else
								{
									if (CGameTe.ReturnToPrevious)
									{
										CGameTe.ResumeReplayMode = CGameTe.CurrentReplayMode;
									}
									CGameTe.SetReplayMode(Effect.None);
								}
							}
							break;
						case Effect.SkipMatch:
							if (CGameTe.MainCourt.FaultCounts[0] + CGameTe.MainCourt.FaultCounts[1] != CGameTe.ReplayTargetShot)
							{
								CGameTe.SetReplayMode(Effect.None);
							}
							break;
						}
					}
				}
				if (CGameTe.CurrentReplayMode == Effect.None && num <= 100)
				{
					break;
				}
			}
			while (CGameTe.InMatchPlay);
			if (CGameTe.InMatchPlay)
			{
				CGameTe.MainCourt.UpdateFrame(fixedDeltaTime);
				CGameTe.NeedsRefresh = true;
				this.UpdatePlayerVisibility();
			}
		}
		this.UpdateServePosition();
	}

	private void UpdateServePosition()
	{
		if (CGameTe.CurrentReplayMode == Effect.None && GameSettings.m_Initializing == GameSettings.GeLevel.Done && (GameSettings.m_Menu <= MenuState.InGame || (!Localizer.IsFullScreen && Localizer.ShowCourt)))
		{
			if (CGameTe.ReplayCourt.IsPaused && !CGameTe.ReplaySystem.IsRecording)
			{
				if (!CGameTe.InMatchPlay)
				{
					CGameTe.ReplayCourt.SavedCamera.CopyFrom(CGameTe.MainCourt.SavedCamera);
					CGameTe.ReplayCourt.CameraRig.CopyFrom(CGameTe.MainCourt.CameraRig);
				}
				PlayerController.Court = CGameTe.ReplayCourt;
				CGameTe.ReplayCourt.ResetServePosition();
				PlayerController.Court = CGameTe.MainCourt;
				CGameTe.MainCourt.SavedCamera.CopyFrom(CGameTe.ReplayCourt.SavedCamera);
				CGameTe.MainCourt.CameraRig.CopyFrom(CGameTe.ReplayCourt.CameraRig);
				return;
			}
			CGameTe.MainCourt.ResetServePosition();
		}
	}

	internal static GameObject[] CreateBenchmarkObjects(Camera a, GameObject b, int c, float d = 3f, float e = 1f)
	{
		int num = 1;
		GameObject[] array = new GameObject[c];
		int num2 = 0;
		int num3 = 0;
		while (num2 < c)
		{
			Vector3 vector = a.transform.position + a.transform.forward * d - a.transform.right * e * (float)(num - 1) * 0.5f + a.transform.up * e * 0.2f * (float)(num3 - 3);
			for (int i = 0; i < num && num2 < c; i++)
			{
				Vector3 vector2 = a.WorldToViewportPoint(vector);
				if (vector2.x >= 0f && vector2.x <= 1f)
				{
					array[num2] = UnityEngine.Object.Instantiate<GameObject>(b, vector, Quaternion.identity);
					// The index advances only when an object is placed, so every slot is filled.
					num2++;
				}
				vector += a.transform.right * e;
			}
			d += e;
			num++;
			num3++;
		}
		return array;
	}

	internal static float RunGpuBenchmark(out int a)
	{
		Camera cameraMenu3D = CGameTe.GetCurrent().m_CameraMenu3D;
		RenderTexture active = RenderTexture.active;
		RenderTexture targetTexture = cameraMenu3D.targetTexture;
		RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
		bool flag3 = ConfigStore.Clock.IsRunning();
		GameObject gameObject = GameSettings.LoadPrefab("BenchmarkGPU", GameSettings.SpawnFlag.Hidden, true);
		MeshFilter component = gameObject.GetComponent<MeshFilter>();
		int num2 = (component != null) ? (component.sharedMesh.triangles.Length / 3) : 12;
		float num3 = 0f;
		float num4 = 0f;
		float num5 = 0f;
		Texture2D texture2D = new Texture2D(renderTexture.width, renderTexture.height);
		Debug.LogFormat("============ BenchmarkGPU with Prefab '{0}' made of {1} triangles", new object[]
		{
			gameObject.name,
			num2
		});
		Rect rect = cameraMenu3D.rect;
		cameraMenu3D.rect = new Rect(0f, 0f, 1f, 1f);
		float farClipPlane = cameraMenu3D.farClipPlane;
		cameraMenu3D.farClipPlane = 1000f;
		PostProcessLayer component2 = cameraMenu3D.GetComponent<PostProcessLayer>();
		if (component2 != null)
		{
			component2.enabled = false;
		}
		CameraClearFlags clearFlags = cameraMenu3D.clearFlags;
		cameraMenu3D.clearFlags = CameraClearFlags.Color;
		double num6 = ConfigStore.Clock.ElapsedMs();
		int num7 = 0;
		a = 0;
		int num8 = 0;
		int num9 = 1000;
		while (num8 < 5)
		{
			if (num8 == 4 && num5 < 17f && num5 > 5f)
			{
				num9 = (int)((float)num9 / Mathf.Lerp(1f, 6f, (num5 - 5f) / 12f));
			}
			int num10 = num9 / num2;
			int num11 = num10 * num2;
			GameObject[] array = CGameTe.CreateBenchmarkObjects(cameraMenu3D, gameObject, num10, 4.5f, 1f);
			float num12 = 0f;
			float num13 = 1000f;
			for (int i = 0; i < 3; i++)
			{
				double num15 = ConfigStore.Clock.ElapsedMs();
				RenderTexture.active = cameraMenu3D.targetTexture;
				cameraMenu3D.targetTexture = renderTexture;
				cameraMenu3D.Render();
				double num16 = ConfigStore.Clock.ElapsedMs() - num15;
				RenderTexture.active = renderTexture;
				texture2D.ReadPixels(new Rect(0f, 0f, (float)cameraMenu3D.targetTexture.width, (float)cameraMenu3D.targetTexture.height), 0, 0, false);
				double num17 = ConfigStore.Clock.ElapsedMs() - num15;
				texture2D.Apply(false, false);
				double num18 = ConfigStore.Clock.ElapsedMs() - num15;
				num12 = (float)num11 / (float)num18;
				Debug.LogFormat("\tBenchMarkGPU - Loop #{0}.{7} : PolyRate = {1:0.0}k/s with {2}k polys in the scene from {3} objects in {4:0.0}ms (<-{5:0.0}ms <-{6:0.0}ms)", new object[]
				{
					num8,
					num12,
					(num11 + 500) / 1000,
					num10,
					num18,
					num17,
					num16,
					(char)(97 + i)
				});
				if ((num8 <= 1 || num18 < 17.5) && num12 > num3)
				{
					num3 = num12;
					a = (int)(1000.0 / num18 + 0.5);
				}
				num13 = Mathf.Min(num13, (float)num18);
			}
			for (int j = 0; j < array.Length; j++)
			{
				UnityEngine.Object.DestroyImmediate(array[j]);
			}
			if (num8 > 0 && num8 < 4)
			{
				if (ConfigStore.Clock.ElapsedMs() - num6 > 1000.0)
				{
					Debug.Log("\tBenchmark took too long time, stopping now before its normal end");
					break;
				}
				if (num12 < num4 * 1.1f)
				{
					num7++;
					if (num7 >= 2)
					{
						Debug.LogFormat("\tBenchmark didn't improve in the last {0} tries, so stopping now before its normal end", new object[]
						{
							num7
						});
						break;
					}
				}
			}
			num4 = num12;
			num5 = num13;
			num8++;
			num9 *= 10;
		}
		Debug.LogFormat("============ BenchmarkGPU result: {0:0.#}k polys/s (All tests done in {1:0.0}ms)", new object[]
		{
			num3,
			ConfigStore.Clock.ElapsedMs() - num6
		});
		if (flag3)
		{
			ConfigStore.Clock.Stop();
		}
		RenderTexture.active = active;
		UnityEngine.Object.Destroy(texture2D);
		cameraMenu3D.targetTexture = targetTexture;
		cameraMenu3D.rect = rect;
		cameraMenu3D.farClipPlane = farClipPlane;
		cameraMenu3D.clearFlags = clearFlags;
		if (component2 != null)
		{
			component2.enabled = true;
		}
		return num3 * 2f;
	}

	private IEnumerator Save2dCourt()
	{
		if (CGameTe.MainCourt.ColliderEntries == null)
		{
			yield break;
		}
		base.ResetPostProcessing(false, 4);
		CGameTe.MainCourt.ApplyVisibility(100, false);
		CGameTe.MainCourt.ApplyShadowQuality(100);
		CGameTe.MainCourt.SetActiveAll(false);
		CGameTe.MainCamera.ApplyAmbientOcclusion(OverviewCamera.AmbientOcclusionSetting.On);
		CGameTe.MainCamera.ApplyAntialiasing(OverviewCamera.AntialiasingSetting.None);
		AmbientOcclusion ppProfile = null;
		float ppAmbOccInitIntensity = 1f;
		if (CGameTe.MainCamera.PostProcessProfile != null)
		{
			CGameTe.MainCamera.PostProcessProfile.TryGetSettings<AmbientOcclusion>(out ppProfile);
			if (ppProfile != null)
			{
				ppAmbOccInitIntensity = ppProfile.intensity.value;
				ppProfile.intensity.value = 0.35f;
			}
		}
		bool initPause = GameSettings.m_Pause;
		GameSettings.m_Pause = true;
		float aspect = CGameTe.MainCamera.Aspect;
		CGameTe.RenderingSnapshot = true;
		RenderTexture activeSave = RenderTexture.active;
		RenderTexture renderTexture = new RenderTexture(ConfigStore.Config.GetInt("3dEngine", "RenderTexW", 8192, true), ConfigStore.Config.GetInt("3dEngine", "RenderTexH", 4096, true), 24, RenderTextureFormat.ARGB32);
		CGameTe.MainCamera.ViewCamera.targetTexture = renderTexture;
		RenderTexture.active = renderTexture;
		CGameTe.MainCamera.ViewCamera.aspect = aspect;
		yield return null;
		yield return new WaitForEndOfFrame();
		Texture2D texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
		RenderTexture.active = renderTexture;
		texture2D.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0);
		texture2D.Apply();
		string text = FileUtil.MakeUniqueName("TE4_2dCourt.png", 9999);
		Texture2D texture2D2 = texture2D.Scale(ConfigStore.Config.GetFloat("3dEngine", "RenderTexCoeff", 0.5f), false, 1.75f, 0, null, null);
		File.WriteAllBytes(text, texture2D2.EncodeToPNG());
		File.WriteAllBytes(FileUtil.ChangeExtension(text, ".jpg"), texture2D2.EncodeToJPG(97));
		UnityEngine.Object.Destroy(texture2D);
		UnityEngine.Object.Destroy(texture2D2);
		texture2D2 = null;
		if (ppProfile != null)
		{
			ppProfile.intensity.value = ppAmbOccInitIntensity;
		}
		base.ResetPostProcessing(false, -1);
		CGameTe.MainCamera.ApplyDefaults();
		RenderTexture.active = activeSave;
		CGameTe.MainCamera.ViewCamera.targetTexture = null;
		CGameTe.MainCamera.ViewCamera.ResetAspect();
		UnityEngine.Object.Destroy(renderTexture);
		CGameTe.MainCourt.ApplyVisibility(-111, false);
		CGameTe.MainCourt.ApplyShadowQuality(-1);
		CGameTe.MainCourt.SetActiveAll(true);
		GameSettings.m_Pause = initPause;
		CGameTe.RenderingSnapshot = false;
		string text2 = string.Format("[Data]\n{0}", ConfigStore.FormatIniString("Boards", CGameTe.MainCourt.Stadium.SceneName, 0));
		Light light = CGameTe.MainCourt.Stadium.GetShadowingLight();
		if (light != null)
		{
			text2 += string.Format("{0}{1}", ConfigStore.FormatIniFloat("LightRotX", light.transform.localEulerAngles.x, 0), ConfigStore.FormatIniFloat("LightRotY", light.transform.localEulerAngles.y, 0));
		}
		text2 += string.Format("{0}{1}", ConfigStore.FormatIniFloat("LineJudgeX", CGameTe.MainCourt.Stadium.GetLineJudgeX(), 0), ConfigStore.FormatIniFloat("LineJudgeY", CGameTe.MainCourt.Stadium.GetLineJudgeY(false), 0));
		text2 += string.Format("\n\n[Camera]\n{0}{1}{2}{3}{4}", new object[]
		{
			ConfigStore.FormatIniFloat("AspectRatio", CGameTe.MainCamera.Aspect, 0),
			ConfigStore.FormatIniFloat("Focal", 1f / (2f * Mathf.Tan(CGameTe.MainCamera.ViewCamera.fieldOfView * 0.5f * 0.017453292f)), 0),
			ConfigStore.FormatIniFloat("Angle", CGameTe.MainCamera.CameraEulerRadians.x * 57.29578f, 0),
			ConfigStore.FormatIniFloat("Dist", Mathf.Abs(CGameTe.MainCamera.CameraOffset.z), 0),
			ConfigStore.FormatIniFloat("Height", CGameTe.MainCamera.CameraOffset.y, 0)
		});
		Debug.Log("Put this in your Court.ini:\n" + text2);
	}

	private void OnGUI()
	{
		bool flag = Event.current.type == EventType.Repaint;
		if (GameSettings.m_Initializing != GameSettings.GeLevel.Done)
		{
			if (!flag)
			{
				return;
			}
			MenuArtSet art;
			if (GameSettings.m_Initializing == GameSettings.GeLevel.LoadingProfile)
			{
				if (CGameTe.LoadingArt == null)
				{
					CGameTe.LoadingArt = MenuArtSet.Load("Menu/Loading" + CGameTe.LoadingProfileName, true, false);
				}
				art = CGameTe.LoadingArt;
			}
			else
			{
				if (CGameTe.IntroArt == null)
				{
					CGameTe.IntroArt = MenuArtSet.Load("Menu/Intro", true, false);
				}
				art = CGameTe.IntroArt;
			}
			RectUtil.SetBlend(MenuFlag.Opaque);
			RectUtil.ResetColor(false, 1f);
			art.Draw(new Rect(0f, 0f, 1280f, 720f), false);
			GameSettings.m_DefaultFont.ApplyParams(GameSettings.m_DefaultFontParam);
			GameSettings.m_DefaultFont.ShadowColor.a = 0f;
			GameSettings.m_DefaultFont.Size = 18f;
			GameSettings.m_DefaultFont.LineHeight = 24f;
			if (GameSettings.m_Initializing == GameSettings.GeLevel.LoadingProfile)
			{
				GameSettings.m_DefaultFont.AlignV = RectUtil.Align.Center;
				GameSettings.m_DefaultFont.AlignH = RectUtil.Align.Center;
				GUI.color = new Color(0f, 0f, 0f, 0.8f);
				RectUtil.DrawTexture(new Rect(0f, 335f, 1280f, 50f), Texture2D.whiteTexture);
				GUI.color = Color.white;
				GameSettings.m_DefaultFont.Color = Color.white;
			}
			else
			{
				GameSettings.m_DefaultFont.Color = CMenu.ParseColor(ConfigStore.Config.GetString("Menu", "LoadColor", "0xFFFFFFFF"));
				GameSettings.m_DefaultFont.AlignH = (RectUtil.Align)ConfigStore.Config.GetInt("Menu", "LoadJustH", 0, true);
				GameSettings.m_DefaultFont.AlignV = (RectUtil.Align)ConfigStore.Config.GetInt("Menu", "LoadJustV", 2, true);
			}
			RectUtil.SetFont(GameSettings.m_DefaultFont);
			string text = Localizer.Translate((GameSettings.m_Initializing == GameSettings.GeLevel.LoadingProfile) ? ("Loading" + CGameTe.LoadingProfileName) : "loading", true, false);
			Vector2 vector = default(Vector2);
			RectUtil.MeasureText(ref vector, text);
			Vector2 position = default(Vector2);
			switch (GameSettings.m_DefaultFont.AlignH)
			{
			case RectUtil.Align.Center:
				position.x = (1280f - vector.x) * 0.5f;
				break;
			case RectUtil.Align.Far:
				position.x = 1260f - vector.x;
				break;
			default:
				position.x = 20f;
				break;
			}
			switch (GameSettings.m_DefaultFont.AlignV)
			{
			case RectUtil.Align.Center:
				position.y = (720f - vector.y) * 0.5f;
				break;
			case RectUtil.Align.Far:
				position.y = 700f - vector.y;
				break;
			default:
				position.y = 20f;
				break;
			}
			RectUtil.SetCursor(position);
			RectUtil.Print(text, new object[0]);
			if (GameSettings.m_Initializing >= GameSettings.GeLevel.LoadingScene)
			{
				return;
			}
			GameSettings.m_Initializing += 1;
			if (GameSettings.m_Initializing < GameSettings.GeLevel.InitSession)
			{
				return;
			}
			ThreadLocks.Enter(LockKind.Main);
			try
			{
				this.InitializeSession("Tennis Elbow 4");
				ThreadLocks.Leave(LockKind.Main);
			}
			catch (Exception exc)
			{
				ThreadLocks.Log("Crashed in Init", exc, ScriptHost.GetCallStack() + ((CGame.WorldTour != null) ? CGame.WorldTour.DescribeState() : "<Tour Still Not Loaded>"));
				ThreadLocks.LeaveWithError(LockKind.Main, exc);
			}
			if (GameSettings.m_Initializing != GameSettings.GeLevel.LoadingScene)
			{
				CAssert.Check(GameSettings.m_Initializing == GameSettings.GeLevel.InitSession, "");
				GameSettings.m_Initializing = GameSettings.GeLevel.Done;
			}
			if (CGameTe.IntroArt != null)
			{
				CGameTe.IntroArt.Release();
				CGameTe.IntroArt = null;
			}
		}
		if (flag && this.IsInMenu())
		{
			CGameTe.NeedsRefresh = false;
		}
		if (!CGameTe.RenderingSnapshot && !CGameTe.HudHidden)
		{
			if (flag)
			{
				CGameTe.DrawMenuOverlay();
			}
			if (CGameTe.IsMatchPaused())
			{
				Localizer.DrawPause();
			}
			if (flag)
			{
				MatchState2.DrawChat(CGameTe.IsMatchPaused());
			}
			base.OnGUI();
			if (flag)
			{
				if (GameSettings.m_Menu > MenuState.InGame && MatchState2.Status == MatchState2.EStatus.Playing && CGameTe.MainCourt.Phase != MatchPhase.Off && CGameTe.TimeOffMenu != null)
				{
					if (CGameTe.TimeOffMenu.Data == null)
					{
						CGameTe.TimeOffMenu.Load();
					}
					CGameTe.TimeOffMenu.Data.SetParam(0, (double)Mathf.Round(CGameTe.AutoBackTimer));
					CGameTe.TimeOffMenu.Draw(Vector2.zero, false, true, false);
				}
				else if (CGameTe.TimeOffMenu.Data != null)
				{
					CGameTe.TimeOffMenu.Unload();
				}
			}
		}
		if (GameSettings.m_pDevMode.GetBool() & flag)
		{
			PlayerController player = CGameTe.MainCourt.Players[0];
			PlayerController player2 = CGameTe.MainCourt.Players[1];
			float num = player.CursorPose.GetVelocity().ToFloat() * 3.6f;
			float num2 = player2.CursorPose.GetVelocity().ToFloat() * 3.6f;
			GameSettings.m_DefaultFont.ApplyParams(GameSettings.m_DefaultFontParam);
			RectUtil.SetFont(GameSettings.m_DefaultFont);
			RectUtil.SetCursor(RectUtil.ToScreen(Vector2.zero));
			RectUtil.m_ShrinkLx = (RectUtil.m_ShrinkRx = 0f);
			if (GameSettings.m_Fps.Updated())
			{
				CGameTe.DebugText = string.Format("Fps: {0,2:f1}; TimeS: {1,2:f2}\nSpin: {2:f}; Preci: {3:f2}; BallDif: {4:f2}; Sweet: {5:f2}\nSpeedIn: {6:f}; OoC: {7:f1}; Serve: {8:g}\nSsId: {9:g}-{10} ; Speed: {11,2:f0} / {12,2:f0} ; Wz: {13:f}\nWanted: {14:f}; Got: {15:f}; Extra: {16:f1} / {17:f1} ; B{18:D}{19}-{20} / B{21:D}{22}-{23}", new object[]
				{
					GameSettings.m_Fps.Get(),
					Time.timeScale,
					PlayerController.LastGap,
					PlayerController.LastDelta,
					PlayerController.LastHeight,
					PlayerController.LastAngle,
					PlayerController.LastSpin,
					PlayerController.LastDistance,
					PlayerController.ResultStage,
					PlayerController.SavedDepth,
					PlayerController.StateNames[(int)PlayerController.SavedKind],
					num,
					num2,
					player.BaseAngleC.ToFloat(),
					PlayerController.SavedWidth,
					CGameTe.MainCourt.CourtZone01.ToFloat(),
					PlayerController.LastStepX,
					PlayerController.LastStepY,
					player.ActionCost,
					Fixed.GreaterThan(player.Cooldown, 0) ? 'u' : (Fixed.LessThan(player.Cooldown, 0) ? 'd' : 'c'),
					Fixed.GreaterThan(player.CarryPower, 0) ? 'R' : (Fixed.LessThan(player.CarryPower, 0) ? 'L' : 'm'),
					player2.ActionCost,
					Fixed.GreaterThan(player2.Cooldown, 0) ? 'u' : (Fixed.LessThan(player2.Cooldown, 0) ? 'd' : 'c'),
					Fixed.GreaterThan(player2.CarryPower, 0) ? 'R' : (Fixed.LessThan(player2.CarryPower, 0) ? 'L' : 'm')
				});
			}
			RectUtil.Print(CGameTe.DebugText, new object[0]);
		}
	}

	public override bool StartGame2(string a = null, string b = null, bool c = true)
	{
		if (c)
		{
			CGameTe.LogControllerState();
			if (a == null)
			{
				a = "TrainingClub";
			}
			CGameTe.ResumedFromLobby = false;
			CGameTe.IsRematch = false;
			if (GameSettings.m_Modded)
			{
				AchievementTracker.Unlock(EAchievement.Modded);
			}
			CGameTe.ReplayCourt.IsPaused = false;
			CGameTe.SetReplayMode(Effect.None);
			CGameTe.ResumeReplayMode = Effect.None;
			CGameTe.MainCourt.IsNetHit = false;
			ConfigStore.Config.SetNumber("NW_Intern", "QuitPenalty", 0.0);
			ConfigStore.Config.SetNumber("NW_Intern", "OtherQuitPenalty", 0.0);
			ConfigStore.Config.SetNumber("NW_Intern", "EloChangeT1", 0.0);
			ConfigStore.Config.SetNumber("NW_Intern", "EloChangeT2", 0.0);
			CGameTe.QuitPenaltyPending = false;
			int num;
			int num2;
			if ("NwGame".Equals(b, StringComparison.OrdinalIgnoreCase))
			{
				if (ConfigStore.Config.GetInt("NW_Intern", "PlayerCfg", 0, true) == 0)
				{
					for (int i = 0; i < 4; i++)
					{
						CGameTe.MainCourt.Players[i].Phase = 0;
					}
					GameSettings.m_pCurrent.SendOnlineRanking((int)((float)ConfigStore.Config.GetInt("OnlineRanking", "Elo", 1000, true) * 0.98f), ConfigStore.Config.GetInt("OnlineRanking", "NbGame", 0, true) + 1, ConfigStore.Config.GetInt("OnlineRanking", "NbGiveUp", 0, true) + 1, true, false, true);
					CGameTe.OnlineRankingPending = true;
				}
				if (MatchState2.Status == MatchState2.EStatus.Lobby)
				{
					CGameTe.ResumedFromLobby = true;
					MatchState2.Status = MatchState2.EStatus.Playing;
				}
				else if (MatchState2.Status == MatchState2.EStatus.Joined)
				{
					if (MatchState2.IsHost)
					{
						MatchState2.Status = MatchState2.EStatus.Playing;
					}
				}
				else if (MatchState2.IsHost)
				{
					MatchState2.Status = MatchState2.EStatus.Offline;
					MatchState2.Send(true, null, null);
					MatchState2.FrameIndex = 0;
					MatchState2.Status = MatchState2.EStatus.Playing;
				}
				CGameTe.IsRematch = ConfigStore.Config.GetBool("NW_Intern", "Rematch", false);
				ConfigStore.Config.SetNumber("NW_Intern", "Rematch", 0.0);
				ConfigStore.Config.SetBool("NW_Intern", "Hosting", MatchState2.IsHost);
				NetworkMatchSession.PendingScore = 0;
				if (GameSettings.m_DemoMode == DemoMode.Playing)
				{
					GameSettings.m_DemoMode = DemoMode.None;
				}
				CGameTe.PlayerInputMap = CGameTe.PlayerSlotMap;
				for (int j = 0; j < 9; j++)
				{
					CGameTe.PlayerSlotMap[j] = -1;
				}
				bool flag = ConfigStore.Config.GetInt("NW_Intern", "PlayerCfg", 0, true) == 4;
				for (int k = 0; k < 2; k++)
				{
					if (CGameTe.MainCourt.Players[CGameTe.MainCourt.FirstPairIndices[k]].Profile.Soul == PlayerRole.Human)
					{
						CGameTe.PlayerSlotMap[CGameTe.MainCourt.FirstPairIndices[k]] = (flag ? k : (k * 2));
					}
				}
			}
			else
			{
				for (int l = 0; l < 4; l++)
				{
					CGameTe.MainCourt.Players[l].IsRemote = false;
				}
				if (MatchState2.Status != MatchState2.EStatus.Hosting)
				{
					if (MatchState2.Status != MatchState2.EStatus.Disabled)
					{
						MatchState2.Status = MatchState2.EStatus.Offline;
					}
					if (MatchState2.PendingDisconnect != 0)
					{
						MatchState2.Disconnect(false, false);
						MatchState2.PendingDisconnect = 0;
					}
				}
				NetworkMatchSession.SetPeerState(MatchState2.PeerState.Play);
				if (CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Direct)
				{
					GameSettings.m_DemoName = ConfigStore.Config.GetString("Intern", "RecordPlay", string.Empty);
					GameSettings.m_DemoStreaming = StreamingMode.Intern;
					if (GameSettings.m_DemoName.Length == 0)
					{
						GameSettings.m_DemoStreaming = StreamingMode.Record;
						GameSettings.m_DemoName = ConfigStore.Config.GetString("Record", "Play", string.Empty);
					}
					if (GameSettings.m_DemoName.Length > 0)
					{
						GameSettings.m_DemoMode = DemoMode.Playing;
					}
				}
				else if (GameSettings.m_DemoMode == DemoMode.Playing)
				{
					GameSettings.m_DemoMode = DemoMode.None;
				}
			}
			CGameTe.AutoRecordMode = (RecordMode)ConfigStore.Config.GetInt("Record", "AutoRecord", 0, true);
			if (CGameTe.AutoRecordMode != RecordMode.None && GameSettings.m_DemoMode != DemoMode.Playing)
			{
				GameSettings.m_DemoMode = DemoMode.Recording;
			}
			if (CGameTe.IsRematch)
			{
				GameSettings.m_Random.Seed((uint)(CGameTe.SavedRandomSeed * 3), 613566701U, 858993401U);
			}
			else
			{
				CGameTe.SavedRandomSeed = (int)GameSettings.m_Random.SeedA;
			}
			num = ConfigStore.Config.GetInt(a, "Stadium", -1, true);
			num2 = ConfigStore.Config.GetInt(a, "Court", 7, true);
			if (GameSettings.m_DemoMode == DemoMode.Playing && CGameTe.OpenDemoFile(out num, out num2, false))
			{
				CGameTe.DemoRandom.Assign(GameSettings.m_Random);
			}
			CGameTe.ClearOverlay(false);
			CGameTe.MainCourt.SetGroundIndex(a, num2, num);
			if (CGameTe.MainCourt.Stadium.Load(num, CGameTe.GetTrialStadium()) || !SceneManager.GetActiveScene().name.Equals(CGameTe.MainCourt.Stadium.SceneName, StringComparison.OrdinalIgnoreCase))
			{
				SceneManager.LoadScene("Loading");
				CGameTe.PendingStartSection = a;
				GameSettings.m_Initializing = GameSettings.GeLevel.LoadingScene;
				return true;
			}
		}
		CGameTe.PendingNetAction = 0;
		CGameTe.PendingOnlineAction = -1;
		CGameTe.MatchTimer = Fixed.FromInt(0);
		CGameTe.MainCourt.InitializeMatch(a, CGameTe.IsRematch);
		CGameTe.ReplaySystem.InitializeCapacity(CGameTe.MainCourt.Players);
		CGameTe.ReplaySystem.Reset();
		if (GameSettings.m_DemoMode == DemoMode.Recording)
		{
			CGameTe.CreateDemoRecording();
		}
		else if (GameSettings.m_DemoMode == DemoMode.Playing)
		{
			CAssert.Check(GameSettings.m_Random.SeedA == CGameTe.DemoRandom.SeedA, "");
			CAssert.Check(GameSettings.m_Random.SeedB == CGameTe.DemoRandom.SeedB, "");
			CAssert.Check(GameSettings.m_Random.SeedC == CGameTe.DemoRandom.SeedC, "");
		}
		GameSettings.SetDifficulty(Difficulty3.Default, true);
		CGameTe.ResetTimers();
		bool flag2 = true;
		for (int m = 0; m < 4; m++)
		{
			if (CGameTe.MainCourt.Players[m].Profile.Soul == PlayerRole.Human)
			{
				flag2 = false;
				break;
			}
		}
		if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			Debug.LogFormat("\n\t===Net Start===\n\tNbLagFrame = {0:D}; NbHuman = {1:D}\n", new object[]
			{
				MatchState2.LagFrames,
				NetworkMatchSession.ActivePlayerCount
			});
			NetworkMatchSession.SendPeerState(MatchState2.PeerState.Play, true);
			ConfigStore.Config.SetNumber("NW_Intern", "NbLagFrame", (double)MatchState2.LagFrames);
			if (!MatchState2.IsHost)
			{
				ConfigStore.Config.SetNumber(a, "Court", (double)ConfigStore.Config.GetInt("NW_Intern", "CourtBak", 0, true));
				ConfigStore.Config.SetNumber(a, "Stadium", (double)ConfigStore.Config.GetInt("NW_Intern", "StadiumBak", -1, true));
				ConfigStore.Config.SetNumber(a, "NbSet", (double)ConfigStore.Config.GetInt("NW_Intern", "NbSetBak", 1, true));
			}
			if (NetworkMatchSession.IsOfflineMode && GameSettings.m_Trial)
			{
				CGameTe.TrialSecondsLeft = 636f;
			}
			else
			{
				CGameTe.TrialSecondsLeft = -4f;
			}
			MatchState2.BlockChat(false);
			MatchState2.ShowChat(false);
		}
		else
		{
			CGameTe.TrialSecondsLeft = -1f;
			if (GameSettings.m_DemoMode == DemoMode.Playing)
			{
				ConfigStore.Config.SetNumber("NW_Intern", "NbLagFrame", (double)MatchState2.LagFrames);
			}
			else if (ConfigStore.Config.GetBool("Menu", "AutoShowHelp", true) && !flag2)
			{
				this.SetPause(false, 1);
				CGameTe.ShowHudMessage("InGameHelp", 1f);
			}
		}
		ConfigStore.Config.SetBool("NW_Intern", "Status", MatchState2.Status == MatchState2.EStatus.Playing);
		ConfigStore.Config.SetNumber("Intern", "DemoPlayback", (double)((GameSettings.m_DemoMode == DemoMode.Playing) ? (CGameTe.MainCourt.IsNetHit ? 2 : 1) : 0));
		ConfigStore.Config.SetNumber("Intern", "DemoMode", (double)((int)GameSettings.m_DemoMode));
		ConfigStore.Config.SetNumber("NW_Intern", "TrialTime", -1.0);
		CGameTe.LagRatioEntry.SetValue(0.0);
		CGameTe.LastMenuTime = (CGameTe.LastPlayTime = ConfigStore.Now);
		CGameTe.MenuFlags = 0;
		CGameTe.AutoBackTimer = 60f;
		CGameTe.StartTime = ConfigStore.Now;
		CGameTe.ReplayTargetIndex = -1;
		CGameTe.MainCourt.BitmaskEnabled = 0;
		Localizer.ShowCourt = true;
		CGameTe.ResumeReplayMode = Effect.None;
		CGameTe.AllowFastForward = false;
		if (CGameTe.ResumedFromLobby)
		{
			NetworkMatchSession.ReturnToMenuState(true);
		}
		if (GameSettings.m_DemoMode == DemoMode.Playing)
		{
			CGameTe.ShowHudMessage("HudDemoPlaying", 0f);
		}
		else if (flag2)
		{
			for (int n = 0; n < 4; n++)
			{
				if (CGameTe.MainCourt.Players[n].IsActiveHuman())
				{
					string text = string.Format("CoachedPlayerNum{0}", (char)(CGameTe.MainCourt.BitmaskEnabled + 49));
					ConfigStore.Config.SetNumber("Intern", Localizer.FormatKey(text), (double)(n + 1));
					CGameTe.MainCourt.BitmaskEnabled++;
				}
			}
			ConfigStore.Config.SetNumber("Intern", "NbCoachablePlayer", (double)CGameTe.MainCourt.BitmaskEnabled);
			CGameTe.ShowHudMessage("RTM_Coaching", 0f);
		}
		else
		{
			int num3 = 10000;
			for (int num4 = 0; num4 < 4; num4++)
			{
				PlayerController player = CGameTe.MainCourt.Players[num4];
				if (player.Profile.Soul == PlayerRole.Computer && player.Profile.Level * 100 + (10 - player.Profile.GetSubLevel()) < num3)
				{
					GameSettings.m_Difficulty3dLevel = player.Profile.Level * 100 + player.Profile.GetSubLevel();
				}
			}
		}
		base.EndGame();
		if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			string text2 = Localizer.Translate("ChatStart", false, false);
			MatchState2.AddChat(text2 ?? "***", -1, true, false, true);
			text2 = Localizer.Translate("ChatStart2", false, false);
			if (text2 != null)
			{
				MatchState2.AddChat(text2, -1, true, false, true);
			}
		}
		if (MatchState2.Status == MatchState2.EStatus.Playing)
		{
			PredictionCopyExtensions.CopyCourt(CGameTe.ReplayCourt, CGameTe.MainCourt);
			PredictionCopyExtensions.CopyCourtGuarded(CGameTe.ReplayCourt, CGameTe.MainCourt);
		}
		return true;
	}

	public static bool ShowHudMessage(string a = "InGame", float b = 0f)
	{
		CGameTe.UpdatePlayers(false);
		return GameSettings.ShowMenu(a, b);
	}

	public override bool Stop(string a = null)
	{
		if (CGameTe.MainCourt.Phase != MatchPhase.Off)
		{
			bool a2 = true;
			if (a != null && a.Equals("SaveMatch", StringComparison.OrdinalIgnoreCase))
			{
				if (CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier)
				{
					CGame.WorldTour.SaveMatch("LastLoaded.match", true);
					ConfigStore.Config.SetNumber("WT_Sav", "InMatch", 1.0);
					CGame.WorldTour.CurrentState = TournamentScheduler.EntryType.Direct;
				}
				else
				{
					CGame.WorldTour.SaveMatch("TrainingClub", false);
				}
				CGameTe.MainCourt.Phase = MatchPhase.Off;
				a2 = false;
			}
			return this.EndMatchAndSave(a2, false);
		}
		base.EndGame();
		return true;
	}

	internal bool EndMatchAndSave(bool a = true, bool b = false)
	{
		bool flag = CGameTe.MainCourt.Phase != MatchPhase.Off;
		CGameTe.MainCourt.Phase = MatchPhase.Off;
		CGameTe.MainCourt.IsCameraSmoothed = true;
		if (a)
		{
			CGameTe.MainCourt.AccumulatePlayerStats();
			for (int i = 0; i < 4; i++)
			{
				PlayerController player = CGameTe.MainCourt.Players[i];
				player.ReportAchievementStatValue(EAchievementStat.DistanceKm, player.Profile.Dist[0] * 0.01f * 0.001f);
			}
		}
		DemoMode demoMode = GameSettings.m_DemoMode;
		this.CloseDemoFile();
		CGameTe.PlayerInputMap = null;
		if (MatchState2.Status == MatchState2.EStatus.Lobby)
		{
			ConfigStore.Config.SetNumber("NW_Intern", "CheckBld", 0.0);
		}
		if (flag && (MatchState2.Status == MatchState2.EStatus.Playing || MatchState2.Status == MatchState2.EStatus.Lobby))
		{
			CGameTe.EloChangedPositive = false;
			if (CGameTe.MainCourt.Flags == 0)
			{
				int num = ConfigStore.Config.GetInt("OnlineRanking", "Elo", 1000, true);
				int num2 = ConfigStore.Config.GetInt("OnlineRanking", "NbGame", 0, true) + 1;
				int num3 = ConfigStore.Config.GetInt("OnlineRanking", "NbGiveUp", 0, true);
				int num4 = 0;
				int num5 = 0;
				if (CGameTe.MainCourt.FaultCount == -1 & b)
				{
					CGameTe.MainCourt.FaultCount = ConfigStore.ToIntNot(MatchState2.IsHost);
				}
				if (CGameTe.TrialSecondsLeft == 0f || CGameTe.TrialSecondsLeft == -2f || (CGameTe.MainCourt.FaultCount == ConfigStore.ToIntNot(MatchState2.IsHost) && NetworkMatchSession.IsTransitionState(CGameTe.SessionStatusCode)) || (CGameTe.MainCourt.FaultCount == ConfigStore.ToInt(MatchState2.IsHost) && CGameTe.MenuFlags != 0))
				{
					CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount ^ 1] = CGameTe.MainCourt.VolleyCount;
					if (CGameTe.TrialSecondsLeft != -2f && CGameTe.TrialSecondsLeft != 0f && ((CGameTe.MainCourt.FaultCount == ConfigStore.ToInt(MatchState2.IsHost) && CGameTe.MenuFlags != 0 && ConfigStore.Now - CGameTe.LastMenuTime >= 30.0) || (CGameTe.MainCourt.FaultCount == ConfigStore.ToIntNot(MatchState2.IsHost) && ConfigStore.Now - CGameTe.LastPlayTime >= 30.0)) && CGameTe.MainCourt.VolleyCount < CGameTe.MainCourt.FadeFrames)
					{
						CGameTe.MainCourt.FaultCount = (CGameTe.MainCourt.FaultCount ^ 1);
						CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount ^ 1] = CGameTe.MainCourt.FadeFrames;
					}
					else
					{
						CGameTe.MainCourt.FaultCount = -1;
					}
					ConfigStore.Config.SetNumber("StatTeam1Set0", "GiveUp", (double)CGameTe.MainCourt.FaultCount);
				}
				if (CGameTe.MainCourt.ReturnBlock[0] == CGameTe.MainCourt.ReturnBlock[1] && (CGameTe.MainCourt.CurrentPlayer > 0 || CGameTe.MainCourt.PointHistory[0][0] + CGameTe.MainCourt.PointHistory[0][1] > 2) && Mathf.Abs(CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0] - CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1]) == 1)
				{
					num4 = CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1] - CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0];
					num5--;
				}
				for (int k = 0; k <= CGameTe.MainCourt.CurrentPlayer; k++)
				{
					if (CGameTe.MainCourt.PointHistory[k][0] == CGameTe.MainCourt.DoubleFaults + 1)
					{
						num4++;
						num5++;
					}
					else if (CGameTe.MainCourt.PointHistory[k][1] == CGameTe.MainCourt.DoubleFaults + 1)
					{
						num4--;
						num5++;
					}
					num4 += CGameTe.MainCourt.PointHistory[k][0] - CGameTe.MainCourt.PointHistory[k][1];
					num5 += CGameTe.MainCourt.PointHistory[k][0] + CGameTe.MainCourt.PointHistory[k][1];
				}
				bool flag3 = true;
				bool flag4 = false;
				if (CGameTe.MainCourt.FaultCount != -1 && num5 < 2 && ((num4 > 0 && CGameTe.MainCourt.FaultCount == 1) || (num4 < 0 && CGameTe.MainCourt.FaultCount == 0) || (num4 == 0 && ((CGameTe.MainCourt.FaultCounts[0] >= CGameTe.MainCourt.FaultCounts[1] + 2 && CGameTe.MainCourt.FaultCount == 1) || (CGameTe.MainCourt.FaultCounts[0] <= CGameTe.MainCourt.FaultCounts[1] - 2 && CGameTe.MainCourt.FaultCount == 0)))))
				{
					flag4 = true;
				}
				int num16 = num5;
				if (num4 != 0)
				{
					if (CGameTe.MainCourt.FaultCounts[0] >= CGameTe.MainCourt.FaultCounts[1] + 2)
					{
						num4++;
						num5++;
						if (CGameTe.MainCourt.FaultCount == 1)
						{
							num16++;
						}
					}
					else if (CGameTe.MainCourt.FaultCounts[0] <= CGameTe.MainCourt.FaultCounts[1] - 2)
					{
						num4--;
						num5++;
						if (CGameTe.MainCourt.FaultCount == 0)
						{
							num16++;
						}
					}
				}
				if (num5 >= 6 && CGameTe.MainCourt.FaultCount != (MatchState2.IsHost ? 0 : 1))
				{
					AchievementTracker.AddStat(EAchievementStat.RankedGames, 1, true);
				}
				if ((num5 >= 4 || (CGameTe.MainCourt.FaultCount != -1 && num16 >= 2)) | flag4)
				{
					int num17 = num;
					bool flag5 = false;
					float num18 = ConfigStore.Config.GetInt("NW_Intern", "PointDiffDiv", 6, true);
					float num19 = ConfigStore.Config.GetInt("NW_Intern", "WinningExpDiv", 2000, true);
					float num20 = ConfigStore.Config.GetInt("NW_Intern", "ConvergSpeed", 100, true);
					if ((num4 > 0 && CGameTe.MainCourt.FaultCount == 0) || (num4 < 0 && CGameTe.MainCourt.FaultCount == 1))
					{
						if (MatchState2.Status == MatchState2.EStatus.Lobby && CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount] == 0 && CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount ^ 1] == 1)
						{
							CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount] = 1;
							CGameTe.MainCourt.ReturnBlock[CGameTe.MainCourt.FaultCount ^ 1] = 0;
							CGameTe.MainCourt.FaultCount = -1;
							flag5 = true;
						}
						else
						{
							num4 = 0;
						}
					}
					else if (CGameTe.MainCourt.ReturnBlock[0] != CGameTe.MainCourt.ReturnBlock[1] && num4 * (CGameTe.MainCourt.ReturnBlock[0] - CGameTe.MainCourt.ReturnBlock[1]) <= 0)
					{
						num4 = 1;
					}
					num4 = Mathf.Abs(num4);
					float num21 = 1f - Mathf.Pow(0.5f, 1f + (float)num4 / num18);
					float num22 = (float)num;
					float num23 = Mathf.Max(MatchState2.OpponentElo, 300);
					float num24 = 1f / (1f + Mathf.Pow(10f, (num23 - num22) / num19));
					if (CGameTe.MainCourt.ReturnBlock[MatchState2.IsHost ? 0 : 1] - CGameTe.MainCourt.ReturnBlock[MatchState2.IsHost ? 1 : 0] < 0 || (CGameTe.MainCourt.ReturnBlock[0] == CGameTe.MainCourt.ReturnBlock[1] && num4 < 0))
					{
						CGameTe.EloChangedPositive = true;
						num21 = 1f - num21;
						if (num24 < num21 && num5 - num4 <= 2)
						{
							num24 = num21;
						}
						if (num24 < num21 && CGameTe.MainCourt.FaultCount == (MatchState2.IsHost ? 0 : 1))
						{
							num24 = num21;
						}
						if (num24 > num21 && CGameTe.MainCourt.FaultCount == (MatchState2.IsHost ? 1 : 0))
						{
							num24 = num21;
						}
						num += Mathf.FloorToInt(num20 * (num21 - num24) + 0.5f);
					}
					else
					{
						CGameTe.EloChangedPositive = false;
						if (num24 > num21 && num5 - num4 <= 2)
						{
							num24 = num21;
						}
						if (num24 < num21 && CGameTe.MainCourt.FaultCount == ConfigStore.ToIntNot(MatchState2.IsHost))
						{
							num24 = num21;
						}
						if (num24 > num21 && CGameTe.MainCourt.FaultCount == ConfigStore.ToInt(MatchState2.IsHost))
						{
							num24 = num21;
						}
						num += Mathf.CeilToInt(num20 * (num21 - num24) - 0.5f);
					}
					if (flag4)
					{
						num = num17;
					}
					int num25 = num - num17;
					if (flag5)
					{
						num25 /= 2;
						num -= num25;
						num25 = num - num17;
						num2--;
					}
					ConfigStore.Config.SetNumber("NW_Intern", MatchState2.IsHost ? "EloChangeT1" : "EloChangeT2", (double)num25);
					ConfigStore.Config.SetNumber("NW_Intern", MatchState2.IsHost ? "EloChangeT2" : "EloChangeT1", (double)(-num25));
					int num26 = ConfigStore.Config.GetInt("NW_Intern", "OtherNbGameELO", 0, true) + 1;
					MatchState2.OpponentElo -= num25;
					ConfigStore.Config.SetNumber("NW_Intern", "OtherELO", (double)MatchState2.OpponentElo);
					ConfigStore.Config.SetNumber("NW_Intern", "OtherNbGameELO", (double)num26);
					ConfigStore.Config.SetNumber("NW_Intern", "OtherLevel", (double)NetworkMatchSession.ComputeLevel(MatchState2.OpponentElo, num26));
					if (CGameTe.MainCourt.FaultCount == ConfigStore.ToIntNot(MatchState2.IsHost))
					{
						num17 = num;
						if (flag4)
						{
							num = (int)((float)num * 0.995f);
						}
						else
						{
							num = (int)((float)num * 0.99f);
						}
						if (ConfigStore.Config.GetInt("Intern", "HudInfo", 0, true) == 4)
						{
							num = (int)((float)num * 0.97f);
						}
						if (b)
						{
							num = (int)((float)num * 0.99f);
						}
						ConfigStore.Config.SetNumber("NW_Intern", "QuitPenalty", (double)(num17 - num));
						num3++;
					}
					else if (CGameTe.MainCourt.FaultCount == ConfigStore.ToInt(MatchState2.IsHost))
					{
						float num27 = flag4 ? 0.995f : 0.99f;
						if (ConfigStore.Config.GetInt("Intern", "HudInfo", 0, true) == 4)
						{
							num27 *= 0.97f;
						}
						ConfigStore.Config.SetBool("NW_Intern", "OtherQuitPenalty", true);
						ConfigStore.Config.SetNumber("NW_Intern", "QuitPenalty", (double)(MatchState2.OpponentElo - (int)((float)MatchState2.OpponentElo * num27)));
					}
				}
				else if (CGameTe.MainCourt.FaultCount == (MatchState2.IsHost ? 0 : 1) && num5 >= 1)
				{
					num3++;
				}
				else
				{
					flag3 = false;
				}
				if (flag3)
				{
					GameSettings.m_pCurrent.SendOnlineRanking(num, num2, num3, false, false, false);
				}
			}
			else
			{
				int num28 = 0;
				for (int l = 0; l <= CGameTe.MainCourt.CurrentPlayer; l++)
				{
					if (CGameTe.MainCourt.PointHistory[l][0] == CGameTe.MainCourt.DoubleFaults + 1)
					{
						num28++;
					}
					else if (CGameTe.MainCourt.PointHistory[l][1] == CGameTe.MainCourt.DoubleFaults + 1)
					{
						num28++;
					}
					num28 += CGameTe.MainCourt.PointHistory[l][0] + CGameTe.MainCourt.PointHistory[l][1];
				}
				if (num28 >= 6 && (CGameTe.MainCourt.FaultCount != (MatchState2.IsHost ? 0 : 1) || CGameTe.MainCourt.IsFlagSet()))
				{
					AchievementTracker.AddStat(CGameTe.MainCourt.IsFlagSet() ? EAchievementStat.OnlineDoubles : EAchievementStat.OnlineGames, 1, true);
				}
			}
			NetworkMatchSession.ResetSyncState();
		}
		if (CGameTe.OnlineRankingPending)
		{
			GameSettings.m_pCurrent.SendOnlineRanking(ConfigStore.Config.GetInt("OnlineRanking", "Elo", 1000, true), ConfigStore.Config.GetInt("OnlineRanking", "NbGame", 0, true), ConfigStore.Config.GetInt("OnlineRanking", "NbGiveUp", 0, true), false, false, false);
		}
		if (GameSettings.m_Trial && !ConfigStore.IsRegistered)
		{
			ConfigStore.Config.SetNumber("TrainingClub", "NbSet", 1.0);
		}
		if (flag && CGameTe.MainCourt.CallIndex != 0)
		{
			CGameTe.MainCourt.WriteMatchLog(demoMode);
		}
		for (int m = 0; m < 4; m++)
		{
			CGameTe.MainCourt.Players[m].Phase = 0;
		}
		return true;
	}

	internal static void DrawOffScreenIndicators(OverviewCamera a)
	{
		BallPhysics ball = CGameTe.MainCourt.Ball2;
		Vector3 vector = a.ViewCamera.WorldToViewportPoint(CObject3D.ToUnityVector(ball.State));
		if (vector.z > 1f && vector.y > 1f)
		{
			Rect pixelRect = a.ViewCamera.pixelRect;
			Vector2 position = new Vector2(vector.x * pixelRect.width, pixelRect.height) + pixelRect.position;
			float num = 0.75f + (vector.y - 1f) * 3f;
			CGameTe.IconSprites[0].Draw(position, num);
		}
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = CGameTe.MainCourt.Players[i];
			if (player.Profile.Soul != PlayerRole.None)
			{
				Vector3 position2 = CObject3D.ToUnityVector(player.Anchor2);
				position2.y += player.Height.ToFloat() * 0.0095f;
				vector = a.ViewCamera.WorldToViewportPoint(position2);
				if (vector.z > 0.25f && (vector.y < 0f || vector.x < 0f || vector.x > 1f))
				{
					Rect pixelRect2 = a.ViewCamera.pixelRect;
					Vector2 position3 = new Vector2(Mathf.Clamp01(vector.x) * pixelRect2.width, Mathf.Max(0f, vector.y) * pixelRect2.height) + pixelRect2.position;
					CGameTe.IconSprites[1].Draw(position3, 1f);
				}
			}
		}
	}

	internal static void DrawMenuOverlay()
	{
		if (CGameTe.InMatchPlay)
		{
			GUI.matrix = Matrix4x4.identity;
			if (CGameTe.MainCourt.CameraMode == CCourt.CameraMode2.SecondServe)
			{
				CGameTe.DrawOffScreenIndicators(CGameTe.CourtCameras[0]);
				CGameTe.DrawOffScreenIndicators(CGameTe.CourtCameras[1]);
			}
			else
			{
				CGameTe.DrawOffScreenIndicators(CGameTe.MainCamera);
			}
		}
		if ((GameSettings.m_Menu <= MenuState.InGame || (!Localizer.IsFullScreen && Localizer.ShowHud)) && CGameTe.MainCourt.PauseMenu != null)
		{
			if (Localizer.RefreshRequested)
			{
				if (GameSettings.m_pDevMode.GetBool())
				{
					CGameTe.MenuManager2.RefreshMenuState(CMenu.RefreshKind.Reload);
				}
				Localizer.RefreshRequested = false;
			}
			bool inMenu = GameSettings.m_Menu > MenuState.InGame;
			Localizer.BeginDraw();
			Localizer.IsMainMenu = (GameSettings.m_Menu == MenuState.Menu && Localizer.CurrentMenu != null && Localizer.CurrentMenu.GetRoot() == CGameTe.MainCourt.PauseMenu.GetRoot());
			if (CGameTe.MainCourt.OptionsMenu != null)
			{
				Localizer.Prepare(CGameTe.MainCourt.OptionsMenu, false);
				CGameTe.MainCourt.OptionsMenu.Draw(Vector2.zero, false, true, true);
			}
			Localizer.Prepare(CGameTe.MainCourt.PauseMenu, false);
			CGameTe.MainCourt.PauseMenu.Draw(Vector2.zero, false, true, inMenu);
			Localizer.IsMainMenu = false;
		}
	}

	internal static void UpdateCameraOutput()
	{
		bool flag = CGameTe.ReplaySystem.IsRecording && CGameTe.ReplaySystem.PlaybackSpeed != 0f;
		CGameTe.InterpolationAlpha = ((GameSettings.m_Menu == MenuState.Menu && (Localizer.IsFullScreen || !Localizer.ShowCourt) && !flag && (GameSettings.m_DemoMode != DemoMode.Playing | flag)) || (!CGameTe.InMatchPlay || !CGameTe.SmoothRenderEntry.GetBool() || GameSettings.m_Pause) ? 1f : Mathf.Clamp01((Time.time - GameSettings.m_LastFixedTime) / Time.fixedDeltaTime));
		if (!CGameTe.RenderingSnapshot)
		{
			if (CGameTe.ReplayCourt.IsPaused && !CGameTe.ReplaySystem.IsRecording)
			{
				PlayerController.Court = CGameTe.ReplayCourt;
				CGameTe.ReplayCourt.UpdateCourt();
				PlayerController.Court = CGameTe.MainCourt;
				return;
			}
			CGameTe.MainCourt.UpdateCourt();
		}
	}

	internal static bool StartReplay()
	{
		if (CGameTe.ReplaySystem.IsRecording)
		{
			return false;
		}
		CGameTe.ReplaySystem.Start();
		if (!CGameTe.ReplaySystem.IsRecording)
		{
			return false;
		}
		CGameTe.ReplaySystem.HasPendingSeek = CGameTe.MainCourt.Ball2.Hidden;
		CGameTe.MainCourt.Ball2.Hidden = false;
		if (CGameTe.ShowHudMessage("Replay", 0f))
		{
			NetworkMatchSession.SendPeerState(MatchState2.PeerState.Replay, true);
			CGameTe.ShowInfoBoard("Replay", new object[0]);
			return true;
		}
		return false;
	}

	internal static void EndReplay()
	{
		if (!CGameTe.ReplaySystem.IsRecording)
		{
			return;
		}
		CGameTe.ReplaySystem.End();
		CGameTe.ShowInfoBoard(CCourt.FaultMessages[CGameTe.MainCourt.CallIndex], new object[0]);
		CGameTe.MainCourt.Ball2.Hidden = CGameTe.ReplaySystem.HasPendingSeek;
		if (CGameTe.ResumeReplayMode != Effect.None)
		{
			CGameTe.SetReplayMode(CGameTe.ResumeReplayMode);
			CGameTe.ResumeReplayMode = Effect.None;
		}
	}

	public override void SendOnlineRanking(int a, int b, int c, bool d = false, bool e = false, bool f = false)
	{
		a = Mathf.Clamp(a, 400, 65000);
		b = Mathf.Min(65000, b);
		c = Mathf.Min(65000, c);
		if (!d)
		{
			int num = (a + 1) * (b + 1) + c & 65535 ^ 4664;
			ConfigStore.Config.SetNumber("OnlineRanking", "Elo", (double)a);
			ConfigStore.Config.SetNumber("OnlineRanking", "NbGame", (double)b);
			ConfigStore.Config.SetNumber("OnlineRanking", "NbGiveUp", (double)c);
			ConfigStore.Config.SetNumber("OnlineRanking", "Mana", (double)num);
			ConfigStore.Config.SetNumber("OnlineRanking", "Level", (double)NetworkMatchSession.ComputeLevel(a, b));
			Localizer.SaveSection("OnlineRanking", "Profiles/Mana.dat", false, null, false, true, false, true);
			CGameTe.OnlineRankingPending = false;
		}
		if (!e)
		{
			int num2 = 0;
			if (!f)
			{
				for (int i = 0; i < 4; i++)
				{
					PlayerController player = CGameTe.MainCourt.Players[i];
					if (player.Profile.Soul != PlayerRole.None && player.Phase != 0)
					{
						int num3 = player.Phase ^ 119 + player.CourtSlot;
						if (num3 != player.Profile.Level)
						{
							num2 |= (player.Profile.Level << 4) + num3 << player.CourtSlot * 8;
						}
					}
				}
			}
			int a2 = 17185;
			WebRequests.Request(string.Format("http://www.tennis-online.example/tennis/online/TE4_SessionAlive.php?kc={0}&emc={1:X}&State={2:X4}{3:X4}{4:X4}&Ac={5:D}&s={6:D}&ll={7:X}", new object[]
			{
				GameSettings.m_UserCode,
				MatchState2.EmailCode,
				a ^ a2,
				b ^ a2,
				c ^ a2,
				d ? 2 : 0,
				CGameTe.MainCourt.Players[CGameTe.MainCourt.FirstPairIndices[0]].Bank.Style,
				num2
			}), null, null, false);
		}
	}

	internal static void ApplyQuitPenalty()
	{
		int num = ConfigStore.Config.GetInt("OnlineRanking", "Elo", 1000, true);
		int num2 = ConfigStore.Config.GetInt("OnlineRanking", "NbGame", 0, true);
		int num3 = ConfigStore.Config.GetInt("OnlineRanking", "NbGiveUp", 0, true);
		int num4 = ConfigStore.Config.GetInt("NW_Intern", "QuitPenalty", 0, true);
		if (num4 != 0)
		{
			num += num4;
			ConfigStore.Config.SetNumber("NW_Intern", "QuitPenalty", 0.0);
			GameSettings.m_pCurrent.SendOnlineRanking(num, num2, num3 - 1, false, false, false);
		}
		CGameTe.QuitPenaltyPending = false;
	}

	internal static string BuildMatchLogName(bool a, out int b, bool c = false)
	{
		string text;
		FileUtil file = null;
		b = 1;
		if (a)
		{
			if ((!BuildInfo.IsLocked && GameSettings.m_Trial) || !CGame.WorldTour.HasCupData() || CGame.WorldTour.GetBankAt(0, -1) == null)
			{
				text = "<none>";
			}
			else
			{
				text = CGame.WorldTour.GetBankAt(0, -1).Name;
				string text2 = "MatchLog - ";
				for (int i = 0; i < text.Length; i++)
				{
					if (((int)text[i] | 32) >= 97 && ((int)text[i] | 32) <= 122 || ((text[i] >= '0' && text[i] <= '9') || text[i] == ' '))
					{
						text2 += text[i].ToString();
					}
				}
				text2 += string.Format(" [{0:X8}].html", CGame.WorldTour.Calendar.RandomSeed);
				text = GameSettings.GetMatchLogPath(text2, CGame.WorldTour.IsActive ? "WTA" : null);
			}
		}
		else
		{
			bool flag = true;
			int num = 0;
			int num2 = 0;
			while (true)
			{
				string text2 = string.Format("MatchLog - TrainingClub.{0:D3}.html", b);
				text = GameSettings.GetMatchLogPath(text2, null);
				file = FileUtil.OpenFile(text, FileAccess.Read, true);
				if (!flag)
				{
					if (file != null)
					{
						num = b;
					}
					else
					{
						num2 = b;
					}
				}
				else if (file != null)
				{
					num = b;
				}
				else
				{
					flag = false;
					num2 = b;
					if (b == 1)
					{
						break;
					}
				}
				if (file != null)
				{
					file.Close();
				}
				file = null;
				if (flag)
				{
					b *= 2;
				}
				else
				{
					int num3 = (num + num2) / 2;
					if (num3 == b)
					{
						break;
					}
					b = num3;
				}
			}
		}
		if (c && !FileUtil.Exists(text, true))
		{
			return null;
		}
		return text;
	}

	internal static bool TryLoadDemo(bool a = false)
	{
		int num;
		int num2;
		return CGameTe.OpenDemoFile(out num, out num2, a);
	}

	internal static bool OpenDemoFile(out int a, out int b, bool c = false)
	{
		a = -1;
		b = 0;
		GameSettings.m_pDemoFile = FileUtil.OpenFile(GameSettings.m_DemoName, FileAccess.Read, true);
		if (GameSettings.m_pDemoFile == null)
		{
			GameSettings.m_DemoName = GameSettings.m_DataFolder + CGameTe.DemoFolderPath + GameSettings.m_DemoName;
			GameSettings.m_pDemoFile = FileUtil.OpenFile(GameSettings.m_DemoName, FileAccess.Read, true);
			if (GameSettings.m_pDemoFile == null)
			{
				GameSettings.m_DemoName += ".dmo";
				GameSettings.m_pDemoFile = FileUtil.OpenFile(GameSettings.m_DemoName, FileAccess.Read, true);
			}
		}
		if (GameSettings.m_pDemoFile == null)
		{
			if (!c)
			{
				Debug.LogWarningFormat("Warning: can't find Demo file '{0}'\n", new object[]
				{
					GameSettings.m_DemoName
				});
			}
			GameSettings.m_DemoMode = DemoMode.None;
			return false;
		}
		try
		{
			string text = GameSettings.m_pDemoFile.ReadString();
			if (text != CGameTe.DemoFileHeader)
			{
				if (!c || GameSettings.m_pDevMode.GetBool())
				{
					Debug.LogWarningFormat("Error: DemoFile '{0}' is not in good format\n", new object[]
					{
						GameSettings.m_DemoName
					});
				}
				if (c)
				{
					GameSettings.m_DemoMode = DemoMode.None;
				}
				GameSettings.m_pDemoFile.Close();
				GameSettings.m_pDemoFile = null;
				return false;
			}
			int num = GameSettings.m_pDemoFile.ReadByteValue();
			uint num2 = GameSettings.m_pDemoFile.ReadUInt();
			CGameTe.DemoIsOldBuild = (num != 84);
			if (num != 84 || num2 != BuildInfo.BuildFlags)
			{
				if (c)
				{
					if (num != 84)
					{
						GameSettings.m_pDemoFile.Close();
						GameSettings.m_pDemoFile = null;
						return false;
					}
				}
				else
				{
					Debug.LogFormat("Info: going to play a demo with a different Build or SubBuild (demo = {0:D}.{1:D})\n", new object[]
					{
						num,
						num2
					});
				}
			}
			if (c)
			{
				GameSettings.m_pDemoFile.Close();
				GameSettings.m_pDemoFile = null;
				return true;
			}
			a = CGameTe.MainCourt.ReadState(GameSettings.m_pDemoFile);
			b = CGameTe.MainCourt.CourtIndex;
			GameSettings.m_Random.SeedA = GameSettings.m_pDemoFile.ReadUInt();
			GameSettings.m_Random.SeedB = GameSettings.m_pDemoFile.ReadUInt();
			GameSettings.m_Random.SeedC = GameSettings.m_pDemoFile.ReadUInt();
			Debug.LogFormat("\tStarted Demo '{0}' with Seed = {1:X8} {2:X8} {3:X8}\n", new object[]
			{
				GameSettings.m_DemoName,
				GameSettings.m_Random.SeedA,
				GameSettings.m_Random.SeedB,
				GameSettings.m_Random.SeedC
			});
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("Error: The demo file '{0}' is likely corrupted ! (=> {1})\n", new object[]
			{
				GameSettings.m_DemoName,
				ex
			});
			a = (b = (CGameTe.MainCourt.CourtIndex = 1));
			return false;
		}
		return true;
	}

	internal static bool CreateDemoRecording()
	{
		CAssert.Check(GameSettings.m_pDemoFile == null, "Demo File wasn't close ?!");
		if (GameSettings.m_pDemoFile != null)
		{
			GameSettings.m_pDemoFile.Close();
		}
		GameSettings.m_DemoName = GameSettings.m_DataFolder + CGameTe.DemoFolderPath;
		FileUtil.CreateFolder(GameSettings.m_DemoName);
		GameSettings.m_DemoName += "LastGame.dmo";
		if (CGameTe.AutoRecordMode >= RecordMode.Streamed)
		{
			GameSettings.m_pDemoFile = FileUtil.CreateStream(GameSettings.m_DemoName, false, FileAccess.Write, 0, 21600);
		}
		else
		{
			GameSettings.m_pDemoFile = FileUtil.Create(GameSettings.m_DemoName);
		}
		if (GameSettings.m_pDemoFile == null)
		{
			Debug.LogWarningFormat("Warning: can't create Demo file '{0}'\n", new object[]
			{
				GameSettings.m_DemoName
			});
			GameSettings.m_DemoMode = DemoMode.None;
			return false;
		}
		GameSettings.m_DemoMode = DemoMode.Recording;
		GameSettings.m_pDemoFile.WriteString(CGameTe.DemoFileHeader);
		GameSettings.m_pDemoFile.WriteByte(84);
		GameSettings.m_pDemoFile.WriteUInt(BuildInfo.BuildFlags);
		CGameTe.MainCourt.WriteState(GameSettings.m_pDemoFile);
		GameSettings.m_pDemoFile.WriteUInt(GameSettings.m_Random.SeedA);
		GameSettings.m_pDemoFile.WriteUInt(GameSettings.m_Random.SeedB);
		GameSettings.m_pDemoFile.WriteUInt(GameSettings.m_Random.SeedC);
		Debug.LogFormat("\tDemo Seed = {0:X8} {1:X8} {2:X8}\n", new object[]
		{
			GameSettings.m_Random.SeedA,
			GameSettings.m_Random.SeedB,
			GameSettings.m_Random.SeedC
		});
		if (CGameTe.MainCourt.IsEnabled)
		{
			CGame.WorldTour.SaveMatch(GameSettings.m_pDemoFile);
		}
		return true;
	}

	internal void CloseDemoFile()
	{
		if (GameSettings.m_pDemoFile != null)
		{
			if (GameSettings.m_DemoMode == DemoMode.Recording)
			{
				CGameTe.MainCourt.WriteFrame(true);
				GameSettings.m_pDemoFile.Close();
				GameSettings.m_pDemoFile = null;
				if (CGameTe.AutoRecordMode != RecordMode.None)
				{
					DateTime now = DateTime.Now;
					string text = FileUtil.ReplaceFileName(GameSettings.m_DemoName, string.Empty);
					text += string.Format("{0:D4}-{1:D2}-{2:D2}.{3:D2}-{4:D2} - {5} vs {6}", new object[]
					{
						now.Year,
						now.Month,
						now.Day,
						now.Hour,
						now.Minute,
						CGameTe.MainCourt.PlayerNames[0],
						CGameTe.MainCourt.PlayerNames[1]
					}).Replace('/', '&');
					if (CGameTe.MainCourt.CallIndex != 0)
					{
						for (int i = 0; i < CGameTe.MainCourt.CurrentPlayer + 1; i++)
						{
							text += string.Format(" {0:D}-{1:D}", CGameTe.MainCourt.PointHistory[i][0], CGameTe.MainCourt.PointHistory[i][1]);
						}
					}
					text += ".dmo";
					FileUtil.Move(GameSettings.m_DemoName, text);
					GameSettings.m_DemoName = text;
				}
			}
			else
			{
				GameSettings.m_pDemoFile.Close();
				GameSettings.m_pDemoFile = null;
			}
		}
		GameSettings.m_DemoMode = DemoMode.None;
	}

	internal static void SetReplayMode(Effect a)
	{
		if (a != CGameTe.CurrentReplayMode)
		{
			CGameTe.CurrentReplayMode = a;
			bool flag = CGameTe.CurrentReplayMode == Effect.None;
			for (int i = 0; i < 4; i++)
			{
				PlayerController player = CGameTe.MainCourt.Players[i];
				if (player.Profile.Soul != PlayerRole.None)
				{
					if (flag && player.AnimContext != null)
					{
						player.SyncCourtMarkers();
					}
					player.Instance.SetActive(flag);
					player.SkinLayer.Instance.SetActive(flag);
					if (flag)
					{
						player.RunBoneRoutines(false);
					}
				}
			}
			if (!flag)
			{
				CGameTe.MainCourt.Stadium.SetCrowdAmbience(0f, true);
			}
		}
	}

	internal static void StartReplayMode(Effect a, bool b = false, bool c = false, bool d = false, CourtFlagKind e = CourtFlagKind.Default)
	{
		if (a != Effect.Unchanged)
		{
			CGameTe.SetReplayMode(a);
			GameSettings.m_pCurrent.SetPause(false, 1);
			GameSettings.SetTimeScale(1f);
			CGameTe.ResumeReplayMode = Effect.None;
			ConfigStore.Config.SetNumber("Intern", "IG_Message", -1.0);
		}
		switch (a)
		{
		case Effect.SkipMatch:
			CGameTe.ReplayTargetShot = CGameTe.MainCourt.FaultCounts[0] + CGameTe.MainCourt.FaultCounts[1];
			return;
		case Effect.SkipGame:
			CGameTe.ReplayTargetShot = CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][0] + CGameTe.MainCourt.PointHistory[CGameTe.MainCourt.CurrentPlayer][1];
			return;
		case Effect.SkipSet:
			CGameTe.ReplayTargetShot = CGameTe.MainCourt.CurrentPlayer;
			return;
		case Effect.Unchanged:
		case Effect.SkipPoint:
			CGameTe.MainCourt.CourtFlags = e;
			CGameTe.BlockingStrike = b;
			CGameTe.ReturnToPrevious = c;
			CGameTe.AllowFastForward = d;
			return;
		default:
			return;
		}
	}

	internal static void UpdateVolumes()
	{
		CGameTe.MainCourt.SpeedFactor = Mathf.Pow(Mathf.Max(ConfigStore.Config.GetFloat("Sound", "CrowdVolume", 1f), 0f), 0.33f);
		CGameTe.MainCourt.Gravity = Mathf.Pow(Mathf.Max(ConfigStore.Config.GetFloat("Sound", "GruntVolume", 1f), 0f), 0.33f);
	}

	internal static HitResult PlaySound(HitResult a, int b = -10000, bool c = true, int d = 0, int e = -1, float f = 1f, string g = null, int h = -1)
	{
		if (a < HitResult.Music)
		{
			return a;
		}
		bool soundFx = GameSettings.m_SoundFx;
		if (CGameTe.CurrentReplayMode != Effect.None && (e == -1 || CGameTe.CurrentReplayMode != Effect.SkipMatch))
		{
			GameSettings.m_SoundFx = false;
		}
		if (a == HitResult.ServeImpact)
		{
			CCourt ccourt = CGameTe.MainCourt.IsChallengeOpen ? CGameTe.ReplayCourt : CGameTe.MainCourt;
			int speed = Fixed.Add(Fixed.Add(FixedMath.Square(ccourt.Ball2.ShotSpeed.x), FixedMath.Square(ccourt.Ball2.ShotSpeed.y)), FixedMath.Square(ccourt.Ball2.ShotSpeed.d)).ToInt();
			if (speed < FixedMath.SquaredInt(2300))
			{
				a = HitResult.ServeSoft;
			}
			else if (speed < FixedMath.SquaredInt(3200))
			{
				a = HitResult.ServeMedium;
			}
			else
			{
				a = HitResult.ServeHard;
			}
		}
		float num = (a >= HitResult.Grunt1) ? CGameTe.MainCourt.Gravity : f;
		int i;
		if (b == CGameTe.NoPosition)
		{
			i = 0;
		}
		else if ((CGameTe.MainCourt.CameraMode != CCourt.CameraMode2.SecondServe && CGameTe.MainCamera.CameraOffset.z > 0f) || (CGameTe.MainCourt.CameraMode == CCourt.CameraMode2.SecondServe && CGameTe.CourtCameras[0].CameraOffset.z > 0f))
		{
			i = -b;
		}
		else
		{
			i = b;
		}
		switch (a)
		{
		case HitResult.CourtSound:
			g = CGameTe.MainCourt.CourtName;
			break;
		case HitResult.FileSound:
			g = CGameTe.MainCourt.FileName;
			break;
		case HitResult.PlayerVoice:
			g = CGameTe.MainCourt.Players[h].CommandName;
			break;
		default:
			if (a >= HitResult.Call1 && a <= HitResult.CallLast)
			{
				g = CGameTe.MainCourt.MapName;
			}
			else if (a >= HitResult.Crowd1 && a <= HitResult.Crowd3)
			{
				g = CGameTe.MainCourt.BackgroundName;
			}
			else if (a >= HitResult.Umpire1 && a <= HitResult.Umpire3)
			{
				g = CGameTe.MainCourt.Label;
			}
			break;
		}
		CGameTe.LastSoundId = GameSettings.PlaySoundFx(a, c, d, i, 0, num, e, g);
		if (!CGameTe.MainCourt.IsChallengeOpen)
		{
			e = CGameTe.LastSoundId;
			if (a == HitResult.PlayerVoice)
			{
				e += h * 64;
			}
			CGameTe.ReplaySystem.RecordInput(a, b, e, f);
		}
		GameSettings.m_SoundFx = soundFx;
		return a;
	}

	public override void ClearOldAchievements(int a)
	{
		if (a <= 1)
		{
			Debug.LogFormat("Clearing Achievements from Version {0}", new object[]
			{
				a
			});
			AchievementTracker.Clear(EAchievement.Modded);
		}
	}

	internal static NetworkMatchSession TourControl = new NetworkMatchSession();

	internal static CCourt MainCourt = new CCourt();

	internal static CCourt ReplayCourt = new CCourt();

	internal static ReplayRecorder ReplaySystem = new ReplayRecorder();

	internal static int[] PlayerSlotMap = new int[9];

	internal static int LastSoundId = -1;

	internal static int LastQuickChatKey = 0;

	internal static AnimId MenuAnimation = AnimId.Idle;

	internal static ItemCommandHandler MenuManager2 = new ItemCommandHandler();

	internal static IniFile ModelsIni = null;

	internal static GameSettings.SubBuildEntry[] SubBuildSettings = new GameSettings.SubBuildEntry[]
	{
		new GameSettings.SubBuildEntry { Build = 20190614, Section = "WT_NewGame", Entry = "PointClub", Value = "40" },
		new GameSettings.SubBuildEntry { Build = 20190614, Section = "WT_NewGame", Entry = "PointJunior", Value = "30" },
		new GameSettings.SubBuildEntry { Build = 20190614, Section = "WT_NewGame", Entry = "PointPro", Value = "20" },
		new GameSettings.SubBuildEntry { Build = 20190614, Section = "WT_NewGame", Entry = "PointMaster", Value = "10" },
		new GameSettings.SubBuildEntry { Build = 20210811, Section = "WT_OldAge", Entry = "TrainTechnicDrop", Value = "0.50" },
		new GameSettings.SubBuildEntry { Build = 20201118, Section = "WT_Static", Entry = "WomanServeCoeff", Value = "0.81" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "OverrideIp", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "Port", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "MaxPing", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "TagLine", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "Preview", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "Tiredness", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "SkillMode", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "Lag", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "ServerPort", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20210121, Section = "Network", Entry = "DistantIP", Value = "0" },
		new GameSettings.SubBuildEntry { Build = 20220106, Section = "WT_Training", Entry = "DimClub", Value = "0.9983" },
		new GameSettings.SubBuildEntry { Build = 20220106, Section = "WT_Training", Entry = "DimJunior", Value = "0.9982" },
		new GameSettings.SubBuildEntry { Build = 20220106, Section = "WT_Training", Entry = "DimPro", Value = "0.9982" },
		new GameSettings.SubBuildEntry { Build = 20220106, Section = "WT_Training", Entry = "DimMaster", Value = "0.9981" },
		new GameSettings.SubBuildEntry { Build = 20220106, Section = "WT_Training", Entry = "DimIncredible", Value = "0.9980" },
		new GameSettings.SubBuildEntry { Build = 20220122, Section = "Sound", Entry = "AnnLang" }
	};

	internal class IconSprite
	{
		internal Texture2D Icon;

		internal Rect SourceRect;

		internal Vector2 Pivot;

		internal Vector2 IconSize;

		internal void SetTexture(Texture2D a)
		{
			if (this.IconSize.x == 0f)
			{
				this.IconSize = this.SourceRect.size;
			}
			this.Icon = a;
			this.SourceRect.x /= a.width;
			this.SourceRect.width /= a.width;
			this.SourceRect.y /= a.height;
			this.SourceRect.height /= a.height;
		}

		internal void Draw(Vector2 a, float b = 1f)
		{
			b *= Screen.height / 720f;
			a.y = Screen.height - a.y;
			GUI.DrawTextureWithTexCoords(new Rect
			{
				position = a - this.Pivot * b,
				size = this.IconSize * b
			}, this.Icon, this.SourceRect);
		}
	}

	internal enum Slot
	{
		First,
		Second,
		Third
	}
}
