// Why the game stops or drops back to the menu (CGame.Quit, SetError, ReportError).
internal enum ErrorCode
{
	None,
	BadIniFile,
	LicenseError,
	ReturnToMenu,
	DrawFailed,
	InvalidBracket
}
