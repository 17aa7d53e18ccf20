// Where a played-back demo comes from (GameSettings.m_DemoStreaming): the "Record" "Play" file, the
// "Intern" "RecordPlay" file, or a stream that is still arriving (aev), whose end means waiting.
internal enum StreamingMode
{
	Record = 0,
	Intern = 1,
	aev = 2,
}
