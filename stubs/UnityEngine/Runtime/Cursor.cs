// Stand-in for Unity's Cursor: a headless run has no pointer to show; the settings are only kept.
namespace UnityEngine
{
	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2,
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		public static CursorLockMode lockState { get; set; }
	}
}
