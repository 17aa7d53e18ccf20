// Stand-in for Unity's Quaternion: rotations with Unity's conventions (Euler order Z, X, Y; degrees).
using System;

namespace UnityEngine
{
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return this.x;
					case 1: return this.y;
					case 2: return this.z;
					case 3: return this.w;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: this.x = value; break;
					case 1: this.y = value; break;
					case 2: this.z = value; break;
					case 3: this.w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
		}

		public Vector3 eulerAngles
		{
			get
			{
				// Inverse of Euler: q = Ry * Rx * Rz; read pitch from the rotated forward axis.
				float sinX = 2f * (this.w * this.x - this.y * this.z);
				float ex;
				float ey;
				float ez;
				if (Math.Abs(sinX) >= 0.99999f)
				{
					ex = (float)Math.Asin(Math.Sign(sinX)) * Mathf.Rad2Deg;
					ey = (float)Math.Atan2(-2f * (this.x * this.z - this.w * this.y), 1f - 2f * (this.y * this.y + this.z * this.z)) * Mathf.Rad2Deg;
					ez = 0f;
				}
				else
				{
					ex = (float)Math.Asin(sinX) * Mathf.Rad2Deg;
					ey = (float)Math.Atan2(2f * (this.x * this.z + this.w * this.y), 1f - 2f * (this.x * this.x + this.y * this.y)) * Mathf.Rad2Deg;
					ez = (float)Math.Atan2(2f * (this.x * this.y + this.w * this.z), 1f - 2f * (this.x * this.x + this.z * this.z)) * Mathf.Rad2Deg;
				}
				return new Vector3(Quaternion.WrapAngle(ex), Quaternion.WrapAngle(ey), Quaternion.WrapAngle(ez));
			}
			set
			{
				this = Quaternion.Euler(value);
			}
		}

		private static float WrapAngle(float degrees)
		{
			degrees %= 360f;
			return degrees < 0f ? degrees + 360f : degrees;
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return Quaternion.AngleAxis(y, Vector3.up) * Quaternion.AngleAxis(x, Vector3.right) * Quaternion.AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Quaternion.Euler(euler.x, euler.y, euler.z);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
				return Quaternion.identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		/// <summary>
		/// Dot is private in this stub, while Unity's Quaternion.Dot is public, so callers outside
		/// this struct cannot use it.
		/// </summary>
		private static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float n = Quaternion.Dot(rotation, rotation);
			if (n == 0f)
				return rotation;
			return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		/// <summary>
		/// Normalize is private in this stub, while Unity exposes a public static
		/// Quaternion.Normalize and a normalized property.
		/// </summary>
		private static Quaternion Normalize(Quaternion q)
		{
			float mag = (float)Math.Sqrt(Quaternion.Dot(q, q));
			if (mag < float.Epsilon)
				return Quaternion.identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		// Angle in degrees between two rotations.
		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = Math.Min(Math.Abs(Quaternion.Dot(a, b)), 1f);
			return dot > 0.999999f ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return Quaternion.LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		// Normalised linear blend along the shorter arc.
		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Quaternion.Dot(a, b) < 0f)
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Quaternion.Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		/// <summary>
		/// SlerpUnclamped is private and there is no Slerp in this stub, while Unity exposes both
		/// publicly; only RotateTowards reaches this code here.
		/// </summary>
		private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float dot = Quaternion.Dot(a, b);
			if (dot < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}
			if (dot > 0.9995f)
				return Quaternion.LerpUnclamped(a, b, t);
			float theta = (float)Math.Acos(Math.Min(dot, 1f));
			float sin = (float)Math.Sin(theta);
			float wa = (float)Math.Sin((1f - t) * theta) / sin;
			float wb = (float)Math.Sin(t * theta) / sin;
			return Quaternion.Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Quaternion.Angle(from, to);
			if (angle == 0f)
				return to;
			return Quaternion.SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f;
			float y2 = rotation.y * 2f;
			float z2 = rotation.z * 2f;
			float xx = rotation.x * x2;
			float yy = rotation.y * y2;
			float zz = rotation.z * z2;
			float xy = rotation.x * y2;
			float xz = rotation.x * z2;
			float yz = rotation.y * z2;
			float wx = rotation.w * x2;
			float wy = rotation.w * y2;
			float wz = rotation.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		// Unity treats rotations as equal when their dot product is within 1e-6 of one.
		public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Quaternion.Dot(lhs, rhs) > 0.999999f; }
		public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

		public bool Equals(Quaternion other) { return this.x == other.x && this.y == other.y && this.z == other.z && this.w == other.w; }
		public override bool Equals(object other) { return other is Quaternion q && this.Equals(q); }
		public override int GetHashCode() { return HashCode.Combine(this.x, this.y, this.z, this.w); }

		public override string ToString()
		{
			return string.Format("({0:F5}, {1:F5}, {2:F5}, {3:F5})", this.x, this.y, this.z, this.w);
		}
	}
}
