// Which column of a player's shot statistics is written (CoachState.PlayerState.PlayerStats): 0 is
// the current match, 1 the career totals, oz (None) writes no statistics.
internal enum SurfaceType
{
	Default = 0,
	faf = Default,
	fag = 1,
	oz = 2,
	None = oz,
}
