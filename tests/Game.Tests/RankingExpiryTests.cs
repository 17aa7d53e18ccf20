using System.IO;
using Xunit;

// A result counts in the rankings for 52 weeks, run on the scheduler's own code in this process: its
// settings and the world tour are put back afterwards.
public class RankingExpiryTests
{
	[Fact]
	public void AResultCountsForFiftyTwoWeeksThenDropsOutOfTheRanking()
	{
		TestFolders.Use();
		IniFile saved = ConfigStore.Config;
		TournamentScheduler savedTour = CGame.WorldTour;
		try
		{
			ConfigStore.Config = new IniFile("Tennis.Ini", true, false);
			TournamentScheduler tour = CGame.WorldTour = new TournamentScheduler();
			tour.LoadCategories("Ini/TourCategory.ATP.Ini");
			tour.LoadTour(null, 0);
			// Two players of the tour, in the ranking tables' 200 rows.
			tour.CupMatches = ArrayFactory.CreateFcUnitArray(2);
			tour.Players = new CPlayerBnk[] { new CPlayerBnk(), new CPlayerBnk() };
			for (int table = 0; table < tour.RankTables.Length; table++)
			{
				tour.RankTables[table] = ArrayFactory.CreateCtTimerArray(200);
			}
			tour.BankOrder = new int[200];
			tour.ActiveIndices = new short[] { 1, 0 };
			tour.ActiveCount = 2;
			tour.PlayerCount3 = tour.PlayerCount4 = 200;
			tour.Calendar.Week = 20;
			for (int i = 0; i < 2; i++)
			{
				tour.ResetPlayer(i, true);
				tour.GetPlayer(i).Active = true;
				tour.GetPlayerBank(i).TourNum = (short)i;
			}
			// Player 0 won the first tournament 52 weeks ago (the oldest week kept) and reached a
			// quarter final 10 weeks ago; player 1 has one result, 5 weeks ago.
			SetResult(tour.GetPlayerBank(0).Gear[0][51], 0, 250);
			SetResult(tour.GetPlayerBank(0).Gear[0][10], 2, 90);
			SetResult(tour.GetPlayerBank(1).Gear[0][5], 1, 150);
			TournamentScheduler.RankEntry first = tour.GetPlayer(0).Compet[0].Rank[0][0];
			TournamentScheduler.RankEntry second = tour.GetPlayer(1).Compet[0].Rank[0][0];
			tour.RunSeason(TournamentScheduler.RankPhase.Shown);
			Assert.Equal(340, first.TotalPoint);
			Assert.Equal(2, first.Group3);
			Assert.True(first.Pos < second.Pos);
			// The week's end moves each player's history on a week: the oldest result drops out,
			// with its points and its tournament, and the order of the two changes.
			tour.ApplyMatchResult(0, false, 2);
			tour.ApplyMatchResult(1, false, 2);
			tour.RunSeason(TournamentScheduler.RankPhase.Shown);
			Assert.Equal(90, first.TotalPoint);
			Assert.Equal(1, first.Group3);
			Assert.Equal(150, second.TotalPoint);
			Assert.True(second.Pos < first.Pos);
		}
		finally
		{
			CGame.WorldTour = savedTour;
			ConfigStore.Config = saved;
		}
	}

	// A result in the first tournament of the calendar, reached round and points.
	private static void SetResult(MatchState week, int lostRound, int points)
	{
		week.Seed = 0;
		week.LostRound = (sbyte)lostRound;
		week.Points[0][0] = week.Points[0][1] = (short)points;
	}
}
