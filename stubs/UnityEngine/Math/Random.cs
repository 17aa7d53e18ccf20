// Stand-in for Unity's Random: a file aliases it (using Random = UnityEngine.Random) but calls no member of it.
namespace UnityEngine
{
	public static class Random
	{
	}
}
