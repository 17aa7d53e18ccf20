// Group of a tournament category in the tour export, an index into SectionTitles.
internal enum CategoryGroup
{
	None = -1,
	fpv,
	fpw,
	fpx,
	fpy,
}
