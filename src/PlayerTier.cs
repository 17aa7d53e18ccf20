// How a CPU player's ranking target is set (Competitor.Discipline); 1 is the stepped tier.
internal enum PlayerTier
{
	Proportional = 0,
	Stepped = 1,
	RecordBased = 2,
}
