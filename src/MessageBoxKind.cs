// Message box kind passed to Localizer.diu when the replay is left.
internal enum MessageBoxKind
{
	brp,
}
