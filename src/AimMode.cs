// State of the aiming cursor (ObjectSet.Aiming): hidden in menus (dpl), none, mouse aim, default.
internal enum AimMode
{
	dpl,
	None = dpl,
	Off = dpl,
	dpn,
	dpo,
	dpp,
}
