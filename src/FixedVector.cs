/// <summary>
/// A vector of three Fixed: x across the court, y along it, d the height.
/// </summary>
internal struct FixedVector
{
	internal Fixed x;

	internal Fixed y;

	internal Fixed d;

	internal FixedVector(Fixed x, Fixed y, Fixed d)
	{
		this.x = x;
		this.y = y;
		this.d = d;
	}

	internal Fixed z
	{
		get { return this.d; }
		set { this.d = value; }
	}

	internal Fixed PosD
	{
		get { return this.d; }
	}

	internal Fixed PosY
	{
		get { return this.y; }
	}

	/// <summary>Component 0, 1 or 2: x, y or d.</summary>
	internal Fixed this[int index]
	{
		get
		{
			return (index == 0) ? this.x : ((index == 1) ? this.y : this.d);
		}
		set
		{
			if (index == 0)
			{
				this.x = value;
			}
			else if (index == 1)
			{
				this.y = value;
			}
			else
			{
				this.d = value;
			}
		}
	}

	/// <summary>The size of a FixedVector in a saved stream: three 8-byte raw values.</summary>
	internal static int cqr()
	{
		return 3 * sizeof(long);
	}

	internal static FixedVector Add(FixedVector a, FixedVector b)
	{
		return new FixedVector(Fixed.Add(a.x, b.x), Fixed.Add(a.y, b.y), Fixed.Add(a.d, b.d));
	}

	internal static FixedVector Subtract(FixedVector a, FixedVector b)
	{
		return new FixedVector(Fixed.Subtract(a.x, b.x), Fixed.Subtract(a.y, b.y), Fixed.Subtract(a.d, b.d));
	}

	internal static FixedVector Scale(FixedVector a, Fixed b)
	{
		return new FixedVector(Fixed.Multiply(a.x, b), Fixed.Multiply(a.y, b), Fixed.Multiply(a.d, b));
	}

	internal static FixedVector cqy(FixedVector a, FixedVector b) { return FixedVector.Add(a, b); }
	internal static FixedVector cqz(FixedVector a, FixedVector b) { return FixedVector.Subtract(a, b); }
	internal static FixedVector crd(FixedVector a, Fixed b) { return FixedVector.Scale(a, b); }

	/// <summary>Divides each component by b.</summary>
	internal static FixedVector cre(FixedVector a, Fixed b)
	{
		return new FixedVector(Fixed.Divide(a.x, b), Fixed.Divide(a.y, b), Fixed.Divide(a.d, b));
	}

	/// <summary>The dot product.</summary>
	internal static Fixed crf(FixedVector a, FixedVector b)
	{
		return Fixed.Add(Fixed.Add(Fixed.Multiply(a.x, b.x), Fixed.Multiply(a.y, b.y)), Fixed.Multiply(a.d, b.d));
	}

	/// <summary>The cross product.</summary>
	internal static FixedVector crg(FixedVector a, FixedVector b)
	{
		return new FixedVector(Fixed.Subtract(Fixed.Multiply(a.y, b.d), Fixed.Multiply(a.d, b.y)), Fixed.Subtract(Fixed.Multiply(a.d, b.x), Fixed.Multiply(a.x, b.d)), Fixed.Subtract(Fixed.Multiply(a.x, b.y), Fixed.Multiply(a.y, b.x)));
	}

	/// <summary>The opposite vector, -a (the outward normals of a rectangle are axis, -normal, -axis, normal).</summary>
	internal static FixedVector cra(FixedVector a)
	{
		return new FixedVector(Fixed.Negate(a.x), Fixed.Negate(a.y), Fixed.Negate(a.d));
	}

	internal Fixed Magnitude()
	{
		return FixedMath.Sqrt(this.cri());
	}

	/// <summary>The squared length.</summary>
	internal Fixed cri()
	{
		return FixedVector.crf(this, this);
	}

	/// <summary>Scales the vector to length 1 and returns the length it had; a zero vector stays zero.</summary>
	internal Fixed Normalize()
	{
		Fixed length = this.Magnitude();
		if (Fixed.IsNonZero(length))
		{
			this = FixedVector.cre(this, length);
		}
		return length;
	}

	internal Fixed crh() { return this.Magnitude(); }
	internal Fixed GetVelocity() { return this.Magnitude(); }
	internal Fixed crj() { return this.Normalize(); }

	/// <summary>Writes x, y and d, as Load reads them.</summary>
	internal void cqs(FileUtil file)
	{
		file.ekn(this.x);
		file.ekn(this.y);
		file.ekn(this.d);
	}

	internal void Load(FileUtil file)
	{
		this.x = file.ejw();
		this.y = file.ejw();
		this.d = file.ejw();
	}
}
