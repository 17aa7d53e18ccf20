// Surface of a court, as stored in TournamentScheduler.CourtTypes and in Court.ini (Physics.Type,
// 1-based there): 0 is the default surface, iq the indoor one (surface 4).
internal enum Court
{
	Clay = 0,
	fbv = 2,			// kept as it is in indoor stadiums
	iq = 4,
}
