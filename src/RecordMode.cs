// The "Record" "AutoRecord" setting: 0 records nothing; the modes from Streamed up write the demo
// through a buffered stream, the ones below it to a plain file.
internal enum RecordMode
{
	None = 0,
	Streamed = 2,
}
