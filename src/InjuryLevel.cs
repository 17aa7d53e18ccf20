// Gravity of a world-tour player's injury (CoachState.PlayerState.InjuryGravity, saved as a
// byte); 0 means not injured. A new injury is 2 + the third of its week range it falls in, and
// stages from 4 are folded back to Minor or Major.
internal enum InjuryLevel : byte
{
	None = 0,
	faa = None,
	Lingering = 1,
	Minor = 2,
	Major = 3,
	Severe = Major,
	Exhausted = 5,
}
