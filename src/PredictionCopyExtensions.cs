/*
 * Copies game state from a source object into a destination of the same shape, member by member,
 * and every extension method takes the destination as its receiver and the source as its argument.
 * CopyCourtGuarded copies a court's match state: scalars and references by assignment, fixed-size
 * arrays element by element into the destination's own arrays, and nested objects such as Ball2,
 * the players, the actors, the aim set and the shot buffers through the smaller helpers below it.
 * CopyCourt copies a different set of court fields and runs CopyEntity on each player. CopyEntity
 * runs CopyEntityState and then adds extra steps for players whose freshly copied profile Soul is
 * non-zero. Most array copies size themselves by the destination, so each source array must be at
 * least that long. One static flag blocks reentry into CopyCourtGuarded.
 */
using System;
using UnityEngine;

internal static class PredictionCopyExtensions
{
	/// <summary>
	/// Reentry flag for CopyCourtGuarded, shared by every court because it is static. It is true
	/// only while a guarded copy is running: the guarded method sets it before copying and clears
	/// it as its last step. If a step in between throws, the flag stays true and every later
	/// guarded call takes only the logging branch.
	/// </summary>
	private static bool isCopying = false;

	/// <summary>
	/// Copies Source into Final, players first and then a list of court fields by plain assignment.
	/// Its field list differs from CopyCourtGuarded's. The two overlap on the players, which each
	/// method copies in its own way. This method does not read or set isCopying.
	/// </summary>
	internal static void CopyCourt(this CCourt Final, CCourt Source)
	{
		// Index i of Source.Players is copied into index i of Final.Players. The bound comes from
		// Final, so a shorter Source array throws IndexOutOfRangeException, and extra Source
		// entries are ignored.
		for (int i = 0; i < Final.Players.Length; i++)
		{
			Final.Players[i].CopyEntity(Source.Players[i]);
		}
		// From here on each field is a single assignment, so value-type fields are duplicated
		// while reference-type fields end up shared by both courts rather than cloned.
		Final.BallBoys = Source.BallBoys;
		Final.BallBoyStands = Source.BallBoyStands;
		Final.NetObject = Source.NetObject;
		Final.ShadowObject = Source.ShadowObject;
		Final.CameraTarget = Source.CameraTarget;
		Final.CameraPivot = Source.CameraPivot;
		Final.CameraRotation = Source.CameraRotation;
		Final.PivotRotation = Source.PivotRotation;
		Final.CachedEulerAngles = Source.CachedEulerAngles;
		Final.CameraMen = Source.CameraMen;
		Final.CrowdObjects = Source.CrowdObjects;
		Final.LineJudgeMarkers = Source.LineJudgeMarkers;
		Final.CrowdAnimObjects = Source.CrowdAnimObjects;
		Final.Animators = Source.Animators;
		Final.CrowdAnimators = Source.CrowdAnimators;
		Final.CourtObjectGrid = Source.CourtObjectGrid;
		Final.ColliderEntries = Source.ColliderEntries;
		Final.AnimClips = Source.AnimClips;
		Final.Stadium = Source.Stadium;
		Final.CourtIndex = Source.CourtIndex;
		Final.CourtZone19 = Source.CourtZone19;
		Final.CourtName = Source.CourtName;
		Final.FileName = Source.FileName;
		Final.MapName = Source.MapName;
		Final.CurrentOverlay = Source.CurrentOverlay;
		Final.BackgroundName = Source.BackgroundName;
		Final.Label = Source.Label;
		Final.BaseSpeed = Source.BaseSpeed;
	}

	/// <summary>
	/// Full player copy: CopyEntityState brings over the shared state, including Profile through
	/// CopyAppearance, and the block below then runs only for players with a non-zero Soul.
	/// </summary>
	internal static void CopyEntity(this PlayerController Final, PlayerController Source)
	{
		Final.CopyEntityState(Source);
		// Soul is read after CopyEntityState, so this tests the value just copied from Source, not
		// Final's earlier one. With Soul 0 the player receives only the state copy.
		if (Final.Profile.Soul != 0)
		{
			// AdvanceAndRecord runs before the remaining assignments, so every field set after it
			// ends this method holding Source's value (or the fixed value written here), whatever
			// that call did to it.
			Final.AdvanceAndRecord();
			// Transform was assigned from Source in CopyEntityState, so Pivot is read from that
			// transform's local position after AdvanceAndRecord. This replaces the Pivot that
			// CopyEntityState copied.
			Final.Pivot = Final.Transform.localPosition;
			Final.ArmLength = Source.ArmLength;
			Final.Lag = Source.Lag;
			Final.FullBodyIk = Source.FullBodyIk;
			Final.HeelPlanter = Source.HeelPlanter;
			Final.BoneTransforms = Source.BoneTransforms;
			// AnimStateCurrent is set again to AnimId.Idle further down, so for a player with
			// non-zero Soul it is Idle when this method returns.
			Final.AnimStateCurrent = Source.AnimStateCurrent;
			Final.ArmLength = Source.ArmLength;
			Final.Lag = Source.Lag;
			// SkinLayer was just taken from Source in CopyEntityState, so its sourceLayer is pointed
			// back at Final here.
			Final.SkinLayer.sourceLayer = Final;
			// These three flags are written with fixed values instead of being copied. Final ends
			// hidden, without a racket and with ForceHold on, whatever Source holds.
			Final.IsVisible = false;
			Final.HasRacket = false;
			Final.ForceHold = true;
			// Only Timer and Weight4 of FootState are copied here; its other members keep Final's
			// values.
			Final.FootState.Timer = Source.FootState.Timer;
			Final.FootState.Weight4 = Source.FootState.Weight4;
			Final.AnimStateCurrent = AnimId.Idle;
			// DefaultRotations is copied only here, not in CopyEntityState.
			Final.DefaultRotations = Source.DefaultRotations;
			// Rotation and HandPosition were already copied by CopyEntityState. Copying them again
			// after AdvanceAndRecord makes Final end with Source's values.
			Final.Rotation = Source.Rotation;
			Final.HandPosition = Source.HandPosition;
			Final.CommandName = Source.CommandName;
		}
	}

