// Recovery phase applied to the players when a rally starts (CCourt.CurrentServeKind, saved as an
// int); it indexes the four columns of PlayerController.CurveTable, and dpg (None) applies nothing.
internal enum ServeKind
{
	dpc = 0,				// after a point
	FirstServe = dpc,
	dpd = 1,				// after a change of ends or a set
	SecondServe = dpd,
	FirstGame = dpd,
	dpe = 2,				// a long break, with a stamina floor
	Rally = dpe,
	First = dpe,
	Single = dpe,
	Match = dpe,
	dpf = 3,				// a small per-shot recovery, the only kind that may leave stamina negative
	Recovery = dpf,
	dpg = 4,
	None = dpg,
}
