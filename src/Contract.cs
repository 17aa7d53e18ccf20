/*
 * Plain data record for a contract: names, title, two CoachGrade links, a weekly wage, Plane and
 * Hotel bytes, a start year and a three-element Weights array.
 */
using System;

internal class Contract
{
	internal String Name;

	internal String ShortName;

	internal String Title;

	internal CoachGrade PrimaryLink;

	internal CoachGrade SecondaryLink;

	internal UInt16 WeeklyWage;

	internal Byte Plane;

	internal Byte Hotel;

	internal Int32 FromYear;

	internal Single[] Weights = new Single[3];
}
