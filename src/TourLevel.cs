// Tour of a player, a category or a ranking (stored as an sbyte; also the first index of the rank
// tables): -1 any, 0 pro, 1 junior.
internal enum TourLevel : sbyte
{
	Any = -1,
	None = Any,
	Main = 0,
	fni = Main,
	Senior = Main,
	Primary = Main,
	Seeded = Main,
	Junior = 1,
	fnj = Junior,
	Secondary = Junior,
	// A human whose zone still carries the junior category after the bank has left it.
	Retired = Junior,
}
