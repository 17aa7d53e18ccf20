using System;

/// <summary>
/// A fixed-point number: the raw long bbv counts steps of 2^-29, so one unit is 536870912 steps
/// (lengths are in cm, times in ms or s, angles in 4096 steps per turn). Products round toward
/// minus infinity (an arithmetic shift), quotients toward zero (integer division), so every run and
/// every machine computes the same numbers.
/// </summary>
internal struct Fixed
{
	/// <summary>
	/// The whole part gets the other 34 bits of the long, so values up to about ±1.7e10 fit.
	/// </summary>
	internal const int FracBits = 29;

	internal const long Unit = 1L << FracBits;

	/// <summary>
	/// Two values are equal exactly when this field is; every comparison below reads only this
	/// field.
	/// </summary>
	internal long bbv;

	/// <summary>
	/// The overload is chosen by argument type: new Fixed(1L) is one raw step, but new Fixed(1) is
	/// one whole unit.
	/// </summary>
	internal Fixed(long raw)
	{
		this.bbv = raw;
	}

	internal Fixed(int whole)
	{
		// Widening before the shift matters: a 32-bit shift by 29 would overflow for any whole of
		// 4 or more.
		this.bbv = (long)whole << FracBits;
	}

	/// <summary>
	/// Reads a decimal such as "0.77", "-1.5" or "185" up to its first other character; nine
	/// decimals at most are used, and the last step is rounded to nearest.
	/// </summary>
	internal Fixed(string text)
	{
		int i = 0;
		while (i < text.Length && char.IsWhiteSpace(text[i]))
		{
			i++;
		}
		// The sign is noted here but applied to whole and fraction together at the end, so "-0.5"
		// keeps its sign even though its whole part is 0.
		bool negative = i < text.Length && text[i] == '-';
		if (i < text.Length && (text[i] == '-' || text[i] == '+'))
		{
			i++;
		}
		long whole = 0;
		// Reading stops at the first non-digit, so "185cm" reads as 185 and text with no digits
		// gives zero.
		while (i < text.Length && text[i] >= '0' && text[i] <= '9')
		{
			whole = whole * 10 + (text[i++] - '0');
		}
		long fraction = 0;
		long scale = 1;
		if (i < text.Length && text[i] == '.')
		{
			for (i++; i < text.Length && text[i] >= '0' && text[i] <= '9'; i++)
			{
				// Digits after the ninth are stepped over but not added, which keeps fraction
				// below 10^9 and fraction << 29 inside a long.
				if (scale < 1000000000L)
				{
					fraction = fraction * 10 + (text[i] - '0');
					scale *= 10;
				}
			}
		}
		// The scale / 2 term rounds to nearest. For "0.77": fraction 77, scale 100, (77 *
		// 536870912 + 50) / 100 = 413390602 raw.
		long raw = (whole << FracBits) + ((fraction << FracBits) + scale / 2) / scale;
		// Negating the rounded magnitude makes "-x" exactly the negative of "x".
		this.bbv = negative ? -raw : raw;
	}

	// Conversions

	internal static Fixed FromInt(int a)
	{
		return new Fixed(a);
	}

	internal static Fixed FromFloat(float a)
	{
		// Going through double keeps the float exact before scaling; the cast to long then
		// truncates toward zero, so 1.5f gives exactly 805306368.
		return new Fixed((long)((double)a * Fixed.Unit));
	}

	internal static Fixed FromDouble(double a)
	{
		return new Fixed((long)(a * Fixed.Unit));
	}

	/// <summary>The whole part, truncated toward zero.</summary>
	internal int ToInt()
	{
		// Division truncates toward zero, so -1.5 gives -1, where a right shift would give -2.
		return (int)(this.bbv / Fixed.Unit);
	}

	internal static int ToInt(Fixed a)
	{
		return a.ToInt();
	}

	internal double ToDouble()
	{
		return (double)this.bbv / Fixed.Unit;
	}

	internal float ToFloat()
	{
		return (float)this.ToDouble();
	}

	/// <summary>The nearest whole number, halves rounded up.</summary>
	internal static int RoundToInt(Fixed a)
	{
		// Adding half a unit and then shifting floors the sum: 2.5 gives 3, -2.5 gives -2 and -2.7
		// gives -3.
		return (int)((a.bbv + Fixed.Unit / 2) >> FracBits);
	}