	/// <summary>
	/// Copies a court's match state from Source into Final under the isCopying guard. A call made
	/// while another guarded copy is in progress, on any court, logs an error and returns with
	/// Final untouched. Scalars and object references are assigned. Arrays Final already owns are
	/// filled in place through Array.Copy or per-element helpers, so Final keeps its own array
	/// instances.
	/// </summary>
	internal static void CopyCourtGuarded(this CCourt Final, CCourt Source)
	{
		if (isCopying)
		{
			// Nothing is copied on this path. Final keeps all its earlier state, and the caller
			// gets no exception, only the log entry.
			Debug.LogError("CPredictionCopy infinite recursion detected !\n");
		}
		else
		{
			// Set before the first field is copied, so any nested call back into this method
			// during the copy takes the error branch instead of copying again.
			isCopying = true;
			Final.Phase = Source.Phase;
			Final.LastPhase = Source.LastPhase;
			Final.LeftTeam = Source.LeftTeam;
			Final.PendingState = Source.PendingState;
			Final.NextPointTime = Source.NextPointTime;
			Final.BaseX = Source.BaseX;
			Final.ElapsedTicks = Source.ElapsedTicks;
			Final.GamesRight = Source.GamesRight;
			Final.CallIndex = Source.CallIndex;
			Final.HomeIndex = Source.HomeIndex;
			Final.ScoreTicks = Source.ScoreTicks;
			Final.ExtraSeconds = Source.ExtraSeconds;
			Final.BounceCount = Source.BounceCount;
			Final.CallKind = Source.CallKind;
			Final.RandomState = Source.RandomState;
			Final.ActivePlayerIndex = Source.ActivePlayerIndex;
			// Ball is assigned directly, whereas Ball2 below is filled field by field through
			// CopyStats, which keeps Final's own Ball2 instance.
			Final.Ball = Source.Ball;
			Final.CameraMode = Source.CameraMode;
			Final.NextServeState = Source.NextServeState;
			Final.Scoreboard = Source.Scoreboard;
			Final.Crowd = Source.Crowd;
			Final.IsInitialized = Source.IsInitialized;
			Final.HasServed = Source.HasServed;
			Final.IsServing = Source.IsServing;
			Final.IsRallyActive = Source.IsRallyActive;
			Final.IsReady = Source.IsReady;
			Final.IsBallInPlay = Source.IsBallInPlay;
			Final.IsNetHit = Source.IsNetHit;
			Final.IsOnline = Source.IsOnline;
			Final.BallOut = Source.BallOut;
			Final.Dropped = Source.Dropped;
			Final.IsPaused = Source.IsPaused;
			Final.IsLastRallyShot = Source.IsLastRallyShot;
			Final.IsChallengeOpen = Source.IsChallengeOpen;
			Final.IsCameraLocked = Source.IsCameraLocked;
			Final.IsPlaybackPaused = Source.IsPlaybackPaused;
			Final.IsRanked = Source.IsRanked;
			Final.ClockEnabled = Source.ClockEnabled;
			Final.IsCrowdCheering = Source.IsCrowdCheering;
			Final.IsDebugLogging = Source.IsDebugLogging;
			Final.HideIndicator = Source.HideIndicator;
			Final.IsHintShown = Source.IsHintShown;
			Final.ColonVisible = Source.ColonVisible;
			Final.IsSoundOn = Source.IsSoundOn;
			Final.IsTrialMode = Source.IsTrialMode;
			Final.IsDemoMode = Source.IsDemoMode;
			Final.IsFirstFrame = Source.IsFirstFrame;
			Final.CourtFlags = Source.CourtFlags;
			Final.ElapsedSeconds = Source.ElapsedSeconds;
			Final.ZoomLevel = Source.ZoomLevel;
			Final.AttritionAmount = Source.AttritionAmount;
			Final.Map = Source.Map;
			Final.SpeedIndex = Source.SpeedIndex;
			Final.ExpectedSlot = Source.ExpectedSlot;
			Final.PlayerIndex = Source.PlayerIndex;
			Final.SavedCamera = Source.SavedCamera;
			Final.CameraRig = Source.CameraRig;
			Final.TextureFolder = Source.TextureFolder;
			Final.AudioBank = Source.AudioBank;
			Final.ClockText = Source.ClockText;
			Final.ClockTextNoColon = Source.ClockTextNoColon;
			Final.ModeName = Source.ModeName;
			Final.LoadedCourtName = Source.LoadedCourtName;
			Final.PlayerNames = Source.PlayerNames;
			Final.PlayerInitials = Source.PlayerInitials;
			Final.CourtSettings = Source.CourtSettings;
			Final.CameraSection = Source.CameraSection;
			Final.ScreenLabel = Source.ScreenLabel;
			Final.MainMenu = Source.MainMenu;
			Final.PauseMenu = Source.PauseMenu;
			Final.OptionsMenu = Source.OptionsMenu;
			Final.Menu = Source.Menu;
			Final.SetCountEntry = Source.SetCountEntry;
			Final.ConfigEntry = Source.ConfigEntry;
			Final.CourtTexture = Source.CourtTexture;
			Final.Handicap = Source.Handicap;
			Final.FadeFrames = Source.FadeFrames;
			Final.Flags = Source.Flags;
			Final.ActionMode = Source.ActionMode;
			Final.CurrentPlayer = Source.CurrentPlayer;
			Final.GamesPlayed = Source.GamesPlayed;
			Final.DoubleFaults = Source.DoubleFaults;
			Final.Aces = Source.Aces;
			Final.Rank = Source.Rank;
			Final.BounceFrame = Source.BounceFrame;
			Final.ActiveSideCount = Source.ActiveSideCount;
			Final.FlagsPerPlayer = Source.FlagsPerPlayer;
			// Array.Copy sizes each copy by Final's array. Source must be at least as long or
			// ArgumentException is thrown, and extra Source elements are dropped. Example:
			// Final.PlayerScores of length 2 and Source.PlayerScores of length 4 copies elements 0
			// and 1 only.
			Array.Copy(Source.PlayerScores, Final.PlayerScores, Final.PlayerScores.Length);
			Final.ActivePlayer = Source.ActivePlayer;
			Final.ActiveIndex = Source.ActiveIndex;
			Final.LastHitPlayer = Source.LastHitPlayer;
			Final.LastBounceSide = Source.LastBounceSide;
			Final.NetCount = Source.NetCount;
			Final.PrevNextTurn = Source.PrevNextTurn;
			Final.FaultCount = Source.FaultCount;
			Array.Copy(Source.CounterBuffer, Final.CounterBuffer, Final.CounterBuffer.Length);
			// PointHistory and GameHistory are jagged. The outer loop runs over Final's rows and
			// each row copies Final's row length, so Source must be at least as large on both
			// levels, and a null row on either side throws.
			for (int h = 0; h < Final.PointHistory.Length; h++)
			{
				Array.Copy(Source.PointHistory[h], Final.PointHistory[h], Final.PointHistory[h].Length);
			}
			for (int g = 0; g < Final.GameHistory.Length; g++)
			{
				Array.Copy(Source.GameHistory[g], Final.GameHistory[g], Final.GameHistory[g].Length);
			}
			Array.Copy(Source.FaultCounts, Final.FaultCounts, Final.FaultCounts.Length);
			Array.Copy(Source.ReturnBlock, Final.ReturnBlock, Final.ReturnBlock.Length);
			Array.Copy(Source.SetTimes, Final.SetTimes, Final.SetTimes.Length);
			Array.Copy(Source.TimeBonus, Final.TimeBonus, Final.TimeBonus.Length);
			Final.SeedTick = Source.SeedTick;
			Final.HitCount = Source.HitCount;
			Final.VolleyCount = Source.VolleyCount;
			Final.DeuceCount = Source.DeuceCount;
			Final.HistoryDepth = Source.HistoryDepth;
			Final.LobCount = Source.LobCount;
			Final.ActiveIndex2 = Source.ActiveIndex2;
			Final.SliceCount = Source.SliceCount;
			Final.VolleyRunCount = Source.VolleyRunCount;
			Final.GoalCount = Source.GoalCount;
			Final.PrevRound = Source.PrevRound;
			// Unlike the jagged arrays above, the inner count here comes from the Source row
			// (num), so each Final row must be at least as long as its Source row. Example: a
			// Source row of 3 and a Final row of 5 copies elements 0 to 2 and leaves 3 and 4 as
			// they were. Each element is filled in place by CopyCourtBuffer.
			for (int j = 0; j < Final.PlayerSlots.Length; j++)
			{
				CCourt.CourtBehaviour[] array = Final.PlayerSlots[j];
				CCourt.CourtBehaviour[] array2 = Source.PlayerSlots[j];
				int k = 0;
				int num = array2.Length;
				while (k < num)
				{
					array[k].CopyCourtBuffer(array2[k]);
					k++;
				}
			}
			// Same pattern as PlayerSlots: the outer bound comes from Final and the inner bound
			// from the Source row.
			for (int l = 0; l < Final.CourtZones.Length; l++)
			{
				CCourt.CourtBehaviour[] array3 = Final.CourtZones[l];
				CCourt.CourtBehaviour[] array4 = Source.CourtZones[l];
				int m = 0;
				int num2 = array4.Length;
				while (m < num2)
				{
					array3[m].CopyCourtBuffer(array4[m]);
					m++;
				}
			}
			// LeftZones and BaseStats are flat, so each element's Values array is copied in place
			// with the bound taken from Final.
			for (int n = 0; n < Final.LeftZones.Length; n++)
			{
				Final.LeftZones[n].CopyCourtBuffer(Source.LeftZones[n]);
			}
			for (int num3 = 0; num3 < Final.BaseStats.Length; num3++)
			{
				Final.BaseStats[num3].CopyCourtBuffer(Source.BaseStats[num3]);
			}
			Final.BallHeight = Source.BallHeight;
			Final.BallDepth = Source.BallDepth;
			Final.BallSpeed = Source.BallSpeed;
			Final.SpeedFactor = Source.SpeedFactor;
			Final.WindZ = Source.WindZ;
			Final.Gravity = Source.Gravity;
			// The CourtZone fields are copied one by one. CourtZone19 is not among them; CopyCourt
			// copies it instead.
			Final.CourtZone01 = Source.CourtZone01;
			Final.CourtZone02 = Source.CourtZone02;
			Final.CourtZone03 = Source.CourtZone03;
			Final.CourtZone04 = Source.CourtZone04;
			Final.CounterBalance = Source.CounterBalance;
			Final.CourtZone06 = Source.CourtZone06;
			Final.CourtZone07 = Source.CourtZone07;
			Final.CourtZone09 = Source.CourtZone09;
			Final.AimBias = Source.AimBias;
			Final.CourtZone11 = Source.CourtZone11;
			Final.CourtZone12 = Source.CourtZone12;
			Final.CourtZone20 = Source.CourtZone20;
			Final.CourtZone13 = Source.CourtZone13;
			Final.CourtZone14 = Source.CourtZone14;
			Final.CourtZone15 = Source.CourtZone15;
			Final.CourtZone16 = Source.CourtZone16;
			Final.CourtZone17 = Source.CourtZone17;
			Final.CourtZone18 = Source.CourtZone18;
			Final.BallTrail = Source.BallTrail;
			Final.ShadowTrail = Source.ShadowTrail;
			Final.IsEvenFrame = Source.IsEvenFrame;
			Final.CanStrike = Source.CanStrike;
			Final.BallInPlay = Source.BallInPlay;
			Final.AutoSwing = Source.AutoSwing;
			Final.IsEnabled = Source.IsEnabled;
			Final.IsArmed = Source.IsArmed;
			Final.IsFlipped = Source.IsFlipped;
			Final.IsTextureOwned = Source.IsTextureOwned;
			Final.ActiveSeat = Source.ActiveSeat;
			Final.LeftPlayerId = Source.LeftPlayerId;
			Final.ExpectedSeat = Source.ExpectedSeat;
			Final.CameraPreset = Source.CameraPreset;
			Final.Result = Source.Result;
			Final.LastAction = Source.LastAction;
			Final.Flags2 = Source.Flags2;
			Final.Seed = Source.Seed;
			Final.MessageY = Source.MessageY;
			Final.ElapsedFrames = Source.ElapsedFrames;
			Final.RallyFrames = Source.RallyFrames;
			Final.BitmaskEnabled = Source.BitmaskEnabled;
			Final.AliveMask = Source.AliveMask;
			Final.FirstPairIndices = Source.FirstPairIndices;
			Final.PlayerAces = Source.PlayerAces;
			Final.Mode3 = Source.Mode3;
			Final.CurrentServeKind = Source.CurrentServeKind;
			// CopyStats writes into Final's existing Ball2 object, so Final.Ball2 must already
			// exist.
			Final.Ball2.CopyStats(Source.Ball2);
			// Each player gets only CopyEntityState here, and only when the Source player's Soul
			// is non-zero. A Source player with Soul 0 leaves the matching Final player wholly
			// untouched, including its Profile. CopyEntity in CopyCourt instead copies state for
			// every player and adds the extra steps for non-zero Soul. The bound is
			// Final.Players.Length.
			for (int num4 = 0; num4 < Final.Players.Length; num4++)
			{
				PlayerController player = Source.Players[num4];
				if (player.Profile.Soul != 0)
				{
					Final.Players[num4].CopyEntityState(player);
				}
			}
			// Actors are matched by index. CopyHandler also copies each actor's Pending block into
			// Final's own PendingPlay.
			for (int num5 = 0; num5 < Final.Actors.Length; num5++)
			{
				Final.Actors[num5].CopyHandler(Source.Actors[num5]);
			}
			// Effects goes through CopyKey, so only its Value is copied.
			Final.Effects.CopyKey(Source.Effects);
			Final.ViewScale = Source.ViewScale;
			Final.DirectionSign = Source.DirectionSign;
			Final.ClampLeft = Source.ClampLeft;
			Final.ClampRight = Source.ClampRight;
			Final.WideBorderWidth = Source.WideBorderWidth;
			Final.CourtRoot = Source.CourtRoot;
			Final.LeftMarker = Source.LeftMarker;
			Final.Banner = Source.Banner;
			Final.CourtMarker = Source.CourtMarker;
			Final.BallObject = Source.BallObject;
			// AimController is copied member by member into Final's own ObjectSet through CopyAim.
			Final.AimController.CopyAim(Source.AimController);
			// Uses the same Source-driven inner bound as PlayerSlots. Each LinkedPair gets First,
			// Last and Count copied in place.
			for (int num6 = 0; num6 < Final.ShotBuffers.Length; num6++)
			{
				LinkedPair[] array5 = Final.ShotBuffers[num6];
				LinkedPair[] array6 = Source.ShotBuffers[num6];
				int num7 = 0;
				int num8 = array6.Length;
				while (num7 < num8)
				{
					array5[num7].CopyPoint(array6[num7]);
					num7++;
				}
			}
			Final.CourtParts = Source.CourtParts;
			Final.BackdropIndex = Source.BackdropIndex;
			Final.IsBackdropReady = Source.IsBackdropReady;
			Final.CourtRenderer = Source.CourtRenderer;
			Final.CurrentCourtIndex = Source.CurrentCourtIndex;
			// Cleared only after every step above has finished. This line is not reached if any of
			// them throws.
			isCopying = false;
		}
	}

