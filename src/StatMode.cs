// Kind of a StatsEntry value sent with MatchState2.PostScore.
internal enum StatMode
{
	d = 0,
}
