/// <summary>
/// Holds First and Last HitResult values and a Count; Clear sets both values to bhx and Count to 0.
/// </summary>
internal class LinkedPair
{
	internal HitResult First;

	internal HitResult Last;

	internal int Count;

	internal void Clear()
	{
		Last = (First = HitResult.bhx);
		Count = 0;
	}
}
