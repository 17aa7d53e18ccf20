// Kind of shot a trajectory is planned for (PlayerState.Hand, PlayerController.Simulate); dmj
// asks Simulate to keep the state's own kind.
internal enum DataMode
{
	dmc,
	Normal = dmc,
	Preview = dmc,
	dmd,				// forced shot
	dme,				// soft shots
	dmf,
	dmg,
	dmh,
	dmi,				// may touch the net
	Alternate = dmi,
	dmj,
}
