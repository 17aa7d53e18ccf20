// Stroke that made a shot (CCourt.CounterBuffer[1], statistics rows): strokes 0-4, first serve 5,
// second serve 6.
internal enum HitSource
{
	fwb = 0,			// forehand
	bjz = 1,			// backhand
	bka = 2,			// forehand volley
	bkb = 3,			// backhand volley
	bkd = 4,			// smash
	fwc = 5,			// first serve
	Serve = fwc,
	fwd = 6,			// second serve
}
