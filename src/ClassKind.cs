// Outcome class of a player's last stroke (PlayerController.playState).
internal enum ClassKind
{
	Ready,
	eta,
	etb,
	etc,
	Mixed = etc,
	etd,
	Singles = etd,
}
