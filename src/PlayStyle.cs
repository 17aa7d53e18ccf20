// Playing style of a player (CPlayerBnk.Style, stored as a byte); it indexes the nine-entry style
// tables. fvr is the default ("Defender"); bi is the doubles style that players leaning to doubles
// and the doubles remaps use, one row past the nine.
internal enum PlayStyle : byte
{
	fvr = 0,
	fvs = 1,
	fvt = 2,
	Baseliner = fvt,
	Baseline = fvt,
	fvu = 3,
	Volleyer = fvu,
	NetRusher = fvu,
	Defensive = fvu,
	fvv = 4,
	ServeAndVolley = fvv,
	ServeVolley = fvv,
	Attacker = fvv,
	Aggressive = fvv,
	Allround = fvv,
	fvw = 5,
	fvx = 6,
	fvy = 7,
	fsg = 8,
	Counter = fsg,
	Counterpuncher = fsg,
	bi = 9,
	Neutral = bi,
	AllCourt = bi,
	Count = bi,
}
