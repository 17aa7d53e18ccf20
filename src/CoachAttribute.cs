// Coach attribute set by the menu command SetCoachAttribute (its second argument).
internal enum CoachAttribute
{
	SpecialityLevel,
	Charisma,
	Business,
	Potential,
	Luck,
	Speciality,
	Country,
	Name,
}
