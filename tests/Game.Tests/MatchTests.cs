using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class MatchTests
{
	// The shipped settings with the match of a section (Play a match's, else an online host's room)
	// made short: one set of one game, with a tie-break at one game all.
	internal static string ShortMatch(string name = "TrainingClub")
	{
		string ini = File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Tennis.Ini"));
		Regex section = new Regex(@"(\[" + name + @"\][^\[]*?)GamesPerSet = 6\s*TieInLastSet = 0");
		Assert.Matches(section, ini);
		return section.Replace(ini, "${1}GamesPerSet = 1\nTieInLastSet = 1", 1);
	}

	// Play a match, the person tapping the first stroke key (LeftAlt: Strike1, the flat serve and
	// shot) every ten frames: a tap in the serve's wait tosses the ball, one as the ball comes
	// plays the stroke.
	internal static string KeyboardMatch(int taps)
	{
		StringBuilder actions = new StringBuilder("wait 5\nclick Play a match\n");
		for (int i = 0; i < taps; i++)
		{
			actions.Append("key LeftAlt\nwait 9\n");
		}
		return actions.ToString();
	}

	// The text drawn below a label, on the first screen at or after from that draws it.
	internal static string ValueOf(string screen, int from, string label)
	{
		Match value = new Regex("\n" + Regex.Escape(label) + "\n([^\n]*)\n").Match(screen, from);
		Assert.True(value.Success, "no " + label);
		return value.Groups[1].Value;
	}

	[Fact]
	public void AMatchPlayedWithTheKeyboardEndsWithItsResultBackAtTheMenus()
	{
		string screen = ProgramRun.Run(MatchTests.KeyboardMatch(2000) + "click Back to the main menu\nwait 10\n", out string user, MatchTests.ShortMatch(), true);
		Assert.DoesNotContain("Exception", screen);
		int end = screen.IndexOf("Match over");
		Assert.True(end > 0, "the match did not end");
		// One set is played: one player won it, with two games to none or to one and the
		// tie-break's points (team 1's games/team 2's).
		int[] sets = { int.Parse(MatchTests.ValueOf(screen, end, "Sets won by player 1")), int.Parse(MatchTests.ValueOf(screen, end, "Sets won by player 2")) };
		Assert.Equal(1, sets[0] + sets[1]);
		Match score = Regex.Match(MatchTests.ValueOf(screen, end, "Score"), @"^(\d)/(\d)(\((\d+)\))?$");
		Assert.True(score.Success, MatchTests.ValueOf(screen, end, "Score"));
		int winner = sets[0] == 1 ? 0 : 1;
		int[] games = { int.Parse(score.Groups[1].Value), int.Parse(score.Groups[2].Value) };
		Assert.Equal(2, games[winner]);
		Assert.Equal(games[1 - winner] == 1, score.Groups[3].Success);
		// Each game needs four points: the winner took at least eight (or six and a tie-break).
		int[] points = { int.Parse(MatchTests.ValueOf(screen, end, "Points won by player 1")), int.Parse(MatchTests.ValueOf(screen, end, "Points won by player 2")) };
		Assert.True(points[winner] >= 8 || (games[1 - winner] == 1 && points[winner] >= 11), string.Join("-", points));
		// Back to the main menu.
		Assert.Contains("[Play a match]", screen.Substring(screen.IndexOf("[Back to the main menu]", end)));
	}

	// Escape opens the menu "Match paused": no point is played under it; Resume goes on with the match.
	[Fact]
	public void EscapeHaltsTheMatchUntilResume()
	{
		string screen = ProgramRun.Run("wait 5\nclick Play a match\nwait 300\nkey Escape\nwait 900\nclick Resume\nwait 1500\n", out string user, null, true);
		Regex points = new Regex("\nPoints of player 1\n(\\d+)\nPoints of player 2\n(\\d+)\n");
		int Points(int at) => points.Matches(screen.Substring(0, at)).Select(board => int.Parse(board.Groups[1].Value) + int.Parse(board.Groups[2].Value)).Last();
		int paused = screen.IndexOf("\nMatch paused\n");
		int resumed = screen.LastIndexOf("\nMatch paused\n");
		Assert.True(paused > 0, "no menu");
		Assert.Equal(Points(paused), Points(resumed));
		Assert.True(Points(screen.Length) > Points(resumed), "the match did not go on");
	}

	// With the 3-D stadium chosen (a new profile has the 2-D backdrop), a match loads the stadium's
	// scene, seats its crowd and plays to its end, each text it asks for found; back at the menus, the coach center is their scene
	// again, where the equipment bought shows.
	[Fact]
	public void AMatchInThe3dStadiumPlaysToItsEnd()
	{
		string screen = ProgramRun.Run(MatchTests.KeyboardMatch(2000) + "click Back to the main menu\nclick Career\nclick Schedules and contracts\nclick Equipment (14 to 20)\nclick Buy the equipment (5000)\nwait 10\n", out string user, MatchTests.ShortMatch(), true, "[3dEngine]\nStadium3d = 1\n");
		Assert.DoesNotContain("Exception", screen);
		Assert.DoesNotContain("Init 2D Stadium", screen);
		Assert.Contains("Total Crowd Combine Time", screen);
		Assert.DoesNotContain("no text for", ProgramRun.Errors);
		Assert.True(screen.IndexOf("Match over") > 0, "the match did not end");
		Assert.Contains("[Play a match]", screen.Substring(screen.IndexOf("Match over")));
		Assert.Contains("Its object in the coach center\nEquipmentOn14\n", screen);
	}

	[Fact]
	public void PlayAMatchStartsTheMatchOnTheTrialCourt()
	{
		string screen = ProgramRun.Run("wait 5\nclick Play a match\nwait 90\n", out string user);
		// The match of the main menu is set up: its players, the trial's court, the stadium and the
		// replay buffer, and the menus give way to it.
		Assert.Contains("Loading Player #1 from TrainingClub_p", screen);
		Assert.Contains("Initializing Court 'Courts/Court07/'", screen);
		Assert.Contains("Replay Max Snapshots", screen);
		Assert.DoesNotContain("Exception", screen);
		string afterStart = screen.Substring(screen.IndexOf("Replay Max Snapshots"));
		Assert.DoesNotContain("[Play a match]", afterStart);
	}

	// The score as CCourt.AwardPoint keeps it: points (FaultCounts), games of the set
	// (PointHistory), tie-break points beyond 4 (ActiveSideCount), sets won (ReturnBlock).
	[Fact]
	public void PointsDeuceGamesTieBreakAndTheMatchEnd()
	{
		IniFile saved = ConfigStore.Config;
		TournamentScheduler savedTour = CGame.WorldTour;
		ConfigStore.Config = new IniFile("Tennis.Ini", true, false);
		CGame.WorldTour = new TournamentScheduler();
		CGameTe.SimulMatchTimeEntry = GameSettings.CreateIniEntry("Game", "SimulMatchTime", 0f);
		CGameTe.InfoBoardEntry = GameSettings.CreateIniEntry("Intern", "InfoBoard", 0f);
		try
		{
			CCourt court = new CCourt();
			court.AudioBank = "TrainingClub";
			court.Phase = MatchPhase.Rally;
			court.FadeFrames = 1;
			court.Scoreboard = Difficulty2.TieBreakEverySet;
			void Points(int team, int count)
			{
				for (int i = 0; i < count; i++)
				{
					court.AwardPoint(team, false);
				}
			}
			// 40-0 is 3-0; then deuce, advantage, back to deuce (4-4 folds to 3-3), and two
			// points in a row win the game.
			Points(0, 3);
			Assert.Equal(new[] { 3, 0 }, court.FaultCounts);
			Points(1, 3);
			Assert.Equal(1, court.DeuceCount);
			Points(0, 1);
			Assert.Equal(new[] { 4, 3 }, court.FaultCounts);
			Points(1, 1);
			Assert.Equal(new[] { 3, 3 }, court.FaultCounts);
			Assert.Equal(2, court.DeuceCount);
			Points(1, 1);
			Assert.Equal(0, court.PointHistory[0][1]);
			Points(1, 1);
			Assert.Equal(new[] { 0, 0 }, court.FaultCounts);
			Assert.Equal(new[] { 0, 1 }, court.PointHistory[0]);
			Assert.Equal(0, court.DeuceCount);
			// Games go on past 5-5 (a set needs two games ahead), and 6-6 starts a 7-point tie-break.
			for (int game = 0; game < 5; game++)
			{
				Points(0, 4);
				Points(1, 4);
			}
			Points(0, 4);
			Assert.Equal(new[] { 6, 6 }, court.PointHistory[0]);
			Assert.Equal(3, court.ActiveSideCount);
			Assert.Equal(MatchPhase.Rally, court.Phase);
			// 7 points are not enough without two ahead: 6-6 in the tie-break goes on, 8-6 wins it,
			// the set and, with one set to play, the match.
			Points(0, 6);
			Points(1, 6);
			Points(0, 1);
			Assert.Equal(new[] { 7, 6 }, court.FaultCounts);
			Assert.Equal(new[] { 6, 6 }, court.PointHistory[0]);
			Points(0, 1);
			Assert.Equal(new[] { 7, 6 }, court.PointHistory[0]);
			Assert.Equal(6, court.GameHistory[0][1]);
			Assert.Equal(new[] { 1, 0 }, court.ReturnBlock);
			Assert.Equal(MatchPhase.MatchOver, court.Phase);
		}
		finally
		{
			ConfigStore.Config = saved;
			CGame.WorldTour = savedTour;
			CGameTe.SimulMatchTimeEntry = CGameTe.InfoBoardEntry = null;
		}
	}

	// The line judge (BallPhysics.CheckHazards, a quick check): a ball going to the far side (y > 0)
	// is in when it touches a line (3.35 cm ball, 80% of it), out past the baseline at 1189, the
	// singles side line at 411.5 (the doubles one, 548.5, when that side plays doubles) and on the
	// hitter's own side.
	[Fact]
	public void BallBounceInOrOutAgainstTheLines()
	{
		CCourt court = new CCourt();
		BallPhysics ball = court.Ball2;
		ball.Court = court;
		ball.HeightLimitA.Set(1);
		court.Players[0].Physics.Set(-1);
		court.ActionMode = ActionKind.bkv;
		bool Out(float x, float y)
		{
			FixedVector landing = new FixedVector(Fixed.FromFloat(x), Fixed.FromFloat(y), Fixed.FromInt(0));
			return ball.CheckHazards(ref landing, false, true);
		}
		Assert.False(Out(0f, 1000f));
		Assert.False(Out(-300f, 200f));
		Assert.False(Out(0f, 1191f));
		Assert.True(Out(0f, 1193f));
		Assert.False(Out(413f, 1000f));
		Assert.True(Out(415f, 1000f));
		Assert.True(Out(-415f, 1000f));
		Assert.True(Out(0f, -10f));
		court.FlagsPerPlayer[court.GetServerIndex()] = true;
		Assert.False(Out(540f, 1000f));
		Assert.True(Out(552f, 1000f));
	}

	// The serve (BallPhysics.CheckHazards while the struck serve flies, a quick check): it is in
	// only in the service box diagonal to the server (the half given by the serving side), inside
	// the service line at 640 and the singles side line at 411.5; in the rally the same balls are in.
	[Fact]
	public void TheServeIsInOnlyInTheDiagonalServiceBox()
	{
		CCourt court = new CCourt();
		BallPhysics ball = court.Ball2;
		ball.Court = court;
		ball.HeightLimitA.Set(1);
		court.Players[0].Physics.Set(-1);
		court.Players[1].Physics.Set(1);
		court.ActiveIndex = 1;
		bool Out(float x, float y)
		{
			FixedVector landing = new FixedVector(Fixed.FromFloat(x), Fixed.FromFloat(y), Fixed.FromInt(0));
			return ball.CheckHazards(ref landing, false, true);
		}
		court.ActionMode = ActionKind.Struck;
		ball.HeightLimitB.Set(1);
		Assert.False(Out(200f, 500f));
		Assert.False(Out(0f, 630f));
		Assert.True(Out(-200f, 500f));
		Assert.True(Out(200f, 650f));
		Assert.True(Out(415f, 300f));
		// From the other half of the baseline the other box is the right one.
		ball.HeightLimitB.Set(-1);
		Assert.False(Out(-200f, 500f));
		Assert.True(Out(200f, 500f));
		// A ball in play may land anywhere up to the baseline.
		court.ActionMode = ActionKind.bkv;
		Assert.False(Out(200f, 650f));
		Assert.False(Out(-200f, 1000f));
	}

	// The calls of a match between two computers, as the court's board (HudAbove) shows them: each
	// point starts with a first serve; a fault on it gives a second serve and no point; a fault on
	// the second serve (a double fault) gives the point away; the net on a serve that comes down in
	// (a let) serves it again, else it is a fault; a serve played is one point.
	[Fact]
	public void ServesFaultsLetsAndDoubleFaultsAsTheBoardCallsThem()
	{
		string ini = MatchTests.ShortMatch();
		ini = ini.Replace("[TrainingClub_p1]\nSoul = 1", "[TrainingClub_p1]\nSoul = 2");
		string screen = ProgramRun.Run("wait 5\nclick Play a match\nwait 40000\nclick Back to the main menu\n", out string user, ini, true);
		Assert.Contains("Match over", screen);
		// The board, screen by screen: the call and the points won so far.
		List<(string call, int points)> boards = new List<(string, int)>();
		foreach (Match board in new Regex("\nCall\n([^\n]*)\nGames\n[^\n]*\nPoints of player 1\n(\\d+)\nPoints of player 2\n(\\d+)\n").Matches(screen))
		{
			(string, int) now = (board.Groups[1].Value, int.Parse(board.Groups[2].Value) + int.Parse(board.Groups[3].Value));
			if (boards.Count == 0 || boards[boards.Count - 1] != now)
			{
				boards.Add(now);
			}
		}
		Assert.Equal(("First serve", 0), boards[0]);
		int faults = 0;
		for (int i = 1; i < boards.Count; i++)
		{
			(string call, int points) before = boards[i - 1];
			(string call, int points) now = boards[i];
			// The points only ever go up by one.
			Assert.InRange(now.points - before.points, 0, 1);
			if (now.call == "Second serve")
			{
				// Only a fault on the first serve gives a second serve, with no point.
				Assert.Equal("Fault", before.call);
				Assert.Equal("First serve", boards[i - 2].call);
				Assert.Equal(boards[i - 2].points, now.points);
				faults++;
			}
			if (now.call == "Fault" && before.call == "Second serve")
			{
				// A double fault: the point is given before the next first serve.
				int next = boards.FindIndex(i, board => board.call == "First serve");
				Assert.Equal(now.points + 1, boards[next].points);
			}
			if (before.call == "Net" && (boards[i - 2].call == "First serve" || boards[i - 2].call == "Second serve"))
			{
				// A let serves the same serve again; a serve in the net is a fault.
				Assert.True(now.call == boards[i - 2].call || now.call == "Fault", now.call);
				Assert.Equal(before.points, now.points);
			}
		}
		// Some serves missed the box.
		Assert.True(faults > 0);
	}

	// Two matches in a session, the statistics opened in the first (the key MatchStat, then the key
	// PlayerStat2), then Replays: the second match serves as soon as it starts; the statistics show
	// the points the board shows; the match log has the game's head, English words and, for each
	// side, no more breaks than games with a break point; Replays names player 1 and the log.
	[Fact]
	public void ASecondMatchServesAtOnceTheStatisticsShowTheMatchAndTheLogReadsAsWords()
	{
		string match = MatchTests.KeyboardMatch(2000).Substring("wait 5\n".Length) + "click Back to the main menu\nwait 10\n";
		string actions = MatchTests.KeyboardMatch(100) + "key S\nwait 5\nkey S\nwait 5\nkey F2\nwait 5\nclick Back\n" + match.Substring("click Play a match\n".Length)
			+ match + "click Replays\nclick Player 1's name\nclick Match log\nwait 5\n";
		string screen = ProgramRun.Run(actions, out string user, MatchTests.ShortMatch(), true);
		Assert.DoesNotContain("Exception", screen);
		int Frame(int at) => int.Parse(Regex.Matches(screen.Substring(0, at), @"--- screen \(frame (\d+)\)")[^1].Groups[1].Value);
		string Before(int at, string label) => Regex.Matches(screen.Substring(0, at), "\n" + Regex.Escape(label) + "\n([^\n]*)\n")[^1].Groups[1].Value;
		// The statistics of the match: each player's points as on the board, his serves as counted.
		int stats = screen.IndexOf("\nStatistics of the match\n");
		Assert.True(stats > 0, "no statistics");
		int second = screen.IndexOf("\nPlayer 2\n", stats);
		Assert.Equal(Before(stats, "Points of player 1"), MatchTests.ValueOf(screen, stats, "Points won"));
		Assert.Equal(Before(stats, "Points of player 2"), MatchTests.ValueOf(screen, second, "Points won"));
		Assert.NotEqual("00", Before(stats, "Points of player 1") + Before(stats, "Points of player 2"));
		Assert.Matches(@"^\d+ / \d+ = \d+%$", MatchTests.ValueOf(screen, second, "First serves in"));
		// Player 2's, once the key picked him.
		int player = screen.LastIndexOf("\nStatistics of a player\n");
		Assert.Equal(Before(player, "Points of player 2"), MatchTests.ValueOf(screen, player, "Points won"));
		// Each match's first point comes within seconds of its start.
		int[] ends = { screen.IndexOf("Match over"), screen.IndexOf("Match over", screen.IndexOf("[Play a match]", screen.IndexOf("Match over"))) };
		Assert.True(ends[1] > 0, "the second match did not end");
		foreach (int from in new[] { 0, screen.IndexOf("[Play a match]", ends[0]) })
		{
			int start = screen.IndexOf("\nCall\n", from);
			int point = new Regex("\nPoints of player 1\n(\\d+)\nPoints of player 2\n(\\d+)\n").Matches(screen, start).First(board => board.Groups[1].Value + board.Groups[2].Value != "00").Index;
			Assert.InRange(Frame(point) - Frame(start), 0, 1500);
		}
		// Replays: player 1's name, the log of both matches.
		Assert.Equal("Player", MatchTests.ValueOf(screen, screen.LastIndexOf("Replays and demos"), "[Player 1's name]"));
		string log = Path.Combine(user, "MatchLogs", "MatchLog - TrainingClub.001.html");
		Assert.Contains("[Match log]\n" + log + "\n", screen);
		string text = File.ReadAllText(log);
		Assert.StartsWith(File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Ini/MatchLog-Header.html")), text);
		Assert.Equal(2, Regex.Matches(text, @"<p><input type=""checkbox"" onClick=""SetVis\(this, '\d+'\)"">Player defeated Player \(level \d-\d+\) : [^<]* - Court 7 - ").Count);
		Assert.Contains(" km/h</td>", text);
		Assert.Contains(">First serves in</td>", text);
		Assert.Contains(">Points won</td>", text);
		Assert.Matches(">Average rally: [0-9.]+ strokes</td>", text);
		foreach (Match row in new Regex("<td class=\"d.\">(\\d+) / (\\d+) = \\d+%</td>\n<td class=\"c.\">Breaks of the games with a break point</td>\n<td class=\"d.\">(\\d+) / (\\d+) = \\d+%</td>").Matches(text))
		{
			Assert.True(int.Parse(row.Groups[1].Value) <= int.Parse(row.Groups[2].Value) && int.Parse(row.Groups[3].Value) <= int.Parse(row.Groups[4].Value), row.Value);
		}
		Assert.Equal(2, Regex.Matches(text, "Breaks of the games with a break point").Count);
	}

	// The break point's call (CCourt.ReportHud, a quick check) counts the game with a break point
	// for the receiving side, once a game.
	[Fact]
	public void TheBreakPointCallCountsItsGameOnce()
	{
		IniFile saved = ConfigStore.Config;
		ConfigStore.Config = new IniFile("Tennis.Ini", true, false);
		try
		{
			CCourt court = new CCourt();
			court.ActivePlayer = 1;
			court.BallHeight = -10000f;
			court.ReportHud(AnnouncementType.BreakPoint, 1f, 1, true);
			court.ReportHud(AnnouncementType.BreakPoint, 2f, 1, true);
			Assert.Equal(1, court.PlayerSlots[0][1].Values[30].ToInt());
			Assert.Equal(0, court.PlayerSlots[0][0].Values[30].ToInt());
		}
		finally
		{
			ConfigStore.Config = saved;
		}
	}
}
