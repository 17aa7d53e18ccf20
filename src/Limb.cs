// Stroke family of an animation (PlayerController.BoneRigs), in the order of ShotNames.
internal enum Limb
{
	bjy,				// forehand
	Forehand = bjy,
	Left = bjy,
	bjz,				// backhand
	Backhand = bjz,
	Right = bjz,
	bka,				// forehand volley
	bkb,				// backhand volley
	bkc,				// service
	bkd,				// smash
	Overhead = bkd,
}
