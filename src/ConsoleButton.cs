// Replay console buttons: forward and backward, then one button per playback speed from
// pressPAUSE (ReplayRecorder.SpeedSteps has ten speeds).
internal enum ConsoleButton
{
	pressForward,
	pressBackward,
	pressPAUSE,
	CONSOLE_INPUT_MAX = pressPAUSE + 10,
}
