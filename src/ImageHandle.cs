using Unity.Collections;
using UnityEngine;

// The size and pixel layout of one texture of an outfit paint job (OutfitPaintJob); the pixels
// themselves are passed beside it to the ConfigStore pixel helpers (eah, eaj, eak, eal, eam).
internal struct ImageHandle
{
	// A texture is set.
	internal bool IsSet;

	internal int Width;

	internal int Height;

	internal TextureFormat Format;

	// Bytes per pixel of the raw data.
	internal int PixelSize;

	internal void Set(Texture2D texture, int mip)
	{
		this.IsSet = texture != null;
		if (!this.IsSet)
		{
			this.Width = this.Height = this.PixelSize = 0;
			return;
		}
		this.Width = Mathf.Max(1, texture.width >> mip);
		this.Height = Mathf.Max(1, texture.height >> mip);
		this.Format = texture.format;
		this.PixelSize = ImageHandle.BytesPerPixel(texture.format);
	}

	// A source texture whose raw bytes the job reads; the bytes are the texture's own, so the
	// handle never frees them.
	internal void Set(Texture2D texture, NativeArray<byte> data, int mip)
	{
		this.Set(texture, mip);
		this.IsSet &= data.IsCreated;
	}

	// Index of pixel (x, y) in the rows of the image.
	internal int IndexOf(int x, int y)
	{
		return y * this.Width + x;
	}

	internal void Clear()
	{
		this = default(ImageHandle);
	}

	internal static int BytesPerPixel(TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.Alpha8:
			return 1;
		case TextureFormat.RGB24:
			return 3;
		default:
			return 4;
		}
	}
}
