// A ball position in plain floats (x, y across the court, d the height), as FixedFactory.dfe
// makes it from a FixedVector.
internal struct BallState3
{
	internal float x;
	internal float y;
	internal float d;

	// Byte size of the three fields.
	internal static int cox()
	{
		return 3 * sizeof(float);
	}
}
