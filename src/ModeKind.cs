// Pending trial notice of the world tour (TournamentScheduler Alert.Mode, saved as an int); 0 is
// none, and outside the trial the mode is always 0.
internal enum ModeKind
{
	fpo = 0,
	None = fpo,
	fpp = 1,
	fpq = 2,
	TrialLimit = fpq,
	fpr = 3,
}
