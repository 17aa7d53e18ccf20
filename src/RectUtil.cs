using System.Text.RegularExpressions;
using UnityEngine;

// 2-D drawing of the menus and the HUD on a 1280x720 screen, scaled to the window (centred, keeping
// the 16:9 shape). Text goes through GUI.Label and GUI.Button, so that the stand-in shows it and its
// clicks reach the buttons.
internal static class RectUtil
{
	internal const float Width = 1280f;

	internal const float Height = 720f;

	internal enum Align
	{
		Near = 0,
		Center = 1,
		Far = 2,
	}

	// Markup put around a text by WithStyle ({style}text{}), left out when the text is drawn.
	private static readonly Regex Markup = new Regex(@"\{[^{}]*\}");

	// Print keeps this much room free at the left and right of the screen.
	internal static float m_ShrinkLx;

	internal static float m_ShrinkRx;

	private static MenuFont s_Font = new MenuFont();

	private static Vector2 s_Cursor;

	private static int s_Blend;

	// The window's width over its height.
	internal static float m_Ratio
	{
		get { return (float)Screen.width / Mathf.Max(1f, (float)Screen.height); }
	}

	private static float Scale
	{
		get { return Mathf.Min((float)Screen.width / RectUtil.Width, (float)Screen.height / RectUtil.Height); }
	}

	private static float OffsetX
	{
		get { return ((float)Screen.width - RectUtil.Width * RectUtil.Scale) * 0.5f; }
	}

	// A point of the menu screen in window pixels (from the top left).
	internal static Vector2 ToScreen(Vector2 point)
	{
		return new Vector2(point.x * RectUtil.Scale + RectUtil.OffsetX, point.y * RectUtil.Scale);
	}

	internal static Rect ToScreenRect(Rect rect)
	{
		Vector2 position = RectUtil.ToScreen(rect.position);
		return new Rect(position.x, position.y, rect.width * RectUtil.Scale, rect.height * RectUtil.Scale);
	}

	// A window x in pixels, on the menu screen.
	internal static float ScreenToMenuX(float x)
	{
		return (x - RectUtil.OffsetX) / RectUtil.Scale;
	}

	// A window y in pixels from the bottom (as cameras give it), on the menu screen.
	internal static float ScreenToMenuY(float y)
	{
		return ((float)Screen.height - y) / RectUtil.Scale;
	}

	// Where a world point shows on the menu screen through camera (z: its depth).
	internal static Vector3 WorldToMenu(Vector3 world, Camera camera)
	{
		Vector3 point = camera.WorldToScreenPoint(world);
		return new Vector3(RectUtil.ScreenToMenuX(point.x), RectUtil.ScreenToMenuY(point.y), point.z);
	}

	// The text with a style markup around it.
	internal static string WithStyle(string text, string style)
	{
		return "{" + style + "}" + text + "{}";
	}

	internal static Texture2D LoadTexture(string path, bool mustExist)
	{
		return FileUtil.LoadTexture(path, mustExist, false, false, false);
	}

	internal static void SetBlend(int mode)
	{
		RectUtil.s_Blend = mode;
	}

	// White at alpha, or grey for what lies in the background.
	internal static void ResetColor(bool dim, float alpha)
	{
		float grey = dim ? 0.6f : 1f;
		GUI.color = new Color(grey, grey, grey, alpha);
	}

	internal static void DrawTexture(Rect rect, Texture texture)
	{
		Color color = GUI.color;
		if ((RectUtil.s_Blend & MenuFlag.Opaque) != 0)
		{
			GUI.color = new Color(color.r, color.g, color.b, 1f);
		}
		GUI.DrawTextureWithTexCoords(RectUtil.ToScreenRect(rect), texture, new Rect(0f, 0f, 1f, 1f));
		GUI.color = color;
	}

	internal static void Label(Rect rect, string text)
	{
		GUI.Label(RectUtil.ToScreenRect(rect), RectUtil.Markup.Replace(text, string.Empty));
	}

	// Draws a button; true when it was clicked.
	internal static bool Button(Rect rect, string text)
	{
		return GUI.Button(RectUtil.ToScreenRect(rect), RectUtil.Markup.Replace(text, string.Empty));
	}

	internal static void SetFont(MenuFont font)
	{
		RectUtil.s_Font = font;
	}

	internal static void SetCursor(Vector2 position)
	{
		RectUtil.s_Cursor = position;
	}

	// The size text takes in the current font (an average glyph is half as wide as the font size).
	internal static void MeasureText(ref Vector2 size, string text)
	{
		string[] lines = RectUtil.Markup.Replace(text, string.Empty).Split('\n');
		float width = 0f;
		foreach (string line in lines)
		{
			width = Mathf.Max(width, (float)line.Length * RectUtil.s_Font.Size * 0.5f);
		}
		size = new Vector2(width, (float)lines.Length * RectUtil.s_Font.LineHeight);
	}

	// Prints the text (a format when args are given) at the cursor, a line at a time, and moves the
	// cursor below it.
	internal static void Print(string text, params object[] args)
	{
		if (args != null && args.Length > 0)
		{
			text = string.Format(text, args);
		}
		Color color = GUI.color;
		GUI.color = color * RectUtil.s_Font.Color;
		foreach (string line in text.Split('\n'))
		{
			float left = Mathf.Max(RectUtil.s_Cursor.x, RectUtil.m_ShrinkLx);
			RectUtil.Label(new Rect(left, RectUtil.s_Cursor.y, RectUtil.Width - RectUtil.m_ShrinkRx - left, RectUtil.s_Font.LineHeight), line);
			RectUtil.s_Cursor.y += RectUtil.s_Font.LineHeight;
		}
		GUI.color = color;
	}
}
