// Talent index (CPlayerBnk.Talent, PlayerController.Modifiers); StartRank, just past the 18
// talents, stands for the start rank in SetPlayerTalent.
internal enum LimbSet
{
	fty = 7,
	StartRank = 18,
}
