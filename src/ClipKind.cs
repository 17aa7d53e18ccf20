// Animation bank slot of a stroke: the index into CPlayerBnk.AnimationNames and AnimationKeys
// (AnimServe, AnimFH, ...); ji (255) means the stroke has no bank slot of its own.
internal enum ClipKind : byte
{
	bkc = 0,			// AnimServe
	bjy = 1,			// AnimFH
	bjz = 2,			// AnimBH
	fzb = 3,			// AnimSliceBH
	fzc = 4,			// AnimSliceFH
	bmw = 5,			// AnimReturn
	bka = 6,			// AnimVolleyFH
	bkb = 7,			// AnimVolleyBH
	fzd = 8,			// AnimSmashFH
	ble = 9,			// AnimSmashBH
	bnc = 10,			// AnimIdle
	bne = 11,			// AnimThrowRacquet
	bnf = 12,
	bng = 13,
	bnh = 14,
	bni = 15,
	bnj = 16,
	bnk = 17,
	bnl = 18,
	bnm = 19,
	bnn = 20,			// AnimVictoryGreat
	ji = 255,
}
