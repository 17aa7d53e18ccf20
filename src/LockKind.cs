// The locks of ThreadLocks, one per part of the game that the tour thread may run beside.
internal enum LockKind
{
	Main,
	Tour,
	Save,
	FixedUpdate,
	BufferedMenu,
	Interface
}
