using UnityEngine;

// Members of PlayerController that the match code uses but that no other part of the class
// declares.
internal partial class PlayerController : SkinMeshRig
{
	// AI tuning that CCourt applies to computer players; 1 leaves Boost and DefenseStat as they are.
	internal static Fixed AiBoostScale = Fixed.dda(1);

	internal static Fixed AiDefenseScale = Fixed.dda(1);

	// Score-simulation lowering factors, read from WT_ScoreSimu by CCourt (defaults 1 and 0.2).
	internal static Fixed StressLowering = Fixed.dda(1);

	internal static Fixed SurfaceLowering = FixedFactory.dey(20);

	// Default Boost and DefenseStat a human player returns to (CCourt treats 1 as unset).
	internal static Fixed DefaultBoost = Fixed.dda(1);

	internal static Fixed DefaultDefenseStat = Fixed.dda(1);

	// Base of the per-player step value efu, which is kept at 0.01 or more.
	internal static Fixed BaseLockTime = Fixed.dda(1);

	internal static Fixed DefaultServeTempo = Fixed.dda(1);

	// Scale of the speed malus CCourt gives the stronger side; 0 gives none.
	internal static Fixed SpeedFactor;

	// Form of the day: -1 unset, up to 1 scales skills down, above 1 adds to them.
	internal Fixed Form;

	internal Fixed XpBoostBase;

	internal Fixed StaminaMax;

	internal Fixed Endurance;

	internal Fixed FatigueMalus;

	internal Fixed StyleMalus;

	internal Fixed StyleScore;

	internal Fixed ReachSpeed;

	internal Fixed ReachFactor;

	internal Fixed HeightScale;

	internal Fixed PrevLockOffset;

	internal Fixed SavedBoost;

	internal Fixed SavedDefense;

	internal Fixed ServeTempo;

	internal Fixed Handicap;

	internal Fixed HandicapBase;

	internal Fixed HandicapScale;

	internal Fixed SwingStart;

	internal Fixed SwingEnd;

	internal Fixed DriftStart;

	internal Fixed DriftEnd;

	internal bool HitPending;

	internal bool HitDone;

	internal int TargetIndex;

	internal int HitCount;

	internal int PendingCount;

	internal bool IsExempt;

	internal bool IsRemote;

	internal bool NeedsShift;

	// Body scale from the model's proportions.
	internal Fixed dzv;

	// Coach efficiency: 1 gives no skill penalty.
	internal Fixed eaa;

	internal Fixed dzy;

	// Match time at which the racket blend was latched.
	internal Fixed LatchTime;

	internal bool eaj;

	// Whether the model was last built for the menu.
	internal bool BuiltForMenu;

	// White-outfit state of the last outfit build.
	internal bool BuiltWhiteOutfit;

	internal float MomentumScale;

	internal int GuessedFrames;

	// Height of the player in cm.
	internal Fixed Height
	{
		get
		{
			return this.Modifiers[33];
		}
	}

	internal System.Collections.IEnumerator MirrorRoutine(bool mirrored, bool resetOnEnd)
	{
		return new PlayerController.MirrorIterator(0)
		{
			Owner = this,
			Mirrored = mirrored,
			ResetOnEnd = resetOnEnd
		};
	}
}
