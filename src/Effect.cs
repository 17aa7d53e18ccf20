// Replay or skip mode of the match (CGameTe.CurrentReplayMode). Modes up to Cleared still count as
// live play (autosave, crowd animation); the menus start the skips by number.
internal enum Effect
{
	None,
	bsa = None,			// live play: set when a replay starts (its FixedUpdate runs only then) and when a practice point ends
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
