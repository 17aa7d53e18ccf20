using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The replay of a point (ReplayRecorder, through the Replay menu) and the demo of a match
// (recorded into Profiles/Demos/, played back from the Replays menu).
public class ReplayTests
{
	[Fact]
	public void TheLastPointIsReplayedFromItsStartToItsEnd()
	{
		string actions = MatchTests.KeyboardMatch(2000) + "click Replay the last point\nwait 600\nclick End the replay\nwait 10\nclick Back to the main menu\nwait 10\n";
		string screen = ProgramRun.Run(actions, out string user, MatchTests.ShortMatch(), true);
		int replay = screen.IndexOf("\nReplay\n", screen.IndexOf("Match over"));
		Assert.True(replay > 0, "no replay");
		// The position runs from the point's first snapshot (0) to its last (1), one snapshot a
		// frame, and stays there.
		List<float> positions = new List<float>();
		foreach (Match position in new Regex("\nPosition\n([^\n]*)\n").Matches(screen, replay))
		{
			positions.Add(float.Parse(position.Groups[1].Value, CultureInfo.InvariantCulture));
		}
		Assert.Equal(0f, positions[0]);
		Assert.Equal(1f, positions[positions.Count - 1]);
		Assert.True(positions.Count > 20, positions.Count + " positions");
		for (int i = 1; i < positions.Count; i++)
		{
			Assert.True(positions[i] > positions[i - 1]);
		}
		// The replay ends where it was asked for, at the result, then back to the main menu.
		int back = screen.IndexOf("Match over", replay);
		Assert.True(back > 0);
		Assert.Contains("[Play a match]", screen.Substring(back));
	}

	[Fact]
	public void AMatchRecordedAsADemoPlaysBackAsItWasPlayed()
	{
		string actions = "wait 5\nclick Replays\nclick Record the matches as demos\nclick Back\n" + MatchTests.KeyboardMatch(2000).Substring("wait 5\n".Length)
			+ "click Back to the main menu\nclick Replays\nclick Match log\nclick Play the demo\nwait 20000\nclick Back to the main menu\nwait 10\n";
		string screen = ProgramRun.Run(actions, out string user, MatchTests.ShortMatch(), true);
		// The match is saved as a demo named after its players and score, and the Replays menu
		// finds it.
		string[] demos = Directory.GetFiles(Path.Combine(user, "Profiles/Demos"), "*.dmo");
		Assert.Single(demos);
		int played = screen.IndexOf("Match over");
		Assert.True(played > 0, "the match did not end");
		int listed = screen.IndexOf("Replays and demos", played);
		Assert.Equal("1", MatchTests.ValueOf(screen, listed, "Demos"));
		string name = MatchTests.ValueOf(screen, listed, "First demo");
		Assert.Equal(Path.GetFileNameWithoutExtension(demos[0]), name);
		Assert.EndsWith(" " + MatchTests.ValueOf(screen, played, "Score").Replace('/', '-').Split('(')[0], name);
		// The match recorded is logged (Replays finds its log), and the demo's name shows as it plays.
		Assert.Contains("[Match log]\n" + Path.Combine(user, "MatchLogs", "MatchLog - TrainingClub.001.html") + "\n", screen.Substring(listed));
		Assert.Equal(name, MatchTests.ValueOf(screen, listed, "Demo playing"));
		// Played back, the demo is the same match: the same points, score and time.
		int replayed = screen.IndexOf("Match over", listed);
		Assert.True(replayed > 0, "the demo did not end");
		foreach (string label in new[] { "Points won by player 1", "Points won by player 2", "Score", "Time" })
		{
			Assert.Equal(MatchTests.ValueOf(screen, played, label), MatchTests.ValueOf(screen, replayed, label));
		}
		Assert.Contains("[Play a match]", screen.Substring(replayed));
	}

	// OpenDemoFile's check (TryLoadDemo(true), as the Replays menu counts the demos): a demo is
	// found by its name in Profiles/Demos/ (.dmo added), and plays only with the game's header and
	// build byte; a demo of another sub-build still plays.
	[Fact]
	public void ADemoPlaysOnlyWithTheGamesHeaderAndBuild()
	{
		string user = Path.Combine(Path.GetTempPath(), "game-demo-" + Guid.NewGuid().ToString("N"));
		string savedName = GameSettings.m_DemoName;
		string savedFolder = GameSettings.m_DataFolder;
		Environment.SetEnvironmentVariable("GAME_USER_FOLDER", user);
		try
		{
			GameSettings.m_DataFolder = FileUtil.GetRootPath();
			Directory.CreateDirectory(Path.Combine(user, "Profiles/Demos"));
			void Write(string name, string header, byte build, uint subBuild)
			{
				FileUtil file = FileUtil.Create(Path.Combine(user, "Profiles/Demos", name + ".dmo"));
				file.WriteString(header);
				file.WriteByte(build);
				file.WriteUInt(subBuild);
				file.Close();
			}
			bool Plays(string name)
			{
				GameSettings.m_DemoName = name;
				GameSettings.m_DemoMode = DemoMode.Playing;
				return CGameTe.TryLoadDemo(true);
			}
			Write("Good", CGameTe.DemoFileHeader, 84, BuildInfo.BuildFlags);
			Write("OtherSubBuild", CGameTe.DemoFileHeader, 84, BuildInfo.BuildFlags + 1);
			Write("OtherBuild", CGameTe.DemoFileHeader, 83, BuildInfo.BuildFlags);
			Write("OtherFile", "DemoTEM2-0.9", 84, BuildInfo.BuildFlags);
			Assert.True(Plays("Good"));
			Assert.True(Plays("OtherSubBuild"));
			Assert.False(Plays("OtherBuild"));
			Assert.False(Plays("OtherFile"));
			Assert.Equal(DemoMode.None, GameSettings.m_DemoMode);
			Assert.False(Plays("Missing"));
			Assert.Equal(DemoMode.None, GameSettings.m_DemoMode);
			Assert.Null(GameSettings.m_pDemoFile);
		}
		finally
		{
			GameSettings.m_DemoName = savedName;
			GameSettings.m_DataFolder = savedFolder;
			GameSettings.m_DemoMode = DemoMode.None;
			Environment.SetEnvironmentVariable("GAME_USER_FOLDER", null);
		}
	}

	// Replays with no demo: the menu and its items run without one, and Play the demo starts nothing.
	[Fact]
	public void ReplaysWithoutADemoPlaysNothing()
	{
		string screen = ProgramRun.Run("wait 5\nclick Replays\nclick Player 1's name\nclick Play the demo\nwait 60\nclick Back\nwait 5\n", out string user);
		Assert.DoesNotContain("Exception", screen);
		int listed = screen.IndexOf("Replays and demos");
		Assert.Equal("0", MatchTests.ValueOf(screen, listed, "Demos"));
		Assert.DoesNotContain("Loading Player", screen);
		Assert.Contains("[Play a match]", screen.Substring(screen.LastIndexOf("Replays and demos")));
	}
}
