using System;
using System.IO;
using Xunit;

// The tests of this file write in a temporary user folder (unless one is set already); the data
// folder is the project's data/.
internal static class TestFolders
{
	internal static string User
	{
		get { return FileUtil.GetRootPath(); }
	}

	internal static void Use()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_USER_FOLDER")))
		{
			Environment.SetEnvironmentVariable("GAME_USER_FOLDER", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
		}
		Directory.CreateDirectory(TestFolders.User);
	}
}

public class IniFileTests
{
	[Fact]
	public void IniIsParsedQueriedChangedAndWrittenBack()
	{
		TestFolders.Use();
		Directory.CreateDirectory(Path.Combine(TestFolders.User, "Ini"));
		File.WriteAllText(Path.Combine(TestFolders.User, "Ini/Tests.Ini"), "; settings\r\n[Game]\r\nNbTieBreakPoint = 7\r\nColor\t=\t0xAAA0A0A0\r\nSpeed = 1.5 km/h\r\nBlinkTime = 0\r\n\r\n[Outfit_Shortcut]\r\nC = Cl\r\nS = Shirt ; v2\r\n");

		// Names match whatever their case: the file, its sections and its keys.
		IniFile ini = new IniFile("ini/tests.ini", true, false);
		Assert.True(ini.emw() && FileUtil.ixw);
		Assert.Equal(7, ini.GetInt("game", "nbtiebreakpoint", 0, true));
		Assert.Equal(0xAAA0A0A0L, ini.FindSection("Game").GetLong("Color", 0L, true));
		Assert.Equal(1.5f, ini.ene("Game", "Speed", 0f));
		Assert.False(ini.GetBool("Game", "BlinkTime", true));
		Assert.Equal(3, ini.enb("Game", "Missing", 3));
		Assert.Null(ini.emr("Missing", false, false));
		Assert.Equal("Shirt ; v2", ini.FindSection("Outfit_Shortcut").FindEntry("s").Value);

		ini.SetNumber("Game", "NbTieBreakPoint", 10.0);
		ini.FindSection("Intern", true, false).emg("LastSavedGame", "WT_Current.Sav", ini);
		Assert.True(ini.Modified && ini.Save());
		IniFile again = new IniFile("Ini/Tests.Ini");
		Assert.Equal(10, again.GetInt("Game", "NbTieBreakPoint"));
		Assert.Equal("WT_Current.Sav", again.GetString("Intern", "LastSavedGame"));
		string order = string.Empty;
		for (IniFile.CSection section = again.emu(); section != null; section = section.ggq as IniFile.CSection)
		{
			order += section.lu + " ";
		}
		Assert.Equal("Game Outfit_Shortcut Intern ", order);

		// A file of the game's own data is read from data/ (not a mod); a missing one reads as null.
		Assert.NotNull(FileUtil.ReadText("DATA/sin.tab", false));
		Assert.False(FileUtil.ixw);
		Assert.Null(FileUtil.ReadText("Data/Missing.Tab", false));
	}
}

