using System;
using System.IO;
using Xunit;

// The table of ball flights that PlayerController.PlanShot plans every shot from
// (BallPhysics.HeightTable, shipped as Data/BallCurves.Dat).
public class BallCurvesTests
{
	// LoadState with a user folder of its own: a file that did not fit would be rebuilt there.
	private static BallPhysics LoadShippedTable(CCourt court, out string user)
	{
		user = Path.Combine(Path.GetTempPath(), "game-curves-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_USER_FOLDER", user);
		FixedFactory.LoadSinTable("Data/Sin.Tab");
		BallPhysics.HeightTable = new BallPhysics.SurfaceTable();
		court.Ball2.Court = court;
		court.Ball2.LoadState("Data/BallCurves.Dat");
		return court.Ball2;
	}

	[Fact]
	public void TheShippedTableIsTheBallsOwnFlights()
	{
		try
		{
			LoadShippedTable(new CCourt(), out string user);
			// The header fitted (time step, speed, drift, flags, size): the file was read, not rebuilt.
			Assert.False(File.Exists(Path.Combine(user, "Data/BallCurves.Dat")));
			Assert.Equal(16, BallPhysics.HeightTable.Height.Length);
			// Cells flown again now: a high slice with side spin, a topspin drive, a flat ball from
			// low, topspin with curve (effect 1), a fast downward ball from the top, a slice of effect 1.
			int[][] cells = new int[][]
			{
				new int[] { 11, 0, 11, 35, 13 }, new int[] { 4, 0, 2, 20, 17 }, new int[] { 0, 0, 7, 5, 25 },
				new int[] { 6, 1, 0, 12, 30 }, new int[] { 15, 0, 9, 39, 0 }, new int[] { 3, 1, 10, 16, 20 },
			};
			BallPhysics flight = new BallPhysics();
			foreach (int[] c in cells)
			{
				BallPhysics.SurfaceProfile shipped = BallPhysics.HeightTable.Cells[c[0]][c[1]][c[2]][c[3]][c[4]];
				BallPhysics.SurfaceProfile built = new BallPhysics.SurfaceProfile();
				flight.FlyProfile(built, c[0], c[1], c[2], c[3], c[4]);
				Assert.Equal(new long[] { shipped.Restitution.bbv, shipped.Grip.bbv, shipped.Drag.bbv, shipped.Spin.bbv, shipped.Damping.bbv, shipped.Threshold.bbv, shipped.Angle, shipped.Duration },
					new long[] { built.Restitution.bbv, built.Grip.bbv, built.Drag.bbv, built.Spin.bbv, built.Damping.bbv, built.Threshold.bbv, built.Angle, built.Duration });
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_USER_FOLDER", null);
		}
	}

	// Runs plan with the court's second player (no friction damping) and a ball on the shipped table,
	// the court set as PlayerController's for the call.
	private static void WithPlanningPlayer(Action<PlayerController, BallPhysics> plan)
	{
		CCourt savedCourt = PlayerController.Court;
		try
		{
			CCourt court = new CCourt();
			BallPhysics ball = LoadShippedTable(court, out string user);
			PlayerController.Court = court;
			PlayerController player = court.Players[1];
			player.Modifiers[PlayerController.FrictionDamp] = Fixed.FromInt(1);
			plan(player, ball);
		}
		finally
		{
			PlayerController.Court = savedCourt;
			Environment.SetEnvironmentVariable("GAME_USER_FOLDER", null);
		}
	}

	// PlanShot picks the launch from the table; the ball then flies with the spin ComputeShot gives
	// (as PlayerController.Simulate does, without its random scatter) and bounces at the target.
	[Fact]
	public void ShotsPlannedFromTheTableLandWhereTheyWereAimed()
	{
		BallCurvesTests.WithPlanningPlayer((player, ball) =>
		{
			// Start x, y, height; target x, y; power (km/h), lift, curve: a serve into the service box,
			// a sliced serve, a topspin drive, a slice, a slow flat ball from mid-court, a drop from low.
			int[][] shots = new int[][]
			{
				new int[] { -90, 1189, 260, -250, -500, 180, 20, 0 },
				new int[] { 90, 1189, 260, 200, -450, 150, 0, 30 },
				new int[] { 100, 1100, 90, 250, -900, 110, 30, 0 },
				new int[] { -200, 1000, 60, -300, -1000, 90, 0, -25 },
				new int[] { 0, 600, 150, 200, -700, 60, 0, 0 },
				new int[] { 150, 300, 40, -100, -350, 50, 10, 0 },
			};
			foreach (int[] s in shots)
			{
				FixedVector start = new FixedVector(Fixed.FromInt(s[0]), Fixed.FromInt(s[1]), Fixed.FromInt(s[2]));
				Fixed targetX = Fixed.FromInt(s[3]);
				Fixed targetY = Fixed.FromInt(s[4]);
				Fixed lift = Fixed.FromInt(s[6]);
				Fixed curve = Fixed.FromInt(s[7]);
				player.PlanShot(start, out ball.ShotSpeed, ref targetX, ref targetY, Fixed.FromInt(s[5]), ref lift, ref curve, Limb.bkc, Fixed.FromInt(1), DataMode.Normal, false, true, true);
				ball.ShotStart = start;
				ball.PlanShot(lift, curve, true, (Effect2)0);
				ball.ResetTrajectory(true);
				ball.EnsureSteps(300);
				FixedVector miss = new FixedVector(Fixed.Subtract(ball.BounceStates[0].x, targetX), Fixed.Subtract(ball.BounceStates[0].y, targetY), Fixed.FromInt(0));
				Assert.InRange(miss.crh().ToDouble(), 0.0, 30.0);
			}
		});
	}

	// A let (PlayerController.Serve's net cord) is planned as the ball aimed at the tape
	// (DataMode.Alternate): it meets the net below the tape's top, and the vertical speed the serve's
	// search may add (175) takes it over, so the search finds the flight that clips the tape.
	[Fact]
	public void ALetServeIsPlannedIntoTheTape()
	{
		BallCurvesTests.WithPlanningPlayer((player, ball) =>
		{
			// Start x, target x, y; power, lift, curve: flat serves to the T and to the box's middle, a kick, a slice.
			int[][] serves = new int[][]
			{
				new int[] { 70, -35, -488, 142, 20, 0 }, new int[] { -129, 180, -563, 143, 20, 0 },
				new int[] { 70, -250, -500, 100, 40, 0 }, new int[] { 90, -200, -600, 120, 0, 30 },
			};
			foreach (int[] s in serves)
			{
				FixedVector start = new FixedVector(Fixed.FromInt(s[0]), Fixed.FromInt(1185), Fixed.FromInt(273));
				Fixed targetX = Fixed.FromInt(s[1]);
				Fixed targetY = Fixed.FromInt(s[2]);
				Fixed lift = Fixed.FromInt(s[4]);
				Fixed curve = Fixed.FromInt(s[5]);
				player.PlanShot(start, out ball.ShotSpeed, ref targetX, ref targetY, Fixed.FromInt(s[3]), ref lift, ref curve, Limb.bkc, Fixed.FromInt(1), DataMode.Alternate, false, true, true);
				ball.ShotStart = start;
				ball.PlanShot(lift, curve, true, (Effect2)0);
				// The ball's height over the tape as it crosses the net, with the vertical speed raised by add.
				double Clearance(int add)
				{
					FixedVector net = default(FixedVector);
					FixedVector speed = ball.ShotSpeed;
					speed.d = Fixed.AddInt(speed.d, add);
					ball.SimulateSteps(0, ref net, ref ball.ShotStart, ref speed, ref ball.ShotTarget, true, true);
					return net.d.ToDouble();
				}
				Assert.True(Clearance(0) < 0.0 && Clearance(175) >= 0.0, string.Join(" ", s));
			}
		});
	}
}
