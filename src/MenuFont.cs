using UnityEngine;

// How RectUtil prints text: colour, shadow, size, line height and alignment. GameSettings keeps the
// default one and a template of its settings to restore it from (ApplyParams).
internal class MenuFont
{
	internal Color Color = Color.white;

	internal Color ShadowColor = new Color(0f, 0f, 0f, 0.5f);

	internal float Size = 18f;

	internal float LineHeight = 24f;

	internal RectUtil.Align AlignH = RectUtil.Align.Near;

	internal RectUtil.Align AlignV = RectUtil.Align.Near;

	// Takes every setting of the template.
	internal void ApplyParams(MenuFont template)
	{
		if (template == null)
		{
			return;
		}
		this.Color = template.Color;
		this.ShadowColor = template.ShadowColor;
		this.Size = template.Size;
		this.LineHeight = template.LineHeight;
		this.AlignH = template.AlignH;
		this.AlignV = template.AlignV;
	}
}
