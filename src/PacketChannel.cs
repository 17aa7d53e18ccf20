// The channel a packet takes between two linked copies of the program (see NetSender).
internal enum PacketChannel
{
	// Sent once: it may be lost, or overtaken by a later one.
	Unreliable,

	// Resent until the peer acknowledges it; handed on as soon as it arrives, once.
	Reliable,

	// Resent until acknowledged, and handed on in the order it was sent.
	Ordered
}
