// State of a coaching contract goal (saved as a byte).
internal enum CareerResult : byte
{
	InProgress,
	Ongoing = InProgress,
	GoalReached,
	GoalMissed,
	Dismissed,
	fdh,
}
