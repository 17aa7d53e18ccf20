// Kind of a planned shot (PlayerState.Kit); 0 is an ordinary shot.
internal enum HitKind
{
	dok,
	dol,
	dom,
}
