using UnityEngine;

/// <summary>
/// Constants and constructors of Fixed, its conversions to and from floats and Vector3, and the
/// sine table. The table (Data/Sin.Tab) holds sin(2*pi*i/4096) for i = 0..4095, one decimal per
/// line; every sine and cosine of the game reads it, so every run computes the same numbers.
/// </summary>
internal class FixedFactory
{
	internal const int TableSize = 4096;

	internal static readonly Fixed Zero = new Fixed(0);

	internal static readonly Fixed One = new Fixed(1);

	internal static readonly Fixed Hundredth = FixedFactory.Percent(1);

	internal static readonly Fixed hip = FixedFactory.Percent(25);

	internal static readonly Fixed Half = FixedFactory.Percent(50);

	internal static readonly Fixed hir = new Fixed("3.141592654");

	/// <summary>The smallest positive Fixed, one raw step.</summary>
	internal static readonly Fixed Epsilon = new Fixed(1L);

	private static long[] SinTable;

	internal static Fixed him { get { return FixedFactory.Zero; } }
	internal static Fixed hin { get { return FixedFactory.One; } }
	internal static Fixed hio { get { return FixedFactory.Hundredth; } }
	internal static Fixed OnePercent { get { return FixedFactory.Hundredth; } }
	internal static Fixed OneHundredth { get { return FixedFactory.Hundredth; } }
	internal static Fixed Tolerance { get { return FixedFactory.Hundredth; } }
	internal static Fixed hiq { get { return FixedFactory.Half; } }
	internal static Fixed his { get { return FixedFactory.Epsilon; } }

	/// <summary>n hundredths.</summary>
	internal static Fixed Percent(int n)
	{
		return Fixed.Divide(new Fixed(n), 100);
	}

	/// <summary>n thousandths.</summary>
	internal static Fixed Permille(int n)
	{
		return Fixed.Divide(new Fixed(n), 1000);
	}

	/// <summary>n ten-thousandths.</summary>
	internal static Fixed dfb(int n)
	{
		return Fixed.Divide(new Fixed(n), 10000);
	}

	/// <summary>A hundredth of a.</summary>
	internal static Fixed PercentOf(Fixed a)
	{
		return Fixed.Divide(a, 100);
	}

	/// <summary>2 to the power -n.</summary>
	internal static Fixed FromShift(int n)
	{
		return Fixed.ShiftRight(FixedFactory.One, n);
	}

	/// <summary>
	/// The exponential decay e^-a: 1 at 0, falling toward 0 as a grows (its one caller takes
	/// 1 - Exp(10 * (level - 2)) as a speed factor that rises from 0 toward 1 with the level).
	/// </summary>
	internal static Fixed Exp(Fixed a)
	{
		return Fixed.FromDouble(System.Math.Exp(-a.ToDouble()));
	}

	internal static Fixed dey(int n) { return FixedFactory.Percent(n); }
	internal static Fixed FromPercent(int n) { return FixedFactory.Percent(n); }
	internal static Fixed dez(Fixed a) { return FixedFactory.PercentOf(a); }
	internal static Fixed dfa(int n) { return FixedFactory.Permille(n); }
	internal static Fixed FromPerMille(int n) { return FixedFactory.Permille(n); }
	// The only caller passes 1000000/fps, a frame in microseconds, for a frame time in ms.
	internal static Fixed FromRaw(int n) { return FixedFactory.Permille(n); }
	internal static float ToFloat(Fixed a) { return a.ToFloat(); }
	internal static float dfi(Fixed a) { return a.ToFloat(); }
	internal static Fixed dew(int n) { return Fixed.FromInt(n); }
	internal static Fixed FromInt(int n) { return Fixed.FromInt(n); }
	internal static Fixed FromWhole(int n) { return Fixed.FromInt(n); }
	internal static Fixed Units(int n) { return Fixed.FromInt(n); }
	internal static Fixed FromUnits(int n) { return Fixed.FromInt(n); }

	// Conversions

	/// <summary>The same axes: x, y and the height d become x, y and z.</summary>
	internal static Vector3 dff(ref FixedVector a)
	{
		return new Vector3(a.x.ToFloat(), a.y.ToFloat(), a.d.ToFloat());
	}

	internal static BallState3 dfe(ref FixedVector a)
	{
		BallState3 state = new BallState3();
		state.x = a.x.ToFloat();
		state.y = a.y.ToFloat();
		state.d = a.d.ToFloat();
		return state;
	}

	internal static FixedVector dfh(ref Vector3 a)
	{
		return new FixedVector(Fixed.FromFloat(a.x), Fixed.FromFloat(a.y), Fixed.FromFloat(a.z));
	}

	// The sine table

	/// <summary>
	/// Reads the table: 4096 lines, line i holding sin(2*pi*i/4096) as a decimal. A missing or
	/// short file is an error and leaves the previous table.
	/// </summary>
	internal static void LoadSinTable(string path)
	{
		string text = FileUtil.ReadText(path, false);
		string[] lines = (text == null) ? new string[0] : text.Split('\n');
		long[] table = new long[FixedFactory.TableSize];
		int count = 0;
		for (int i = 0; i < lines.Length && count < FixedFactory.TableSize; i++)
		{
			if (lines[i].Trim().Length > 0)
			{
				table[count++] = new Fixed(lines[i]).bbv;
			}
		}
		if (count < FixedFactory.TableSize)
		{
			Debug.LogErrorFormat("Error: can't load the sine table '{0}' ({1:D} values)\n", path, count);
			return;
		}
		FixedFactory.SinTable = table;
	}

	/// <summary>The sine of an angle in 4096 steps per turn.</summary>
	internal static Fixed Sin(int angle)
	{
		return new Fixed(FixedFactory.SinTable[angle & (FixedFactory.TableSize - 1)]);
	}

	/// <summary>The cosine of an angle in 4096 steps per turn.</summary>
	internal static Fixed dex(int angle)
	{
		return FixedFactory.Sin(angle + FixedFactory.TableSize / 4);
	}
}
