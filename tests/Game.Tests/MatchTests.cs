using Xunit;

public class MatchTests
{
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
}
