using System.Collections;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Orders player numbers of a seed column by their ranking entry in the tour, kind and race
	/// that SortSeeds leaves in DefaultDivision, CachedDivisionCount and CachedRoundCount: more
	/// points first, then more bonus points, then fewer tournaments played, then the insertion row
	/// kept in Pos. Empty rows (-1) go last.
	/// </summary>
	internal class SeedComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			int first = (int)x;
			int second = (int)y;
			if (first == -1 || second == -1)
			{
				return (first == -1 ? 1 : 0) - (second == -1 ? 1 : 0);
			}
			TournamentScheduler.RankEntry a = CGame.WorldTour.GetPlayer(first).Compet[TournamentScheduler.CachedDivisionCount].Rank[(int)TournamentScheduler.DefaultDivision][TournamentScheduler.CachedRoundCount];
			TournamentScheduler.RankEntry b = CGame.WorldTour.GetPlayer(second).Compet[TournamentScheduler.CachedDivisionCount].Rank[(int)TournamentScheduler.DefaultDivision][TournamentScheduler.CachedRoundCount];
			if (a.TotalPoint != b.TotalPoint)
			{
				return b.TotalPoint - a.TotalPoint;
			}
			if (a.TotalBonus != b.TotalBonus)
			{
				return b.TotalBonus - a.TotalBonus;
			}
			if (a.Group3 != b.Group3)
			{
				return a.Group3 - b.Group3;
			}
			return a.Pos - b.Pos;
		}
	}
}
