// Stand-in for Unity's Graphics and ScreenCapture: texture copies on the CPU; nothing is drawn.
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		// A desktop graphics card, as Unity reports by default.
		public static GraphicsTier activeTier { get; } = GraphicsTier.Tier3;

		// Only mip level 0 is kept, so only it is copied.
		public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
		{
			Graphics.CopyTexture(src, srcElement, srcMip, 0, 0, src.width, src.height, dst, dstElement, dstMip, 0, 0);
		}

		public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
		{
			if (srcMip == 0 && dstMip == 0 && src is Texture2D from && dst is Texture2D to)
			{
				Texture2D.CopyPixels(from, srcX, srcY, srcWidth, srcHeight, to, dstX, dstY);
			}
		}
	}

	public static class ScreenCapture
	{
		// Nothing is drawn, so the picture of the screen is blank; it is written as a PNG file.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = superSize > 1 ? superSize : 1;
			Texture2D shot = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGBA32, false);
			File.WriteAllBytes(filename, shot.EncodeToPNG());
		}
	}
}
