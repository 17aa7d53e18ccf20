// Shift applied to a MatchState.MatchFlags bit (MatchState.Set/ClearFlagAt/HasFlagAt).
internal enum BitOffset
{
	First,
	Second,
}
