// Demo file state (GameSettings.m_DemoMode, shown to the menus as Intern.DemoMode): 1 records the
// match, 2 plays a demo back.
internal enum DemoMode
{
	None = 0,
	f = None,
	Recording = 1,
	RecordDemo = Recording,
	gpx = Recording,
	Playing = 2,
	Playback = Playing,
	kg = Playing,
	Running = Playing,
	Attract = Playing,
	gpy = Playing,
	brw = Playing,
	brx = Playing,
	dae = Playing,
	qo = Playing,
}
