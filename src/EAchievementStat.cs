// Achievement statistics kept by AchievementTracker. Stat_AustraliaFinals holds one bit per major
// won (bits 0-3).
internal enum EAchievementStat
{
	Aces,
	ace = Aces,
	first_misfortune,
	SmashAfterRumble,
	WonSetWithBreak,
	MatchVsGolden,
	DistanceKm,
	RankedGames,
	OnlineGames,
	OnlineDoubles,
	MatchesWon,
	EReputationSum,
	Stat_AustraliaFinals,
}
