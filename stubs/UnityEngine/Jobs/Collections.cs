// Stand-in for Unity.Collections: NativeArray and NativeSlice over unmanaged memory, and the allocator enums.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
	public enum Allocator
	{
		Invalid = 0,
		None = 1,
		Temp = 2,
		TempJob = 3,
		Persistent = 4,
	}

	public enum NativeArrayOptions
	{
		UninitializedMemory = 0,
		ClearMemory = 1,
	}

	// A fixed-length array in unmanaged memory: copies of the struct share the same elements, as in Unity.
	public unsafe struct NativeArray<T> : IDisposable where T : struct
	{
		private void* m_Buffer;
		private int m_Length;
		private Allocator m_Allocator;

		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
			if (allocator <= Allocator.None)
				throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
			nuint bytes = (nuint)length * (nuint)Unsafe.SizeOf<T>();
			this.m_Buffer = options == NativeArrayOptions.ClearMemory ? NativeMemory.AllocZeroed(Math.Max(bytes, 1)) : NativeMemory.Alloc(Math.Max(bytes, 1));
			this.m_Length = length;
			this.m_Allocator = allocator;
		}

		// A new array holding a copy of the elements of a managed array.
		public NativeArray(T[] array, Allocator allocator)
			: this(array.Length, allocator, NativeArrayOptions.UninitializedMemory)
		{
			for (int i = 0; i < array.Length; i++)
				this[i] = array[i];
		}

		private NativeArray(void* buffer, int length)
		{
			this.m_Buffer = buffer;
			this.m_Length = length;
			this.m_Allocator = Allocator.None;
		}

		public int Length { get { return this.m_Length; } }

		public bool IsCreated { get { return this.m_Buffer != null; } }

		public T this[int index]
		{
			get
			{
				this.CheckIndex(index);
				return Unsafe.Read<T>((byte*)this.m_Buffer + (long)index * Unsafe.SizeOf<T>());
			}
			set
			{
				this.CheckIndex(index);
				Unsafe.Write((byte*)this.m_Buffer + (long)index * Unsafe.SizeOf<T>(), value);
			}
		}

		private void CheckIndex(int index)
		{
			if (this.m_Buffer == null)
				throw new ObjectDisposedException("The NativeArray has been deallocated.");
			if ((uint)index >= (uint)this.m_Length)
				throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of '{1}' Length.", index, this.m_Length));
		}

		// The same memory seen as elements of another type; expectedTypeSize is the size of T.
		public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct
		{
			long bytes = (long)this.m_Length * expectedTypeSize;
			if (bytes % Unsafe.SizeOf<U>() != 0)
				throw new InvalidOperationException("Types and length don't fit together");
			return new NativeArray<U>(this.m_Buffer, (int)(bytes / Unsafe.SizeOf<U>()));
		}

		// Frees the memory it allocated; a view of memory it does not own (Reinterpret) only forgets it.
		public void Dispose()
		{
			if (this.m_Buffer == null)
				throw new ObjectDisposedException("The NativeArray is already disposed.");
			if (this.m_Allocator > Allocator.None)
				NativeMemory.Free(this.m_Buffer);
			this.m_Buffer = null;
			this.m_Length = 0;
		}

		public static implicit operator NativeSlice<T>(NativeArray<T> array)
		{
			return new NativeSlice<T>(array.m_Buffer, array.m_Length);
		}
	}

	// A view of consecutive elements of a NativeArray.
	public unsafe struct NativeSlice<T> where T : struct
	{
		private readonly void* m_Buffer;
		private readonly int m_Length;

		internal NativeSlice(void* buffer, int length)
		{
			this.m_Buffer = buffer;
			this.m_Length = length;
		}

		public int Length { get { return this.m_Length; } }

		public T this[int index]
		{
			get
			{
				this.CheckIndex(index);
				return Unsafe.Read<T>((byte*)this.m_Buffer + (long)index * Unsafe.SizeOf<T>());
			}
			set
			{
				this.CheckIndex(index);
				Unsafe.Write((byte*)this.m_Buffer + (long)index * Unsafe.SizeOf<T>(), value);
			}
		}

		private void CheckIndex(int index)
		{
			if ((uint)index >= (uint)this.m_Length)
				throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of '{1}' Length.", index, this.m_Length));
		}
	}

	// Marks a job field that the job only reads.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class ReadOnlyAttribute : Attribute
	{
	}
}

namespace Unity.Collections.LowLevel.Unsafe
{
	// Lifts the safety system's aliasing checks on a job's container field (there are none here).
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute
	{
	}
}
