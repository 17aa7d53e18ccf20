// Post of a line judge within its group of five (i % 5 in CCourt): 0-2 on the base line, 3 and 4
// on the side line; boh is the side-line post level with the base line.
internal enum LineJudgePost
{
	boh = 3,
}
