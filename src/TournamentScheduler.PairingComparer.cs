using System.Collections;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Orders pairing slots of the tour left in DefaultDivision: more points first, then more
	/// bonus points, then fewer tournaments played, then the slot kept in Pos. Empty slots (-1)
	/// go last.
	/// </summary>
	internal class PairingComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			int first = (int)x;
			int second = (int)y;
			if (first == -1 || second == -1)
			{
				return (first == -1 ? 1 : 0) - (second == -1 ? 1 : 0);
			}
			TournamentScheduler.Pairing a = CGame.WorldTour.Pairings[(int)TournamentScheduler.DefaultDivision][first];
			TournamentScheduler.Pairing b = CGame.WorldTour.Pairings[(int)TournamentScheduler.DefaultDivision][second];
			if (a.TotalPoint != b.TotalPoint)
			{
				return b.TotalPoint - a.TotalPoint;
			}
			if (a.TotalBonus != b.TotalBonus)
			{
				return b.TotalBonus - a.TotalBonus;
			}
			if (a.Group4 != b.Group4)
			{
				return a.Group4 - b.Group4;
			}
			return a.Pos - b.Pos;
		}
	}
}
