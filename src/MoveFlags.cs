// How PlayerController.UpdateMovement moves a player. be (0) is plain steered input; esi is
// compared as a whole value (automatic movement), the others are tested as bits.
[System.Flags]
internal enum MoveFlags
{
	None = 0,
	be = None,
	esf = 1,
	esg = 2,
	esh = 4,
	esi = 8,
	Simulate = esi,
	esj = 16,
	esk = 32,
}
