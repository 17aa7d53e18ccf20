// When the match camera starts zooming (setting ZoomStartEntry).
internal enum br
{
	btn,
	bto,
}
