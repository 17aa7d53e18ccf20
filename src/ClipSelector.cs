// A fixed-point 3x3 rotation matrix, set to a turn about an axis and applied to vectors
// (PlayerController.workMatrix, used to tilt and turn a shot's target).
internal class ClipSelector
{
	internal Fixed[] m = new Fixed[9];

	// Sets the matrix to the rotation about the unit vector axis whose sine and cosine are given
	// (Rodrigues' formula: cos I + sin [axis]x + (1 - cos) axis axis^T).
	internal void SetRotation(FixedVector axis, Fixed sin, Fixed cos)
	{
		Fixed rest = Fixed.Subtract(1, cos);
		Fixed[] a = new Fixed[] { axis.x, axis.y, axis.d };
		for (int row = 0; row < 3; row++)
		{
			for (int col = 0; col < 3; col++)
			{
				Fixed value = Fixed.Multiply(Fixed.Multiply(a[row], a[col]), rest);
				if (row == col)
				{
					value = Fixed.Add(value, cos);
				}
				this.m[row * 3 + col] = value;
			}
		}
		// The cross-product part: [axis]x has -z, y in row 0, z, -x in row 1 and -y, x in row 2.
		this.m[1] = Fixed.Subtract(this.m[1], Fixed.Multiply(a[2], sin));
		this.m[2] = Fixed.Add(this.m[2], Fixed.Multiply(a[1], sin));
		this.m[3] = Fixed.Add(this.m[3], Fixed.Multiply(a[2], sin));
		this.m[5] = Fixed.Subtract(this.m[5], Fixed.Multiply(a[0], sin));
		this.m[6] = Fixed.Subtract(this.m[6], Fixed.Multiply(a[1], sin));
		this.m[7] = Fixed.Add(this.m[7], Fixed.Multiply(a[0], sin));
	}

	// The matrix times the vector.
	internal static FixedVector Rotate(ClipSelector g, FixedVector v)
	{
		Fixed[] m = g.m;
		return new FixedVector(
			Fixed.Add(Fixed.Add(Fixed.Multiply(m[0], v.x), Fixed.Multiply(m[1], v.y)), Fixed.Multiply(m[2], v.d)),
			Fixed.Add(Fixed.Add(Fixed.Multiply(m[3], v.x), Fixed.Multiply(m[4], v.y)), Fixed.Multiply(m[5], v.d)),
			Fixed.Add(Fixed.Add(Fixed.Multiply(m[6], v.x), Fixed.Multiply(m[7], v.y)), Fixed.Multiply(m[8], v.d)));
	}
}
