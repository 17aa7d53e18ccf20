using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The career (the world tour), run as its players run it: through the career's menus, in the player
// of its own process (a trial: the career the program makes when there is no save, men's or
// women's at random).
public class CareerTests
{
	// Plans the Futures of the 4th week from the calendar, then lets the tour run to it (its messages
	// on the way, the entry's, the trip's, the training's and the draw's, left as they are).
	private const string PlanAndPlay = "click Tournaments and draws\nclick Week\nclick Week\nclick Week\nclick Week\nclick Plan the week's Futures\nclick Back\nclick Tour and saves\nclick Play on to the next match\nclick OK\nclick OK\nclick OK\nclick OK\nclick Play on to the next match\n";

	// The player's match, simulated at once; the tour stops after it (and after its messages: the
	// trip home's, the draw's, at times the other qualifying draws' before them, the day's end).
	private const string SimulateMatch = "click Simulate the match\nclick Play the match out at once\nclick Back\nclick OK\nclick OK\nclick OK\nclick OK\nwait 30\n";

	// Rank, name and points of each line of a ranking export.
	private static Dictionary<string, string> ReadRanking(string path)
	{
		Dictionary<string, string> ranking = new Dictionary<string, string>();
		foreach (string line in File.ReadAllLines(path))
		{
			string[] parts = line.Split(';');
			if (parts.Length == 6 && parts[0].Trim() != "Rank")
			{
				ranking[parts[1].Trim()] = parts[3].Trim() + ";" + parts[5].Trim();
			}
		}
		return ranking;
	}

