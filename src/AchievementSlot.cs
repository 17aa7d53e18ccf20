// Ranking milestones of a world-tour player (levels 0-6 of TournamentScheduler.RankThresholds2).
internal enum AchievementSlot
{
	fpd, fpe, fpf, fpg, fph, fpi, fpj,
}
