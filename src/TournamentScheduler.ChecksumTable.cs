internal partial class TournamentScheduler
{
	/// <summary>
	/// The expected layout of a tour base for the save check: one checksum per year from
	/// FirstYear, and the tournament and player bank counts.
	/// </summary>
	internal partial class ChecksumTable
	{
		internal ulong[] Checksums;

		internal int NbTournament;

		internal int NbPlayerBnk;

		internal int FirstYear;
	}
}
