// How TournamentScheduler.LoadPlayers reads the player file: frb is the full first load, frd only
// refreshes outfits, fre keeps the season ranks of human players.
internal enum GameEvent
{
	frb,
	Completed = frb,
	frc,
	frd,
	Reload = frd,
	fre,
}
