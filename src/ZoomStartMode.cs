// When the match camera starts zooming (setting ZoomStartEntry).
internal enum ZoomStartMode
{
	btn,
	bto,
}
