// Stand-in for Unity's immediate-mode GUI: nothing is drawn; drawn text goes to the console and buttons answer the user's clicks.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
		}

		public static void Label(Rect position, string text)
		{
			UserActions.Drawn(position, text, false);
		}

		// True once when the user's click names this button's text.
		public static bool Button(Rect position, string text)
		{
			return UserActions.Drawn(position, text, true);
		}
	}

	public static class GUIUtility
	{
		// The clipboard of a headless run: it only lives in the program.
		public static string systemCopyBuffer { get; set; } = "";
	}

	public sealed class Event
	{
		internal Event(EventType type)
		{
			this.type = type;
		}

		// Set by FrameLoop while OnGUI runs.
		public static Event current { get; internal set; }

		public EventType type { get; }
	}

	public enum EventType
	{
		Repaint = 7,
		Layout = 8
	}
}
