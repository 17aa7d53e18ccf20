// Kind of shot a trajectory is planned for (PlayerState.Hand, PlayerController.Simulate); dmj
// asks Simulate to keep the state's own kind.
internal enum DataMode
{
	dmc,
	dmd,				// forced shot
	dme,				// soft shots
	dmf,
	dmg,				// the serve
	Normal = dmg,
	Preview = dmg,
	dmh,				// aimed at the tape (a let)
	Alternate = dmh,
	dmi,				// may touch the net
	dmj,
}
