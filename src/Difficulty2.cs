// Tie-break rule of the last set (setting TieInLastSet, default 1): none in the final set, one in
// every set, the final tie-break played as a super tie-break, or a super tie-break instead of the
// final set.
internal enum Difficulty2 : byte
{
	NoFinalTieBreak = 0,
	TieBreakEverySet = 1,
	Standard = TieBreakEverySet,
	Normal = TieBreakEverySet,
	FinalSuperTieBreak = 2,
	SuperTieBreak = FinalSuperTieBreak,
	Final = 3,
}
