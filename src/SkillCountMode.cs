// How a skill counts in a player's total (CPlayerBnk.SkillCategories): 0 raw, 1 raw but only for
// computer players with the option on, 2 through SkillToScore.
internal enum SkillCountMode
{
	dtq,
	fyz,
	fza,
}
