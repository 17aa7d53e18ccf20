// Speciality of a coach or staff contract (Contract.PrimaryLink/SecondaryLink, stored as a byte).
// 0 is none and filters nothing; a coach's own grade is 1-5; CheckReputationFloor asks for grade 6
// on fitness training and 1, 3, 4 for court sessions.
internal enum CoachGrade
{
	None = 0,
	exm = None,
	Strokes = 1,
	Technique = Strokes,
	Serve = 2,
	Touch = 3,
	Tactics = 4,
	Mind = 5,
	Mental = Mind,
	exv = Mind,
	Fitness = 6,
	Physio = 7,
	Doctor = 8,
	Recovery = 9,
	Manager = 10,
	SparringPartner = 11,
	exu = SparringPartner,
	exw = 12,
	FitnessExpert = 13,
	TechniqueExpert = 14,
	TacticsExpert = 15,
	MentalExpert = 16,
}
