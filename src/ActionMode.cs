// Kind of a training schedule entry: the offset of the command from WorldTourAction.TrainSkill
// (TrainSkill, TrainBody, TrainMental, TrainPractice, TrainBundle). Stored as a byte.
internal enum ActionMode : byte
{
	Skill,
	fdr = Skill,
	Drill,
	fds = Drill,
	Fitness = Drill,
	Event,
	fdt = Event,
	Partner,
	fdu = Partner,
	Session,
	cbq = Session,
	Court = Session,
}
