// What a player is doing (PlayerController.Mode); 0 is free movement.
internal enum AnimState2
{
	oz,
	None = oz,
	Idle = oz,
	ery,				// a stroke clip is playing
	Serving = ery,
	erz,				// a stroke is chosen and the swing started
	Approach = erz,
	Practice,
	Serve,
}
