// Match cheat and run flags (CCourt.Ball) and the flag just toggled (CCourt.Result, written to
// demos). bpe-bpi are the cheat codes mtall, mtrun, mtwin, mtbozo and mtkil.
[System.Flags]
internal enum CourtFlags
{
	None = 0,
	po = None,
	oz = None,
	bpe = 1,
	WinAllPoints = bpe,
	bpf = 2,
	HighSpeed = bpf,
	bpg = 4,
	CheatSet = bpg,
	bph = 8,
	Bozo = bph,
	bpi = 16,
	Killed = bpi,
	FastRun = 32,
	Live = 64,
	// Kept from one match to the next.
	PersistentMask = WinAllPoints | HighSpeed | Bozo,
}
