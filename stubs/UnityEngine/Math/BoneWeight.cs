// Stand-in for Unity's BoneWeight: up to four bone indices and weights of a skinned vertex.
namespace UnityEngine
{
	public struct BoneWeight
	{
		public float weight0;
		public float weight1;
		public float weight2;
		public float weight3;
		public int boneIndex0;
		public int boneIndex1;
		public int boneIndex2;
		public int boneIndex3;
	}
}
