// Court actors (CCourt.Actors): judges 0-4 on the first side and 5-9, the same posts, on the other
// (slot + 5); crowd rows follow from 10.
internal enum ActorSlot
{
	bml = 0,
	boj = bml,			// side line judge
	bok = 1,			// centre line judge
	bol = 2,			// other side line judge
	bmn = bol,
	bom = 3,			// base line judge
	bon = 4,			// service line judge
	bor = bom + 5,
	bos = bon + 5,
}
