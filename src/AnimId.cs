// Animation ids: the index into PlayerController.AnimNames (82 names). Player strokes 0-24, their
// "_Acc" copies at AnimOffset (25) to 49, player states 50-68, court actors from 69 (judges
// 69-79, crowd 80-81). Negative ids are no clip (-1) and the T-pose (-2).
internal enum AnimId
{
	bkz = -2,
	bfd = bkz,
	bhx = -1,
	None = bhx,
	Idle = bhx,
	Invalid = bhx,

	bjy = 0,			// Forehand
	Default = bjy,
	Forehand = bjy,
	Warmup = bjy,
	bla = 1,			// Forehand-2H
	WarmupAlt = bla,
	blb = 2,			// Forehand-Slice
	bjz = 3,			// Backhand-1H
	Backhand = bjz,
	bif = bjz,
	blc = 4,			// Backhand-2H
	bky = 5,			// Backhand-Slice
	bkd = 6,			// Smash
	ble = 7,			// SmashBH
	bkc = 8,			// Service
	Serve = bkc,
	bkm = bkc,
	bka = 9,			// VolleyFH
	bkb = 10,			// VolleyBH
	blf = 11,			// Slide-Forehand
	Slide = blf,
	blg = 12,
	blh = 13,
	bli = 14,			// Slide-Backhand-1H
	blj = 15,
	blk = 16,
	bll = 17,			// Stretch-Forehand
	Stretch = bll,
	blo = 20,			// Stretch-Backhand-1H
	Lunge = blo,
	blr = 23,			// Stretch-VolleyFH
	Dive = blr,

	bmt = 50,			// Waiting
	Toss = bmt,
	bmv = 51,			// ServiceWaiting
	BallBounce = bmv,
	ServeOnline = bmv,
	ServeReady = bmv,
	bmw = 52,			// ReturnWaiting
	ReceiveReady = bmw,
	bmx = 53,			// ReturnWaiting&FlipR
	bmy = 54,			// MoveLeft
	bmz = 55,			// MoveRight
	bna = 56,			// MoveForward
	bnb = 57,			// MoveBackward
	bnc = 58,			// Idle
	WalkToBench = bnc,
	Angry = 59,			// ThrowRacquet
	Gesture1 = Angry,
	Gesture2 = 60,		// HitRacket
	Shrug = 61,			// Stupid
	Clap = 62,			// Applause
	Fist = 63,			// RagingFist
	Cheer = 64,			// CheerFist
	Celebrate = Cheer,
	Jump = 65,			// CheerJump
	HeadDown = 66,		// Sorry
	Wave = 67,			// Victory
	Kneel = 68,			// VictoryGreat

	bkw = 69,			// JudgeDown, the first court actor clip
	bnp = 70,			// JudgeGoDown
	bnq = 71,			// JudgeGoUp
	bnr = 72,			// JudgeIn
	bns = 73,			// JudgeOutLeft
	bkx = 74,			// JudgeOutRight
	biu = 80,			// CrowdApplause
	biv = 81,			// CrowdIdle
	boa = biv,
}