	internal static Fixed dda(int a) { return Fixed.FromInt(a); }
	internal static Fixed dda(float a) { return Fixed.FromFloat(a); }
	internal static int ddb(Fixed a) { return a.ToInt(); }
	internal static int Truncate(Fixed a) { return a.ToInt(); }
	internal int Truncate() { return this.ToInt(); }
	internal static int Round(Fixed a) { return Fixed.RoundToInt(a); }
	internal int RoundToInt() { return Fixed.RoundToInt(this); }
	internal static Fixed dcu(float a) { return Fixed.FromFloat(a); }
	/// <summary>
	/// Unlike dda, dcv reads its int as hundredths: dcv(50) is 0.5, while dda(50) is 50.
	/// </summary>
	internal static Fixed dcv(int a) { return FixedFactory.Percent(a); }
	internal int dcm() { return this.ToInt(); }
	internal int dcn() { return Fixed.RoundToInt(this); }
	internal float dde() { return this.ToFloat(); }

	// Sign and zero

	internal static bool IsNonZero(Fixed a)
	{
		return a.bbv != 0;
	}

	internal static bool IsZero(Fixed a)
	{
		return a.bbv == 0;
	}

	internal static Fixed Negate(Fixed a)
	{
		return new Fixed(-a.bbv);
	}

	internal static bool ddc(Fixed a) { return Fixed.IsNonZero(a); }
	internal static Fixed ddf(Fixed a) { return Fixed.Negate(a); }

	/// <summary>Negative when the signs of a and b differ (zero counts as positive).</summary>
	internal static long dds(Fixed a, Fixed b)
	{
		return a.bbv ^ b.bbv;
	}

	// Addition and subtraction

	internal static Fixed Add(Fixed a, Fixed b)
	{
		return new Fixed(a.bbv + b.bbv);
	}

	internal static Fixed Add(Fixed a, int b)
	{
		return new Fixed(a.bbv + ((long)b << FracBits));
	}

	internal static Fixed Add(int a, Fixed b)
	{
		return Fixed.Add(b, a);
	}

	internal static Fixed Subtract(Fixed a, Fixed b)
	{
		return new Fixed(a.bbv - b.bbv);
	}

	internal static Fixed Subtract(Fixed a, int b)
	{
		return new Fixed(a.bbv - ((long)b << FracBits));
	}

	internal static Fixed Subtract(int a, Fixed b)
	{
		return new Fixed(((long)a << FracBits) - b.bbv);
	}

	internal static Fixed Increment(Fixed a)
	{
		// This adds one whole unit, not one raw step.
		return Fixed.Add(a, 1);
	}

