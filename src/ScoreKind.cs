// Board of the end-of-game ranking (ComputeScore): the coach board, four record boards that
// Combined sums with ScoreWeights (read from the sections 1 to 4), and the combined board.
internal enum ScoreKind
{
	Coach = 0,
	Titles = 1,
	RecordA = 2,
	TopTitles = 3,
	RecordB = 4,
	Combined = 5,
}
