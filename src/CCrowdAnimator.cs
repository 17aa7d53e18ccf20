/*
 * Finds the left and right clavicle bones of a crowd figure by their exact biped path. When the
 * left path is not found, it falls back to a name search for both.
 */
using UnityEngine;

internal class CCrowdAnimator : CAnimator
{
	internal Transform[] Hands = new Transform[2];

	internal CCrowdAnimator(GameObject root)
		: base(root)
	{
		Hands[0] = root.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");
		if (Hands[0] == null)
		{
			Hands[0] = CStadiumDesc.FindChildContaining(root.transform, "L Clavicle", warn: true);
			Hands[1] = CStadiumDesc.FindChildContaining(root.transform, "R Clavicle", warn: true);
		}
		else
		{
			Hands[1] = root.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
		}
	}
}
