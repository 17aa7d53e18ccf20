using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static CareerSeasonTests;

// The career's player's own match (on the court or simulated), its draws, its rankings and the
// menus the tour opens on the way, through the career's menus in the player of its own process.
public class CareerMatchTests
{
	// Plans the Futures of the 4th week from the calendar, then lets the tour run to its draw (the
	// entry's, the trip's and the training's messages left as they are) and on to the match.
	private const string PlanAndPlay = "wait 5\nclick Career\nclick Tournaments and draws\nclick Week\nclick Week\nclick Week\nclick Week\nclick Plan the week's Futures\nclick Back\nclick Tour and saves\nclick Play on to the next match\nclick OK\nclick OK\nclick OK\nclick Your draw is made\nclick OK\nclick Play on to the next match\n";

	private static string Repeat(string action, int times)
	{
		return string.Concat(Enumerable.Repeat(action, times));
	}

	[Fact]
	public void AMatchPlayedOnCourtGoesBackToTheDraw()
	{
		// One set of one game a side (then a tie-break), against the computer at the career's match
		// level ([WT_Sav]DiffMatch); the tour's day, after the draw, takes a while. Each text asked for
		// is found.
		string ini = File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Tennis.Ini")) + "\n[WorldTour]\nGamesPerSet = 1\nTieInLastSet = 1\n";
		string screen = ProgramRun.Run(PlanAndPlay + Repeat("click Your match\n", 20) + "click Play the match on court\nclick Go on court\nwait 20000\n" + Repeat("click Match over\n", 30) + "click Back to the main menu\nclick Career\nclick Tour and saves\nclick Play on to the next match\nclick OK\nquit\n", out string user, ini, true);
		Assert.DoesNotContain("Exception", screen);
		Assert.DoesNotContain("no text for", ProgramRun.Errors);
		int end = screen.IndexOf("\nMatch over\n");
		Assert.True(end > 0, "the match did not end");
		string after = screen.Substring(end);
		// The next day reads the court's result: won, the next round; lost, the trip home.
		if (MatchTests.ValueOf(screen, end, "Sets won by player 1") == "1")
		{
			Assert.Contains("You won your match: on to the next round", after);
			Assert.Equal(MatchTests.ValueOf(screen, screen.IndexOf("\nYour draw is made\n"), "The draw's tournament"), MatchTests.ValueOf(screen, end, "Tournament"));
			Assert.Matches("^[0-9]+$", MatchTests.ValueOf(screen, end, "Round"));
		}
		else
		{
			Assert.Contains("\nYour trip\n", after);
		}
	}

	[Fact]
	public void TheSimulatedMatchShowsItsScoreGameByGameUntilItIsLeft()
	{
		// Shown game by game (half a second a game), left after a few games: the rest is played
		// out at once and the tour goes on.
		string screen = ProgramRun.Run(PlanAndPlay + "click Simulate the match\nclick Start the match\nwait 150\nclick Back\nclick OK\nquit\n", out string user);
		Assert.DoesNotContain("Exception", screen);
		List<int> games = new List<int>();
		foreach (string shown in screen.Split("--- screen").Where(text => text.Contains("\nMatch\n")))
		{
			int sum = 0;
			for (int set = 1; set <= 5; set++)
			{
				sum += Math.Max(0, int.Parse(Values(shown, "Set " + set + ": player 1's games")[0])) + Math.Max(0, int.Parse(Values(shown, "Set " + set + ": player 2's games")[0]));
			}
			if (games.Count == 0 || games.Last() != sum)
			{
				games.Add(sum);
			}
		}
		// From no game, one game more each time.
		Assert.True(games.Count >= 3, string.Join(" ", games));
		Assert.Equal(Enumerable.Range(0, games.Count), games);
		string after = screen.Substring(screen.LastIndexOf("\nMatch\n"));
		Assert.True(after.Contains("\nYour trip\n") || after.Contains("\nThe draw goes on\n"));
	}

	[Fact]
	public void ATypedScoreIsTheScoreOfTheMatchShown()
	{
		// Typed before it starts, the score (two sets 6-0 for the career's player) is the shown
		// match's: its players stay, its first set stays 6-0 and its second goes on from 6-0.
		string screen = ProgramRun.Run(PlanAndPlay + "click Simulate the match\nclick Your match's score (click it, type, Return)\ntype 6 0 6 0\nclick Start the match\nwait 150\nclick Back\nquit\n", out string user, null, true);
		string typed = screen.Substring(screen.IndexOf("\n[Your match's score (click it, type, Return)]\n_\n"));
		Assert.Single(Values(screen, "Player 2").Distinct());
		Assert.Equal(new[] { "0", "6" }, CareerMenuTests.Steps(screen, "Set 1: player 1's games"));
		Assert.Equal(new[] { "0" }, CareerMenuTests.Steps(screen, "Set 1: player 2's games"));
		Assert.Contains("6", Values(typed, "Set 2: player 1's games"));
		Assert.All(Values(typed, "Set 2: player 1's games"), games => Assert.True(games == "-1" || int.Parse(games) >= 6));
	}

