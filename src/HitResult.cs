// Sound and call ids of the match (CGameTe.PlaySound, CCourt.ResolveAction). Ids below Music are
// not sounds. The umpire calls are computed: serve impacts 9-11, score calls from 18
// (18 + server points * 4 + receiver points - 1), game won 35 + team, set won 37 + team, match
// won 39 + team, faults 41 + second serve. Crowd sounds (bet-bei, boq-bos) follow the crowd
// volume; ids from Grunt1 the grunt volume.
internal enum HitResult
{
	bhx = -1,
	None = bhx,
	Idle = 0,
	Connection = 1,		// a client connects (played through GameSettings.PlaySoundFx)
	Music = 3,
	CourtSound = 4,
	FileSound = 5,
	PlayerVoice = 6,
	ServeImpact = 7,
	bib = 8,			// ball bounce
	BallBounce = bib,
	ServeSoft = 9,
	ServeMedium = 10,
	ServeHard = 11,
	bcz = 12,			// net
	bic = 13,
	bik = 14,			// footstep
	bjo = 15,
	Call1 = 18,
	AdvantageServer = 33,
	AdvantageReceiver = 34,
	// The set won (37 + team): the stats board shown at a set's end ([Game]EndOfSetStat) waits for it.
	GameWonTeam1 = 37,
	GameWonTeam2 = 38,
	CallLast = 42,
	Umpire1 = 43,
	Umpire3 = 45,
	bja = 46,			// bja-bjh: pairs swapped by side
	bjb = 47,
	bjc = 48,
	bjd = 49,
	bje = 50,
	bjf = 51,
	bjg = 52,
	bjh = 53,
	bet = 54,
	ApplauseLight = bet,
	bih = 55,
	ApplauseMedium = bih,
	bii = 56,
	ApplauseStrong = bii,
	bij = 57,
	ApplauseHuge = bij,
	Disappointment = 58,
	bjm = 59,
	bjn = 60,
	bjl = 61,
	bei = bjl,
	boq = 62,
	Crowd1 = boq,
	bos = 64,
	Crowd3 = bos,
	Grunt1 = 20000,
}
