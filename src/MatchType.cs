// Display mode of the stadium (CStadium.Mode4, the "3dEngine" "Stadium3d" setting): 0 is the flat
// 2-D court with backdrops, brw the 3-D stadium. bry marks a stadium not loaded yet, ji asks
// CStadium.Load to keep the current mode.
internal enum MatchType
{
	ji = -1,
	Flat2d = 0,
	Basic = Flat2d,
	brw = 1,
	Exhibition = 2,
	bry = 3,
}
