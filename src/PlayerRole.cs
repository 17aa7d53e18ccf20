// Who controls a court player (CoachState profile Soul, stored as a byte; the "Soul" ini key is
// clamped to 1..2): 0 is an empty seat.
internal enum PlayerRole : byte
{
	None = 0,
	fdm = None,
	eth = None,
	po = None,
	Human = 1,
	fdp = Human,
	Computer = 2,
	fdq = Computer,
	Cpu = Computer,
}
