using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Functions of Fixed (abs, min, max, clamp, lerps, square root, powers, the angle functions in
/// 4096 steps per turn) and the float, vector and parsing helpers that go with them.
/// </summary>
internal class FixedMath
{
	/// <summary>The axis that a mirrored bone is reflected along (0 leaves it as it is).</summary>
	internal enum MotionCurve
	{
		None,
		X,
		Y,
		Z
	}

	// Fixed: sign, bounds and blends

	internal static Fixed Abs(Fixed a)
	{
		return new Fixed(Math.Abs(a.bbv));
	}

	internal static Fixed Min(Fixed a, Fixed b)
	{
		return (a.bbv <= b.bbv) ? a : b;
	}

	internal static Fixed Max(Fixed a, Fixed b)
	{
		return (a.bbv >= b.bbv) ? a : b;
	}

	internal static Fixed Clamp(Fixed value, Fixed low, Fixed high)
	{
		return FixedMath.Min(FixedMath.Max(value, low), high);
	}

	internal static Fixed Saturate(Fixed a)
	{
		return FixedMath.Clamp(a, FixedFactory.Zero, FixedFactory.One);
	}

	/// <summary>-1, 0 or 1.</summary>
	internal static Fixed Sign(Fixed a)
	{
		return new Fixed(Math.Sign(a.bbv));
	}

	/// <summary>True when a and b are on the same side of zero (zero counts as positive).</summary>
	internal static bool SameSign(Fixed a, Fixed b)
	{
		return (a.bbv ^ b.bbv) >= 0;
	}

	internal static bool OppositeSign(Fixed a, Fixed b)
	{
		return (a.bbv ^ b.bbv) < 0;
	}

	/// <summary>a + (b - a) * t.</summary>
	internal static Fixed Lerp(Fixed a, Fixed b, Fixed t)
	{
		return Fixed.Add(a, Fixed.Multiply(Fixed.Subtract(b, a), t));
	}

	/// <summary>
	/// Moves value toward high by the share t of the way when t is positive, toward low by the
	/// share -t when t is negative.
	/// </summary>
	internal static Fixed LerpSigned(Fixed value, Fixed low, Fixed high, Fixed t)
	{
		return FixedMath.Lerp(value, (t.bbv >= 0) ? high : Fixed.Subtract(Fixed.Add(value, value), low), t);
	}

	/// <summary>Moves current toward target by at most step.</summary>
	internal static Fixed dcd(Fixed current, Fixed target, Fixed step)
	{
		return FixedMath.Clamp(target, Fixed.Subtract(current, step), Fixed.Add(current, step));
	}

	internal static Fixed dbi(Fixed a) { return FixedMath.Abs(a); }
	internal static Fixed dbj(Fixed value, Fixed low, Fixed high) { return FixedMath.Clamp(value, low, high); }
	internal static Fixed dbk(Fixed a) { return FixedMath.Saturate(a); }
	internal static Fixed dbv(Fixed a) { return FixedMath.Sign(a); }
	internal static bool dbl(Fixed a, Fixed b) { return FixedMath.SameSign(a, b); }
	internal static bool dbm(Fixed a, Fixed b) { return FixedMath.OppositeSign(a, b); }
	internal static Fixed dbw(Fixed a, Fixed b, Fixed t) { return FixedMath.Lerp(a, b, t); }
	internal static Fixed dbx(Fixed value, Fixed low, Fixed high, Fixed t) { return FixedMath.LerpSigned(value, low, high, t); }
	internal static Fixed Blend(Fixed value, Fixed low, Fixed high, Fixed t) { return FixedMath.LerpSigned(value, low, high, t); }
	internal static Fixed Multiply(Fixed a, Fixed b) { return Fixed.Multiply(a, b); }

	// Fixed: powers and roots

	internal static Fixed Square(Fixed a)
	{
		return Fixed.Multiply(a, a);
	}

	/// <summary>The square root, rounded down to a raw step; zero for zero or less.</summary>
	internal static Fixed Sqrt(Fixed a)
	{
		if (a.bbv <= 0)
		{
			return FixedFactory.Zero;
		}
		UInt128 n = (UInt128)(ulong)a.bbv << Fixed.FracBits;
		ulong root = (ulong)Math.Sqrt((double)n);
		while ((UInt128)root * root > n)
		{
			root--;
		}
		while ((UInt128)(root + 1) * (root + 1) <= n)
		{
			root++;
		}
		return new Fixed((long)root);
	}

	/// <summary>a to the power b; zero for a base of zero or less.</summary>
	internal static Fixed Pow(Fixed a, Fixed b)
	{
		if (a.bbv <= 0)
		{
			return FixedFactory.Zero;
		}
		return Fixed.FromDouble(Math.Pow(a.ToDouble(), b.ToDouble()));
	}

	/// <summary>The natural logarithm.</summary>
	internal static Fixed Log(Fixed a)
	{
		return Fixed.FromDouble(Math.Log(a.ToDouble()));
	}

	/// <summary>A curved random offset: the square of a draw from -1 to 1 gathers values near zero.</summary>
	internal static Fixed Curve(Fixed a)
	{
		return FixedMath.Square(a);
	}

	internal static Fixed dbn(Fixed a) { return FixedMath.Square(a); }
	internal static Fixed Squared(Fixed a) { return FixedMath.Square(a); }
	internal static Fixed dbs(Fixed a) { return FixedMath.Sqrt(a); }
	internal static Fixed dbr(Fixed a, Fixed b) { return FixedMath.Pow(a, b); }
	internal static Fixed dbp(Fixed a) { return FixedMath.Log(a); }

	// Fixed: rounding

	internal static int FloorToInt(Fixed a)
	{
		return (int)(a.bbv >> Fixed.FracBits);
	}

	internal static int dbu(Fixed a) { return Fixed.RoundToInt(a); }

	// Fixed: angles in 4096 steps per turn, read from the sine table

	/// <summary>The sine of an angle in 4096 steps per turn, interpolated between table entries.</summary>
	internal static Fixed Sin(Fixed angle)
	{
		int index = (int)(angle.bbv >> Fixed.FracBits);
		Fixed low = FixedFactory.Sin(index);
		Fixed fraction = new Fixed(angle.bbv & (Fixed.Unit - 1));
		return FixedMath.Lerp(low, FixedFactory.Sin(index + 1), fraction);
	}

	internal static Fixed Cos(Fixed angle)
	{
		return FixedMath.Sin(Fixed.Add(angle, FixedFactory.TableSize / 4));
	}

	internal static Fixed dca(Fixed angle) { return FixedMath.Sin(angle); }
	internal static Fixed dcb(Fixed angle) { return FixedMath.Cos(angle); }

	/// <summary>
	/// The angle whose cosine is a, from 0 to 2048 steps, found in the sine table so that it
	/// matches Cos.
	/// </summary>
	internal static Fixed dbz(Fixed a)
	{
		a = FixedMath.Clamp(a, Fixed.Negate(FixedFactory.One), FixedFactory.One);
		int low = 0;
		int high = FixedFactory.TableSize / 2;
		// Cosine falls over 0..2048: find the last step whose cosine is still at least a.
		while (high - low > 1)
		{
			int middle = (low + high) / 2;
			if (FixedFactory.dex(middle).bbv >= a.bbv)
			{
				low = middle;
			}
			else
			{
				high = middle;
			}
		}
		Fixed top = FixedFactory.dex(low);
		Fixed drop = Fixed.Subtract(top, FixedFactory.dex(high));
		Fixed fraction = drop.bbv > 0 ? FixedMath.Min(FixedFactory.One, Fixed.Divide(Fixed.Subtract(top, a), drop)) : FixedFactory.Zero;
		return Fixed.Add(fraction, low);
	}

	/// <summary>The angle of the point (b, a) in radians, from -pi to pi.</summary>
	internal static Fixed dbt(Fixed a, Fixed b)
	{
		return Fixed.FromDouble(Math.Atan2(a.ToDouble(), b.ToDouble()));
	}

	// Integer and float helpers

	/// <summary>The remainder of a / b, from 0 to b - 1.</summary>
	internal static int Modulo(int a, int b)
	{
		int r = a % b;
		return (r < 0) ? r + b : r;
	}

	/// <summary>The number of bits needed to write a (0 for 0).</summary>
	internal static int dan(int a)
	{
		int bits = 0;
		for (uint v = (uint)a; v != 0; v >>= 1)
		{
			bits++;
		}
		return bits;
	}

	internal static int SquaredInt(int a)
	{
		return a * a;
	}

	internal static float Squared(float a)
	{
		return a * a;
	}

	internal static float Clamp01(float a)
	{
		return Mathf.Clamp01(a);
	}

	/// <summary>x raised to power, with x first raised to floor.</summary>
	internal static float Curve(float x, float power, float floor)
	{
		return (float)Math.Pow(Math.Max(x, floor), power);
	}

	/// <summary>A square root that flattens large values.</summary>
	internal static float Smooth(float a)
	{
		return (float)Math.Sqrt(a);
	}

	/// <summary>A factor per frame of 1/60 s, raised to the number of such frames in one game frame.</summary>
	internal static float FramePow(float a)
	{
		return (float)Math.Pow(a, CGameTe.FrameTimeMs.ToFloat() * 60f);
	}

	/// <summary>Reads a float from text; on failure the value is left and false is returned.</summary>
	internal static bool TryParseFloat(string text, ref float value)
	{
		float parsed;
		if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
		{
			return false;
		}
		value = parsed;
		return true;
	}

	/// <summary>The remainder of a / b, from 0 to b.</summary>
	internal static float dbd(float a, float b)
	{
		float r = a % b;
		return (r < 0f) ? r + b : r;
	}

	/// <summary>from + (to - from) * weight + bias.</summary>
	internal static float dal(float from, float to, float weight, float bias)
	{
		return from + (to - from) * weight + bias;
	}

	/// <summary>The Catmull-Rom spline through b and c (t from 0 to 1), with a and d as outer points.</summary>
	internal static float dap(float a, float b, float c, float d, float t)
	{
		return 0.5f * (2f * b + (c - a) * t + (2f * a - 5f * b + 4f * c - d) * t * t + (3f * b - a - 3f * c + d) * t * t * t);
	}

	/// <summary>center * (value / center) ^ power: a scale in percent, exaggerated around center.</summary>
	internal static float dbf(float value, float center, float power)
	{
		return center * (float)Math.Pow(value / center, power);
	}

	internal static int czy(int a) { return FixedMath.SquaredInt(a); }
	internal static float czx(float a) { return FixedMath.Squared(a); }
	internal static float Sqr(float a) { return FixedMath.Squared(a); }
	internal static float Ease(float x, float power, float floor) { return FixedMath.Curve(x, power, floor); }
	internal static int dbb(int a, int b) { return FixedMath.Modulo(a, b); }
	internal static int WrapIndex(int a, int b) { return FixedMath.Modulo(a, b); }
	internal static bool dax(string text, ref float value) { return FixedMath.TryParseFloat(text, ref value); }

	internal static float daz(string text)
	{
		float value = 0f;
		FixedMath.TryParseFloat(text, ref value);
		return value;
	}

	// Vector, rotation and matrix helpers

	internal static bool IsNear(Vector3 a, Vector3 b)
	{
		return a == b;
	}

	internal static bool dch(Vector3 a, Vector3 b) { return FixedMath.IsNear(a, b); }

	/// <summary>The angle from a to b in degrees, signed by the turn around axis.</summary>
	internal static float dck(Vector3 a, Vector3 b, Vector3 axis)
	{
		float lengths = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
		if (lengths < 1E-15f)
		{
			return 0f;
		}
		float angle = (float)(Math.Acos(Mathf.Clamp(Vector3.Dot(a, b) / lengths, -1f, 1f)) * 180.0 / Math.PI);
		return (Vector3.Dot(axis, Vector3.Cross(a, b)) < 0f) ? -angle : angle;
	}

	/// <summary>A position reflected along the axis.</summary>
	internal static Vector3 dcf(Vector3 a, FixedMath.MotionCurve axis)
	{
		switch (axis)
		{
		case FixedMath.MotionCurve.X:
			a.x = -a.x;
			break;
		case FixedMath.MotionCurve.Y:
			a.y = -a.y;
			break;
		case FixedMath.MotionCurve.Z:
			a.z = -a.z;
			break;
		}
		return a;
	}

	/// <summary>A rotation reflected along the axis: the two other components change sign.</summary>
	internal static Quaternion dce(Quaternion a, FixedMath.MotionCurve axis)
	{
		switch (axis)
		{
		case FixedMath.MotionCurve.X:
			return new Quaternion(a.x, -a.y, -a.z, a.w);
		case FixedMath.MotionCurve.Y:
			return new Quaternion(-a.x, a.y, -a.z, a.w);
		case FixedMath.MotionCurve.Z:
			return new Quaternion(-a.x, -a.y, a.z, a.w);
		}
		return a;
	}

	/// <summary>A rotation of degrees around the x axis.</summary>
	internal static Matrix4x4 dbg(float degrees)
	{
		return Matrix4x4.Rotate(Quaternion.Euler(degrees, 0f, 0f));
	}

	/// <summary>A rotation of degrees around the y axis.</summary>
	internal static Matrix4x4 dbh(float degrees)
	{
		return Matrix4x4.Rotate(Quaternion.Euler(0f, degrees, 0f));
	}
}
