// Stroke a player plays (PlayerController.Action and CurrentAttack), in the order of
// PlayerController.StateNames; it indexes the ten-entry stroke tables (CostTable,
// ActionRecoveryTable, BodySides, ShotInputs). oz is no stroke.
internal enum PhaseKind
{
	don = 0,				// ShortStrike
	Block = don,
	Start = don,
	be = 1,					// Normal
	Normal = be,
	Flat = be,
	BreakPoint = be,
	doo = 2,				// TopSpin
	Topspin = doo,
	Kick = doo,
	dop = 3,				// ShortAcceleration
	Volley = dop,
	SetPoint = dop,
	doq = 4,				// Acceleration
	Smash = doq,
	MatchPoint = doq,
	dor = 5,				// AttackLob
	Lob = dor,
	dos = 6,				// DropShot
	Drop = dos,
	dot = 7,				// Slice
	Slice = dot,
	dou = 8,				// DefenseLob
	Overhead = dou,
	dov = 9,				// SafeStrike
	Defensive = dov,
	oz = 11,				// None, after the "--Max--" entry
	None = oz,
	Unset = oz,
	Absent = oz,
}
