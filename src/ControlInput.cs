/// <summary>
/// Holds two integers, Button and Axe, with no behaviour of its own.
/// </summary>
internal class ControlInput
{
	internal int Button;

	internal int Axe;
}
