using System;
using UnityEngine;

// The box of a menu item on the 1280x720 menu screen: its Position plus an Offset, its
// area relative to that (Area, also gqw), its Art and the text it prints.
internal class LayoutBox
{
	// Where items go when the menu file does not place them: a column from (Left, Top), Step apart.
	internal const int Left = 160;

	internal const int Top = 160;

	internal const int Step = 36;

	// The width of a column of items with their values.
	internal const int Column = 640;

	[Flags]
	internal enum LayoutFlags
	{
		None = 0,
		// The first of a run of boxes, printed in the header colour.
		Header = 1,
		Selected = 2,
		// The box was resized to its art.
		Resized = 4,
		// Drawn as a button: Draw tells whether it was clicked.
		Button = 8,
	}

	// The name warnings quote: the item's text as written in the menu file.
	internal string lu = string.Empty;

	internal string Text = string.Empty;

	internal Vector2 Position;

	internal Vector2 Offset;

	internal Rect Area = new Rect(0f, 0f, 400f, 32f);

	internal MenuArtSet Art;

	internal ref Rect gqw
	{
		get { return ref this.Area; }
	}

	// Draws the art and the text at origin; returns true when the box is a button the user clicked.
	internal bool Draw(CMenu menu, Vector2 origin, LayoutBox.LayoutFlags flags)
	{
		Rect rect = this.Area;
		rect.position += origin + this.Position + this.Offset;
		if (this.Art != null)
		{
			this.Art.Draw(rect, false);
		}
		if (this.Text.Length == 0)
		{
			return false;
		}
		Color color = GUI.color;
		if ((flags & LayoutBox.LayoutFlags.Header) != 0)
		{
			GUI.color = color * new Color(1f, 0.85f, 0.3f, 1f);
		}
		else if ((flags & LayoutBox.LayoutFlags.Selected) != 0)
		{
			GUI.color = color * new Color(1f, 1f, 0.6f, 1f);
		}
		bool clicked = false;
		if ((flags & LayoutBox.LayoutFlags.Button) != 0)
		{
			clicked = RectUtil.Button(rect, this.Text);
		}
		else
		{
			RectUtil.Label(rect, this.Text);
		}
		GUI.color = color;
		return clicked;
	}
}
