using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

// The game's file layer: the static helpers (paths, whole-file reads, listings, textures and bundles)
// and the open-file handle with its typed little-endian reads and writes.
//
// Paths: a rooted path is used as it is. A relative one names either a file of the game's own data,
// which ships in data/ beside the program, or a file of the user folder (profiles, saves, demos,
// exports, edited settings). Reading looks in the user folder first and then in data/, so a file the
// user saved or modded wins; writing always goes to the user folder, which is never inside data/.
// Names match case-insensitively, part by part (Tennis.ini finds Tennis.Ini).
//   data folder: $GAME_DATA_FOLDER, else the first "data" folder found from the program's folder upward.
//   user folder: $GAME_USER_FOLDER, else <local application data>/GameUser.
internal class FileUtil
{
	// How ehy names the files it lists.
	internal enum b
	{
		Full,
		BaseName,
		SubMeshes,
		Materials
	}

	// The image files an outfit texture may come as.
	internal static readonly string[] ixs = new string[] { ".png", ".jpg", ".tga" };

	// Ownership of the texture the last load gave: true when it was read from a file and the caller
	// has to destroy it, false for a shared asset.
	internal static bool ixv;

	// Whether the last file read came from the user folder, i.e. overrides (mods) the game's own.
	internal static bool ixw;

	// The chain of asset bundles (AssetNode) the animation lists are searched in; none here.
	internal static CommentList ixg;

	private static string s_DataFolder;

	private static AssetBundle s_Bundle;

	private static bool s_DiskFirst = true;

	// The open file: its stream, and whether strings go as plain text (CsvHandle) or as
	// zero-terminated UTF-8 (binary files).
	internal Stream ixo;

	private string m_Path;

	internal FileUtil(Stream stream, string path)
	{
		this.ixo = stream;
		this.m_Path = path;
	}

	// ---- folders and path resolution

