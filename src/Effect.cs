// Replay or skip mode of the match (CGameTe.CurrentReplayMode). Modes up to Cleared still count as
// live play (autosave, crowd animation); the menus start the skips by number.
internal enum Effect
{
	None,
	Cleared,
	bhb = Cleared,
	Playback,
	bsa,				// replay of the point just won
	InjuryBreak,
	SkipPoint,
	SkipGame,
	SkipSet,
	SkipMatch,
	Unchanged,
}
