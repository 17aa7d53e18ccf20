// Index of an outfit part in CPlayerBnk.OutfitPresets (Formation.Owner): fxz the shirt, fyi the
// facial hair.
internal enum BodyPartKind
{
	fxz = 0,
	fyi = 14,
}
