/*
 * Stores one session's bounce vector, outcome and Sign2 log, and saves and loads them in that
 * order.
 */
using System;

internal class SessionRecord
{
	internal enum Outcome
	{
		Undefined,
		Primary,
		Secondary,
		Tertiary,
		Quaternary,
		Quinary
	}

	internal FixedVector Bounce;

	internal SessionRecord.Outcome Result;

	internal Sign2 Log = new Sign2();

	/// <summary>
	/// Load must read Bounce, then a byte Result, then Log, in exactly this order.
	/// </summary>
	internal void Save(FileUtil writer)
	{
		Bounce.cqs(writer);
		writer.eko((Byte)this.Result);
		writer.ekp((SByte)(+this.Log));
	}

	internal void Load(FileUtil reader)
	{
		this.Bounce.Load(reader);
		this.Result = (SessionRecord.Outcome)reader.ejx();
		this.Log.Set(reader.ejy());
	}
}
