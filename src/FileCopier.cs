using System.IO;

/// <summary>
/// Copies the first bytes of one stream into another, from their current positions; used to copy
/// a save chunk from a scratch file into the save.
/// </summary>
internal class FileCopier
{
	internal static void elj(Stream source, Stream target, int count)
	{
		byte[] buffer = new byte[4096];
		while (count > 0)
		{
			int read = source.Read(buffer, 0, System.Math.Min(buffer.Length, count));
			if (read <= 0)
			{
				break;
			}
			target.Write(buffer, 0, read);
			count -= read;
		}
	}
}
