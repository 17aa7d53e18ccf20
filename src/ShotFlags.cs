// Control bits of a court player (PlayerController.ControlFlags). CCourt clears esb and esc both as
// ~(esb | esc) and as ~3, which fixes esb = 1 and esc = 2; esa is the cleared state ResetState sets.
[System.Flags]
internal enum ShotFlags
{
	None = 0,
	be = None,
	po = None,
	esa = None,
	esb = 1,
	esc = 2,
	esd = 4,
	// The doubles cover bits: the player has taken over the cover, and the intercept is claimed.
	Active = 8,
	Intercept = 16,
}
