// Game difficulty passed to GameSettings.SetDifficulty; Default keeps the configured one.
internal enum Difficulty3
{
	Default = -1,
	Level0,
	Level1,
	Level2,
	Level3,
}
