// Stand-in for Unity's uGUI namespaces (UnityEngine.EventSystems, UnityEngine.UI), which the game's files import
// without calling any of their members: only the base of their components.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UnityEngine.EventSystems.UIBehaviour
	{
	}
}
