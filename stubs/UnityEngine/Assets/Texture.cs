// Stand-in for Unity's textures: a Texture2D holds its pixels in memory (mip level 0); nothing goes to a GPU.
using System;
using System.IO;
using System.IO.Compression;
using Unity.Collections;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
	}

	public class Texture : Object
	{
		public int width { get; protected set; }

		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		private static Texture2D s_White;

		// The pixels of mip level 0, row by row from the bottom, in the layout of the format.
		private NativeArray<byte> m_Data;

		// The blank texture Resources.Load gives (the art is not shipped).
		private Texture2D() : this(2, 2, TextureFormat.RGBA32, false, false)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		/// <summary>
		/// The linear argument is ignored here, whereas in Unity it makes the texture's colours be
		/// read as linear rather than sRGB.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			this.format = textureFormat;
			this.mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
			// Only mip level 0 gets memory, even when mipmapCount is above 1, whereas Unity's raw
			// data for a mipmapped texture holds every level, so GetRawTextureData and
			// LoadRawTextureData have shorter lengths here. For example, a 300 by 200 RGBA32
			// texture with mipChain gets mipmapCount 9 (floor of log2 300 is 8, plus 1) but only
			// 300 * 200 * 4 = 240000 bytes.
			this.m_Data = new NativeArray<byte>(width * height * Texture2D.BytesPerPixel(textureFormat), Allocator.Persistent);
		}

		~Texture2D()
		{
			if (this.m_Data.IsCreated)
			{
				this.m_Data.Dispose();
			}
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (Texture2D.s_White == null)
				{
					Texture2D white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
					for (int i = 0; i < white.m_Data.Length; i++)
					{
						white.m_Data[i] = 255;
					}
					white.name = "UnityWhite";
					Texture2D.s_White = white;
				}
				return Texture2D.s_White;
			}
		}

		// Gives the texture a new size (and RGBA32 pixels), all transparent black.
		public bool Reinitialize(int width, int height)
		{
			this.m_Data.Dispose();
			this.width = width;
			this.height = height;
			this.format = TextureFormat.RGBA32;
			this.m_Data = new NativeArray<byte>(width * height * 4, Allocator.Persistent);
			return true;
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount { get; private set; }

		// The texture's own memory, seen as elements of T: writes go straight into the texture.
		public NativeArray<T> GetRawTextureData<T>() where T : struct
		{
			return this.m_Data.Reinterpret<T>(1);
		}

		public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
		{
			NativeArray<T> target = this.m_Data.Reinterpret<T>(1);
			if (data.Length < target.Length)
			{
				throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
			}
			for (int i = 0; i < target.Length; i++)
			{
				target[i] = data[i];
			}
		}

		public Color32[] GetPixels32()
		{
			Color32[] pixels = new Color32[this.width * this.height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = this.GetPixel32(i);
			}
			return pixels;
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length < this.width * this.height)
			{
				throw new ArgumentException("SetPixels32: the array does not cover the texture.");
			}
			for (int i = 0; i < this.width * this.height; i++)
			{
				this.SetPixel32(i, colors[i]);
			}
		}

		// Nothing to upload: the pixels in memory are the texture.
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		// Reads the active render target, which holds nothing because nothing is drawn: the area reads
		// back as transparent black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int tx = destX + x, ty = destY + y;
					if (tx >= 0 && ty >= 0 && tx < this.width && ty < this.height)
					{
						this.SetPixel32(ty * this.width + tx, default(Color32));
					}
				}
			}
		}

		// A PNG file of the pixels, 8-bit RGBA, rows from the top.
		public byte[] EncodeToPNG()
		{
			// Every format is written as RGBA with an alpha channel here, whereas Unity writes an
			// RGB24 texture as a PNG without alpha.
			MemoryStream raw = new MemoryStream();
			for (int y = this.height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < this.width; x++)
				{
					Color32 c = this.GetPixel32(y * this.width + x);
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(zlib);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			Texture2D.PutInt(header, 0, this.width);
			Texture2D.PutInt(header, 4, this.height);
			header[8] = 8;
			header[9] = 6;
			Texture2D.WriteChunk(png, "IHDR", header);
			Texture2D.WriteChunk(png, "IDAT", packed.ToArray());
			Texture2D.WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public byte[] EncodeToJPG(int quality)
		{
			return JpegEncoder.Encode(this.width, this.height, this.GetPixels32(), quality);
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

		// Copies a block of pixels of mip level 0 between textures of the same pixel size.
		internal static void CopyPixels(Texture2D src, int srcX, int srcY, int srcWidth, int srcHeight, Texture2D dst, int dstX, int dstY)
		{
			int bpp = Texture2D.BytesPerPixel(src.format);
			if (bpp != Texture2D.BytesPerPixel(dst.format))
			{
				throw new ArgumentException("Graphics.CopyTexture called with incompatible formats (src=" + src.format + ", dst=" + dst.format + ")");
			}
			for (int y = 0; y < srcHeight; y++)
			{
				int from = ((srcY + y) * src.width + srcX) * bpp;
				int to = ((dstY + y) * dst.width + dstX) * bpp;
				for (int i = 0; i < srcWidth * bpp; i++)
				{
					dst.m_Data[to + i] = src.m_Data[from + i];
				}
			}
		}

		private Color32 GetPixel32(int index)
		{
			int p = index * Texture2D.BytesPerPixel(this.format);
			switch (this.format)
			{
				case TextureFormat.Alpha8:
					return new Color32(255, 255, 255, this.m_Data[p]);
				case TextureFormat.RGB24:
					return new Color32(this.m_Data[p], this.m_Data[p + 1], this.m_Data[p + 2], 255);
				case TextureFormat.ARGB32:
					return new Color32(this.m_Data[p + 1], this.m_Data[p + 2], this.m_Data[p + 3], this.m_Data[p]);
				default:
					return new Color32(this.m_Data[p], this.m_Data[p + 1], this.m_Data[p + 2], this.m_Data[p + 3]);
			}
		}

		private void SetPixel32(int index, Color32 c)
		{
			int p = index * Texture2D.BytesPerPixel(this.format);
			switch (this.format)
			{
				case TextureFormat.Alpha8:
					this.m_Data[p] = c.a;
					break;
				case TextureFormat.RGB24:
					this.m_Data[p] = c.r;
					this.m_Data[p + 1] = c.g;
					this.m_Data[p + 2] = c.b;
					break;
				case TextureFormat.ARGB32:
					this.m_Data[p] = c.a;
					this.m_Data[p + 1] = c.r;
					this.m_Data[p + 2] = c.g;
					this.m_Data[p + 3] = c.b;
					break;
				default:
					this.m_Data[p] = c.r;
					this.m_Data[p + 1] = c.g;
					this.m_Data[p + 2] = c.b;
					this.m_Data[p + 3] = c.a;
					break;
			}
		}

		private static void PutInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
			{
				body[i] = (byte)type[i];
			}
			Array.Copy(data, 0, body, 4, data.Length);
			byte[] word = new byte[4];
			Texture2D.PutInt(word, 0, data.Length);
			png.Write(word, 0, 4);
			png.Write(body, 0, body.Length);
			Texture2D.PutInt(word, 0, (int)Crc32.Compute(body));
			png.Write(word, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth and format arguments are ignored and the stub holds no pixels, whereas Unity
		/// creates a render target in that format with a depth buffer of the given bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		// The render target that ReadPixels reads from; null is the screen.
		public static RenderTexture active { get; set; }
	}
}
