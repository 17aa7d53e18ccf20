// Training activity of a junior's shot plan (CoachState.PlayerState.ShotPlan.Direction), saved
// as a number; 0 (ezf) is "none".
internal enum ActivityKind
{
	ezf,
	Cardio,
	Fitness,
	Serve,
	Forehand,
	ezj = Forehand,
	Backhand,
	Groundstrokes,
	Rally = Groundstrokes,
	Return,
	NetGame,
	ezn = NetGame,
	Freestyle,
	Mental,
	Tactics,
	ezq = Tactics,
	Sparring,
	Rest,
	ezg = Cardio,
}
