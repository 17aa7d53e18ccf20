/*
 * Builds and ages the computer-controlled players of a tour's player bank. It keeps skills near
 * style baselines, plans each player's yearly rank over a whole career, and replaces retiring
 * players with newly spawned ones. It then renumbers the top of each year's ranking.
 * RunYearlyCycle drives the flow: it sets the career parameters, collects the best ranks freed by
 * retirements and hands them to RegenerateReplacement, which spawns a same-country copy through
 * SpawnPlayer and plans its career with UpdatePlayerRanking. In RankPerYear a smaller value is a
 * better rank, -4 marks a year not yet planned, and most steps draw from shared random helpers, so
 * the call order shapes the generated data.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;

internal partial class TournamentScheduler
{
	// ================================================================== //
	
	private const float TOP_SKILL_THRESHOLD = 90f;
	
	/// <summary>
	/// Redraws any trainable skill that strays more than three spreads from the baseline for the
	/// player's style, and returns true if any skill changed. Players whose BestRank is 5 or better
	/// are never touched. Example: baseline 60 and spread 4 give an allowed band of 48..72, so a
	/// skill of 75 is redrawn through ConfigStore.dzb, clamped to 0..100 and rounded.
	/// </summary>
	internal bool ClampSkillsToBaseline( CPlayerBnk a )
	{
		if( a.BestRank <= 5 )
			return false;
		
		bool modified = false;
		// Players whose DefaultSingleDouble is above 0.25 use the PlayStyle.bi baseline row
		// whatever their own Style is.
		int d = a.DefaultSingleDouble > 0.25f ? ((int)PlayStyle.bi) : (int)a.Style;
		for( int c=0; c < 42; c++ )
		{
			int w = SkillBaselines[d,1,c];
			// A spread of zero means the skill has no baseline and is skipped.
			if( w != 0 && CPlayerBnk.TrainableSkills[c] )
			{
				// The tripled spread is only the tolerance band; the plain spread is reloaded
				// below because ConfigStore.dzb is given both values.
				w *= 3;
				
				if( a.Skill[c] < SkillBaselines[d,0,c] - w
				|| a.Skill[c] > SkillBaselines[d,0,c] + w )
				{
					w = SkillBaselines[d,1,c];
					a.Skill[c] = Mathf.Round( Mathf.Clamp( ConfigStore.dzb( SkillBaselines[d,0,c], w*3, w ), 0.0f, 100f ) );
					modified = true;
				}
			}
		}
		return modified;
	}
	
	/// <summary>
	/// Applies only when DefaultSingleDouble is positive. Each floor skill is raised to 25 plus
	/// RandomIntBelow(10), written to both BaseSkills and Skill. The check reads BaseSkills, so a
	/// skill already at or above the drawn floor keeps its value.
	/// </summary>
	internal static void EnsureMinimumSkills( CPlayerBnk a )
	{
		if( a.DefaultSingleDouble > 0.0f )
		{
			for( int i=0; i < FloorSkillIds.Length; i++ )
			{
				SkillKind g = FloorSkillIds[i];
				int sv = 25 + RandomIntBelow( 10 );
				if( a.BaseSkills[(int)g] < sv )
					a.BaseSkills[(int)g] = a.Skill[(int)g] = sv;
			}
		}
	}

	/// <summary>
	/// Rebuilds a computer player's core skills so that their average matches a rating derived from
	/// BestRank and the career midpoint. It then soft-limits values outside BaseScale..90, shares
	/// the clipped amount among the other skills, and tops up skills 30 and 27. Human players are
	/// asserted against. The method always returns true.
	/// </summary>
	internal static bool ResetPlayerSkills( CPlayerBnk a, bool round=true, float tolerance=-1f )
	{
		// Maps DefaultSingleDouble onto a 0..1 scale, for example 0.5 gives 0.75.
		float time_progress = (a.DefaultSingleDouble + 1f) * 0.5f;
		CAssert.Check( !CGame.WorldTour.GetPlayer( a.TourNum ).Human, "" );
		
		float base_value;
		if( a.DefaultSingleDouble > 0.0f )
		{
			// Example: DefaultSingleDouble 0.25 has square root 0.5, so the lerp gives 65;
			// BestRank 30 costs (30-5)*0.2 = 5, leaving 60 before the random spread of -2..+3 and
			// the style weight are added.
			base_value = Mathf.Max( Mathf.Lerp( 40f, 90f, Mathf.Pow(a.DefaultSingleDouble,0.5f) ) - Mathf.Clamp((a.BestRank - 5)*0.2f, 0f, 25f), 0f );
			base_value = base_value - 2f + RandomFloat() * 5f + StyleWeights[(int)(byte)a.Style] * Mathf.Sqrt( a.DefaultSingleDouble );
			EnsureMinimumSkills( a );
		} else
			base_value = Mathf.Max( time_progress * 95f - 35f, 0f );
		
		// Skill 36 is only raised toward base_value, never lowered, except that the result is
		// capped at 90.
		a.Skill[36] = Mathf.Round( Math.Min( 90f, Mathf.Max( a.Skill[36], Mathf.Round( base_value ) ) ) );
		
		// Careers count as at least 14 years, and the rating curve is read at the year halfway
		// through the career.
		int career_years = Mathf.Max( (int)a.BirthAndCareerDates[5], 14 );
		float nationality_rf = CPlayerBnk.GetRatingCurve( a.BestRank, a.BirthAndCareerDates[4]+career_years/2 );
		nationality_rf = nationality_rf * 100f + 3f;
		// With round false the gift is zero, so the existing skills feed the normalization
		// unchanged. Example: a curve value of 0.6 gives a rating of 63 and a gift of 31.
		int national_gift = (int)( round ? nationality_rf * 0.5f : 0f );
		
		int idx;
		int skill_sum = 0;
		for( idx=0; idx < CoreSkillIds.Length; idx++ )
		{
			SkillKind g = CoreSkillIds[idx];
			
			// Flooring at 1 keeps every skill positive before it enters the sum.
			a.Skill[(int)g] = Mathf.Max( 1f, a.Skill[(int)g] );
			
			if( (int)g == 36 )
			{
				// Entry 36 gets a random part of the gift, is capped by a lerp of time progress
				// and stays out of skill_sum.
				a.Skill[(int)g] += RandomIntBelow( (int)(national_gift*0.8f) );
				a.Skill[(int)g] = Mathf.Min( Mathf.Lerp( 20f, 90f, time_progress ), a.Skill[(int)g] );
			} else {
				a.Skill[(int)g] += national_gift;
				skill_sum += (int)a.Skill[(int)g];
			}
		}
		
		// The average divides by one fewer than the core count to leave out entry 36, and the
		// loops below cover only the first num_skills entries of CoreSkillIds.
		int num_skills = CoreSkillIds.Length - 1;
		float avg = (float)skill_sum / num_skills;
		// Example: a rating of 63 over an average of 50 gives a factor of 1.26.
		float normalize_f = nationality_rf / avg;
		
		float last_over = 0f;
		int idx_over = 0;
		// A negative tolerance always normalizes; otherwise skills are rescaled only when the
		// factor is at least tolerance away from 1.
		if( tolerance < 0f || Mathf.Abs(normalize_f - 1f) >= tolerance )
		{
			for( idx=0; idx < num_skills; idx++ )
			{
				SkillKind g = CoreSkillIds[idx];
				float sv = a.Skill[(int)g] * normalize_f;
				bool clamped = true;
				
				// Values outside the band move halfway back toward its edge, so a scaled 100
				// becomes 95 and stays above 90.
				if( sv < BaseScale )
					a.Skill[(int)g] = Mathf.Max( 0f, (BaseScale + sv) * 0.5f);
				else if( sv > TOP_SKILL_THRESHOLD )
					a.Skill[(int)g] = Mathf.Min( 100f, (TOP_SKILL_THRESHOLD + sv) * 0.5f);
				else {
					a.Skill[(int)g] = sv;
					clamped = false;
				}
				a.Skill[(int)g] = Mathf.Clamp( Mathf.Round( a.Skill[(int)g] ), 0f, 100f );
				
				// The amount lost to the soft limit is collected. It is positive when values were
				// pulled down and negative when a low value was raised.
				if( clamped ) {
					idx_over++;
					last_over += sv - a.Skill[(int)g];
				}
			}
			
			// The collected amount is spread evenly over the skills now lying inside
			// BaseScale..90. Example: 10 points clipped with 5 such skills adds 2 to each, again
			// soft-limited. Nothing is spread when every skill was clipped.
			if( last_over != 0f && idx_over < num_skills ) {
				last_over /= (num_skills - idx_over);
				for( idx=0; idx < num_skills; idx++ ) {
					SkillKind g = CoreSkillIds[idx];
					if( a.Skill[(int)g] >= BaseScale
					&&  a.Skill[(int)g] <= TOP_SKILL_THRESHOLD ) {
						float sv = a.Skill[(int)g] + last_over;
						if( sv < BaseScale )
							sv = Mathf.Max( 0f, (BaseScale + sv) * 0.5f);
						else if( sv > TOP_SKILL_THRESHOLD )
							sv = Mathf.Min( 100f, (TOP_SKILL_THRESHOLD + sv) * 0.5f);
						a.Skill[(int)g] = Mathf.Clamp( Mathf.Round( sv ), 0f, 100f );
					}
				}
			}
		}
		
		
		// Example: BestRank 20 requires skills 30 and 27 to sum to (91-15)*2 = 152.
		float health_needs = (91 - a.BestRank * 0.75f) * 2f;
		float hd_dp = a.Skill[30] + a.Skill[27];
		
		if( hd_dp < health_needs ) {
			float hd_dp_diff = health_needs - hd_dp;
			// The shortfall is shared in proportion to each skill's room below 100. Example: 70
			// and 60 sum to 130, so the 22 missing points are split 30:40 into about 9.4 and 12.6,
			// and the result is not rounded.
			float hd_dp_pts = (100f - a.Skill[30]) + (100f - a.Skill[27]);
			for( int i=0; i < 2; i++ ) {
				int g = i == 0 ? 30 : 27;
				a.Skill[g] += hd_dp_diff * (100f-a.Skill[g]) / hd_dp_pts;
			}
		}
		
		ArrayUtil.ckn<float>( a.BaseSkills, a.Skill, 0 );

		return true;
	}
	
	/// <summary>
	/// Works on the bank returned by GetBankAt(0, -1). Array.Resize keeps the existing ranks and
	/// pads new slots with zero.
	/// </summary>
	internal void ResizeRankHistory()
	{
		CPlayerBnk a = GetBankAt( 0, -1 );
		if( a.RankPerYear.Length != MaxYear2 )
			Array.Resize( ref a.RankPerYear, MaxYear2 );
		if( GameMode3 != GameMode2.Season )
			a.BirthAndCareerDates[5] = a.BirthAndCareerDates[6] = (short)MaxYear2;
	}

	internal void RunYearlyCycle( bool second_time = true )
	{
		// These three values feed UpdatePlayerRanking. LoserCount is the base of Tier2, DrawCount
		// is the BestRank limit for the ChanceIndexHigh career length, and ByeSeat is the
		// configured minimum for start year plus career length minus entry 2.
		LoserCount = IsActive ? 28 : CoachDelay;
		DrawCount = IsActive ? MinutesPerHour : 100;
		ByeSeat = ConfigStore.Config.enb( CountryFiles[TourIndex], "MinRetiringAge", 33 - (IsActive ? 2 : 0), true );
		
		// The full pass reloads the players, advances the season to its final stage and resets
		// each country's search cursor, which RegenerateReplacement keeps in Duration.
		if( second_time ) {
			LoadPlayers( null, GameEvent.fre, false );
			ResizeRankHistory();
			AdvanceSeason( MatchStage.Final, -1 );
			for( int j=0; j < CountryCount; j++ )
				Countries[j].Duration = 0;
		}
		
		// The single-year pass plans the current year of every active player before retirements
		// are handled.
		if( !second_time ) {
			for( int i=0; i < ActiveCount; i++ ) {
				int c_num = ActiveIndices[i];
				UpdatePlayerRanking( GetPlayerBank( c_num ), second_time );
			}
		}
		
		// With Y as start year plus offset, the full pass processes years Y-1 to Y+2 and the
		// single-year pass processes only Y+4.
		int new_year = Calendar.StartYear + Calendar.StartOffset;
		
		int range;
		int range_max;
		if( second_time ) {
			new_year--;
			range = 4;
			range_max = 4;
		} else {
			new_year += 4;
			range_max = range = 1;
		}
		
		for( int y=0; y < range; y++ ) {
			if( new_year >= LastYears[TourIndex] ) {
				short[] temparr = null;
				int retiring_count = 0;
				int off_cut = 0;
				// Three identical scans from the last player to the first. Pass 0 counts the
				// retirees, pass 1 stores their BestRank and pass 2 replaces them. Because the
				// order matches, sortedIndex refers to the same player in every pass.
				for( int qs=0; qs < 3; qs++ ) {
					int sortedIndex = 0;
					for( int i=PlayerCount3-1; i >= 0; i-- ) {
						CPlayerBnk a = GetPlayerBank( i );
						if( a.BirthAndCareerDates[4] != 0 ) {
							int age = new_year - a.BirthAndCareerDates[4];
							if( age >= 0 ) {
								// A player retires in the last career year, or one year earlier
								// when the final year's slot already holds -3.
								if( age == a.BirthAndCareerDates[5] - 1
								 || ( age == a.BirthAndCareerDates[5] - 2 && a.RankPerYear[age+1] == -3 ) ) {
									if( qs == 0 )
										retiring_count++;
									else if( qs == 1 )
										temparr[sortedIndex] = a.BestRank;
									else if( qs == 2 )
										RegenerateReplacement( a, temparr, retiring_count, sortedIndex, new_year+1, ref off_cut );
									sortedIndex++;
								}
							}
						}
					}
					
					if( qs == 0 )
						temparr = new short[retiring_count];
					else if( qs == 1 ) {
						// After sorting in ascending order, off_cut is the number of freed ranks
						// that are 10 or better. Example: {3, 8, 15, 40} gives 2.
						Array.Sort( temparr );
						off_cut = temparr.Length;
						for( int i=0; i < temparr.Length; i++ ) {
							if( temparr[i] > 10 ) {
								off_cut = i;
								break;
							}
						}
					}
				}
				
				Debug.LogFormat( "\t{0:D} -> NbRetiring = {1:D}\n", new_year, retiring_count );
			}
			if( !second_time )
				break;
			new_year++;
		}

		// Juniors are added for each processed year. They start with zero career years, so
		// RecordTopPlayers skips them until they have a career. Each one gets a BestRank up to 399
		// below InitialRank and is flagged Reserved.
		for( int qsy=0; qsy < range_max; qsy++ ) {
			int new_year2 = Calendar.StartYear + Calendar.StartOffset - qsy;
			
			for( int aa=0; aa < NbPureJuniors[TourIndex]; aa++ ) {
				CPlayerBnk a = GetPlayerBank( RandomIntBelow( ActivePlayerCount ) );
				CPlayerBnk b = SpawnPlayer( a, new_year2+4 );
				
				b.BirthAndCareerDates[5] = 0;
				AssignRandomName( b, -1, false, false );
				
				b.BestRank = (short)(InitialRank - RandomIntBelow( 400 ));
				InitializePlayer( b, true );
				GetPlayer( b.TourNum ).Set( Competitor.PlayerFlags.Reserved );
			}
		}
		
		// The top lists are rebuilt only once the start year has passed the tour's last historical
		// year.
		if( Calendar.StartYear + Calendar.StartOffset > LastYears[TourIndex] ) {
			RecordTopPlayers();
		}
	}
	
	/// <summary>
	/// Skips human players. With for_ranking it first lays out the career plan: career length, the
	/// Tier1, Tier2 and Tier3 phases, ExtraRank and Score, and possibly a better BestRank. It then
	/// fills one year, taken from date or from the current year minus entry 4, either by copying
	/// the planned value or by generating one for the current phase.
	/// </summary>
	internal void UpdatePlayerRanking( CPlayerBnk fPlayer, bool for_ranking=false, int date=-1 )
	{
		if( IsHumanBank(fPlayer) ) return;
		if( for_ranking ) {
			int e_NbYear = fPlayer.BirthAndCareerDates[5];
			int bestRank = fPlayer.BestRank;
			bool AtLeastTwo = false;
			if( e_NbYear > fPlayer.RankPerYear.Length )
				Debug.LogWarningFormat( "'{0}' has wrong EPlayerDate.e_NbYear with {1} and only {2} RankPerYear", fPlayer, e_NbYear, fPlayer.RankPerYear.Length );

			// A -3 in the last played year shortens the career by one. A career ending by the
			// tour's last historical year is kept as is and marked so that BestRank stays
			// unchanged.
			int last_rank = e_NbYear == 0 ? 0 : (int)fPlayer.RankPerYear[e_NbYear-1];
			int arr_idx_last_year = fPlayer.BirthAndCareerDates[4] + fPlayer.BirthAndCareerDates[5];
			
			if( last_rank == -3 ) {
				fPlayer.BirthAndCareerDates[5]--;
			} else if( arr_idx_last_year <= LastYears[TourIndex] ) {
				AtLeastTwo = true;
			} else {
				// Otherwise the length depends on tier: 16 years for DefaultSingleDouble of 0.75
				// or more, 12 for BestRank 1..4, ChanceIndexHigh below DrawCount, and 14 for the
				// rest.
				if( fPlayer.DefaultSingleDouble >= 0.75f )
					fPlayer.BirthAndCareerDates[5] = 16;
				else if( fPlayer.BestRank != 0 && fPlayer.BestRank < 5 )
					fPlayer.BirthAndCareerDates[5] = 12;
				else if( fPlayer.BestRank != 0 && fPlayer.BestRank < DrawCount )
					fPlayer.BirthAndCareerDates[5] = ChanceIndexHigh;
				else
					fPlayer.BirthAndCareerDates[5] = 14;
				
				// Players whose last rank was in the top 10 get at least two more years, and those
				// in the top 35 at least one more.
				if( last_rank > 0 ) {
					if( last_rank <= 10 )
						fPlayer.BirthAndCareerDates[5] = (short)Mathf.Max( e_NbYear + 2, (int)fPlayer.BirthAndCareerDates[5] );
					else if( last_rank <= 35 )
						fPlayer.BirthAndCareerDates[5] = (short)Mathf.Max( e_NbYear + 1, (int)fPlayer.BirthAndCareerDates[5] );
				}
				
				// Example: entry 4 minus entry 2 equal to 18 plus a 14-year career gives 32, and a
				// ByeSeat of 33 extends the career to 15 years.
				int extraYrs = fPlayer.BirthAndCareerDates[4] + fPlayer.BirthAndCareerDates[5] - fPlayer.BirthAndCareerDates[2];
				if( extraYrs < ByeSeat ) {
					fPlayer.BirthAndCareerDates[5] += (short)(ByeSeat - extraYrs);
				}
				
				fPlayer.BirthAndCareerDates[5] = (short)Mathf.Max( (int)fPlayer.BirthAndCareerDates[5], e_NbYear );
			}
			
			// The plan array is sized to the career length. Played years are copied, and every
			// later slot is set to -4 so it is generated year by year.
			if( fPlayer.CareerData.RankPerYear == null || fPlayer.CareerData.RankPerYear.Length != fPlayer.BirthAndCareerDates[5] )
				fPlayer.CareerData.RankPerYear = new float[fPlayer.BirthAndCareerDates[5]];
			
			int count = Mathf.Min( fPlayer.RankPerYear.Length, fPlayer.CareerData.RankPerYear.Length );
			for( int idx=0; idx < count; idx++ )
				fPlayer.CareerData.RankPerYear[idx] = fPlayer.RankPerYear[idx];
			for( int idx = e_NbYear; idx < fPlayer.CareerData.RankPerYear.Length; idx++ )
				fPlayer.CareerData.RankPerYear[idx] = -4f;
			
			// When the plan is longer, RankPerYear becomes the same array object, so later writes
			// through either field are seen by both.
			if( fPlayer.CareerData.RankPerYear.Length > fPlayer.RankPerYear.Length )
				fPlayer.RankPerYear = fPlayer.CareerData.RankPerYear;
			else {
				for( int idx=e_NbYear; idx < fPlayer.CareerData.RankPerYear.Length; idx++ )
					fPlayer.RankPerYear[idx] = -4f;
			}
			
			int extra_on_prev_career = fPlayer.BirthAndCareerDates[4] - fPlayer.BirthAndCareerDates[2];
			// Tier1 is the end of the growth phase, Tier2 the start of decline and Tier3 the length of
			// decline; players who started later get shorter phases.
			fPlayer.CareerData.Tier1 = (sbyte)Mathf.Max( 0, (int)ConfigStore.dzb( 25.25f, 5f, 0.05f ) - extra_on_prev_career );
			// Tier2 is capped by AchievementBaseId, and players with a high DefaultSingleDouble or
			// BestRank 1 decline later.
			fPlayer.CareerData.Tier2 = (sbyte)Mathf.Min( AchievementBaseId, RandomIntBelow( 4 ) + LoserCount - extra_on_prev_career );
			if( fPlayer.DefaultSingleDouble >= BaseScale2 )
				fPlayer.CareerData.Tier2 += (sbyte)(RandomIntBelow( 2 ) + 1);
			if (fPlayer.DefaultSingleDouble > 0.5f)
				fPlayer.CareerData.Tier2 += 1;
			else if( fPlayer.BestRank == 1 )
				fPlayer.CareerData.Tier2 += 1;
			// Example: a 15-year plan with Tier2 12 gives a decline of 15-12+1 = 4 years when
			// ChanceIndexMid is not larger.
			fPlayer.CareerData.Tier3 = (sbyte)(Mathf.Max( ChanceIndexMid, fPlayer.CareerData.RankPerYear.Length ) - fPlayer.CareerData.Tier2 + 1);
			
			if( !AtLeastTwo ) {
				if( e_NbYear > 0 ) {
					// Players in mid-career have their BestRank improved more the further they are
					// from their peak. Example before Tier2: Tier2 10, 5 years played and
					// BusinessWeight 0.5 give a divisor of 3, so 60 becomes 20 before the random
					// cut.
					if( e_NbYear <= fPlayer.CareerData.Tier1 ) {
						fPlayer.BestRank = (short)(fPlayer.BestRank / (FixedMath.czy( fPlayer.CareerData.Tier1 - e_NbYear + 1 ) + 1));
						fPlayer.BestRank = (short)Mathf.Max( fPlayer.BestRank - RandomIntBelow(10), 1 );
					} else if( e_NbYear < fPlayer.CareerData.Tier2 - 1 ) {
						fPlayer.BestRank = (short)(fPlayer.BestRank / ((fPlayer.CareerData.Tier2 - e_NbYear - 1)*BusinessWeight + 1f) + 0.99f);
						int rand_threshold = RandomIntBelow( (int)( (fPlayer.CareerData.Tier2 - e_NbYear) * (1f + fPlayer.BestRank / BaseScale) ) );
						fPlayer.BestRank = (short)Mathf.Max( fPlayer.BestRank - rand_threshold, 1 );
					}
				}

				// Very weak ranks are reduced in steps of DefaultEntryCount until they fall below
				// 650.
				while( fPlayer.BestRank >= 650 )
					fPlayer.BestRank -= DefaultEntryCount;
				
				// BestRank can only improve here, and skills are rebuilt without the gift whenever
				// it changed.
				CAssert.Check( bestRank >= fPlayer.BestRank, "" );
				if( fPlayer.BestRank != bestRank )
					ResetPlayerSkills( fPlayer, round: false, tolerance: -1 );
			}
			
			fPlayer.CareerData.BestRank = fPlayer.BestRank;
			// ExtraRank is the rank the decline heads toward. Example: BestRank 10 gives 70 plus a
			// random part below 100, capped at MaxPoints.
			fPlayer.CareerData.ExtraRank = (short)Mathf.Min( fPlayer.BestRank*2 + 50 + RandomIntBelow( fPlayer.BestRank * 10 ), MaxPoints );
			fPlayer.CareerData.Score = RandomFloat() * 2.5f + BaseScale2;
		} // if( for_ranking )
		
		int arr_idx = date >= 0 ? date : Calendar.GetYear() - fPlayer.BirthAndCareerDates[4];
		// Years outside the plan are left untouched.
		if( arr_idx < 0 || arr_idx >= fPlayer.CareerData.RankPerYear.Length ) return;
		// A planned value is copied as is and IsSet records that it came from the plan.
		if( fPlayer.CareerData.RankPerYear[arr_idx] != -4 ) {
			CAssert.Check( fPlayer.CareerData.RankPerYear.Length > arr_idx, "Corrupted RankPerYear" );
			fPlayer.RankPerYear[arr_idx] = fPlayer.CareerData.RankPerYear[arr_idx];
			fPlayer.CareerData.IsSet = true;
			return;
		} else CAssert.Check( fPlayer.RankPerYear[arr_idx] == -4, "" );
		fPlayer.CareerData.IsSet = false;
		
		// The first year starts at least 100 places below BestRank, with a random extra bounded by
		// ActiveCount.
		if( arr_idx == 0 ) {
			int actual = Mathf.Min( 100 + FixedMath.czy( fPlayer.BestRank / 5 ), ActiveCount - (fPlayer.BestRank + 100) );
			actual = fPlayer.BestRank + 100 + RandomIntBelow( actual );
			fPlayer.RankPerYear[arr_idx] = Mathf.Min( actual, MaxPoints );
		} else {
			if( arr_idx < fPlayer.CareerData.Tier1 ) {
				// Growth follows the fourth root of career progress. Example: year 4 of a 16-year
				// Tier1 gives 0.25, which becomes 0.5 and then about 0.71, so the rank is about
				// 71% of the way from the first-year rank to BestRank. It is capped by the average
				// of up to three earlier positive ranks.
				float progress_in_career = Mathf.Pow( (float)arr_idx / fPlayer.CareerData.Tier1, 0.5f );
				float growth_c = Mathf.Lerp( fPlayer.RankPerYear[0], fPlayer.BestRank, Mathf.Sqrt( progress_in_career ) );
				float prevDiffWtMem = 0f;
				int col = 0;
				for( int i=0; i < 3 && i < arr_idx; i++ ) {
					int idx2 = arr_idx - 1 - i;
					if( fPlayer.RankPerYear[idx2] > 0 ) {
						prevDiffWtMem += (float)Mathf.Floor( fPlayer.RankPerYear[idx2] );
						col++;
					}
				}
				if( col > 0 )
					growth_c = Mathf.Min( growth_c, prevDiffWtMem / col );
				float diff = growth_c - fPlayer.BestRank;
				// The noise lies between -30% and +50% of the gap to BestRank, and the result
				// never beats BestRank.
				fPlayer.RankPerYear[arr_idx] = Mathf.Clamp( (int)( growth_c + diff * (RandomFloat()*0.8f-0.3f) ), (int)fPlayer.BestRank, MaxPoints );
			} else if( arr_idx >= fPlayer.CareerData.Tier2 ) {
				// retiring years
				fPlayer.CareerData.ExtraRank = (short)Mathf.Min( (int)fPlayer.CareerData.ExtraRank, (int)(fPlayer.RankPerYear[0] * 1.15f) );
				// Example: Tier2 10, Tier3 5 and year 12 give 3/5 = 0.6, which a Score of 2.5
				// turns into about 0.28.
				float progress_in_career = (float)(arr_idx - fPlayer.CareerData.Tier2 + 1)/fPlayer.CareerData.Tier3;
				progress_in_career = Mathf.Pow( progress_in_career, fPlayer.CareerData.Score );
				// Decline moves from the best rank towards ExtraRank along a power curve with exponent
				// Score.
				float growth_c = fPlayer.BestRank * (1.0f - progress_in_career) + fPlayer.CareerData.ExtraRank * progress_in_career;
				float diff = growth_c - fPlayer.BestRank;
				// The lower bound also stops a declining player from improving past 60% of last
				// year's rank minus 40.
				fPlayer.RankPerYear[arr_idx] = Mathf.Clamp( (int)( growth_c + diff * (RandomFloat()*0.8f-0.3f) ), Mathf.Max( (int)fPlayer.BestRank, (int)(fPlayer.RankPerYear[arr_idx-1]*0.6f)-40 ), MaxPoints );
			} else {
				
				float rv = RandomFloat();
				// Peak years use one of three spreads chosen by BestRank, and squaring the draw
				// skews results toward the best rank. Example: BestRank 1 with rv 0.5 lerps
				// 0.5..10 at 0.25, giving 3.
				int value = fPlayer.BestRank == 1
					? Mathf.RoundToInt( Mathf.Lerp( fPlayer.BestRank*0.5f,  fPlayer.BestRank*3f+7f, Mathf.Pow( rv, 2f ) ) )
					: ( fPlayer.BestRank < 8
					? Mathf.RoundToInt( Mathf.Lerp( fPlayer.BestRank*0.5f, fPlayer.BestRank*1.5f+25f, Mathf.Pow( rv, 2.5f ) ) )
					: Mathf.RoundToInt( Mathf.Lerp( fPlayer.BestRank*0.9f, fPlayer.BestRank*3.5f+5f, Mathf.Pow( rv, 2f ) ) )
					);
				// In one case in ten the year is worse by a further 5 to 55 places.
				if( RandomFloat() < 0.1f) {
					value += (int)(Mathf.Pow( RandomFloat(), 2f ) * 50f + 5f);
				}
				
				fPlayer.RankPerYear[arr_idx] = Mathf.Clamp( value, (int)fPlayer.BestRank, MaxPoints );
				if( arr_idx != 0 & for_ranking && fPlayer.RankPerYear[arr_idx-1] > 0 )
					fPlayer.RankPerYear[arr_idx] = Mathf.Max( Mathf.Floor( Mathf.Sqrt( fPlayer.RankPerYear[arr_idx-1] ) ), fPlayer.RankPerYear[arr_idx] ); // Slow Down Start or Growth
			}
			// For top-3 players whose entry 4 is more than two years before the last historical
			// year, a worsening from last year is limited: to twice the previous rank plus 1 when
			// StartOffset is at most 1, otherwise to BestRank*5+15 in all but the final career
			// year.
			if( fPlayer.RankPerYear[arr_idx-1] > 0 && fPlayer.BestRank <= 3 && fPlayer.BirthAndCareerDates[4] < LastYears[TourIndex]-2  ) {
				if( Calendar.StartOffset <= 1 ) {
					fPlayer.RankPerYear[arr_idx] = Mathf.Min( fPlayer.RankPerYear[arr_idx], fPlayer.RankPerYear[arr_idx-1] * 2 + 1 );
				} else if( arr_idx < fPlayer.BirthAndCareerDates[5]-1 ) {
					fPlayer.RankPerYear[arr_idx] = Mathf.Min( fPlayer.RankPerYear[arr_idx], fPlayer.BestRank * 5 + 15 );
				}
			}
		}
		// Both the plan and the history store the floored rank.
		fPlayer.CareerData.RankPerYear[arr_idx] = fPlayer.RankPerYear[arr_idx] = Mathf.Floor( fPlayer.RankPerYear[arr_idx] );
		if( fPlayer.BestRank < 10 )
			Debug.LogFormat( "{0} ; RpY {1} = {2}", fPlayer, arr_idx, fPlayer.RankPerYear[arr_idx] );
	}
	
	// Replace one character
	// Called many time to generate all the player needed
	// Mostly set random content and append everything needed in the database (TourNum++)
	internal CPlayerBnk SpawnPlayer( CPlayerBnk searching_for, int year_of_age_ended )
	{
		// A full bank is expanded before the next free slot is reset and filled.
		if( PlayerCount3 == PlayerCount4 )
			ExpandPlayerBank( -1 );
		
		ResetPlayer( PlayerCount3, false );
		CPlayerBnk fPlayer = GetPlayerBank( PlayerCount3 );
		fPlayer.CopyFrom( searching_for );
		fPlayer.BirthAndCareerDates[4] = (short)year_of_age_ended;
		// The value in entry 2 always sits DefaultCoachLevel years before the given year.
		fPlayer.BirthAndCareerDates[2] = (short)(fPlayer.BirthAndCareerDates[4] - DefaultCoachLevel);
		fPlayer.ComputeBirthDay();
		fPlayer.Rank = 30000;
		// The new player's TourNum is its slot, and PlayerCount3 then moves past it.
		fPlayer.TourNum = (short)PlayerCount3++;
		// The seed puts the template's TourNum in the low bits and the new TourNum in the high 16
		// bits.
		RandomSource.efe( (uint)(searching_for.TourNum + (fPlayer.TourNum << 16)), 613566701u, 858993401u );
		GeneratePlayer( fPlayer, RandomSource, null, null, null, false );
		return fPlayer;
	}
	
	internal void InitializePlayer( CPlayerBnk k, bool round=false )
	{
		k.RefreshNames( false );
		k.Style = PickStyle();
		SetTalentFlags( k, round );
		ApplyStyleSkills( k, true );
		
		// For BuildNumber values below the shown threshold, the Seed of every gear state in both
		// sets is reset to -1.
		if( BuildNumber < 202201200u ) {
			for( int i=0; i < 2; i++ ) {
				foreach( MatchState state in k.Gear[i] )
					state.Seed = -1;
			}
		}
	}
	
	// Replaces a retiring player by a newcomer of the same country, taking over one of the freed best ranks
	internal void RegenerateReplacement( CPlayerBnk fPlayer, short[] best_ranks, int retiring_count, int sorted_index, int year, ref int off_cut )
	{
		// Each country keeps a cursor in Duration, so successive replacements start after the last
		// template used. Each lap through the active players relaxes the test. The first lap needs
		// SpareCounter -1 and BestRank at least ContenderRank, the second drops the SpareCounter
		// test, and later laps accept any same-country player. After more than three laps an error
		// is logged and the last visited player is taken.
		int start = Countries[(int)fPlayer.Country].Duration;
		if( start >= ActivePlayerCount )
			start = 0;
		int idx = start;
		fPlayer.CareerData.IsSet = false;
		int loops = 0;
		CPlayerBnk template;
		bool found;
		do {
			template = GetPlayerBank( idx++ );
			if( idx >= ActivePlayerCount )
				idx = 0;
			if( idx == start )
				loops++;
			
			if( template.Country == fPlayer.Country && (template.SpareCounter == -1 || loops > 0) )
				found = template.BestRank >= ContenderRank || loops > 1;
			else
				found = false;
			
			if( loops > 3 ) {
				Debug.LogError( "Regenerate Failure!" );
				found = true;
			}
		} while( !found );
		Countries[(int)fPlayer.Country].Duration = (short)idx;
		
		CPlayerBnk b = SpawnPlayer( template, year );
		float rv = RandomFloat();
		float ratio = Mathf.Max( 0.01f, Countries[(int)fPlayer.Country].Breakdown[TourIndex].Ratio );
		// cut is the share of top-10 ranks still free among the ranks left to hand out. Example:
		// off_cut 2 with 6 ranks left gives about 0.33. The draw is then remapped so that it falls
		// below cut with a probability equal to the country's Ratio.
		float cut = (float)off_cut / (float)(retiring_count - sorted_index);
		if( cut > 0f && cut < 1f ) {
			if( rv < ratio )
				rv *= cut / ratio;
			else
				rv = (rv - ratio) * (1f - cut) / (1f - ratio) + cut;
		}
		if( rv < cut )
			off_cut = off_cut - 1;
		
		// Slots already taken hold -1 and are skipped, and the remaining slots are sorted, so a
		// low draw hands out a better rank. Example: rv 0.2 with 6 ranks left picks the second
		// free slot.
		int pick = (int)(rv * (retiring_count - sorted_index));
		int slot = 0;
		while( pick >= 0 ) {
			if( best_ranks[slot] >= 0 ) {
				if( pick == 0 ) {
					b.BestRank = best_ranks[slot];
					best_ranks[slot] = -1;
					break;
				}
				pick--;
			}
			slot++;
		}
		CAssert.Check( pick >= 0, "" );
		if( pick < 0 )
			b.BestRank = (short)RandomIntBelow( 100 );
		
		b.BirthAndCareerDates[5] = 0;
		// When no random name is assigned, a same-country player outside the active range with the
		// same name, still playing within four years, counts as a duplicate. For spare templates
		// or duplicates, the name part up to NameSplitIndex is replaced by the prefix of a
		// differing name from a player of country GameIndex. The search continues from PointIndex.
		if( !AssignRandomName( b, b.Country, false, false ) ) {
			bool duplicate = false;
			if( template.SpareCounter == -1 ) {
				for( int i=ActivePlayerCount; i < PlayerCount3; i++ ) {
					if( i != b.TourNum ) {
						CPlayerBnk other = GetPlayerBank( i );
						if( other.Country == b.Country && other.BirthAndCareerDates[4] + other.BirthAndCareerDates[5] > year - 4 && other.Name.Equals( b.Name ) ) {
							duplicate = true;
							break;
						}
					}
				}
			}
			
			if( (template.SpareCounter != -1 | duplicate) && GameIndex != -1 ) {
				if( PointIndex < 0 || PointIndex >= FirstNewPlayerIndex )
					PointIndex = 0;
				if( b.NameSplitIndex > 0 && b.NameSplitIndex + 1 < b.Name.Length ) {
					for( int i=0; i < ActivePlayerCount; i++ ) {
						int other_idx = i + PointIndex;
						if( other_idx >= FirstNewPlayerIndex )
							other_idx -= FirstNewPlayerIndex;
						CPlayerBnk other = GetPlayerBank( other_idx );
						if( (int)other.Country == GameIndex && other.NameSplitIndex != 0 ) {
							int len = other.NameSplitIndex + 1;
							if( string.Compare( other.Name, 0, b.Name, 0, len, true ) != 0 ) {
								string name = b.Name;
								b.Name = other.Name.Substring( 0, len );
								b.Name += name.Substring( b.NameSplitIndex + 1 );
								b.NameSplitIndex = (byte)(len - 1);
								PointIndex = other_idx + 1;
								break;
							}
						}
					}
				}
			}
		}
		
		// The career is planned only after the style and skills are set.
		InitializePlayer( b, false );
		UpdatePlayerRanking( b, true, -1 );
	}
	
	/// <summary>
	/// Picks a style from a fixed cumulative table. IsActive only shifts the upper bands. fvr, fvy,
	/// fvs, fvw, fvt and fsg get 18, 7, 14, 6, 18 and 10 percent either way, while fvu, fvx and fvv
	/// get 12, 8 and 7 percent when active, or 11, 7 and 9 otherwise.
	/// </summary>
	private PlayStyle PickStyle()
	{
		PlayStyle w;
		float stylingFate = RandomFloat();

		if( IsActive )
		{
			if (stylingFate < 0.18f) {
				w = PlayStyle.fvr;
			} else if (stylingFate < 0.25f) {
				w = PlayStyle.fvy;
			} else if (stylingFate < 0.39f) {
				w = PlayStyle.fvs;
			} else if (stylingFate < 0.45f) {
				w = PlayStyle.fvw;
			} else if (stylingFate < 0.63f) {
				w = PlayStyle.fvt;
			} else if (stylingFate < 0.75f) {
				w = PlayStyle.fvu;
			} else if (stylingFate < 0.83f) {
				w = PlayStyle.fvx;
			} else if (stylingFate < 0.9f) {
				w = PlayStyle.fvv;
			} else {
				w = PlayStyle.fsg;
			}
		} else {
			if (stylingFate < 0.18f) {
				w = PlayStyle.fvr;
			} else if (stylingFate < 0.25f) {
				w = PlayStyle.fvy;
			} else if (stylingFate < 0.39f) {
				w = PlayStyle.fvs;
			} else if (stylingFate < 0.45f) {
				w = PlayStyle.fvw;
			} else if (stylingFate < 0.63f) {
				w = PlayStyle.fvt;
			} else if (stylingFate < 0.74f) {
				w = PlayStyle.fvu;
			} else if (stylingFate < 0.81f) {
				w = PlayStyle.fvx;
			} else if (stylingFate < 0.9f) {
				w = PlayStyle.fvv;
			} else {
				w = PlayStyle.fsg;
			}
		}

		return w;
	}

	/// <summary>
	/// Handles each group separately: DefaultSingleDouble of 0 or less is logged as Singles, above
	/// 0 as Doubles. For the current year it builds two sorted top-100 lists, split by whether the
	/// year came from the plan. It then renumbers the unplanned list into consecutive ranks around
	/// those held by the planned one, writing each rank into both arrays.
	/// </summary>
	internal void RecordTopPlayers()
	{
		int mLatestYear = Calendar.GetYear();
		float age_of_rankpoint_growth = IsActive ? 22.6f : 25.1f;

		for( int gender=0; gender < 2; gender++ ) {
			int[][] best100 = new int[2][];
			int[][] bestRank = new int[2][];
			for( int d=0; d < 2; d++ ) {
				best100[d] = new int[100];
				bestRank[d] = new int[100];
			}
			for( int j=0; j < 100; j++ ) {
				best100[0][j] = -1;
				best100[1][j] = -1;
			}

			for( int j=0; j < 100; j++ )
				bestRank[0][j] = bestRank[1][j] = 30000;

			for( int pi=0; pi < PlayerCount3; pi++ ) {
				CPlayerBnk fPlayer2 = GetPlayerBank( pi );
				if( IsHumanBank(fPlayer2) || fPlayer2.BirthAndCareerDates[5] == 0 ) continue;
				if( gender == 0 && fPlayer2.DefaultSingleDouble > 0f ) continue;
				if( gender != 0 && fPlayer2.DefaultSingleDouble <= 0f ) continue;
				int age = mLatestYear - fPlayer2.BirthAndCareerDates[4];
				if (age < 0) continue;
				if (age >= fPlayer2.BirthAndCareerDates[5]) continue;
				// -2 entries fall back to earlier years, and when none remain the player's current
				// Rank is used.
				while( fPlayer2.RankPerYear[age] == -2 ) {
					age--;
					if( age < 0 ) break;
				}
				int currentRank = age < 0 ? fPlayer2.Rank : (int)fPlayer2.RankPerYear[age];
				if (currentRank <= 0) continue;

				// Ties on rank and BestRank go to the player whose age since entry 2 is closer to
				// the growth age.
				float yearsToSkipAge = Mathf.Abs( age_of_rankpoint_growth - (mLatestYear - fPlayer2.BirthAndCareerDates[2]) );
				int ofs = fPlayer2.CareerData.IsSet ? 1 : 0;

				for( int pi2=0; pi2 < 100; pi2++ ) {
					// Max(0, …) keeps the lookup valid while the slot is still empty.
					CPlayerBnk uPlayer = GetPlayerBank( Mathf.Max( 0, best100[ofs][pi2] ) );
					if( best100[ofs][pi2] == -1 || currentRank < bestRank[ofs][pi2] || (currentRank == bestRank[ofs][pi2] && (fPlayer2.BestRank < uPlayer.BestRank
						|| (fPlayer2.BestRank == uPlayer.BestRank && yearsToSkipAge < Mathf.Abs( age_of_rankpoint_growth - (mLatestYear - uPlayer.BirthAndCareerDates[2]) )))) ) {
						// A player pushed out of a full list is set to rank 101 or worse for that
						// player's own year.
						if( best100[ofs][99] != -1 ) {
							CPlayerBnk uPlayer5 = GetPlayerBank( best100[ofs][99] );
							age = mLatestYear - uPlayer5.BirthAndCareerDates[4];
							uPlayer5.RankPerYear[age] = Mathf.Max( (int)uPlayer5.RankPerYear[age], 101 );
						}
						Array.Copy( best100[ofs], pi2, best100[ofs], pi2+1, 100-pi2-1 );
						Array.Copy( bestRank[ofs], pi2, bestRank[ofs], pi2+1, 100-pi2-1 );
						best100[ofs][pi2] = pi;
						bestRank[ofs][pi2] = currentRank;
						break;
					}
				}
			}

			Debug.LogFormat( "=== Fictionnal Top Players in {0:D} ({1}) ===\n", mLatestYear, gender != 0 ? "Doubles" : "Singles" );
			int dlim = 0;
			int thisRank = 1;
			// Ranks found in the planned list are skipped. Example: if that list starts with a
			// single rank 1, the first unplanned player is given rank 2.
			for( int j=0; j < 100 && thisRank < 100; j++,thisRank++ ) {
				int numSameRank = 0;
				while( dlim < 100 && thisRank == bestRank[1][dlim]) {
					dlim++;
					numSameRank++;
				} thisRank += numSameRank;

				if( best100[0][j] == -1 ) {
					// Running short of players warns always for Singles, but for Doubles only
					// before 40 entries.
					if( gender == 0 || (gender == 1 && j < 40) ) {
						Debug.LogWarningFormat( "Warning: not enough Top Players for {0} in Year {1:D} (got {2:D} instead of {3:D})\n", gender != 0 ? "Doubles" : "Singles", mLatestYear, j, 100 );
					}
					break;
				}

				CPlayerBnk fPlayer3 = GetPlayerBank( best100[0][j] );

				int date = mLatestYear - fPlayer3.BirthAndCareerDates[4];
				if (thisRank <= 10 || (gender == 0 && thisRank <= 25))
					Debug.LogFormat( "{0:D} - {1}\n", thisRank, fPlayer3.Name );
				if (bestRank[0][j] > thisRank) {
					CAssert.Check( best100[0][j]!=-1, "" );
					CAssert.Check( date >= 0 && date < fPlayer3.BirthAndCareerDates[5], "" );
				}

				// Reaching a better rank than BestRank lowers BestRank and rebuilds the skills.
				if (fPlayer3.BestRank > thisRank) {
					fPlayer3.BestRank = (short)thisRank;
					ResetPlayerSkills( fPlayer3, round: false, tolerance: -1 );
				}
				fPlayer3.RankPerYear[date] = thisRank;
				// Ranks 1 to 4 may get a hundredths fraction, less often for better ranks.
				// Example: rank 1 with a draw of 5 gives 1.03.
				if( thisRank <= 4 )
					fPlayer3.RankPerYear[date] += Mathf.Max( 0, RandomIntBelow( 7 ) - Mathf.Min( 6, 2 + (thisRank-1)*2 ) ) * 0.01f;
				fPlayer3.CareerData.RankPerYear[date] = fPlayer3.RankPerYear[date];
			} // For Each Sorted Player
		} // For GENDER
	}
	
	internal void ResetShuffledIds()
	{
		ArrayUtil.ckb<short>( ActiveIndices, (short)(-1), -1 );
	}
}