	/// <summary>
	/// Copies Angle, Height, Dist, Focal and Projection from Source into Final.
	/// </summary>
	internal static void CopyCameraState(this CCourt.CameraRig2 Final, CCourt.CameraRig2 Source)
	{
		Final.Angle = Source.Angle;
		Final.Height = Source.Height;
		Final.Dist = Source.Dist;
		Final.Focal = Source.Focal;
		Final.Projection = Source.Projection;
		Final.Projection.CopyKey(Source.Projection);
	}

	/// <summary>
	/// Copies Source.Values into Final's existing Values array, sized by Final. Both arrays must be
	/// non-null and Source.Values at least as long.
	/// </summary>
	internal static void CopyCourtBuffer(this CCourt.CourtBehaviour Final, CCourt.CourtBehaviour Source)
	{
		Array.Copy(Source.Values, Final.Values, Final.Values.Length);
	}

	/// <summary>
	/// Copies the ball's simulation state into Final. Most members are assigned. HeightLimitA and
	/// HeightLimitB go through CopyKey, TrailSamples and PathSteps are copied element by element
	/// into Final's own entries, and the bounce arrays are filled in place, all sized by Final.
	/// </summary>
	internal static void CopyStats(this BallPhysics Final, BallPhysics Source)
	{
		Final.State = Source.State;
		Final.Orientation = Source.Orientation;
		Final.AngularVelocityValue = Source.AngularVelocityValue;
		Final.BallRenderer = Source.BallRenderer;
		Final.DrawScale = Source.DrawScale;
		Final.BlendTimer = Source.BlendTimer;
		Final.ShotStart = Source.ShotStart;
		Final.ShotSpeed = Source.ShotSpeed;
		Final.PrevState = Source.PrevState;
		Final.ShotTarget = Source.ShotTarget;
		Final.CurrentSpin = Source.CurrentSpin;
		Final.RollStart = Source.RollStart;
		Final.RollSpeed = Source.RollSpeed;
		Final.LaunchState = Source.LaunchState;
		Final.LaunchAngle = Source.LaunchAngle;
		Final.StepClock = Source.StepClock;
		Final.BounceTime = Source.BounceTime;
		Final.HeightLimitA.CopyKey(Source.HeightLimitA);
		Final.HeightLimitB.CopyKey(Source.HeightLimitB);
		Final.BounceCount = Source.BounceCount;
		Final.SpinPhase = Source.SpinPhase;
		Final.ShotMode = Source.ShotMode;
		Final.IsRollingStart = Source.IsRollingStart;
		Final.IsHiddenFlag = Source.IsHiddenFlag;
		Final.PendingReset = Source.PendingReset;
		Final.HasBounced = Source.HasBounced;
		Final.BallState = Source.BallState;
		// The bound comes from Final.TrailSamples, so Source needs at least as many samples. Each
		// Final sample must already exist, since CopyStatEntry writes into it.
		for (int i = 0; i < Final.TrailSamples.Length; i++)
		{
			Final.TrailSamples[i].CopyStatEntry(Source.TrailSamples[i]);
		}
		Final.MotionBlurEntry = Source.MotionBlurEntry;
		Final.ShadowEntry = Source.ShadowEntry;
		// Same rule for PathSteps: Final's entries must exist and Source must be at least as long.
		for (int j = 0; j < Final.PathSteps.Length; j++)
		{
			Final.PathSteps[j].CopySpeedEntry(Source.PathSteps[j]);
		}
		Array.Copy(Source.BounceStates, Final.BounceStates, Final.BounceStates.Length);
		Final.TimeStep = Source.TimeStep;
		Final.MinSpeed = Source.MinSpeed;
		Final.Drift = Source.Drift;
		Final.Friction = Source.Friction;
		Final.RollingDrag = Source.RollingDrag;
		Final.DeltaEnergy = Source.DeltaEnergy;
		Final.FrictionCoefficient = Source.FrictionCoefficient;
		Final.ShotMaxSpeed = Source.ShotMaxSpeed;
		Final.Planner = Source.Planner;
		Final.GrassMode = Source.GrassMode;
		Final.HitGround = Source.HitGround;
		Final.StepCount = Source.StepCount;
		Final.BounceIndex = Source.BounceIndex;
		Final.BufferStart = Source.BufferStart;
		Final.StepOffsetCounter = Source.StepOffsetCounter;
		// BounceStepIndex and BounceSteps are filled in place, each sized by Final's array.
		Array.Copy(Source.BounceStepIndex, Final.BounceStepIndex, Final.BounceStepIndex.Length);
		Array.Copy(Source.BounceSteps, Final.BounceSteps, Final.BounceSteps.Length);
		Final.Court = Source.Court;
		Final.SmoothPosition = Source.SmoothPosition;
		Final.TargetPosition = Source.TargetPosition;
		Final.TargetAngularVelocity = Source.TargetAngularVelocity;
		Final.SmoothOrientation = Source.SmoothOrientation;
		Final.TargetOrientation = Source.TargetOrientation;
		Final.BaseOrientation = Source.BaseOrientation;
		Final.UseCurve = Source.UseCurve;
		Final.CloseCall = Source.CloseCall;
		Final.UseSmoothing = Source.UseSmoothing;
		Final.ShowShadow = Source.ShowShadow;
		Final.Shadow = Source.Shadow;
		Final.BallColor = Source.BallColor;
		Final.MotionBlurRoot = Source.MotionBlurRoot;
		Final.Instance = Source.Instance;
		Final.Transform = Source.Transform;
		Final.Material = Source.Material;
		Final.IsFirstFrame = Source.IsFirstFrame;
	}

