// Kind of a StatsEntry value sent with MatchState2.dsy.
internal enum StatMode
{
	d = 0,
}
