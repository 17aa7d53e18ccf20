using System;
using UnityEngine;

// The art of a menu or of an item: slots, each a texture of Menu/Art/ (or a plain colour) over a part of
// the 1280x720 screen. An art file (Menu/<Name>.Art) has a slot a line, '#' starting a comment:
//   TEXTURE X Y WIDTH HEIGHT [0xAARRGGBB]     TEXTURE "-" for the colour alone
// A slot without a size fills the area it is drawn in.
internal class MenuArtSet : TextureGroup
{
	// The shader properties of the materials the game sets textures on.
	internal static readonly int TextureMain = Shader.PropertyToID("_MainTex");

	internal static readonly int TextureMetallicGloss = Shader.PropertyToID("_MetallicGlossMap");

	internal static readonly int TextureAlpha = Shader.PropertyToID("_AlphaTex");

	internal class ArtSlot
	{
		// The texture's name under Menu/Art/ ("-": none).
		internal string TextureName = "-";

		internal Texture2D Texture;

		internal Rect Area;

		internal Color Color = Color.white;

		// The texture was looked for (and is missing when Texture is still null).
		internal bool Tried;
	}

	internal MenuArtSet.ArtSlot[] Slots = new MenuArtSet.ArtSlot[0];

	private readonly TextureLoader m_Loader = new TextureLoader(8);

	// An art with one slot, the texture name, filling the area it is drawn in.
	internal MenuArtSet(string texture)
	{
		this.Slots = new MenuArtSet.ArtSlot[] { new MenuArtSet.ArtSlot { TextureName = texture } };
	}

	private MenuArtSet()
	{
	}

	// The art file name (single: name is the texture itself, as by the one-slot constructor).
	internal static MenuArtSet Load(string name, bool mustExist, bool single)
	{
		if (single)
		{
			return new MenuArtSet(name);
		}
		string text = FileUtil.ReadText(name + ".Art", false);
		MenuArtSet art = new MenuArtSet();
		if (text == null)
		{
			if (mustExist)
			{
				Debug.LogWarningFormat("Warning: can't find art '{0}.Art'\n", name);
			}
			return art;
		}
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line[0] == '#')
			{
				continue;
			}
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			MenuArtSet.ArtSlot slot = new MenuArtSet.ArtSlot { TextureName = words[0] };
			if (words.Length >= 5)
			{
				slot.Area = new Rect((float)IniFile.ToDouble(words[1], 0.0), (float)IniFile.ToDouble(words[2], 0.0), (float)IniFile.ToDouble(words[3], 0.0), (float)IniFile.ToDouble(words[4], 0.0));
			}
			if (words.Length >= 6)
			{
				slot.Color = CMenu.ParseColor(words[5]);
			}
			Array.Resize(ref art.Slots, art.Slots.Length + 1);
			art.Slots[art.Slots.Length - 1] = slot;
		}
		return art;
	}

	// Whether textures of this format have an alpha channel.
	internal static bool HasAlpha(TextureFormat format)
	{
		return format != TextureFormat.RGB24;
	}

	// Draws the slots into area, which stands for the whole 1280x720 screen of the art.
	internal void Draw(Rect area, bool keepAspect)
	{
		float scaleX = area.width / RectUtil.Width;
		float scaleY = area.height / RectUtil.Height;
		if (keepAspect)
		{
			scaleX = scaleY = Mathf.Min(scaleX, scaleY);
		}
		Color color = GUI.color;
		foreach (MenuArtSet.ArtSlot slot in this.Slots)
		{
			if (slot.Texture == null && !slot.Tried && slot.TextureName != "-")
			{
				slot.Tried = true;
				slot.Texture = this.m_Loader.Load("Menu/Art/" + slot.TextureName, true);
			}
			Rect rect = area;
			if (slot.Area.width > 0f)
			{
				rect = new Rect(area.x + slot.Area.x * scaleX, area.y + slot.Area.y * scaleY, slot.Area.width * scaleX, slot.Area.height * scaleY);
			}
			if (slot.Texture == null && slot.TextureName != "-")
			{
				continue;
			}
			GUI.color = color * slot.Color;
			RectUtil.DrawTexture(rect, (slot.Texture != null) ? slot.Texture : Texture2D.whiteTexture);
		}
		GUI.color = color;
	}

	internal override void Release()
	{
		this.m_Loader.cxr();
		foreach (MenuArtSet.ArtSlot slot in this.Slots)
		{
			slot.Texture = null;
			slot.Tried = false;
		}
	}
}
