// Career record counters, the last index of CoachState.PlayerState.RoundStats (24 slots). Wins per
// surface start at 7 and titles per surface at 12 (surfaces 0-4).
internal enum AchievementStat
{
	MatchWins = 0,
	TopTenWins = 1,
	MajorWins = 2,
	NationalWins = 3,
	Titles = 4,
	MajorTitles = 5,
	NationalTitles = 6,
	Finals = 17,
	WeeksAtNumberOne = 18,
	YearEndNumberOne = 19,
	fax = 20,
	WinStreak = 21,
	MatchStreak = 22,
	SetStreak = 23,
}
