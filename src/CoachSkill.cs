// Public because StadiumCourtSwitch.CEquipement, a public class, has public fields of this type.
// Bit index into CoachState.SkillMask. 0-13 are the coach centre's court skills (9-13 are stored
// as 510-514, see CoachState.EncodeSkill); 14-20 are the equipment and staff skills with a row in
// CoachState.SkillWeights.
public enum CoachSkill
{
	None = -1,
	oz = None,
	eyk = 0,
	First = eyk,
	eyn = 3,
	eyt = 9,
	eyx = 13,
	eyy = 14,
	Conditioning = eyy,
	FitnessCoach = Conditioning,
	Recovery = 15,
	Relaxation = 16,
	Masseur = Relaxation,
	Stretching = 17,
	InjuryPrevention = 18,
	Physiotherapy = 19,
	Physio = Physiotherapy,
	Medicine = 20,
	Count = 21,
}
