// Save file chunk ids (a short before each chunk). etl is the header, checked as 18688 when the
// saves are listed; the ids count up in declaration order. The writer writes every kind once
// (eub once a year, euc and eug once a player of the team); Load tracks the 21 from etn.
internal enum EChunk : ushort
{
	etl = 18688,
	etm,
	etn,
	eto,
	etp,
	etq,
	etr,
	ets,
	ett,
	etu,
	etv,
	etw,
	etx,
	ety,
	etz,
	eua,
	eub,
	euc,
	eud,
	eue,
	euf,
	eug,
	euh,
}
