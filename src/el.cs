// el.ebl is the code's other name for TournamentScheduler.EntryType.Direct (no world tour running).
internal static class el
{
	internal const TournamentScheduler.EntryType ebl = TournamentScheduler.EntryType.Direct;
}