	internal static void CopyStatEntry(this BallPhysics.TrailSample Final, BallPhysics.TrailSample Source)
	{
		Final.Rotation = Source.Rotation;
		Final.AngularVelocity = Source.AngularVelocity;
		Final.Pos = Source.Pos;
	}

	internal static void CopySpeedEntry(this BallPhysics.PathStep Final, BallPhysics.PathStep Source)
	{
		Final.Pos = Source.Pos;
		Final.Speed = Source.Speed;
		Final.Spin = Source.Spin;
	}

	/// <summary>
	/// Copies the bulk of a player's state from Source into Final, with no Soul check; the callers
	/// decide that. Members such as SkinLayer, Animator and the bone references are assigned rather
	/// than duplicated. Profile, the attribute arrays, the tuning sets, Schedules and LinkedPairs
	/// are copied into Final's existing objects. Because Profile is copied here, Final.Profile.Soul
	/// equals Source's once this returns.
	/// </summary>
	internal static void CopyEntityState(this PlayerController Final, PlayerController Source)
	{
		Final.Anchor2 = Source.Anchor2;
		Final.SkinLayer = Source.SkinLayer;
		Final.OverrideController = Source.OverrideController;
		Final.RootOffset = Source.RootOffset;
		Final.CourtOffset = Source.CourtOffset;
		Final.HandOffset = Source.HandOffset;
		// CopyAppearance also copies Soul, which CopyEntity tests right after this method returns.
		Final.Profile.CopyAppearance(Source.Profile);
		// With explicit zero offsets this matches the shorter Array.Copy form used elsewhere:
		// Final's length sets the count, and Source must be at least that long.
		Array.Copy(Source.Attributes, 0, Final.Attributes, 0, Final.Attributes.Length);
		Array.Copy(Source.BaseAttributes, 0, Final.BaseAttributes, 0, Final.BaseAttributes.Length);
		Array.Copy(Source.BonusAttributes, 0, Final.BonusAttributes, 0, Final.BonusAttributes.Length);
		Array.Copy(Source.Modifiers, 0, Final.Modifiers, 0, Final.Modifiers.Length);
		Final.Boost = Source.Boost;
		Final.DefenseStat = Source.DefenseStat;
		Final.LevelFactor = Source.LevelFactor;
		Final.BaseHeight = Source.BaseHeight;
		Final.Stamina = Source.Stamina;
		Final.StaminaMax = Source.StaminaMax;
		Final.Power = Source.Power;
		Final.Speed = Source.Speed;
		Final.Precision = Source.Precision;
		Final.Agility = Source.Agility;
		Final.BlendSource = Source.BlendSource;
		Final.BlendWeight = Source.BlendWeight;
		Final.BlendTarget = Source.BlendTarget;
		Final.BlendValue = Source.BlendValue;
		Final.ActionState = Source.ActionState;
		Final.NextStage = Source.NextStage;
		Final.Bank = Source.Bank;
		Final.ReloadRequested = Source.ReloadRequested;
		Final.WasAirborne = Source.WasAirborne;
		Final.PathLatched = Source.PathLatched;
		Final.Animations = Source.Animations;
		Final.Animator = Source.Animator;
		Final.MenuModel = Source.MenuModel;
		Final.Actor.CopyHandler(Source.Actor);
		Final.AuxSettings.CopyHandler(Source.AuxSettings);
		Final.ModelSection = Source.ModelSection;
		Final.SettingsSection = Source.SettingsSection;
		Final.AnimState = Source.AnimState;
		Final.PrimaryAction = Source.PrimaryAction;
		Final.SecondaryAction = Source.SecondaryAction;
		Final.AnimContext = Source.AnimContext;
		Final.PalmBone = Source.PalmBone;
		Final.HandBone = Source.HandBone;
		Final.FingerBone = Source.FingerBone;
		Final.HandDirection = Source.HandDirection;
		Final.HandPosition = Source.HandPosition;
		Final.AnchorTarget = Source.AnchorTarget;
		Final.ForearmBone = Source.ForearmBone;
		Final.PartnerChest = Source.PartnerChest;
		Final.ElbowBone = Source.ElbowBone;
		Final.WristBone = Source.WristBone;
		Final.UpperArmBone = Source.UpperArmBone;
		Final.GripBone = Source.GripBone;
		Final.ClavicleBone = Source.ClavicleBone;
		Final.ShoulderBone = Source.ShoulderBone;
		Final.ImpactBone = Source.ImpactBone;
		Final.TipBone = Source.TipBone;
		Final.SpineBone = Source.SpineBone;
		Final.ChestBone = Source.ChestBone;
		Final.TipRootBone = Source.TipRootBone;
		Final.NeckBone = Source.NeckBone;
		Final.HeadBone = Source.HeadBone;
		Final.HeadRootBone = Source.HeadRootBone;
		Final.AnchorNode = Source.AnchorNode;
		Final.MidNode = Source.MidNode;
		Final.CrouchAction = Source.CrouchAction;
		Final.CrouchAltAction = Source.CrouchAltAction;
		Final.PitchAxis = Source.PitchAxis;
		Final.RollAxis = Source.RollAxis;
		Final.YawAxis = Source.YawAxis;
		Final.HandAxisIndex = Source.HandAxisIndex;
		Final.HandUp = Source.HandUp;
		Final.Rotation = Source.Rotation;
		Final.FrontPoses = Source.FrontPoses;
		Final.BackPoses = Source.BackPoses;
		Final.ReturnPoses = Source.ReturnPoses;
		Final.MarkerPose = Source.MarkerPose;
		Final.HandThrowStart = Source.HandThrowStart;
		Final.HandThrowEnd = Source.HandThrowEnd;
		Final.AnchorPose = Source.AnchorPose;
		Final.HandBounceStart = Source.HandBounceStart;
		Final.HandBounceEnd = Source.HandBounceEnd;
		Final.ServiceStart = Source.ServiceStart;
		Final.ServiceEnd = Source.ServiceEnd;
		Final.Anchor = Source.Anchor;
		Final.Reference = Source.Reference;
		Final.CursorPose = Source.CursorPose;
		Final.TargetPose = Source.TargetPose;
		Final.CurrentState = Source.CurrentState;
		Final.OutputState = Source.OutputState;
		Final.ActionCost = Source.ActionCost;
		Final.LastInputCode = Source.LastInputCode;
		Final.HitWindowStart = Source.HitWindowStart;
		Final.HitOffset = Source.HitOffset;
		Array.Copy(Source.Counters, Final.Counters, Final.Counters.Length);
		Array.Copy(Source.Offsets, Final.Offsets, Final.Offsets.Length);
		Array.Copy(Source.SavedOffsets, Final.SavedOffsets, Final.SavedOffsets.Length);
		Final.BlendSpeed = Source.BlendSpeed;
		Final.BlendStart = Source.BlendStart;
		Final.BlendEnd = Source.BlendEnd;
		Final.PreviousTarget = Source.PreviousTarget;
		Final.slopeAngle = Source.slopeAngle;
		Final.BaseAngleA = Source.BaseAngleA;
		Final.BaseAngleB = Source.BaseAngleB;
		Final.BaseAngleC = Source.BaseAngleC;
		Final.CarryPower = Source.CarryPower;
		Final.Cooldown = Source.Cooldown;
		Final.TurnSpeed = Source.TurnSpeed;
		Final.TurnAccel = Source.TurnAccel;
		Final.TurnDamping = Source.TurnDamping;
		Final.Weight = Source.Weight;
		Final.BaseSpeed2 = Source.BaseSpeed2;
		Final.ComputedSpeed = Source.ComputedSpeed;
		Final.ComputedOffset = Source.ComputedOffset;
		Final.LastImpact = Source.LastImpact;
		Final.LastImpactTime = Source.LastImpactTime;
		Final.ShotLift = Source.ShotLift;
		Final.ShotDrift = Source.ShotDrift;
		Final.Cooldown2 = Source.Cooldown2;
		Final.StrideLength = Source.StrideLength;
		Final.StrideTime = Source.StrideTime;
		Final.AtFinish = Source.AtFinish;
		Final.IsStopping = Source.IsStopping;
		Final.IsTurning = Source.IsTurning;
		Final.IsReturning = Source.IsReturning;
		Final.NeedsReset = Source.NeedsReset;
		Final.IsFatigued = Source.IsFatigued;
		Final.IsDiving = Source.IsDiving;
		Final.playState = Source.playState;
		Final.Mode = Source.Mode;
		Final.CurrentFacing = Source.CurrentFacing;
		Final.AnimTimer = Source.AnimTimer;
		Final.BackRange = Source.BackRange;
		Final.CurrentStep = Source.CurrentStep;
		Final.BlockCount = Source.BlockCount;
		Final.RetryCount = Source.RetryCount;
		Final.IdleTime = Source.IdleTime;
		Final.IdleCount = Source.IdleCount;
		Final.CourtSlot = Source.CourtSlot;
		Final.ShotsLeft = Source.ShotsLeft;
		Final.LastShotTime = Source.LastShotTime;
		Final.IsSliding = Source.IsSliding;
		Final.Phase = Source.Phase;
		Final.PhaseTime = Source.PhaseTime;
		Final.PhaseCount = Source.PhaseCount;
		Final.PhaseTarget = Source.PhaseTarget;
		Final.Marker = Source.Marker;
		Final.ShadowObject = Source.ShadowObject;
		Final.DustEffect = Source.DustEffect;
		Final.LeftFootShadow = Source.LeftFootShadow;
		Final.RightFootShadow = Source.RightFootShadow;
		Final.ControlFlags = Source.ControlFlags;
		Final.SegIndex = Source.SegIndex;
		Final.Momentum = Source.Momentum;
		Final.reachDistance = Source.reachDistance;
		Final.BaseX = Source.BaseX;
		Final.Friction = Source.Friction;
		Final.BasePosition = Source.BasePosition;
		Final.Bonus = Source.Bonus;
		Final.Bias = Source.Bias;
		Final.aimOffset = Source.aimOffset;
		Final.Floor = Source.Floor;
		Final.Ceiling = Source.Ceiling;
		Final.SwingTime = Source.SwingTime;
		Final.ForwardSweetSpot = Source.ForwardSweetSpot;
		Final.BackSweetSpot = Source.BackSweetSpot;
		Final.canJump = Source.canJump;
		Final.Cost = Source.Cost;
		Final.Drag = Source.Drag;
		Final.Charge = Source.Charge;
		Final.ChargeRate = Source.ChargeRate;
		Final.ChargeMax = Source.ChargeMax;
		Final.ChargeMin = Source.ChargeMin;
		Final.LockOffset = Source.LockOffset;
		Final.LockTime = Source.LockTime;
		Final.LockAngle = Source.LockAngle;
		Final.LockDistance = Source.LockDistance;
		Final.ReferenceTime = Source.ReferenceTime;
		Final.Tick = Source.Tick;
		Final.Aim = Source.Aim;
		Final.AimX = Source.AimX;
		Final.AimY = Source.AimY;
		Final.AimDepth = Source.AimDepth;
		Final.Timer = Source.Timer;
		// AimHistory is filled in place, sized by Final.AimHistory.
		Array.Copy(Source.AimHistory, Final.AimHistory, Final.AimHistory.Length);
		Final.Status = Source.Status;
		Final.SpeedEntry = Source.SpeedEntry;
		Final.PowerEntry = Source.PowerEntry;
		Final.ReachEntry = Source.ReachEntry;
		Final.Config = Source.Config;
		Final.StyleEntry = Source.StyleEntry;
		Final.ComboState = Source.ComboState;
		Final.ComboDone = Source.ComboDone;
		Final.ComboStep = Source.ComboStep;
		Final.EffectTime = Source.EffectTime;
		Final.Coach = Source.Coach;
		Final.AimIk = Source.AimIk;
		Final.RotationLimits = Source.RotationLimits;
		Final.AimAxis = Source.AimAxis;
		Final.StateMask = Source.StateMask;
		Final.StateCount = Source.StateCount;
		Final.StateIndex = Source.StateIndex;
		Final.OutfitSlots = Source.OutfitSlots;
		Final.OutfitColors = Source.OutfitColors;
		Final.OutfitEntries = Source.OutfitEntries;
		Final.HeightEntry = Source.HeightEntry;
		Final.RunSpeed = Source.RunSpeed;
		Final.WalkSpeed = Source.WalkSpeed;
		Final.SideSpeed = Source.SideSpeed;
		Final.BackSpeed = Source.BackSpeed;
		Final.SprintSpeed = Source.SprintSpeed;
		Final.GroundLevel = Source.GroundLevel;
		Final.Ability = Source.Ability;
		Final.AbilityActive = Source.AbilityActive;
		Final.AbilityUsed = Source.AbilityUsed;
		// The TuningSets loop is bounded by Final's array. The three named tunings below are
		// copied separately, each into Final's own AiTuning object.
		for (int i = 0; i < Final.TuningSets.Length; i++)
		{
			Final.TuningSets[i].CopyEntityEvent(Source.TuningSets[i]);
		}
		Final.EasyTuning.CopyEntityEvent(Source.EasyTuning);
		Final.HardTuning.CopyEntityEvent(Source.HardTuning);
		Final.tuning.CopyEntityEvent(Source.tuning);
		Final.StepCount = Source.StepCount;
		// Physics and PrevContext go through CopyKey, which copies only Value.
		Final.Physics.CopyKey(Source.Physics);
		Final.PrevContext.CopyKey(Source.PrevContext);
		Final.ForwardBound = Source.ForwardBound;
		Final.BackwardBound = Source.BackwardBound;
		Final.Heading = Source.Heading;
		Final.PrevTargetAngle = Source.PrevTargetAngle;
		Final.PendingSteer = Source.PendingSteer;
		Final.Momentum2 = Source.Momentum2;
		Final.Scale2 = Source.Scale2;
		Final.PlayerOffset = Source.PlayerOffset;
		Final.Elevation = Source.Elevation;
		Final.BackWallX = Source.BackWallX;
		Final.ForehandOffset = Source.ForehandOffset;
		Final.HeadingLimit = Source.HeadingLimit;
		Final.ClimbMinY = Source.ClimbMinY;
		Final.ClimbMaxY = Source.ClimbMaxY;
		Final.BackMin = Source.BackMin;
		Final.BackMax = Source.BackMax;
		Final.NearLeft = Source.NearLeft;
		Final.NearRight = Source.NearRight;
		Final.FarLeft = Source.FarLeft;
		Final.FarRight = Source.FarRight;
		Final.lastDepth = Source.lastDepth;
		Final.Peak = Source.Peak;
		Final.PeakHold = Source.PeakHold;
		Final.CurrentYaw = Source.CurrentYaw;
		Final.CurrentRoll = Source.CurrentRoll;
		Final.YawBase = Source.YawBase;
		Final.RollBase = Source.RollBase;
		Final.BodyYaw = Source.BodyYaw;
		Final.CurrentShot = Source.CurrentShot;
		Final.ActionIndex = Source.ActionIndex;
		Final.Action = Source.Action;
		Final.CurrentAttack = Source.CurrentAttack;
		Final.ActionTime = Source.ActionTime;
		Final.Delay = Source.Delay;
		Final.IsAirborne = Source.IsAirborne;
		Final.Fast = Source.Fast;
		// Pivot is copied here, but CopyEntity overwrites it from Transform.localPosition for
		// players with non-zero Soul.
		Final.Pivot = Source.Pivot;
		// Each AnimSlot is filled in place through CopyFireData, with the bound taken from
		// Final.Schedules.
		for (int j = 0; j < Final.Schedules.Length; j++)
		{
			Final.Schedules[j].CopyFireData(Source.Schedules[j]);
		}
		// The inner count comes from each Source row, as in CopyCourtGuarded, so Final's inner
		// arrays must be at least as long as Source's.
		for (int k = 0; k < Final.LinkedPairs.Length; k++)
		{
			LinkedPair[] array = Final.LinkedPairs[k];
			LinkedPair[] array2 = Source.LinkedPairs[k];
			int l = 0;
			int num = array2.Length;
			while (l < num)
			{
				array[l].CopyPoint(array2[l]);
				l++;
			}
		}
		Final.configName = Source.configName;
		Final.Strikes = Source.Strikes;
		Final.StrikeCounts = Source.StrikeCounts;
		Final.PathSegments = Source.PathSegments;
		Final.AnimDirty = Source.AnimDirty;
		Final.LoadTime = Source.LoadTime;
		Final.LoadJob = Source.LoadJob;
		Final.IsLoaded = Source.IsLoaded;
		Final.ThrowAltAction = Source.ThrowAltAction;
		Final.MirrorAnimations = Source.MirrorAnimations;
		Final.playerDesc = Source.playerDesc;
		Final.Interface = Source.Interface;
		Final.HitWindow = Source.HitWindow;
		Final.WasOnLeft = Source.WasOnLeft;
		Final.GroundOffset = Source.GroundOffset;
		Final.ColorLayers = Source.ColorLayers;
		Final.bones = Source.bones;
		Final.Scale = Source.Scale;
		Final.firstSkinBoneIndex = Source.firstSkinBoneIndex;
		Final.isLocked = Source.isLocked;
		Final.StartPosition = Source.StartPosition;
		Final.TargetPosition = Source.TargetPosition;
		Final.StartScale = Source.StartScale;
		Final.TargetScale = Source.TargetScale;
		Final.StartRotation = Source.StartRotation;
		Final.TargetRotation = Source.TargetRotation;
		Final.Instance = Source.Instance;
		Final.Transform = Source.Transform;
		Final.Material = Source.Material;
	}

