using Xunit;

public class FixedTests
{
	[Fact]
	public void ScaleAndRoundingOfMultiplyAndDivide()
	{
		// 2^29 raw steps per unit; decimals are read to the nearest step.
		Assert.Equal(1L << 29, Fixed.dda(1).bbv);
		Assert.Equal(FixedFactory.hiq.bbv, new Fixed("0.5").bbv);
		Assert.Equal(FixedFactory.dey(77).bbv, new Fixed("0.77").bbv);
		Assert.Equal(-1.5f, new Fixed("-1.5").dde());
		Assert.Equal(411, Fixed.ddb(FixedFactory.dey(41150)));
		// Products round toward minus infinity, quotients and ddb toward zero.
		Assert.Equal(0L, Fixed.ddo(FixedFactory.his, FixedFactory.hiq).bbv);
		Assert.Equal(-1L, Fixed.ddo(Fixed.ddf(FixedFactory.his), FixedFactory.hiq).bbv);
		Assert.Equal(0L, Fixed.ddp(Fixed.ddf(FixedFactory.his), Fixed.dda(2)).bbv);
		Assert.Equal(-2, Fixed.ddb(new Fixed("-2.9")));
		Assert.Equal(-2, new Fixed("-2.5").dcn());
		Assert.Equal(3, new Fixed("2.5").dcn());
		// Large values keep full precision through the 128-bit product and quotient.
		Fixed court = Fixed.dda(2378);
		Assert.Equal(court.bbv, Fixed.ddp(Fixed.ddo(court, court), court).bbv);
		// The clock (CGameTe): a 60 fps frame is 16.666 ms, and 60 frames of FrameTimeMs make 0.99996 s.
		Fixed frameMicro = FixedFactory.FromRaw(1000000 / 60);
		Assert.Equal(16.666f, frameMicro.dde(), 5);
		Assert.Equal(0.99996f, Fixed.deh(60, Fixed.DivideInt(frameMicro, 1000)).dde(), 6);
	}

	[Fact]
	public void ComparisonsOfFixedAndWholeNumbers()
	{
		Fixed half = FixedFactory.hiq;
		Fixed minusHalf = Fixed.ddf(half);
		Assert.True(Fixed.ddx(minusHalf, half) && !Fixed.ddx(half, half) && Fixed.ddy(half, half));
		Assert.True(Fixed.ddw(half, minusHalf) && !Fixed.ddw(half, half) && Fixed.ddv(half, half));
		Assert.True(Fixed.ded(half, 1) && !Fixed.ded(half, 0) && Fixed.def(half, 0) && Fixed.ded(minusHalf, 0));
		Assert.True(Fixed.deg(Fixed.dda(3), 3) && Fixed.dee(Fixed.dda(3), 3) && Fixed.ddz(0, half));
		Assert.True(Fixed.ddt(Fixed.dda(-1), -1) && Fixed.ddu(half, 0) && Fixed.ddq(half, FixedFactory.dey(50)));
		Assert.True(FixedMath.dbl(half, Fixed.dda(0)) && FixedMath.dbm(minusHalf, half) && Fixed.dds(minusHalf, half) < 0L);
	}

	[Fact]
	public void SquareRootAndLength()
	{
		Assert.Equal(Fixed.dda(1189).bbv, FixedMath.dbs(FixedMath.dbn(Fixed.dda(1189))).bbv);
		// Rounded down to a raw step: root squared is at most 2, the next step squared at least 2.
		Fixed root = FixedMath.dbs(Fixed.dda(2));
		Assert.True(Fixed.ddy(FixedMath.dbn(root), Fixed.dda(2)) && Fixed.ddv(FixedMath.dbn(Fixed.ddi(root, FixedFactory.his)), Fixed.dda(2)));
		Assert.Equal(0L, FixedMath.dbs(Fixed.dda(-4)).bbv);
		FixedVector v = new FixedVector(Fixed.dda(300), Fixed.dda(-400), Fixed.dda(0));
		Assert.Equal(Fixed.dda(500).bbv, v.crh().bbv);
		Assert.Equal(Fixed.dda(500).bbv, v.crj().bbv);
		Assert.Equal(FixedFactory.dey(-80).bbv, v.y.bbv);
	}

	[Fact]
	public void SineTableGivesTheAngleFunctions()
	{
		FixedFactory.LoadSinTable("Data/Sin.Tab");
		Assert.Equal(FixedFactory.hin.bbv, FixedFactory.dex(0).bbv);
		Assert.Equal(FixedFactory.hin.bbv, FixedFactory.Sin(1024).bbv);
		Assert.Equal(0L, FixedFactory.Sin(2048).bbv);
		Assert.Equal(Fixed.dda(-1).bbv, FixedFactory.Sin(-1024).bbv);
		Assert.Equal(FixedFactory.dex(512).bbv, FixedFactory.Sin(4096 + 512).bbv);
		Assert.Equal(0.70710678f, FixedFactory.dex(512).dde(), 6);
		// Between two steps the value is interpolated; acos finds the step back.
		Fixed between = FixedMath.dcb(Fixed.ddi(Fixed.dda(512), FixedFactory.hiq));
		Assert.True(Fixed.ddx(between, FixedFactory.dex(512)) && Fixed.ddw(between, FixedFactory.dex(513)));
		Assert.Equal(Fixed.dda(700).bbv, FixedMath.dbz(FixedFactory.dex(700)).bbv);
		Assert.Equal(1024, FixedMath.dbz(Fixed.dda(0)).dcn());
	}

	[Fact]
	public void BounceCurveFitsItsFourPoints()
	{
		// The default bounce points of BallPhysics.LoadSettings: restitution, angle, weight.
		string[][] points = { new[] { "0.77", "16", "30" }, new[] { "0.72", "90", "7" }, new[] { "0.82", "0", "0" }, new[] { "0.62", "90", "20" } };
		CourtCurve.CurvePoint[] samples = new CourtCurve.CurvePoint[4];
		for (int i = 0; i < 4; i++)
		{
			samples[i] = new CourtCurve.CurvePoint { Restitution = new Fixed(points[i][0]), Angle = new Fixed(points[i][1]), Weight = new Fixed(points[i][2]) };
		}
		CourtCurve curve = new CourtCurve();
		curve.Fit(samples);
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(samples[i].Restitution.dde(), curve.Evaluate(samples[i].Angle, samples[i].Weight).dde(), 5);
		}
	}
}
