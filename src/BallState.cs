// Court crowd and end-change state (CCourt.Crowd).
internal enum BallState
{
	None,
	Waiting,
	ChangeEnds,
	bms,
}
