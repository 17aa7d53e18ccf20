// Stand-in for Unity's Vector2: a 2-D float vector with Unity's math.
using System;

namespace UnityEngine
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Only zero is defined here; Unity's Vector2 also has one, up, down, left and right.
		/// </summary>
		public static Vector2 zero { get { return new Vector2(0f, 0f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return this.x;
					case 1: return this.y;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: this.x = value; break;
					case 1: this.y = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
		}

		public float magnitude { get { return (float)Math.Sqrt(this.x * this.x + this.y * this.y); } }

		public float sqrMagnitude { get { return this.x * this.x + this.y * this.y; } }

		public Vector2 normalized
		{
			get
			{
				Vector2 v = this;
				v.Normalize();
				return v;
			}
		}

		public void Set(float newX, float newY)
		{
			this.x = newX;
			this.y = newY;
		}

		public void Normalize()
		{
			float mag = this.magnitude;
			if (mag > 1E-05f)
				this = this / mag;
			else
				this = Vector2.zero;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

		public static bool operator ==(Vector2 lhs, Vector2 rhs) { return (lhs - rhs).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector2 lhs, Vector2 rhs) { return !(lhs == rhs); }

		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public bool Equals(Vector2 other) { return this.x == other.x && this.y == other.y; }
		public override bool Equals(object other) { return other is Vector2 v && this.Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(this.x, this.y); }

		public override string ToString()
		{
			return string.Format("({0:F2}, {1:F2})", this.x, this.y);
		}
	}
}
