// Style bits of a court player: PlayerController.Status is 1 << (byte)Bank.Style, so each member
// is the bit of the PlayStyle of the same name.
[System.Flags]
internal enum StatusFlags
{
	fvr = 1 << (int)PlayStyle.fvr,
	Injured = fvr,
	fvy = 1 << (int)PlayStyle.fvy,
	Tired = fvy,
}
