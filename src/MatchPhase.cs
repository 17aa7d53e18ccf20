// Phase of the match on a court (CCourt.Phase, saved as an sbyte). CCourt's update drives
// bjq (serve), bjr (rally), bjw (point over), bju (match over) and bjx (a pause that returns to
// LastPhase); 0 is free play with nothing driven, and bjv is no match at all.
internal enum MatchPhase : sbyte
{
	bjk = 0,
	Waiting = bjk,
	Ready = bjk,
	Training = bjk,
	Setup = bjk,
	Starting = bjk,
	bjq = 1,
	Serve = bjq,
	InPlay = bjq,
	bjr = 2,
	Rally = bjr,
	Warmup = bjr,
	Playing = bjr,
	j = bjr,
	bjw = 3,
	SetOver = bjw,
	bjx = 4,
	ChangingEnds = bjx,
	Changeover = bjx,
	bju = 5,
	MatchOver = bju,
	// CGameTe's name for it: the skips end there, and the online match's lockstep stops there.
	PointEnd = bju,
	MatchAbandoned = 6,
	bjv = 7,
	Off = bjv,
	Ended = bjv,
}
