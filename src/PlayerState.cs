/*
 * Holds one player's full state: staff links, age and career numbers, many Fixed attribute values,
 * status flags, equipment and kit kinds, a move snapshot, several FixedVector positions and the
 * aimed shot. Its only behaviour is CopyFrom, which overwrites this object's fields from another
 * PlayerState so that an existing instance can be turned into a duplicate.
 */
using System;

internal class PlayerState
{
	internal ActionIds Profile;

	internal AnimId Coach;

	internal AnimId Scout;

	internal int Age;

	internal int Experience;

	internal int Potential;

	internal int Salary;

	internal Fixed Stamina;

	internal Fixed Strength;

	internal Fixed Technique;

	internal Fixed Precision;

	internal Fixed Vision;

	internal Fixed Focus;

	internal Fixed Balance;

	internal Fixed Accuracy;

	internal Fixed Power;

	internal Fixed Agility;

	internal Fixed Recovery;

	internal Fixed Confidence;

	internal Fixed SweetSpotScale;

	internal Fixed Nerve;

	internal Fixed Speed;

	internal Fixed Spin;

	internal Fixed Reflex;

	internal Fixed Tactics;

	internal Fixed Tempo;

	internal Fixed Courage;

	internal Fixed Discipline;

	internal Fixed Endurance;

	internal Fixed Pressure;

	internal Fixed Form;

	internal Fixed Luck;

	internal Fixed Durability;

	internal Fixed Instinct;

	internal Fixed Control;

	internal Fixed Range;

	internal Fixed Timing;

	internal Fixed Sharpness;

	internal bool IsRetired;

	internal bool IsBenched;

	internal bool IsCaptain;

	internal bool IsLoaned;

	internal DataMode Hand;

	internal PhaseKind Equipment;

	internal HitKind Kit;

	/// <summary>
	/// Each object creates its own MoveRecord here, and CopyFrom fills it in place, so it must be
	/// non-null on both the source and the target.
	/// </summary>
	internal MoveRecord Snapshot = new MoveRecord();

	internal FixedVector Ranking;

	internal FixedVector Standing;

	internal FixedVector Ambition;

	internal FixedVector Mood;

	internal FixedVector Target;

	internal FixedVector Pos;

	internal FixedVector Reserve;

	internal Limb Inventory;

	// Position of the opponent the shot is played against.
	internal FixedVector Approach;

	// Aimed landing point of the shot (x, y).
	internal Fixed LandingX;

	internal Fixed LandingY;

	/// <summary>
	/// Copies every field of source into this object, including the four attributes near the end,
	/// Approach and the landing point. The assignments do not depend on each other, so their order
	/// carries no meaning. A field added to the class must also be added here, or it keeps its old
	/// value after a copy. source must be non-null.
	/// </summary>
	internal void CopyFrom(PlayerState source)
	{
		Profile = source.Profile;
		Coach = source.Coach;
		Scout = source.Scout;
		Age = source.Age;
		Experience = source.Experience;
		Potential = source.Potential;
		Salary = source.Salary;
		Stamina = source.Stamina;
		Strength = source.Strength;
		Technique = source.Technique;
		Precision = source.Precision;
		Vision = source.Vision;
		Focus = source.Focus;
		Balance = source.Balance;
		Accuracy = source.Accuracy;
		Power = source.Power;
		Agility = source.Agility;
		Recovery = source.Recovery;
		Confidence = source.Confidence;
		SweetSpotScale = source.SweetSpotScale;
		Nerve = source.Nerve;
		Speed = source.Speed;
		Spin = source.Spin;
		Reflex = source.Reflex;
		Tactics = source.Tactics;
		Tempo = source.Tempo;
		Courage = source.Courage;
		Discipline = source.Discipline;
		Endurance = source.Endurance;
		Pressure = source.Pressure;
		Form = source.Form;
		Luck = source.Luck;
		Durability = source.Durability;
		Instinct = source.Instinct;
		IsRetired = source.IsRetired;
		IsBenched = source.IsBenched;
		IsCaptain = source.IsCaptain;
		IsLoaned = source.IsLoaned;
		Hand = source.Hand;
		Equipment = source.Equipment;
		Kit = source.Kit;
		// The data is copied into the existing Snapshot instead of being assigned, so this object
		// keeps its own MoveRecord separate from the one in source.
		Snapshot.CopyFrom(source.Snapshot);
		Ranking = source.Ranking;
		Standing = source.Standing;
		Ambition = source.Ambition;
		Mood = source.Mood;
		Target = source.Target;
		Pos = source.Pos;
		Reserve = source.Reserve;
		Inventory = source.Inventory;
		Control = source.Control;
		Range = source.Range;
		Timing = source.Timing;
		Sharpness = source.Sharpness;
		Approach = source.Approach;
		LandingX = source.LandingX;
		LandingY = source.LandingY;
	}
}
