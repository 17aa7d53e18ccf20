internal partial class CCourt
{
	// Whether the match is a demo being played back (the players keep the recorded settings).
	internal bool ly()
	{
		return CCourt.IsDemoPlayback;
	}

	// The surface skill of this court among Surface_Slow..Surface_Fast (Attributes 37..41): the
	// court's SurfaceSpeed (CourtZone03, -1 slow .. 1 fast) takes two slots per unit around
	// Surface_Normal (39).
	internal int SurfaceSkill
	{
		get { return 39 + Fixed.RoundToInt(this.SurfaceSlots()); }
	}

	// The rest of that slot position, -0.5 .. 0.5: how far the court leans toward the next
	// surface skill (its sign picks the side).
	internal Fixed SurfaceSkillLean
	{
		get { return Fixed.Subtract(this.SurfaceSlots(), Fixed.RoundToInt(this.SurfaceSlots())); }
	}

	private Fixed SurfaceSlots()
	{
		return Fixed.Multiply(FixedMath.Clamp(this.CourtZone03, Fixed.FromInt(-1), Fixed.FromInt(1)), 2);
	}
}