public class FileUtilTests
{
	[Fact]
	public void ChunkedSaveIsWrittenAndReadBack()
	{
		TestFolders.Use();
		SOutfitCfg shirt = new SOutfitCfg { Title = "Shirt", Key = "12", Level = 1024, Grade = -2, Quality = 90, Durability = 80, Wear = 25, Tint = 3, IsSpecial = true };
		FileUtil file = FileUtil.eid("Profiles/Default/Chunks.Sav");
		// Each chunk: short id, int body length (patched in once the body is written), byte
		// version, body.
		for (int i = 0; i < 2; i++)
		{
			file.ekg((short)(18688 + i));
			long lengthAt = file.ejg();
			file.eki(0);
			file.eko(0);
			int version = shirt.Save(file);
			file.ekn(Fixed.dda(i + 1));
			long end = file.ejg();
			file.ejh(lengthAt);
			file.eki((int)(end - lengthAt - 5));
			file.eko((byte)version);
			file.ejh(end);
		}
		file.Close();
		Assert.True(File.Exists(Path.Combine(TestFolders.User, "Profiles/Default/Chunks.Sav")));

		FileUtil read = FileUtil.ehl("profiles/default/chunks.sav", FileAccess.Read, true);
		ushort id = 0;
		int length = 0;
		int chunkVersion = 0;
		int count = 0;
		while (read.ele(ref id, ref length, ref chunkVersion))
		{
			long start = read.ejg();
			SOutfitCfg loaded = new SOutfitCfg();
			loaded.Load(read, 9);
			Assert.Equal(18688 + count, id);
			Assert.Equal(1, chunkVersion);
			Assert.Equal(shirt.Title + shirt.Key + shirt.Level + shirt.Grade + shirt.Wear + shirt.IsSpecial, loaded.Title + loaded.Key + loaded.Level + loaded.Grade + loaded.Wear + loaded.IsSpecial);
			Assert.Equal(Fixed.dda(count + 1).bbv, read.ejw().bbv);
			Assert.Equal(start + length, read.ejg());
			count++;
		}
		Assert.Equal(2, count);
		Assert.Throws<EndOfStreamException>(() => read.ejx());
		read.Close();
		Assert.Null(FileUtil.ehl("Profiles/Default/Missing.Sav", FileAccess.Read, true));
	}
}

public class BinaryStreamTests
{
	[Fact]
	public void RecordBlocksAndCursorOfTheArchive()
	{
		// A draw record at offset 100: a 16-bit value, then a block of 16-bit player ids at offset
		// 2, then sequential bytes from offset 10, as the yearly archives are laid out.
		BinaryStream stream = new BinaryStream(200);
		BinaryStream.Seek(100);
		stream.WriteValue(-1, 0, false);
		stream.WriteAt(513, 2, 0);
		stream.WriteAt(-7, 2, 3);
		BinaryStream.Align(10);
		stream.efy(-3);
		stream.efm(-20000);
		stream.ega(true);
		Assert.Equal(14, BinaryStream.iwn);

		BinaryStream.efh(100);
		Assert.Equal(-1, stream.ReadValue(0, false));
		Assert.Equal(513, stream.ReadAt(2, 0));
		Assert.Equal((sbyte)-7, stream.ReadSignedAt(2, 3));
		Assert.Equal(513, stream.ReadInt16(2, true));
		BinaryStream.Align(10);
		Assert.Equal(-3, stream.efw());
		Assert.Equal(-20000, stream.efk());
		Assert.True(stream.egc());
		// Little-endian, two bytes per block element: element 3 of the block at 2 is at 108.
		Assert.Equal(new byte[] { 1, 2, 0xF9, 0xFF }, new[] { stream.iwp[102], stream.iwp[103], stream.iwp[108], stream.iwp[109] });
	}
}

public class RandomSourceTests
{
	[Fact]
	public void GeneratorRestoredFromItsSavedStateRepeatsItsNumbers()
	{
		EvolutionTable table = new EvolutionTable();
		table.efe(0x12345678u, 613566701u, 858993401u);
		FileUtil save = FileUtil.eif("MemFile", false, FileAccess.Write, 64, -1);
		Assert.Equal(1, table.eev(save));
		float[] first = { table.eez(), table.eez(), table.eez() };
		Assert.NotEqual(first[0], first[1]);
		Assert.All(first, f => Assert.InRange(f, 0f, 0.99999994f));

		save.ejd(0, SeekOrigin.Begin);
		table.Load(save, 1);
		Assert.Equal(first, new[] { table.eez(), table.eez(), table.eez() });

		// The same seed gives the same numbers; a pushed state (PushState/PopState) and a pause leave no trace.
		RandomSource random = new RandomSource(0x12345678u);
		random.PushState();
		random.NextRaw();
		random.PopState();
		random.Pause();
		random.NextInt(10);
		random.Resume();
		Assert.Equal(first[0], random.NextFloat());
		random.Restart();
		Assert.Equal(first[0], random.eez());
		Assert.InRange(random.NextGaussian(50f, 30f, 10f), 40f, 60f);
	}
}
