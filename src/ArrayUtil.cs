global using fn = ArrayUtil;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Array helpers (also reached as `fn`): creation of plain and jagged arrays, filled with new objects
// when asked, clearing, filling and copying (destination first).
internal static class ArrayUtil
{
	// ---- creation

	private static T NewItem<T>()
	{
		Type type = typeof(T);
		if (type.IsValueType || type.IsAbstract || type == typeof(string))
		{
			return default(T);
		}
		return (T)Activator.CreateInstance(type, true);
	}

	internal static T[] Create<T>(int count, bool fill = true)
	{
		T[] array = new T[count];
		for (int i = 0; fill && i < count; i++)
		{
			array[i] = ArrayUtil.NewItem<T>();
		}
		return array;
	}

	internal static T[] CreateArray<T>(int count, bool fill = true)
	{
		return ArrayUtil.Create<T>(count, fill);
	}

	internal static T[] InitArray<T>(int count, bool fill = true)
	{
		return ArrayUtil.Create<T>(count, fill);
	}

	internal static T[] cjw<T>(int count, bool fill = true)
	{
		return ArrayUtil.Create<T>(count, fill);
	}

	internal static T[][] CreateJagged<T>(int rows, int columns, bool fill = true)
	{
		T[][] array = new T[rows][];
		for (int i = 0; i < rows; i++)
		{
			array[i] = ArrayUtil.Create<T>(columns, fill);
		}
		return array;
	}

	// The rows only: the callers of object rows (checksum tables, country lists, outfit entries)
	// make each element themselves where they find it null.
	internal static T[][] cjx<T>(int rows, int columns, bool makeThemColrName = true)
	{
		return ArrayUtil.CreateJagged<T>(rows, columns, false);
	}

	internal static T[][] ckv<T>(int rows, int columns)
	{
		return ArrayUtil.CreateJagged<T>(rows, columns, true);
	}

	internal static T[][][] cjy<T>(int a, int b, int c, bool fill = true)
	{
		T[][][] array = new T[a][][];
		for (int i = 0; i < a; i++)
		{
			array[i] = ArrayUtil.CreateJagged<T>(b, c, fill);
		}
		return array;
	}

	// The arrays only, as cjx: the court's crowd grid makes each element where it finds it null.
	internal static T[][][][] cjz<T>(int a, int b, int c, int d, bool fill = true)
	{
		T[][][][] array = new T[a][][][];
		for (int i = 0; i < a; i++)
		{
			array[i] = ArrayUtil.cjy<T>(b, c, d, false);
		}
		return array;
	}

	// A copy of the array (null stays null).
	internal static T[] cjs<T>(T[] array)
	{
		return (array != null) ? (T[])array.Clone() : null;
	}

	// ---- clearing and filling

	// Every element of an array of any rank, or of the arrays it holds, set to value (cleared when
	// clear is set).
	private static void FillDeep<T>(Array array, T value, bool clear)
	{
		if (array == null)
		{
			return;
		}
		if (array.GetType().GetElementType().IsArray)
		{
			foreach (Array inner in array)
			{
				ArrayUtil.FillDeep(inner, value, clear);
			}
		}
		else if (clear)
		{
			Array.Clear(array);
		}
		else
		{
			MemoryMarshal.CreateSpan(ref Unsafe.As<byte, T>(ref MemoryMarshal.GetArrayDataReference(array)), array.Length).Fill(value);
		}
	}

	internal static void Clear<T>(T[] array)
	{
		Array.Clear(array);
	}

	internal static void ckh<T>(T[] array)
	{
		ArrayUtil.Clear(array);
	}

	// Arrays of any rank.
	internal static void Clear<T>(Array array)
	{
		Array.Clear(array);
	}

	internal static void ckh<T>(Array array)
	{
		Array.Clear(array);
	}

	internal static void Reset<T>(T[] array)
	{
		ArrayUtil.Clear(array);
	}

	internal static void ClearArray<T>(T[] array)
	{
		ArrayUtil.Clear(array);
	}

	internal static void ClearJagged<T>(T[][] array)
	{
		ArrayUtil.FillDeep(array, default(T), true);
	}

	internal static void cki<T>(T[][] array)
	{
		ArrayUtil.ClearJagged(array);
	}

	internal static void ClearAll<T>(Array array)
	{
		ArrayUtil.FillDeep(array, default(T), true);
	}

	// The first count elements (all of them for -1) set to value.
	internal static void Fill<T>(T[] array, T value, int count = -1)
	{
		Array.Fill(array, value, 0, (count < 0) ? array.Length : Math.Min(count, array.Length));
	}

	internal static void Fill<T>(T[][] array, T value)
	{
		ArrayUtil.FillDeep(array, value, false);
	}

	internal static void ckb<T>(T[] array, T value, int count = -1)
	{
		ArrayUtil.Fill(array, value, count);
	}

	internal static void FillArray<T>(T[] array, T value, int count = -1)
	{
		ArrayUtil.Fill(array, value, count);
	}

	// Arrays of any rank, jagged ones included.
	internal static void FillAll<T>(Array array, T value)
	{
		ArrayUtil.FillDeep(array, value, false);
	}

	internal static void ckc<T>(Array array, T value)
	{
		ArrayUtil.FillAll(array, value);
	}

	internal static void ckf<T>(Array array, T value)
	{
		ArrayUtil.FillAll(array, value);
	}

	internal static void FillSignedArray<T>(Array array, T value)
	{
		ArrayUtil.FillAll(array, value);
	}

	// ---- copying (into the first array, from index start on)

	internal static void Copy<T>(T[] to, T[] from, int start = 0)
	{
		Array.Copy(from, start, to, start, Math.Min(to.Length, from.Length) - start);
	}

	internal static void ckn<T>(T[] to, T[] from, int start = 0)
	{
		ArrayUtil.Copy(to, from, start);
	}

	internal static void ckn<T>(T[][] to, T[][] from, int start = 0)
	{
		for (int i = 0; i < Math.Min(to.Length, from.Length); i++)
		{
			ArrayUtil.Copy(to[i], from[i], start);
		}
	}

	internal static void dzi<T>(ref T a, ref T b)
	{
		ConfigStore.Swap(ref a, ref b);
	}
}
