// Skill mode of a match (CCourt.Mode3, setting SkillMode).
internal enum GameMode
{
	Normal,
	Balanced,
}
