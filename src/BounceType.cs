// Row of PlayerController.ComboTable (0-2) of the combo in progress; est means none.
internal enum BounceType
{
	esm,
	esq,
	esr,
	est,
	None = est,
}