	/// <summary>
	/// Copies profile statistics into Final's existing arrays and scalars. Stats is jagged and each
	/// row is sized by Final's row. Soul is copied here, and that value decides whether CopyEntity
	/// and CopyCourtGuarded do their per-player work.
	/// </summary>
	internal static void CopyAppearance(this CoachState.PlayerState.PlayerStats Final, CoachState.PlayerState.PlayerStats Source)
	{
		for (int i = 0; i < Final.Stats.Length; i++)
		{
			Array.Copy(Source.Stats[i], Final.Stats[i], Final.Stats[i].Length);
		}
		Array.Copy(Source.Dist, Final.Dist, Final.Dist.Length);
		Array.Copy(Source.Ace, Final.Ace, Final.Ace.Length);
		Final.BallDiffScale = Source.BallDiffScale;
		Final.PrecisionScale = Source.PrecisionScale;
		Final.SessionCount = Source.SessionCount;
		Final.Tiredness = Source.Tiredness;
		Final.Soul = Source.Soul;
		Final.Level = Source.Level;
		Final.SubLevel = Source.SubLevel;
		Final.Female = Source.Female;
		Final.AutoPos = Source.AutoPos;
	}

	/// <summary>
	/// Copies sixteen tuning values from one AiTuning into another by assignment.
	/// </summary>
	internal static void CopyEntityEvent(this PlayerController.AiTuning Final, PlayerController.AiTuning Source)
	{
		Final.Grip = Source.Grip;
		Final.Stride = Source.Stride;
		Final.Drag = Source.Drag;
		Final.Bias = Source.Bias;
		Final.Pressure = Source.Pressure;
		Final.Curve = Source.Curve;
		Final.Ceiling = Source.Ceiling;
		Final.Limit = Source.Limit;
		Final.Factor = Source.Factor;
		Final.Slip = Source.Slip;
		Final.Wear = Source.Wear;
		Final.Time = Source.Time;
		Final.Dist = Source.Dist;
		Final.Acceleration = Source.Acceleration;
		Final.Momentum = Source.Momentum;
		Final.Resistance = Source.Resistance;
	}

