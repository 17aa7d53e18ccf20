// Flags shared between the menu script parser and the handlers.
internal static class GameFlags
{
	// Set before a command's parameters are parsed; a parameter that is missing clears it, and the
	// handler then warns that the command lacks parameters.
	internal static bool icz;
}