	[Fact]
	public void NewCareerReachesItsFirstWeek()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Tour and saves\nclick Set up a new career\nclick Start the new career\nclick Back\n" + PlanAndPlay + "wait 10\nquit\n", out string user);
		Assert.Contains("==> Starting new game", screen);
		Assert.Contains("Loaded 'Ini/Tour.", screen);
		// The weeks before the planned one go by, and the player's first match is offered.
		Assert.Contains("DoRound: week 1, day 7", screen);
		Assert.Contains("[Simulate the match]", screen);
		Assert.True(screen.IndexOf("DoRound: week 1") < screen.IndexOf("[Simulate the match]"));
	}

	// A start rank asked for, with one best tournament counted for the ranking: the new career
	// starts (the points made for the rank go to week 4).
	[Fact]
	public void ANewCareerStartsAtItsRankWithOneBestTournamentCounted()
	{
		string ini = File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Tennis.Ini")) + "\n[WT_Intern]\nStartRank = 50\n\n[RankingATP]\nNbBestTrnS = 1\nNbBestTrnD = 1\n\n[RankingWTA]\nNbBestTrnS = 1\nNbBestTrnD = 1\n";
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Tour and saves\nclick Set up a new career\nclick Start the new career\nwait 5\nquit\n", out string user, ini, true);
		Assert.Contains("Rank = 50)", screen);
		Assert.DoesNotContain("Exception", screen);
	}

	[Fact]
	public void WeeksGoByWithTheOtherPlayersMatchesAndTheRankingsChange()
	{
		// (The calendar's week, the 4th, slid on to the 2nd.)
		string week2 = "click Tournaments and draws\n" + string.Concat(Enumerable.Repeat("click Week\n", 50)) + "click Back\n";
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Rankings\nclick Export the ranking to a CSV file\nclick Back\n" + PlanAndPlay + SimulateMatch + "click Back\n" + week2 + "click Rankings\nclick Export the ranking to a CSV file\nclick Past champions of the tournament picked in the calendar\nquit\n", out string user);
		Assert.Contains("DoRound: week 2, day 7", screen);
		// The 2nd week's first tournament played: its final, the past champions' only one.
		Assert.Equal("1", CareerSeasonTests.Values(screen, "[Past champions of the tournament picked in the calendar]").Last());
		Assert.Equal(CareerSeasonTests.Values(screen, "The week's tournament").Last(), CareerSeasonTests.Values(screen, "Their tournament").Last());
		Assert.Equal("2017", CareerSeasonTests.Values(screen, "1st year's final: year").Last());
		string winner = CareerSeasonTests.Values(screen, "1st year's final: winner").Last();
		string loser = CareerSeasonTests.Values(screen, "1st year's final: loser").Last();
		Assert.DoesNotContain("final", winner + loser);
		Assert.NotEqual(winner, loser);
		string[] exports = Directory.GetFiles(user, "TE4_ProRankingSinglesEntry_*.csv").OrderBy(name => name).ToArray();
		Assert.Equal(2, exports.Length);
		Assert.EndsWith("2016-52.csv", exports[0]);
		Dictionary<string, string> before = ReadRanking(exports[0]);
		Dictionary<string, string> after = ReadRanking(exports[1]);
		// The same players, most of whom played and moved: their points and tournaments changed.
		Assert.True(before.Count > 200);
		Assert.Equal(before.Keys.OrderBy(name => name), after.Keys.OrderBy(name => name));
		Assert.True(before.Count(entry => entry.Value != after[entry.Key]) > before.Count / 4);
	}

	// The chunks of a save by id (a short id, an int length, a version byte, the body).
	private static Dictionary<int, byte[]> ReadChunks(string path)
	{
		Dictionary<int, byte[]> chunks = new Dictionary<int, byte[]>();
		byte[] data = File.ReadAllBytes(path);
		for (int at = 0; at < data.Length;)
		{
			int id = BitConverter.ToUInt16(data, at);
			int length = BitConverter.ToInt32(data, at + 2);
			chunks[id] = data.Skip(at + 6).Take(length + 1).ToArray();
			at += 7 + length;
		}
		return chunks;
	}

	[Fact]
	public void SavedCareerLoadsBackToItsState()
	{
		// Saved in slot 1 after the player's match, loaded back, saved again in slot 2.
		string screen = ProgramRun.Run("wait 5\nclick Career\n" + PlanAndPlay + SimulateMatch + "click Save slot (-1: the current one)\nclick Save in the slot\nclick Load the slot's save\nwait 5\nclick Save slot (-1: the current one)\nclick Save in the slot\nquit\n", out string user);
		Assert.Contains("Loading Saved Game:", screen);
		string saved = Directory.GetFiles(user, "Tour01.sav", SearchOption.AllDirectories).Single();
		Dictionary<int, byte[]> before = ReadChunks(saved);
		Dictionary<int, byte[]> after = ReadChunks(saved.Replace("Tour01", "Tour02"));
		// The calendar, draws, archived results, players, team and the player's own bank come back
		// as saved; only the header (its time) and the random state the load draws from (18702)
		// may differ. Every chunk kind is there, the archived ranks (18710) the last.
		Assert.Equal(before.Keys.OrderBy(id => id), after.Keys.OrderBy(id => id));
		Assert.Equal(Enumerable.Range(18688, 23), before.Keys.OrderBy(id => id));
		foreach (int id in before.Keys.Where(id => id != 18688 && id != 18692 && id != 18702))
		{
			Assert.True(before[id].SequenceEqual(after[id]), "chunk " + id + " differs");
		}
		// The ranking records (18692), which the load works out again from the results, come back
		// too: every player's positions, points and tournaments played in every ranking.
		Assert.Equal(ReadRankings(before[18692]), ReadRankings(after[18692]));
	}

	// Position, row, points, bonus and tournaments played of each ranking of each player's record,
	// read by the game's own reader (the movement since the last ranking is left out: a load
	// starts it again).
	private static List<string> ReadRankings(byte[] chunk)
	{
		List<string> rankings = new List<string>();
		FileUtil file = new FileUtil(new MemoryStream(chunk, 1, chunk.Length - 1), "rankings");
		while (file.ejg() < chunk.Length - 1)
		{
			Competitor player = new Competitor();
			player.Load(file, chunk[0]);
			foreach (TournamentScheduler.Competition competition in player.Compet)
			{
				foreach (TournamentScheduler.RankEntry rank in competition.Rank.SelectMany(ranks => ranks))
				{
					rankings.Add(player.TourNum + ": " + rank.Pos + " " + rank.Order + " " + rank.TotalPoint + " " + rank.TotalBonus + " " + rank.Group3);
				}
			}
		}
		return rankings;
	}

	// The career's player is renamed by the name typed in the players' menu first.
	[Fact]
	public void RankingPlayerSheetAndYearlyStatsAreExportedToCsv()
	{
		ProgramRun.Run("wait 5\nclick Career\nclick Players\nclick Your name (click it, type, Return)\ntype Zed Typist\nclick Back\nclick Rankings\nclick Export the ranking to a CSV file\nclick Back\nclick Players\nclick Export your sheet to CSV\nclick Back\nclick Matches and statistics\nclick Export your yearly statistics to CSV\nquit\n", out string user);
		string ranking = File.ReadAllText(Path.Combine(user, "TE4_ProRankingSinglesEntry_2016-52.csv"));
		Assert.StartsWith("Rank; Name; Country; Points", ranking);
		Assert.Contains("\r\n1; ", ranking);
		Assert.Contains("; Zed Typist; ", ranking);
		Assert.DoesNotContain("; Player; ", ranking);
		// The player's sheet and yearly statistics, under the career player's name.
		string sheet = File.ReadAllText(Path.Combine(user, "TE4_Player # Zed Typist # 2016-52.csv"));
		Assert.StartsWith("Name; Zed Typist", sheet);
		Assert.Contains("SkillName01; ", sheet);
		string yearly = File.ReadAllText(Path.Combine(user, "TE4_YearlyStat # Zed Typist.csv"));
		Assert.StartsWith("Name; Zed Typist", yearly);
		Assert.DoesNotContain('\0', yearly);
		Assert.Contains("\r\n2017; ", yearly);
		// A sort the export takes beyond the menu's three (by age, set in the user's settings): its
		// own file, named by the sort.
		string ini = File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Tennis.Ini")) + "\n[WT_Menu]\nRankSort = 5\n";
		ProgramRun.Run("wait 5\nclick Career\nclick Rankings\nclick Export the ranking to a CSV file\nquit\n", out user, ini, true);
		Assert.StartsWith("Rank; Name; Country; Points", File.ReadAllText(Path.Combine(user, "TE4_ProRankingSinglesEntrybyAge_2016-52.csv")));
	}

	[Fact]
	public void TrainingRaisesASkillAndACoachJoinsTheTeam()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Players\nclick Forehand power\nclick Back\nclick Training\nclick Train the skill (10 hours)\nclick Back\nclick Players\nclick Forehand power\nclick Back\nclick Team and sponsors\nclick Trainers hired\nclick Hire or fire the trainer\nclick Trainers hired\nquit\n", out string user);
		// The values shown after the player's forehand power and the count of hired trainers.
		List<string> lines = screen.Split('\n').Select(line => line.TrimEnd('\r')).ToList();
		List<float> power = new List<float>();
		List<int> trainers = new List<int>();
		for (int i = 0; i + 1 < lines.Count; i++)
		{
			if (lines[i] == "[Forehand power]" && float.TryParse(lines[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
			{
				power.Add(value);
			}
			if (lines[i] == "[Trainers hired]" && int.TryParse(lines[i + 1], out int count))
			{
				trainers.Add(count);
			}
		}
		Assert.True(power.Count >= 2 && power.Last() > power.First() + 1f);
		Assert.True(trainers.Count >= 2 && trainers.Last() == trainers.First() + 1);
	}
}

// The rules the career rests on, run on the scheduler's own code in this process: its settings and
// the world tour are put back afterwards.
public class CareerRuleTests
{
	private static TournamentScheduler NewScheduler()
	{
		TestFolders.Use();
		if (ConfigStore.Config == null)
		{
			ConfigStore.Config = new IniFile("Tennis.Ini", true, false);
		}
		return new TournamentScheduler();
	}

	[Fact]
	public void CategoryPointsGiveTheDrawSizeAndTheFirstRoundValue()
	{
		IniFile saved = ConfigStore.Config;
		try
		{
			TournamentScheduler tour = NewScheduler();
			Directory.CreateDirectory(Path.Combine(TestFolders.User, "Ini"));
			File.WriteAllText(Path.Combine(TestFolders.User, "Ini/PointsTest.Ini"), "[Category1]\nEntryPoints = 250 150 90 45 20 10\nRacePoints = -1\nJuniorPoints = 60\nQualifEntryPts = 12 6 3 1 0 0 0 0 0\n");
			IniFile.CSection section = new IniFile("Ini/PointsTest.Ini", true, false).FindSection("Category1");
			short[] points = new short[8];
			// Winner first: six values make a draw of 2^5 = 32 and the last is the first round's.
			Assert.Equal(6, tour.ReadPoints(points, section, "EntryPoints", "test"));
			Assert.Equal(new short[] { 250, 150, 90, 45, 20, 10, 0, 10 }, points);
			// -1 takes the entry points again; a single value gets a first round worth nothing.
			short[] race = new short[8];
			Assert.Equal(6, tour.ReadPoints(race, section, "RacePoints", "test"));
			Assert.Equal(points, race);
			short[] junior = new short[8];
			Assert.Equal(2, tour.ReadPoints(junior, section, "JuniorPoints", "test"));
			Assert.Equal(new short[] { 60, 0, 0, 0, 0, 0, 0, 0 }, junior);
			// At most eight values are read.
			Assert.Equal(8, tour.ReadPoints(new short[8], section, "QualifEntryPts", "test"));
		}
		finally
		{
			ConfigStore.Config = saved;
		}
	}

	[Fact]
	public void SeedsAreOrderedByPointsThenBonusThenFewerTournaments()
	{
		IniFile saved = ConfigStore.Config;
		TournamentScheduler savedTour = CGame.WorldTour;
		try
		{
			TournamentScheduler tour = CGame.WorldTour = NewScheduler();
			tour.CupMatches = ArrayFactory.CreateFcUnitArray(5);
			for (int table = 0; table < tour.RankTables.Length; table++)
			{
				tour.RankTables[table] = ArrayFactory.CreateCtTimerArray(5);
			}
			tour.BankOrder = new int[5];
			tour.ActiveCount = 5;
			// Player: points, bonus, tournaments played, row.
			int[,] ranks = { { 100, 0, 10, 0 }, { 300, 0, 10, 1 }, { 100, 5, 10, 2 }, { 100, 0, 8, 3 }, { 100, 0, 10, 4 } };
			for (int i = 0; i < 5; i++)
			{
				TournamentScheduler.RankEntry rank = tour.GetPlayer(i).Compet[0].Rank[0][0];
				rank.TotalPoint = (ushort)ranks[i, 0];
				rank.TotalBonus = (ushort)ranks[i, 1];
				rank.Group3 = (byte)ranks[i, 2];
				rank.Pos = (short)ranks[i, 3];
				tour.SetSeedCell(TourLevel.Main, i, 0, 0, 4 - i);
			}
			tour.SortSeeds(TourLevel.Main, 0, 0);
			int[] order = new int[5];
			for (int i = 0; i < 5; i++)
			{
				order[i] = tour.RankTables[0][i].Counts[0][0][0];
			}
			// Most points, then the bonus, then fewer tournaments, then the earlier row.
			Assert.Equal(new int[] { 1, 2, 3, 0, 4 }, order);
		}
		finally
		{
			CGame.WorldTour = savedTour;
			ConfigStore.Config = saved;
		}
	}

	[Fact]
	public void SaveChunksAreReadByTheirVersion()
	{
		TournamentScheduler.Competition competition = new TournamentScheduler.Competition();
		competition.StartRound = 3;
		competition.Rank[0][1].TotalPoint = 725;
		competition.Reputation = 12.5f;
		competition.Flags = TournamentScheduler.Competition.CompetitionFlag.Active;
		FileUtil file = FileUtil.eif("competition", false, FileAccess.ReadWrite, 1024, 0);
		Competitor player = new Competitor();
		player.Compet[0] = competition;
		player.Rating = 17;
		player.TourNum = 250;
		// The player's record says its version; read back with it, every field comes back and the
		// whole record is read.
		int version = player.Save(file);
		long length = file.ejg();
		file.ejd(0L, SeekOrigin.Begin);
		Competitor loaded = new Competitor();
		loaded.Load(file, version);
		Assert.Equal(length, file.ejg());
		Assert.Equal(3, loaded.Compet[0].StartRound);
		Assert.Equal(725, loaded.Compet[0].Rank[0][1].TotalPoint);
		Assert.Equal(12.5f, loaded.Compet[0].Reputation);
		Assert.Equal(TournamentScheduler.Competition.CompetitionFlag.Active, loaded.Compet[0].Flags);
		Assert.Equal(17, loaded.Rating);
		Assert.Equal(250, loaded.TourNum);
		// A version 0 record has no competition flags: they keep their value and the record is
		// two bytes (one a competition) shorter.
		file.ejd(0L, SeekOrigin.Begin);
		Competitor old = new Competitor();
		old.Compet[0].Flags = TournamentScheduler.Competition.CompetitionFlag.Junior2;
		old.Load(file, 0);
		Assert.Equal(length - 2, file.ejg());
		Assert.Equal(TournamentScheduler.Competition.CompetitionFlag.Junior2, old.Compet[0].Flags);
		Assert.Equal(3, old.Compet[0].StartRound);
		file.Close();
	}
}
