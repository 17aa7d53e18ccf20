// Save file chunk ids (a short before each chunk). etl is the header, checked as 18688 when the
// saves are listed; the ids count up in declaration order. Load tracks the 23 ids from etn to euh
// and reads euh (the archived ranks) as its chunk 22 (AchievementBaseId); the two ids before euh
// name no chunk that is still written.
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
	euh = etn + 22,
}
