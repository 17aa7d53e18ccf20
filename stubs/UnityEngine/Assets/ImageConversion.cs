// Stand-in for Unity's ImageConversion: reads 8-bit RGB and RGBA PNG files (not interlaced) into a texture.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Reads a PNG by joining its IDAT chunks, inflating them with zlib, undoing each row's filter
	/// and flipping rows to bottom-up. Unity's LoadImage also reads JPG and other PNG kinds. This
	/// stub reads only 8-bit RGB or RGBA PNGs that are not interlaced, and gives false for anything
	/// else.
	/// </summary>
	public static class ImageConversion
	{
		// False, with the texture left as it was, for data that isn't such a PNG file.
		public static bool LoadImage(Texture2D tex, byte[] data)
		{
			if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
			{
				return false;
			}
			int width = 0, height = 0, channels = 0;
			MemoryStream idat = new MemoryStream();
			for (int pos = 8; pos + 8 <= data.Length;)
			{
				int length = ImageConversion.ReadInt(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (type == "IHDR")
				{
					width = ImageConversion.ReadInt(data, pos + 8);
					height = ImageConversion.ReadInt(data, pos + 12);
					channels = data[pos + 17] == 6 ? 4 : (data[pos + 17] == 2 ? 3 : 0);
					if (data[pos + 16] != 8 || data[pos + 20] != 0 || channels == 0)
					{
						return false;
					}
				}
				else if (type == "IDAT")
				{
					idat.Write(data, pos + 8, length);
				}
				pos += length + 12;
			}
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0, n;
				while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0)
				{
					read += n;
				}
			}
			byte[] previous = new byte[stride];
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				int row = y * (stride + 1);
				byte[] line = new byte[stride];
				for (int i = 0; i < stride; i++)
				{
					int left = i >= channels ? line[i - channels] : 0;
					int up = previous[i];
					int upLeft = i >= channels ? previous[i - channels] : 0;
					int x = raw[row + 1 + i];
					switch (raw[row])
					{
					case 1: x += left; break;
					case 2: x += up; break;
					case 3: x += (left + up) / 2; break;
					case 4: x += ImageConversion.Paeth(left, up, upLeft); break;
					}
					line[i] = (byte)x;
				}
				for (int px = 0; px < width; px++)
				{
					int o = px * channels;
					// PNG rows run from the top, texture rows from the bottom.
					pixels[(height - 1 - y) * width + px] = new Color32(line[o], line[o + 1], line[o + 2], channels == 4 ? line[o + 3] : (byte)255);
				}
				previous = line;
			}
			tex.Reinitialize(width, height);
			tex.SetPixels32(pixels);
			return true;
		}

		private static int ReadInt(byte[] data, int pos)
		{
			return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c);
		}
	}
}
