/*
 * Describes a formation owned by a body part, with two slots that each carry timing values, a step
 * array and animation targets. A slot counts as disabled when its Delay is negative, and
 * IsDisabledFor turns a flag into a slot index through ConfigStore.dzl before that test.
 */
using UnityEngine;

internal class Formation
{
	internal class Slot
	{
		internal int Start;

		internal int Length;

		internal int Delay;

		internal int[] Steps;

		internal bool Enabled;

		internal Localizer.AnimationTable Target;

		internal Localizer.AnimationTable[] Targets;

		/// <summary>
		/// Steps and Targets are arrays, so after the copy both slots share the same arrays, and a
		/// change to an element shows through both.
		/// </summary>
		internal void CopyFrom(Slot other)
		{
			Start = other.Start;
			Length = other.Length;
			Delay = other.Delay;
			Steps = other.Steps;
			Enabled = other.Enabled;
			Target = other.Target;
			Targets = other.Targets;
		}
	}

	internal BodyPartKind Owner;

	internal string Name;

	internal int NbPreset;

	internal Slot[] Slots = fn.cjw<Slot>(2, true);

	internal bool IsLocked;

	internal float Speed;

	internal float Weight;

	internal bool IsDisabled(int index)
	{
		return Slots[index].Delay < 0;
	}

	internal bool IsDisabledFor(bool flag)
	{
		return IsDisabled(ConfigStore.dzl(flag));
	}
}
