// Result of AnimState.AdvanceBy.
internal enum ActResult
{
	dny,				// still playing
	dnz,				// clip ended
	doa,				// clip ended and the queued one started
}
