// State of the ball's last shot (BallPhysics.ShotMode). Below 2 the ball is live; from 3 the point
// is over (out, or not reached).
internal enum GameMode2
{
	Normal = 0,
	po = Normal,
	Recover = 1,		// a shot after the bounce
	Launch = 2,			// a shot before any bounce
	bbf = Launch,
	Hazard = 3,			// out
	bbg = 4,			// missed
}
