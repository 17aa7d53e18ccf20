// The career's generator (TournamentScheduler.EvolutionTable): it draws the players' evolution, and
// its state goes into the save (chunk etz) so that a loaded career goes on with the same numbers.
internal class EvolutionTable : RandomSource
{
	// Writes the state; gives the chunk's version.
	internal int eev(FileUtil file)
	{
		file.WriteUInt(this.SeedA);
		file.WriteUInt(this.SeedB);
		file.WriteUInt(this.SeedC);
		return 1;
	}

	internal void Load(FileUtil file, int version)
	{
		this.SeedA = file.ReadUInt();
		this.SeedB = file.ReadUInt();
		this.SeedC = file.ReadUInt();
	}
}
