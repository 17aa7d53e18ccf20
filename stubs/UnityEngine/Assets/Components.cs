// Stand-in for small Unity components that the game only looks up and switches on or off.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		// Nothing is emitted: play and clear only keep the state.
		public bool isPlaying { get; private set; }

		public void Play()
		{
			this.isPlaying = true;
		}

		public void Clear()
		{
		}
	}

	public class AudioListener : Behaviour
	{
		// The master volume; nothing is heard, the value is only kept.
		public static float volume { get; set; } = 1f;
	}
}
