// Flags of menus (CMenu.Flags) and of their items (ScriptHost.Flags), and RectUtil's blend mode. They
// are plain ints because callers mix them with raw masks (host.Flags & 256).
internal static class MenuFlag
{
	// RectUtil.SetBlend: draw without alpha blending.
	internal const int Opaque = 1;

	// The menu covers the whole screen: the court is neither drawn nor updated behind it.
	internal const int FullScreen = 2;

	// The menu shows the match HUD behind it.
	internal const int ShowHud = 4;

	// The menu lays over a running game (pause and in-game menus): the match keeps its state.
	internal const int RunsGame = 8;

	// The menu's opening script runs again every frame while it is on top (a menu that waits for
	// something, with if).
	internal const int Refresh = 16;

	// Item: a slide wraps from one end of its range to the other.
	internal const int Wrap = 256;

	// Item: its value may be set directly (Localizer.EditValue, a 0..1 position).
	internal const int EditValue = 512;

	// Item: once clicked, its value is the text the user types (Localizer.Typing) until Return.
	internal const int Typed = 1024;

	// Item: it takes part in a random pick (Localizer.RandomRatio).
	internal const int Random = 65536;
}