	internal static string GetDataFolder()
	{
		string folder = Environment.GetEnvironmentVariable("GAME_DATA_FOLDER");
		if (!string.IsNullOrEmpty(folder))
		{
			return FileUtil.WithSlash(System.IO.Path.GetFullPath(folder));
		}
		if (FileUtil.s_DataFolder == null)
		{
			folder = null;
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); folder == null && dir != null; dir = dir.Parent)
			{
				if (Directory.Exists(System.IO.Path.Combine(dir.FullName, "data")))
				{
					folder = System.IO.Path.Combine(dir.FullName, "data");
				}
			}
			FileUtil.s_DataFolder = FileUtil.WithSlash(folder ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
		}
		return FileUtil.s_DataFolder;
	}

	internal static string GetRootPath()
	{
		string folder = Environment.GetEnvironmentVariable("GAME_USER_FOLDER");
		if (string.IsNullOrEmpty(folder))
		{
			folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameUser");
		}
		return FileUtil.WithSlash(System.IO.Path.GetFullPath(folder));
	}

	internal static string ehn()
	{
		return FileUtil.GetRootPath();
	}

	private static string WithSlash(string folder)
	{
		folder = folder.Replace('\\', '/');
		return folder.EndsWith("/") ? folder : folder + "/";
	}

	// The existing file or folder a name stands for (user folder first, then data), or null.
	internal static string FindFile(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		name = name.Replace('\\', '/');
		if (System.IO.Path.IsPathRooted(name))
		{
			return FileUtil.MatchCase("/", name.TrimStart('/'));
		}
		string found = FileUtil.MatchCase(FileUtil.GetRootPath(), name);
		FileUtil.ixw = found != null;
		return found ?? FileUtil.MatchCase(FileUtil.GetDataFolder(), name);
	}

	internal static string Locate(string path)
	{
		return FileUtil.FindFile(path);
	}

	// Where a file is written: its rooted path, or its place in the user folder. Existing folders are
	// matched whatever their case.
	private static string WritePath(string name)
	{
		name = name.Replace('\\', '/');
		string root = System.IO.Path.IsPathRooted(name) ? "/" : FileUtil.GetRootPath();
		string path = root.TrimEnd('/');
		string[] parts = name.Trim('/').Split('/');
		for (int i = 0; i < parts.Length; i++)
		{
			string next = FileUtil.MatchCase(path + "/", parts[i]);
			path = next ?? (path + "/" + parts[i]);
		}
		return path;
	}

	private static string MatchCase(string root, string relative)
	{
		string path = root.TrimEnd('/');
		foreach (string part in relative.Split('/'))
		{
			if (part.Length == 0 || part == ".")
			{
				continue;
			}
			string exact = path + "/" + part;
			if (part == ".." || File.Exists(exact) || Directory.Exists(exact))
			{
				path = exact;
				continue;
			}
			if (!Directory.Exists(path + "/"))
			{
				return null;
			}
			string match = null;
			foreach (string entry in Directory.EnumerateFileSystemEntries(path + "/"))
			{
				if (string.Equals(System.IO.Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
				{
					match = entry;
					break;
				}
			}
			if (match == null)
			{
				return null;
			}
			path = match.Replace('\\', '/');
		}
		return path;
	}

	private static string ReadPath(string name)
	{
		string path = FileUtil.FindFile(name);
		return (path != null && File.Exists(path)) ? path : null;
	}

	// ---- whole files

	internal static bool Exists(string path, bool anyFolder = true)
	{
		return FileUtil.ReadPath(path) != null;
	}

	internal static bool eil(string path, bool anyFolder = true)
	{
		return FileUtil.Exists(path, anyFolder);
	}

	// The whole text of a file, or null when there is none.
	internal static string ReadText(string path, bool shared = false)
	{
		byte[] bytes = FileUtil.ReadBytes(path, shared, 4096);
		if (bytes == null)
		{
			return null;
		}
		using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
		{
			return reader.ReadToEnd();
		}
	}

	internal static string ehb(string path, bool shared = false)
	{
		return FileUtil.ReadText(path, shared);
	}

	internal static string ejm(string path, bool shared = false)
	{
		return FileUtil.ReadText(path, shared);
	}

	// A shared read also opens a file another handle is still writing (the log, the running demo).
	internal static byte[] ReadBytes(string path, bool shared = false, int bufferSize = 4096)
	{
		string found = FileUtil.ReadPath(path);
		if (found == null)
		{
			return null;
		}
		using (FileStream stream = new FileStream(found, FileMode.Open, FileAccess.Read, shared ? FileShare.ReadWrite : FileShare.Read, Math.Max(1, bufferSize)))
		{
			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			return copy.ToArray();
		}
	}

	internal static void DeleteFile(string path)
	{
		// Only files of the user folder (or rooted ones) are ever deleted, never the game's data.
		string found = System.IO.Path.IsPathRooted(path) ? FileUtil.FindFile(path) : FileUtil.MatchCase(FileUtil.GetRootPath(), path.Replace('\\', '/'));
		if (found != null && File.Exists(found))
		{
			File.Delete(found);
		}
	}

	internal static void eim(string path)
	{
		FileUtil.DeleteFile(path);
	}

	// Keeps the previous version of a file as "<name>.bak" before it is overwritten.
	internal static void eix(string path)
	{
		string target = FileUtil.WritePath(path);
		if (File.Exists(target))
		{
			File.Copy(target, target + ".bak", true);
		}
	}

	internal static void Move(string from, string to)
	{
		string source = FileUtil.ReadPath(from);
		if (source == null)
		{
			return;
		}
		string target = FileUtil.WritePath(to);
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
		File.Move(source, target, true);
	}

	internal static void CreateFolder(string path)
	{
		Directory.CreateDirectory(FileUtil.WritePath(path));
	}

	internal static void CreateDirectory(string path)
	{
		FileUtil.CreateFolder(path);
	}

	internal static void eic(string path)
	{
		FileUtil.CreateFolder(path);
	}

	// A free name for a new file: the name itself, else the name with _0001, _0002... before its
	// extension, up to max.
	internal static string MakeUniqueName(string name, int max)
	{
		string stem = FileUtil.ChangeExtension(name, string.Empty);
		string extension = name.Substring(stem.Length);
		string candidate = name;
		for (int i = 1; i <= max && File.Exists(FileUtil.WritePath(candidate)); i++)
		{
			candidate = string.Format("{0}_{1:D4}{2}", stem, i, extension);
		}
		return FileUtil.WritePath(candidate);
	}

	// Deflate-compressed bytes.
	internal static byte[] Pack(byte[] data)
	{
		MemoryStream packed = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(packed, System.IO.Compression.CompressionLevel.Optimal, true))
		{
			deflate.Write(data, 0, data.Length);
		}
		return packed.ToArray();
	}

	// ---- names

	internal static string GetFileName(string path)
	{
		path = path.Replace('\\', '/');
		return path.Substring(path.LastIndexOf('/') + 1);
	}

	internal static string eiu(string path)
	{
		return FileUtil.GetFileName(path);
	}

	// The extension is replaced (or added); an empty one removes it.
	internal static string ChangeExtension(string path, string extension)
	{
		int dot = path.LastIndexOf('.');
		if (dot <= path.Replace('\\', '/').LastIndexOf('/'))
		{
			dot = path.Length;
		}
		return path.Substring(0, dot) + extension;
	}

	internal static string eis(string path, string extension)
	{
		return FileUtil.ChangeExtension(path, extension);
	}

	// The folder of path (with its '/') followed by another file name; an empty name gives the folder.
	internal static string ReplaceFileName(string path, string name)
	{
		path = path.Replace('\\', '/');
		return path.Substring(0, path.LastIndexOf('/') + 1) + name;
	}

	internal static string eit(string path, string name)
	{
		return FileUtil.ReplaceFileName(path, name);
	}

	internal static string GetDirectoryName(string path, string none)
	{
		string folder = FileUtil.ReplaceFileName(path, string.Empty);
		return (folder.Length != 0) ? folder : none;
	}

	// A player's name made safe as a file name.
	internal static string ehu(string name)
	{
		StringBuilder safe = new StringBuilder(name);
		foreach (char c in "\\/:*?\"<>|")
		{
			safe.Replace(c, '_');
		}
		return safe.ToString();
	}

	// ---- listings

	// The files of a folder that match a pattern, in both folders, each name once; with withFolder
	// they keep the folder in front so they can be opened.
	internal static string[] ehv(string folder, string pattern, bool withFolder, bool b, bool c, bool d)
	{
		List<string> names = FileUtil.ListFiles(folder, pattern);
		if (withFolder)
		{
			string prefix = (folder.Length == 0 || folder.EndsWith("/")) ? folder : folder + "/";
			for (int i = 0; i < names.Count; i++)
			{
				names[i] = prefix + names[i];
			}
		}
		return names.ToArray();
	}

	// Adds the matching files of a folder to a list of names, named as mode says (Full keeps the
	// extension), sorted if asked, skipping those already listed if asked.
	internal static string[] ehy(string folder, string pattern, bool a, bool b, string[] names, FileUtil.b mode, bool sort, bool unique)
	{
		List<string> list = new List<string>(names ?? new string[0]);
		foreach (string file in FileUtil.ListFiles(folder, pattern))
		{
			string name = (mode == FileUtil.b.Full) ? file : FileUtil.ChangeExtension(file, string.Empty);
			if (!unique || !list.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
			{
				list.Add(name);
			}
		}
		if (sort)
		{
			list.Sort(StringComparer.OrdinalIgnoreCase);
		}
		return list.ToArray();
	}

	private static List<string> ListFiles(string folder, string pattern)
	{
		List<string> names = new List<string>();
		string[] roots = System.IO.Path.IsPathRooted(folder) ? new string[] { "/" } : new string[] { FileUtil.GetRootPath(), FileUtil.GetDataFolder() };
		foreach (string root in roots)
		{
			string path = FileUtil.MatchCase(root, folder.Replace('\\', '/'));
			if (path == null || !Directory.Exists(path))
			{
				continue;
			}
			EnumerationOptions options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
			foreach (string file in Directory.EnumerateFiles(path, pattern, options))
			{
				string name = System.IO.Path.GetFileName(file);
				if (!names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
				{
					names.Add(name);
				}
			}
		}
		names.Sort(StringComparer.OrdinalIgnoreCase);
		return names;
	}

	// ---- opening

	// Opens a file: text files are CsvHandles; create makes a new one (in the user folder).
	internal static FileUtil Open(string path, bool text, FileAccess access, bool create, FileShare share)
	{
		string target = create ? FileUtil.WritePath(path) : FileUtil.ReadPath(path);
		if (target == null)
		{
			return null;
		}
		try
		{
			if (create)
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
			}
			FileStream stream = new FileStream(target, create ? FileMode.Create : FileMode.Open, create ? FileAccess.ReadWrite : access, share);
			return text ? new CsvHandle(stream, target) : new FileUtil(stream, target);
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
	}

	// An existing binary file, or null.
	internal static FileUtil OpenFile(string path, FileAccess access, bool shared = true)
	{
		return FileUtil.Open(path, false, access, false, shared ? FileShare.ReadWrite : FileShare.Read);
	}

	internal static FileUtil ehl(string path, FileAccess access, bool shared = true)
	{
		return FileUtil.OpenFile(path, access, shared);
	}

	// An existing text file opened to be added to, or null.
	internal static CsvHandle ehm(string path, FileAccess access)
	{
		return FileUtil.Open(path, true, access, false, FileShare.Read) as CsvHandle;
	}

	// A new (emptied) binary file.
	internal static FileUtil Create(string path)
	{
		return FileUtil.Open(path, false, FileAccess.ReadWrite, true, FileShare.Read);
	}

	// A new (emptied) file: a text one for a CSV export, else a binary one.
	internal static FileUtil eid(string path)
	{
		return FileUtil.Open(path, path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase), FileAccess.ReadWrite, true, FileShare.Read);
	}

	// A new (emptied) text file; its folder is made when asked.
	internal static CsvHandle OpenWrite(string path, bool makeFolder)
	{
		if (makeFolder)
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileUtil.WritePath(path)));
		}
		return FileUtil.Open(path, true, FileAccess.ReadWrite, true, FileShare.Read) as CsvHandle;
	}

	internal static CsvHandle eie(string path, bool makeFolder)
	{
		return FileUtil.OpenWrite(path, makeFolder);
	}

	// A new file held in memory when memorySize is given, else a new file on disk written through a
	// buffer of bufferSize bytes (the streamed demo).
	internal static FileUtil CreateStream(string name, bool text, FileAccess access, int memorySize, int bufferSize)
	{
		if (memorySize > 0)
		{
			MemoryStream memory = new MemoryStream(memorySize);
			return text ? new CsvHandle(memory, name) : new FileUtil(memory, name);
		}
		FileUtil file = FileUtil.Open(name, text, access, true, FileShare.Read);
		if (file != null && bufferSize > 0)
		{
			file.ixo = new BufferedStream(file.ixo, bufferSize);
		}
		return file;
	}

	internal static FileUtil eif(string name, bool text, FileAccess access, int memorySize, int bufferSize)
	{
		return FileUtil.CreateStream(name, text, access, memorySize, bufferSize);
	}

	internal static void Close(ref FileUtil file)
	{
		if (file != null)
		{
			file.Close();
			file = null;
		}
	}

	// ---- textures and bundles

	// Textures and bundles are looked up in the bundle set here (ehg/ehf) until ehh; diskFirst tries
	// the files before it.
	internal static void ehg(AssetBundle bundle, bool diskFirst)
	{
		FileUtil.s_Bundle = bundle;
		FileUtil.s_DiskFirst = diskFirst;
	}

	internal static void ehf(AssetNode.AssetBundleRef bundle, bool diskFirst)
	{
		FileUtil.ehg((bundle != null) ? bundle.Bundle : null, diskFirst);
	}

	internal static void ehh()
	{
		FileUtil.ehg(null, true);
	}

	// The bundle file AssetBundles/<name>, or null.
	internal static AssetBundle ehj(string name, bool mustExist)
	{
		string path = FileUtil.ReadPath("AssetBundles/" + name);
		if (path == null)
		{
			if (mustExist)
			{
				Debug.LogWarningFormat("Warning: can't find Asset Bundle '{0}'\n", name);
			}
			return null;
		}
		return AssetBundle.LoadFromFile(path);
	}

	// A texture from an image file (owned: the caller destroys it), else from the current bundle or
	// the built-in assets (shared). ixv tells which.
	internal static Texture2D LoadTexture(string path, ref bool owned, bool mustExist, bool b, bool c, bool d)
	{
		Texture2D texture = null;
		owned = false;
		if (FileUtil.s_DiskFirst || FileUtil.s_Bundle == null)
		{
			for (int i = 0; texture == null && i < FileUtil.ixs.Length; i++)
			{
				byte[] bytes = FileUtil.ReadBytes(path + FileUtil.ixs[i], false, 4096);
				if (bytes != null)
				{
					texture = new Texture2D(2, 2);
					ImageConversion.LoadImage(texture, bytes);
					owned = true;
					texture.name = FileUtil.GetFileName(path);
				}
			}
		}
		if (texture == null && FileUtil.s_Bundle != null)
		{
			texture = FileUtil.s_Bundle.LoadAsset<Texture2D>(FileUtil.GetFileName(path));
		}
		if (texture == null)
		{
			texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
		}
		if (texture == null && mustExist)
		{
			Debug.LogWarningFormat("Warning: can't find texture '{0}'\n", path);
		}
		FileUtil.ixv = owned;
		return texture;
	}

	internal static Texture2D LoadTexture(string path, bool mustExist, bool b, bool c, bool d)
	{
		bool owned = false;
		return FileUtil.LoadTexture(path, ref owned, mustExist, b, c, d);
	}

	internal static Texture2D ehc(string name, ref bool owned, bool mustExist, bool b, bool c, bool d)
	{
		return FileUtil.LoadTexture(name, ref owned, mustExist, b, c, d);
	}

	internal static Texture2D ehd(string path, bool mustExist, bool b, bool c, bool d)
	{
		return FileUtil.LoadTexture(path, mustExist, b, c, d);
	}

	// ---- the open file: position

	internal long ejg()
	{
		return this.ixo.Position;
	}

	internal void ejh(long position)
	{
		this.ixo.Position = position;
	}

	internal long ejd(long offset, SeekOrigin origin)
	{
		return this.ixo.Seek(offset, origin);
	}

	internal long ejf()
	{
		return this.ixo.Length;
	}

	internal void Flush()
	{
		this.ixo.Flush();
	}

	internal void ehk()
	{
		this.Flush();
	}

	internal void Close()
	{
		if (this.ixo != null)
		{
			this.ixo.Dispose();
			this.ixo = null;
		}
	}

	// The header of the next chunk of a save: short id, int body length, byte version. False at the
	// end of the file.
	internal bool ele(ref ushort id, ref int length, ref int version)
	{
		if (this.ixo.Length - this.ixo.Position < 7)
		{
			return false;
		}
		id = this.ejq();
		length = this.ejr();
		version = this.ejx();
		return true;
	}

	// ---- reads (little-endian)

	private byte[] Take(int count)
	{
		byte[] bytes = new byte[count];
		int done = 0;
		while (done < count)
		{
			int read = this.ixo.Read(bytes, done, count - done);
			if (read <= 0)
			{
				throw new EndOfStreamException(this.m_Path);
			}
			done += read;
		}
		return bytes;
	}

	internal byte ReadByteValue()
	{
		return this.Take(1)[0];
	}

	internal byte ejx()
	{
		return this.ReadByteValue();
	}

	internal sbyte ejy()
	{
		return (sbyte)this.ReadByteValue();
	}

	internal bool ejt()
	{
		return this.ReadByteValue() != 0;
	}

	internal short ejp()
	{
		return BitConverter.ToInt16(this.Take(2), 0);
	}

	internal ushort ejq()
	{
		return BitConverter.ToUInt16(this.Take(2), 0);
	}

	internal int ejr()
	{
		return BitConverter.ToInt32(this.Take(4), 0);
	}

	internal uint ReadUInt()
	{
		return BitConverter.ToUInt32(this.Take(4), 0);
	}

	internal uint ejs()
	{
		return this.ReadUInt();
	}

	internal long eju()
	{
		return BitConverter.ToInt64(this.Take(8), 0);
	}

	internal ulong ejv()
	{
		return BitConverter.ToUInt64(this.Take(8), 0);
	}

	internal float ejo()
	{
		return BitConverter.ToSingle(this.Take(4), 0);
	}

	// A Fixed is stored as its raw 64-bit value.
	internal Fixed ejw()
	{
		return new Fixed(this.eju());
	}

	internal Fixed[] ekv(int count)
	{
		Fixed[] values = new Fixed[count];
		for (int i = 0; i < count; i++)
		{
			values[i] = this.ejw();
		}
		return values;
	}

	// A zero-terminated UTF-8 string.
	internal string ReadString()
	{
		MemoryStream bytes = new MemoryStream();
		for (byte c = this.ReadByteValue(); c != 0; c = this.ReadByteValue())
		{
			bytes.WriteByte(c);
		}
		return Encoding.UTF8.GetString(bytes.ToArray());
	}

	internal string ejz()
	{
		return this.ReadString();
	}

	// Arrays are read into the given ones, element by element.
	internal void ekx(int[] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			values[i] = this.ejr();
		}
	}

	internal void ela(int[][] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			this.ekx(values[i]);
		}
	}

	// ---- writes

	private void Put(byte[] bytes)
	{
		this.ixo.Write(bytes, 0, bytes.Length);
	}

	internal void WriteByte(byte value)
	{
		this.ixo.WriteByte(value);
	}

	internal void eko(byte value)
	{
		this.WriteByte(value);
	}

	internal void ekp(sbyte value)
	{
		this.WriteByte((byte)value);
	}

	internal void ekk(bool value)
	{
		this.WriteByte(value ? (byte)1 : (byte)0);
	}

	internal void ekg(short value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void ekh(ushort value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void eki(int value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void WriteUInt(uint value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void ekj(uint value)
	{
		this.WriteUInt(value);
	}

	internal void ekl(long value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void ekm(ulong value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void ekf(float value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void ekn(Fixed value)
	{
		this.ekl(value.bbv);
	}

	internal void ekw(Fixed[] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			this.ekn(values[i]);
		}
	}

	// Binary files end a string with a zero byte; text files (CsvHandle) write it as it is.
	internal virtual void WriteString(string value)
	{
		this.Put(Encoding.UTF8.GetBytes(value ?? string.Empty));
		this.WriteByte(0);
	}

	internal void ekr(string value)
	{
		this.WriteString(value);
	}

	// Plain text, with no terminator.
	internal void Write(string text)
	{
		this.Put(Encoding.UTF8.GetBytes(text));
	}

	internal void ekz(int[] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			this.eki(values[i]);
		}
	}

	internal void elc(int[][] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			this.ekz(values[i]);
		}
	}

	// A block of bytes after its int length (read back with ejr and ixo.Read).
	internal void eiz(byte[] bytes)
	{
		this.eki(bytes.Length);
		this.Put(bytes);
	}
}