	internal static void CopyFireData(this PlayerController.AnimSlot Final, PlayerController.AnimSlot Source)
	{
		Final.Start = Source.Start;
		Final.Current = Source.Current;
		Final.Fire = Source.Fire;
		Final.Target = Source.Target;
		Final.Previous = Source.Previous;
		Final.Default = Source.Default;
	}

	/// <summary>
	/// Copies Bounce and Result, and through CopyKey the Value of Log.
	/// </summary>
	internal static void CopyResult(this SessionRecord Final, SessionRecord Source)
	{
		Final.Bounce = Source.Bounce;
		Final.Result = Source.Result;
		Final.Log.CopyKey(Source.Log);
	}

	internal static void CopySnapshot(this PlayerController.BodyPartRenderer Final, PlayerController.BodyPartRenderer Source)
	{
		Final.Normal = Source.Normal;
		Final.IsGrounded = Source.IsGrounded;
		Final.Height = Source.Height;
	}

	/// <summary>
	/// Copies an AnimState's current, last and queued kinds and its timing values, and through
	/// CopyBlock its Pending play into Final's own PendingPlay.
	/// </summary>
	internal static void CopyHandler(this AnimState Final, AnimState Source)
	{
		Final.CurrentKind = Source.CurrentKind;
		Final.LastKind = Source.LastKind;
		Final.QueuedKind = Source.QueuedKind;
		Final.QueuedBlend = Source.QueuedBlend;
		Final.Clock = Source.Clock;
		Final.AnchorTime = Source.AnchorTime;
		Final.ChangeTime = Source.ChangeTime;
		Final.Pending.CopyBlock(Source.Pending);
	}

