// Stop conditions of a replay skip (CCourt.CourtFlags): the menu sets bits 0-6 from the arguments
// 4-10 of the replay command. The code also calls this type CourtFlagKind.
[System.Flags]
internal enum ReplayStopFlags
{
	bsg = 0,
	Default = bsg,
	bsh = 1,
	bsi = 2,
	bsj = 4,
	bsk = 8,
	bsl = 16,
	bsm = 32,
	bsn = 64,
}
