// Camera mode of the match (setting CameraModeEntry); the code compares modes by order.
internal enum CourtPhase
{
	bte = 0,
	Tv = bte,
	btf = 1,
	Side = btf,
	btg = 2,
	bth = 3,
	btj = 5,
	Free = btj,
	btk = 6,
	FirstPerson = btk,
	btl = 7,
}
