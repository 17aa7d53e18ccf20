using UnityEngine;

// The animation list of one stroke: the component on the prefab Animation/<Stroke>/!List (in the
// game's resources or in an animation bundle), one entry per clip of that stroke.
public class CAnimList : MonoBehaviour
{
	[System.Serializable]
	public class CAnimInfo
	{
		public AnimationClip m_Strike;
		public AnimationClip m_StrikeLow;
		public AnimationClip m_StrikeHigh;
		// Empty means the clip's name, less the stroke's prefix (filled in when the lists load).
		public string m_Name = string.Empty;
		public string m_Speed = string.Empty;
		public string m_Info = string.Empty;
		public string m_Author = string.Empty;
		public string m_Acceleration = string.Empty;
		// Listed in the menus only when [HiddenAnim_...] names it "show".
		public bool m_Hidden;
	}

	public CAnimInfo[] m_List;

	// The bundle the list came from; null for the game's own resources.
	internal AssetBundle m_AssetBundle;
}
