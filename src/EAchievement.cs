// Achievements reported to AchievementTracker. eWorldTour is followed by one slot per difficulty
// (eWorldTour + 0..5).
internal enum EAchievement
{
	Modded,
	AceOnBreakPoint,
	ThreeAcesOnBreakPoint,
	BeatWorldNumberOne,
	TieBreakLoser,
	TieBreak0Point,
	TieBreakWinner,
	TieBreakWon = TieBreakWinner,
	WonCoverMatch,
	Score50plus,
	WonSetSixLove,
	SetWonSixLove = WonSetSixLove,
	LostSetSixLove,
	SetLostSixLove = LostSetSixLove,
	Won2Sets,
	Achievement_Congo,
	Achievement_France,
	eWorldTour,
	eWorldRa = eWorldTour + 6,
	eWorldMa,
	eWorldGtx,
	eWorldS7,
	eWorldDup,
	eWorldUe,
}
