// Camera follow mode (setting Camera.FollowMode): 0 follows the active player, je and jf fixed
// players, jg and the next one a side.
internal enum CameraPreset
{
	jd,
	je,
	jf,
	jg,
}
