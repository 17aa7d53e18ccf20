// Filter of the recruit search: any player, singles or doubles specialists (menu argument 0-2).
internal enum CareerStage
{
	Any,
	Singles,
	Doubles,
}
