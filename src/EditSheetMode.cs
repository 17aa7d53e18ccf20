// What the player edit sheet is used for (setting Intern.EditSheet).
internal enum EditSheetMode
{
	Creation,
	Experience,
	Training,
}
