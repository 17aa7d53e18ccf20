// Career record slot written by SaveTournamentRecord (third index of CoachState SetStats).
internal enum MatchEventKind
{
	BestRanking = 0,
	BestWin = 1,
	FirstMinorTitle = 2,
	FirstTitle = 3,
}