	internal static void CopyRange(this Rect2 Final, Rect2 Source)
	{
		Final.X = Source.X;
		Final.Y = Source.Y;
		Final.Width = Source.Width;
		Final.Height = Source.Height;
	}

	internal static void CopyBlock(this PendingPlay Final, PendingPlay Source)
	{
		Final.PendingKind = Source.PendingKind;
		Final.Delay = Source.Delay;
		Final.Length = Source.Length;
		Final.UseCrossFade = Source.UseCrossFade;
		Final.StartTime = Source.StartTime;
	}

	/// <summary>
	/// Copies only Value. Every CopyKey call in this class lands here, for Projection, the height
	/// limits, Log, Physics, PrevContext and Effects.
	/// </summary>
	internal static void CopyKey(this Sign2 Final, Sign2 Source)
	{
		Final.Value = Source.Value;
	}

	/// <summary>
	/// Copies the aim set's members from Source by assignment.
	/// </summary>
	internal static void CopyAim(this ObjectSet Final, ObjectSet Source)
	{
		Final.Body = Source.Body;
		Final.Center = Source.Center;
		Final.Arrow = Source.Arrow;
		Final.Material = Source.Material;
		Final.Position = Source.Position;
		Final.Aiming = Source.Aiming;
		Final.Index = Source.Index;
		Final.StrikeY = Source.StrikeY;
		Final.Radius = Source.Radius;
	}

	/// <summary>
	/// Copies First, Last and Count of one LinkedPair. Used for both the court's ShotBuffers and
	/// each player's LinkedPairs.
	/// </summary>
	internal static void CopyPoint(this LinkedPair Final, LinkedPair Source)
	{
		Final.First = Source.First;
		Final.Last = Source.Last;
		Final.Count = Source.Count;
	}
}
