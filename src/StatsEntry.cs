// One named statistic handed to MatchState2.PostScore: its key, its value and its kind.
internal class StatsEntry
{
	internal string Key;
	internal int Value;
	internal StatMode Mode;
}
