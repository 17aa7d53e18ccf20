// Energy cost kind, the index into PlayerController.EnergyCosts: a stroke, an explosive action, and
// running (a cost per frame).
internal enum EffectKind
{
	dph,
	Effort = dph,
	dpi,
	Smash = dpi,
	dpj,
}
