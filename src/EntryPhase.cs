// Whether a player enters qualifying draws (CoachState.PlayerState.DoQualif, ini DoQualif default
// 1), and the draw a slot is allocated in.
internal enum EntryPhase : byte
{
	Never,
	Ask,
	ewf = Ask,
	Qualifying,
	MainDraw,
}