	internal static Fixed ddi(Fixed a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed ddj(Fixed a, Fixed b) { return Fixed.Subtract(a, b); }
	internal static Fixed ddk(Fixed a, int b) { return Fixed.Add(a, b); }
	internal static Fixed ddl(Fixed a, int b) { return Fixed.Subtract(a, b); }
	internal static Fixed ddk(Fixed a, uint b) { return Fixed.Add(a, (int)b); }
	internal static Fixed ddl(Fixed a, uint b) { return Fixed.Subtract(a, (int)b); }
	internal static Fixed dem(int a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed del(int a, Fixed b) { return Fixed.Subtract(a, b); }
	internal static Fixed deu(sbyte a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed ddg(Fixed a) { return Fixed.Increment(a); }
	internal static Fixed Add2(Fixed a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed AddInt(Fixed a, int b) { return Fixed.Add(a, b); }
	internal static Fixed Offset(Fixed a, int b) { return Fixed.Add(a, b); }
	internal static Fixed IntAdd(int a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed IntPlus(int a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed AddTo(int a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed AddToInt(int a, Fixed b) { return Fixed.Add(a, b); }
	/// <summary>
	/// Scale and FromLevel add a to b; they do not multiply.
	/// </summary>
	internal static Fixed Scale(sbyte a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed FromLevel(sbyte a, Fixed b) { return Fixed.Add(a, b); }
	internal static Fixed Sub(Fixed a, Fixed b) { return Fixed.Subtract(a, b); }
	internal static Fixed SubInt(Fixed a, int b) { return Fixed.Subtract(a, b); }
	internal static Fixed SubtractInt(Fixed a, int b) { return Fixed.Subtract(a, b); }
	internal static Fixed IntSubtract(int a, Fixed b) { return Fixed.Subtract(a, b); }
	internal static Fixed SubFrom(int a, Fixed b) { return Fixed.Subtract(a, b); }

	// Multiplication, division and shifts

	/// <summary>The 128-bit product shifted back by 29 bits, so it rounds toward minus infinity.</summary>
	internal static Fixed Multiply(Fixed a, Fixed b)
	{
		long low;
		long high = Math.BigMul(a.bbv, b.bbv, out low);
		// This takes bits 29 to 92 of the 128-bit product. high << 35 gives the upper 35 bits, and
		// low is shifted as unsigned so its sign bit is not smeared into them. Together this is a
		// floor division by 2^29: -1 raw step times 0.5 is -268435456, which becomes -1 raw step.
		return new Fixed((high << (64 - FracBits)) | (long)((ulong)low >> FracBits));
	}

	internal static Fixed Multiply(Fixed a, int b)
	{
		// An int factor needs no rescaling, so the raw value is just multiplied, with no rounding.
		return new Fixed(a.bbv * b);
	}

	internal static Fixed Multiply(int a, Fixed b)
	{
		return new Fixed(a * b.bbv);
	}

	/// <summary>Integer division of the raw value shifted up by 29 bits, so it rounds toward zero.</summary>
	internal static Fixed Divide(Fixed a, Fixed b)
	{
		long x = a.bbv;
		// This is true when x << 29 keeps every bit, meaning |a| is under 32 units; larger
		// dividends take the Int128 path. A zero divisor throws on either path.
		if (x == (x << FracBits) >> FracBits)
		{
			// For 1 / 3: 2^58 / (3 * 2^29) = 178956970 raw, truncated toward zero, so -1 / 3 gives
			// -178956970.
			return new Fixed((x << FracBits) / b.bbv);
		}
		return new Fixed((long)(((Int128)x << FracBits) / b.bbv));
	}

	internal static Fixed Divide(Fixed a, int b)
	{
		// The raw value is divided directly by an int, so this truncates toward zero and throws on
		// zero.
		return new Fixed(a.bbv / b);
	}

	internal static Fixed Divide(int a, Fixed b)
	{
		return Fixed.Divide(new Fixed(a), b);
	}

	/// <summary>The remainder of a / b, with the sign of a.</summary>
	internal static Fixed ModInt(Fixed a, int b)
	{
		// The divisor is scaled to raw units, and C#'s % keeps the dividend's sign: -2.5 mod 2
		// gives -0.5.
		return new Fixed(a.bbv % ((long)b << FracBits));
	}

	internal static Fixed ShiftLeft(Fixed a, int b)
	{
		// This multiplies by 2^b. C# masks a long shift count to its low six bits.
		return new Fixed(a.bbv << b);
	}

	/// <summary>An arithmetic shift: halving rounds toward minus infinity.</summary>
	internal static Fixed ShiftRight(Fixed a, int b)
	{
		// -1 raw step shifted by 1 stays -1, not 0.
		return new Fixed(a.bbv >> b);
	}

	internal static Fixed ddo(Fixed a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed ddp(Fixed a, Fixed b) { return Fixed.Divide(a, b); }
	internal static Fixed dei(Fixed a, int b) { return Fixed.Multiply(a, b); }
	internal static Fixed dek(Fixed a, int b) { return Fixed.Divide(a, b); }
	internal static Fixed deh(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed dej(int a, Fixed b) { return Fixed.Divide(a, b); }
	internal static Fixed den(short a, Fixed b) { return Fixed.Multiply(a, b); }
	/// <summary>
	/// With the default b of 1, ddm doubles and ddn halves.
	/// </summary>
	internal static Fixed ddm(Fixed a, int b = 1) { return Fixed.ShiftLeft(a, b); }
	internal static Fixed ddn(Fixed a, int b = 1) { return Fixed.ShiftRight(a, b); }
	internal static Fixed Mul(Fixed a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed MulInt(Fixed a, int b) { return Fixed.Multiply(a, b); }
	internal static Fixed MultiplyInt(Fixed a, int b) { return Fixed.Multiply(a, b); }
	internal static Fixed IntMultiply(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed IntTimes(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed Times(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed ScaleBy(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed ScaleInt(int a, Fixed b) { return Fixed.Multiply(a, b); }
	internal static Fixed Div(Fixed a, Fixed b) { return Fixed.Divide(a, b); }
	internal static Fixed DivInt(Fixed a, int b) { return Fixed.Divide(a, b); }
	internal static Fixed DivideInt(Fixed a, int b) { return Fixed.Divide(a, b); }
	internal static Fixed IntDivide(int a, Fixed b) { return Fixed.Divide(a, b); }
	internal static Fixed DivFrom(int a, Fixed b) { return Fixed.Divide(a, b); }
	internal static Fixed DivFromInt(int a, Fixed b) { return Fixed.Divide(a, b); }

	// Comparisons

	internal static bool Equal(Fixed a, Fixed b)
	{
		return a.bbv == b.bbv;
	}

	internal static bool Equal(Fixed a, int b)
	{
		// The int is shifted up to raw units, so the test is exact: 2.0 equals 2, but 2 plus one
		// raw step does not.
		return a.bbv == (long)b << FracBits;
	}

	internal static bool LessThan(Fixed a, Fixed b)
	{
		return a.bbv < b.bbv;
	}

	internal static bool LessThan(Fixed a, int b)
	{
		return a.bbv < (long)b << FracBits;
	}

	internal static bool LessThan(int a, Fixed b)
	{
		return (long)a << FracBits < b.bbv;
	}

	internal static bool LessOrEqual(Fixed a, Fixed b)
	{
		return a.bbv <= b.bbv;
	}

	internal static bool LessOrEqual(Fixed a, int b)
	{
		return a.bbv <= (long)b << FracBits;
	}

	internal static bool GreaterThan(Fixed a, Fixed b)
	{
		return a.bbv > b.bbv;
	}

	internal static bool GreaterThan(Fixed a, int b)
	{
		return a.bbv > (long)b << FracBits;
	}

	internal static bool GreaterOrEqual(Fixed a, Fixed b)
	{
		return a.bbv >= b.bbv;
	}

	internal static bool GreaterOrEqual(Fixed a, int b)
	{
		return a.bbv >= (long)b << FracBits;
	}

	internal static bool GreaterOrEqual(int a, Fixed b)
	{
		return (long)a << FracBits >= b.bbv;
	}

	internal static bool ddq(Fixed a, Fixed b) { return Fixed.Equal(a, b); }
	internal static bool ddr(Fixed a, Fixed b) { return !Fixed.Equal(a, b); }
	internal static bool ddt(Fixed a, int b) { return Fixed.Equal(a, b); }
	internal static bool ddu(Fixed a, int b) { return !Fixed.Equal(a, b); }
	internal static bool ddv(Fixed a, Fixed b) { return Fixed.GreaterOrEqual(a, b); }
	internal static bool ddw(Fixed a, Fixed b) { return Fixed.GreaterThan(a, b); }
	internal static bool ddx(Fixed a, Fixed b) { return Fixed.LessThan(a, b); }
	internal static bool ddy(Fixed a, Fixed b) { return Fixed.LessOrEqual(a, b); }
	internal static bool ded(Fixed a, int b) { return Fixed.LessThan(a, b); }
	internal static bool dee(Fixed a, int b) { return Fixed.LessOrEqual(a, b); }
	internal static bool def(Fixed a, int b) { return Fixed.GreaterThan(a, b); }
	internal static bool deg(Fixed a, int b) { return Fixed.GreaterOrEqual(a, b); }
	internal static bool ddz(int a, Fixed b) { return Fixed.LessThan(a, b); }
	internal static bool EqualsInt(Fixed a, int b) { return Fixed.Equal(a, b); }
	internal static bool NotEqual(Fixed a, Fixed b) { return !Fixed.Equal(a, b); }
	internal static bool NotEqualInt(Fixed a, int b) { return !Fixed.Equal(a, b); }
	internal static bool NotEqualsInt(Fixed a, int b) { return !Fixed.Equal(a, b); }
	internal static bool Less(Fixed a, Fixed b) { return Fixed.LessThan(a, b); }
	internal static bool Below(Fixed a, Fixed b) { return Fixed.LessThan(a, b); }
	internal static bool Below(Fixed a, int b) { return Fixed.LessThan(a, b); }
	internal static bool LessInt(Fixed a, int b) { return Fixed.LessThan(a, b); }
	internal static bool LessThanInt(Fixed a, int b) { return Fixed.LessThan(a, b); }
	internal static bool LessOrEqualInt(Fixed a, int b) { return Fixed.LessOrEqual(a, b); }
	internal static bool AtMost(Fixed a, Fixed b) { return Fixed.LessOrEqual(a, b); }
	internal static bool AtMost(Fixed a, int b) { return Fixed.LessOrEqual(a, b); }
	internal static bool Greater(Fixed a, Fixed b) { return Fixed.GreaterThan(a, b); }
	internal static bool Above(Fixed a, Fixed b) { return Fixed.GreaterThan(a, b); }
	internal static bool Exceeds(Fixed a, Fixed b) { return Fixed.GreaterThan(a, b); }
	internal static bool GreaterInt(Fixed a, int b) { return Fixed.GreaterThan(a, b); }
	internal static bool GreaterThanInt(Fixed a, int b) { return Fixed.GreaterThan(a, b); }
	internal static bool ExceedsInt(Fixed a, int b) { return Fixed.GreaterThan(a, b); }
	internal static bool AtLeast(Fixed a, Fixed b) { return Fixed.GreaterOrEqual(a, b); }
	internal static bool AtLeast(Fixed a, int b) { return Fixed.GreaterOrEqual(a, b); }
	internal static bool GreaterOrEqualInt(Fixed a, int b) { return Fixed.GreaterOrEqual(a, b); }
	internal static bool IntGreaterOrEqual(int a, Fixed b) { return Fixed.GreaterOrEqual(a, b); }
}
