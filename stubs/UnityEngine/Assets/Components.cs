// Stand-in for small Unity components that the game only looks up and switches on or off.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
	}

	public class AudioListener : Behaviour
	{
	}
}
