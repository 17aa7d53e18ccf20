// A screen rectangle held as its corners, in the 640x480 frame the court camera works in. X and Y
// are the left and top edges, Width and Height hold the right and bottom edges (CCourt grows it
// with Min/Max on them); ivp, ivq, ivr and ivs are the same four under the callers' other names.
internal class Rect2
{
	internal float X;
	internal float Y;
	internal float Width;
	internal float Height;

	internal Rect2(float left, float top, float right, float bottom)
	{
		this.X = left;
		this.Y = top;
		this.Width = right;
		this.Height = bottom;
	}

	internal float ivp { get { return this.X; } set { this.X = value; } }
	internal float ivq { get { return this.Y; } set { this.Y = value; } }
	internal float ivr { get { return this.Width; } set { this.Width = value; } }
	internal float ivs { get { return this.Height; } set { this.Height = value; } }

	internal void edx(Rect2 a)
	{
		this.CopyRange(a);
	}

	// Clips this rectangle to a.
	internal void ClipTo(Rect2 a)
	{
		this.X = System.Math.Max(this.X, a.X);
		this.Y = System.Math.Max(this.Y, a.Y);
		this.Width = System.Math.Min(this.Width, a.Width);
		this.Height = System.Math.Min(this.Height, a.Height);
	}
}
