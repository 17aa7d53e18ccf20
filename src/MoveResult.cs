// Outcome of PlayerController's slide and collision checks; values of 2 and up are collisions.
internal enum MoveResult
{
	esv = 0,
	esw = 1,
	esy = 3,
	esz = 4,
}
