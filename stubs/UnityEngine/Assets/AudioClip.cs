// Stand-in for Unity's AudioClip: nothing is heard in a headless run; a clip only has its length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// In seconds.
		public float length { get; set; }
	}
}
