/// <summary>
/// Init sets the slope and offset from two points, and Evaluate applies them to x. When the x
/// difference fails Fixed.ddc, Init logs an error and falls back to FixedFactory.him and
/// Fixed.dek(y1 + y2 via ddi, 2).
/// </summary>
internal class CurveFormula
{
	private Fixed slope;

	private Fixed offset;

	private Fixed Evaluate(Fixed x)
	{
		return Fixed.ddi(Fixed.ddo(x, slope), offset);
	}

	private void Init(Fixed x1, Fixed y1, Fixed x2, Fixed y2)
	{
		Fixed dx = Fixed.ddj(x1, x2);
		if (Fixed.ddc(dx))
		{
			slope = Fixed.ddp(Fixed.ddj(y1, y2), dx);
			offset = Fixed.ddj(y1, Fixed.ddo(slope, x1));
			return;
		}
		UnityEngine.Debug.LogErrorFormat("Error: can't init Formula with ({0:g}, {1:g}) - ({2:g}, {3:g})\n", x1.dde(), y1.dde(), x2.dde(), y2.dde());
		slope = FixedFactory.him;
		offset = Fixed.dek(Fixed.ddi(y1, y2), 2);
	}
}
