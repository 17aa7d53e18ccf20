// Court.ActionMode: where the point stands, from the wait before the serve to the live rally. The
// code compares it by order ((int)ActionMode > 4 means the serve has bounced, and so on).
internal enum ActionKind
{
	bks = 0,			// waiting for the serve (intro countdown)
	Serve = bks,
	Intro = bks,
	Rally = bks,
	bkp = 1,			// bouncing the ball
	Swing = bkp,
	Toss = 2,
	bkq = Toss,
	Tossed = 3,			// the ball has left the hand
	bkw = Tossed,
	avk = Tossed,
	Struck = 4,
	bkx = Struck,
	bkl = Struck,
	Hit = Struck,
	Replay = Struck,
	avg = Struck,
	bkt = 5,			// the serve has bounced
	bku = 6,			// fault deadline running
	bkv = 7,			// ball in play
	Demo = 8,
}