	[Fact]
	public void TheDrawsShowTheWeekPlannedAndTheCareersDraw()
	{
		// Week 4's second tournament planned from the calendar; the tour runs to its draw (the other
		// qualifying draws open to the player looked at first, none yet); the draw found again from
		// the draws, row by row.
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Tournaments and draws\nclick Other qualifying draw open to you (from 0)\n" + Repeat("click Week\n", 4) + "click Tournament of the week (from 0)\nclick Plan it or withdraw (singles or doubles as chosen above)\nclick Back\nclick Tour and saves\nclick Play on to the next match\nclick OK\nclick OK\nclick OK\nclick Your draw is made\nclick OK\nclick Back\nclick Tournaments and draws\nclick Find your draw\n" + Repeat("click Row of the page (0 to 15)\n", 16) + "click Round of the page (from 0)\nclick Row of the page (0 to 15)\nclick Row of the page (0 to 15)\nclick Show the cell's match or not\nclick Show none of the draw's matches\nquit\n", out string user, null, true);
		Assert.DoesNotContain("Exception", screen);
		// The weeks before's qualifying draws, archived as the weeks pass, had their qualifiers.
		Assert.DoesNotContain("LoadArchivedDraw", ProgramRun.Errors);
		Assert.Equal("-1", Values(screen, "Its tournament's number (-1: none)").Last());
		Assert.Equal("Paris Futures", Values(screen, "The week's tournament").Last());
		Assert.Equal(new string[] { "0", "1" }, Values(screen, "Singles planned (1: yes)").Distinct().TakeLast(2));
		// The draw made (Your draw is made) and found: the Futures, the player in one of its cells.
		Assert.Equal("Paris Futures", Values(screen.Substring(screen.IndexOf("\nYour draw is made\n")), "The draw's tournament")[0]);
		string found = screen.Substring(screen.IndexOf("[Find your draw]", screen.IndexOf("\nYour draw is made\n")));
		Assert.Equal("Paris Futures", Values(found, "The draw's tournament")[0]);
		Assert.Contains(Values(screen, "Player")[0], Values(found, "Cell's player"));
		// The second round's match of rows 0 to 3, awaiting its result, is shown as it is played once
		// picked, then none of the draw's.
		Assert.Equal("-1", Values(found, "Cell (0: a player, -1: awaiting a result, -2: a bye, -6: empty)").Last());
		Assert.Equal(new[] { "0", "1", "0" }, CareerMenuTests.Steps(found, "The cell's match is shown (1: yes)").TakeLast(3));
	}

	[Fact]
	public void TheRankingsShowTheCareersPlayer()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Players\nclick Back\nclick Rankings\nclick Your ranking\nclick Your season's end: the rank of your form\nclick Export the ranking to a CSV file\nquit\n", out string user, null, true);
		Assert.DoesNotContain("Exception", screen);
		// The line of the ranking's export with the player's name has the rank shown.
		string name = Values(screen, "Ranked player").Last();
		Assert.Equal(name, Values(screen, "Season's player").Last());
		string line = File.ReadAllLines(Path.Combine(user, "TE4_ProRankingSinglesEntry_2016-52.csv")).Single(text => text.Contains("; " + name + "; "));
		Assert.StartsWith(Values(screen, "[Your ranking]").Last() + "; ", line);
		Assert.Equal(int.Parse(Values(screen, "[Your ranking]").Last()) - 1, int.Parse(Values(screen, "Singles position (from 0)").Last()));
		// Players shows the season's rank the rankings show.
		Assert.Equal(Values(screen, "[Your ranking]").Last(), Values(screen, "Rank").Last());
	}

	[Fact]
	public void ADamagedSaveIsNotLoaded()
	{
		string save = "wait 5\nclick Career\nclick Tour and saves\nclick Save slot (-1: the current one)\nclick Save slot (-1: the current one)\n";
		ProgramRun.Run(save + "click Save in the slot\nquit\n", out string user, null, true);
		string saved = Directory.GetFiles(user, "Tour02.sav", SearchOption.AllDirectories).Single();
		File.WriteAllBytes(saved, File.ReadAllBytes(saved).Take(100000).ToArray());
		string screen = ProgramRun.Run(save + "click Load the slot's save\nclick OK\nquit\n", out user, null, true, null, user);
		Assert.Contains("The saved career is damaged: it could not be loaded", screen);
		// Left, it gives way to the main menu.
		Assert.Contains("[Career]", screen.Substring(screen.LastIndexOf("damaged")));
	}
}
