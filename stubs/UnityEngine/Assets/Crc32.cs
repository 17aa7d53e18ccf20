// Stand-in helper: the CRC-32 checksum (IEEE), used for PNG chunks and Animator.StringToHash.
namespace UnityEngine
{
	internal static class Crc32
	{
		private static readonly uint[] Table = Crc32.BuildTable();

		internal static uint Compute(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc = Crc32.Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}

		private static uint[] BuildTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}
	}
}
