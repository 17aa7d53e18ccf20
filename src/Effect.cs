// Replay or skip mode of the match (CGameTe.CurrentReplayMode). Modes up to Cleared still count as
// live play (autosave, crowd animation); the menus start the skips by number.
internal enum Effect
{
	None,
	// Live play: a replay starts in it (its fixed steps run only then), a practice point ends in it.
	bsa = None,
	Cleared,
	bhb = Cleared,
	Playback,
	InjuryBreak = 4,
	SkipPoint,
	SkipGame,
	SkipSet,
	SkipMatch,
	Unchanged,
}
