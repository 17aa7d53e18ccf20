using System.IO;
using System.Text;

// An open text file (CSV and HTML exports, ini files the game writes, the log): strings go out as
// plain text.
internal class CsvHandle : FileUtil
{
	internal CsvHandle(Stream stream, string path) : base(stream, path)
	{
	}

	internal override void WriteString(string value)
	{
		this.Write(value ?? string.Empty);
	}

	internal void eli(string text)
	{
		this.Write(text);
	}

	// The rest of the file as text.
	internal string ReadAll()
	{
		using (StreamReader reader = new StreamReader(this.ixo, Encoding.UTF8, true, 4096, true))
		{
			return reader.ReadToEnd();
		}
	}
}
