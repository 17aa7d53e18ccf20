/// <summary>
/// Fit takes four CurvePoints, read at indexes 0 to 3, each holding a Restitution, an Angle and a
/// Weight, and derives CoefD, then CoefC, CoefB and CoefA, each step using the coefficients already
/// found. Its closing loop checks each point's Evaluate result against that point's Restitution
/// through CAssert. Before solving, if point 2's angle equals that of point 1 or point 3, Fit logs
/// an error and moves the clashing angle with Fixed.ddk(angle, 1). Because CurvePoint is a class,
/// this change is visible in the caller's array. Evaluate combines all four coefficients with the
/// given angle and weight and depends on Fit having run first.
/// </summary>
internal class CourtCurve
{
	internal Fixed CoefA;

	internal Fixed CoefB;

	internal Fixed CoefC;

	internal Fixed CoefD;

	internal Fixed Evaluate(Fixed angle, Fixed weight)
	{
		return Fixed.ddi(Fixed.ddi(this.CoefA, Fixed.ddo(this.CoefB, angle)), Fixed.ddo(Fixed.ddi(this.CoefC, Fixed.ddo(this.CoefD, angle)), weight));
	}

	internal void Fit(CurvePoint[] points)
	{
		CAssert.Check(Fixed.ddr(points[1].Angle, points[2].Angle), "");
		CAssert.Check(Fixed.ddr(points[2].Angle, points[3].Angle), "");
		if (Fixed.ddq(points[2].Angle, points[1].Angle) || Fixed.ddq(points[2].Angle, points[3].Angle))
		{
			UnityEngine.Debug.Log("Error: in Court.ini, CoR2 angle should be different from CoR1 and CoR3 ones !\n");
			if (Fixed.ddq(points[1].Angle, points[2].Angle))
			{
				CurvePoint point1 = points[1];
				point1.Angle = Fixed.ddk(point1.Angle, 1);
			}
			if (Fixed.ddq(points[3].Angle, points[2].Angle))
			{
				CurvePoint point3 = points[3];
				point3.Angle = Fixed.ddk(point3.Angle, 1);
			}
		}
		Fixed ratio12 = Fixed.ddp(Fixed.ddj(points[0].Angle, points[1].Angle), Fixed.ddj(points[1].Angle, points[2].Angle));
		Fixed ratio23 = Fixed.ddp(Fixed.ddj(points[0].Angle, points[1].Angle), Fixed.ddj(points[2].Angle, points[3].Angle));
		Fixed denominator = Fixed.ddj(Fixed.ddj(points[0].Weight, points[1].Weight), Fixed.ddo(ratio23, Fixed.ddj(points[2].Weight, points[3].Weight)));
		CAssert.Check(Fixed.ddu(denominator, 0), "");
		Fixed weightRatio = Fixed.ddp(Fixed.ddj(Fixed.ddj(points[0].Weight, points[1].Weight), Fixed.ddo(ratio12, Fixed.ddj(points[1].Weight, points[2].Weight))), denominator);
		Fixed term01 = Fixed.ddj(Fixed.ddo(points[0].Angle, points[0].Weight), Fixed.ddo(points[1].Angle, points[1].Weight));
		Fixed term012 = Fixed.ddj(term01, Fixed.ddo(ratio12, Fixed.ddj(Fixed.ddo(points[1].Angle, points[1].Weight), Fixed.ddo(points[2].Angle, points[2].Weight))));
		this.CoefD = Fixed.ddp(Fixed.ddj(Fixed.ddj(Fixed.ddj(points[0].Restitution, points[1].Restitution), Fixed.ddo(ratio12, Fixed.ddj(points[1].Restitution, points[2].Restitution))), Fixed.ddo(weightRatio, Fixed.ddj(Fixed.ddj(points[0].Restitution, points[1].Restitution), Fixed.ddo(ratio23, Fixed.ddj(points[2].Restitution, points[3].Restitution))))), Fixed.ddj(term012, Fixed.ddo(weightRatio, Fixed.ddj(term01, Fixed.ddo(ratio23, Fixed.ddj(Fixed.ddo(points[2].Angle, points[2].Weight), Fixed.ddo(points[3].Angle, points[3].Weight)))))));
		this.CoefC = Fixed.ddp(Fixed.ddj(Fixed.ddj(Fixed.ddj(points[0].Restitution, points[1].Restitution), Fixed.ddo(ratio12, Fixed.ddj(points[1].Restitution, points[2].Restitution))), Fixed.ddo(this.CoefD, term012)), Fixed.ddj(Fixed.ddj(points[0].Weight, points[1].Weight), Fixed.ddo(ratio12, Fixed.ddj(points[1].Weight, points[2].Weight))));
		this.CoefB = Fixed.ddp(Fixed.ddj(Fixed.ddj(Fixed.ddj(points[0].Restitution, points[1].Restitution), Fixed.ddo(this.CoefC, Fixed.ddj(points[0].Weight, points[1].Weight))), Fixed.ddo(this.CoefD, term01)), Fixed.ddj(points[0].Angle, points[1].Angle));
		this.CoefA = Fixed.ddj(Fixed.ddj(points[0].Restitution, Fixed.ddo(this.CoefB, points[0].Angle)), Fixed.ddo(Fixed.ddi(this.CoefC, Fixed.ddo(this.CoefD, points[0].Angle)), points[0].Weight));
		for (int i = 0; i < 4; i++)
		{
			CAssert.Check(Fixed.ddx(FixedMath.dbi(Fixed.ddj(this.Evaluate(points[i].Angle, points[i].Weight), points[i].Restitution)), FixedFactory.hio), "");
		}
	}

	internal class CurvePoint
	{
		public CurvePoint()
		{
		}

		internal Fixed Restitution;

		internal Fixed Angle;

		internal Fixed Weight;
	}
}
