// Stand-in for the TextMesh Pro package: a text component keeps its text and settings; nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; }

		public bool enableCulling { get; set; }

		public Material fontMaterial { get; set; }
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
