/*
 * Prepares, settles and rates matches in the career tournament flow. StartMatch writes the match
 * setup into ConfigStore (court, stadium, announcer language, round code, per-player keys and set
 * count) and sets Margin, then either starts a real-time match or only stores the set count.
 * ApplyMatchResult opens result menus and unlocks achievements for winning human sides, then
 * converts the result into energy and skill gains for each human seat. The rating helpers
 * (ComputeEffectiveRating, ApplyExchangeEffects, ComputeBreakChance, ComputePressureFactor) turn
 * skill and talent arrays into numbers and record triggered effects as bits in the shared
 * BonusMask, indexed by side. PlayPoint and PickPointWinner drain stamina per point, roll
 * injuries, and accumulate point statistics that are logged and cleared once a year.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Configures one match of bracket slot and competition compet before play. compet 1 seats four
	/// players through partners, otherwise two. Per-player data goes under keys derived from
	/// SaveKeyPrefix, and MatchPlayerIds records who sits where for the later real-time check.
	/// </summary>
	internal void StartMatch(int slot, Match2 match, int matchIndex, int compet, bool swapSides, int setCount, int court, Choice mode, string label, bool special)
	{
		// Id of the first human met in the seat loop, or -1 when no seat is human; it is passed to
		// every OpenMenu call below.
		int firstHuman = -1;
		int idx;

		// swapSides only changes which match player becomes side 0; the Match2 itself is left
		// untouched.
		int[] players = new int[]
		{
			match.Player[swapSides ? 1 : 0],
			match.Player[swapSides ? 0 : 1]
		};
		Competitor first = GetPlayer(players[0]);
		Competitor second = GetPlayer(players[1]);

		Fixture fixture = Brackets2[slot][compet];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[(int)info.Category];

		// The last-set tiebreak rule is looked up by competition and by qualifying flag (0 or 1).
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "TieInLastSet", (double)(byte)info.LastSetTieBreak[compet][ConfigStore.BoolToInt(fixture.Qualif)]);
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "PlayerCfg", (double)((compet == 1) ? 3 : 0));
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "Court", (double)(court + 1));
		// Court is stored 1-based, and the stadium number is kept at 1 or above even when
		// GetStadium returns 0 or less.
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "Stadium", (double)Mathf.Max(1, info.GetStadium(court + 1)));
		info.ApplyCustomCourtBg();

		string countryCode = Countries[(int)info.Country].Venue;
		// Contains is a substring test on configurable country lists. A French venue gives FR and
		// a German-list venue gives DE. A GBR venue picks UK or US with even odds, and any other
		// venue picks UK only when the random value is below 0.33.
		string announceLang = ConfigStore.Config.GetString("WT_Static", "Country_FRA", "FRA").Contains(countryCode)
			? "FR"
			: (ConfigStore.Config.GetString("WT_Static", "Country_DEU", "DEU AUT LIE").Contains(countryCode)
				? "DE"
				: (ConfigStore.Config.GetString("WT_Static", "Country_GBR", "GBR").Contains(countryCode)
					? ((ConfigStore.RandomValue() < 0.5f) ? "UK" : "US")
					: ((ConfigStore.RandomValue() < 0.33f) ? "UK" : "US")));

		ConfigStore.Config.SetString(SaveKeyPrefix, "AnnLang", announceLang);
		ConfigStore.Config.SetString("WT_Intern", "TrnName", info.Name);
		ConfigStore.Config.SetNumber("WT_Intern", "TrnNum", (double)fixture.BnkNum);
		ConfigStore.Config.SetULong("WT_Intern", "TrnCat", (ulong)info.Category);

		// For Tie categories the announced country is the first seeded team, among up to 128
		// bracket entries, whose country matches either player. The assert fires when the scan
		// reaches 128 without a match.
		if (category.LevelInfo == CategoryKind.Tie)
		{
			Bracket2 bracket = Brackets[ConfigStore.BoolToInt(fixture.Qualif)];
			CPlayerBnk bank0 = GetPlayerBank(players[0]);
			CPlayerBnk bank1 = GetPlayerBank(players[1]);

			idx = 0;
			while (idx < 128)
			{
				Bracket2.TeamEntry team = bracket.Team[idx];
				if (team.Country == bank0.Country || team.Country == bank1.Country)
				{
					if (team.IsSeeded)
					{
						ConfigStore.Config.SetString("WT_Intern", "Country", Countries[(int)team.Country].Country2);
						break;
					}
				}
				idx++;
			}
			CAssert.Check(idx < 128, "");
			// The round code counts from the end of the tie bracket. Example: NbRound 5,
			// DavisRound 2, not qualifying gives 3.
			idx = GetRoundCode(bracket.NbRound - info.DavisRound + (fixture.Qualif ? 1 : 0), fixture.Qualif, 0, info, false, 0, false);
		}
		else
		{
			idx = GetRoundCode(fixture.Round, fixture.Qualif, compet, info, false, matchIndex, special);
			ConfigStore.Config.SetString("WT_Intern", "Country", Countries[(int)info.Country].Country2);
		}

		ConfigStore.Config.SetNumber("WT_Intern", "Round", (double)idx);

		// PrepareMatch runs after the tournament and round keys above are written.
		PrepareMatch(slot, match, compet, swapSides, label);

		// With Human3dMatch on, NbSet is decided later in the real-time branch; RealNbSet always
		// keeps the requested count.
		if (!ConfigStore.Config.GetBool("Menu", "Human3dMatch", false))
		{
			ConfigStore.Config.SetNumber(SaveKeyPrefix, "NbSet", (double)setCount);
		}
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "RealNbSet", (double)setCount);

		// Clears the competition flags; the seat loop then flags each seated player.
		SetCompetFlag(false, -1, 0);

		// Per-side rank used for Margin; in doubles it becomes the integer average of both
		// partners' ranks.
		int[] rankSum = new int[2];

		// Unused seats stay -1, and the real-time human check skips them.
		ArrayUtil.Fill<int>(MatchPlayerIds, -1, -1);

		idx = 0;
		// Seat idx runs 0..1 for singles and 0..3 for doubles. idx & 1 is the side and idx >> 1
		// picks the pair member.
		while (idx < 2 + compet * 2)
		{
			int playerId;
			// Char 49 is '1', so keys run from SaveKeyPrefix + "_p1" to "_p4".
			string key = SaveKeyPrefix + "_p" + ((char)(49 + idx));
			Competitor competitor;
			CPlayerBnk bank;

			if (compet == 1)
			{
				// Each pair is the side's player plus that side's first partner. When the partner
				// is human and the main player is either not human or has the higher id, the pair
				// is swapped so the human, or the lower-id human, takes seat 0 or 1. Example:
				// humans {12, 5} become {5, 12}.
				int[] pair = new int[] { players[idx & 1], ((idx & 1) != 0) ? second.Partner[0] : first.Partner[0] };
				if (IsHumanSeat(pair[1]))
				{
					if (!IsHumanSeat(pair[0]) || pair[0] > pair[1])
					{
						ConfigStore.Swap(ref pair[0], ref pair[1]);
					}
				}
				playerId = pair[idx >> 1];
			}
			else
			{
				playerId = players[idx];
			}

			competitor = GetPlayer(playerId);
			bank = GetPlayerBank(playerId);

			MatchPlayerIds[idx] = playerId;

			SetCompetFlag(true, playerId, 0);

			if (IsHumanSeat(playerId))
			{
				// Human seats reset EnergyMode. Their tactic is reset to the bank style only when
				// Round equals NbRound and the competition entry is not active.
				CoachState.PlayerState state = GetZoneCell(competitor);
				state.EnergyMode = 0;
				if (fixture.NbRound == fixture.Round && !competitor.Compet[compet].IsActive)
				{
					state.MatchTactic = bank.Style;
				}
				if (compet == 0)
				{
					// Singles write head-to-head data through SetH2hPlayers; doubles write -1 to
					// H2H_NameS instead.
					SetH2hPlayers(key, players[idx ^ 1], competitor.Morale, category.Tour, AnnounceKind.Seed1, null);
				}
				else
				{
					ConfigStore.Config.SetNumber(key, "H2H_NameS", -1.0);
				}
				if (firstHuman == -1)
				{
					firstHuman = playerId;
				}
			}
			else
			{
				if (compet == 0)
				{
					if (DrawType == BonusKind.Women)
					{
						SetH2hPlayers(key, playerId, players[idx ^ 1], category.Tour, AnnounceKind.Seed3, null);
					}
					else
					{
						SetH2hPlayers(key, playerId, GetPlayer(players[idx ^ 1]).Morale, category.Tour, AnnounceKind.Unseeded, null);
					}
				}
				else
				{
					ConfigStore.Config.SetNumber(key, "H2H_NameS", -1.0);
				}
			}

			// Ranking position is 0-based, so Rank is stored 1-based; position 0 becomes rank 1.
			bank.Rank = (short)(competitor.Compet[compet].Rank[(int)(sbyte)category.Tour][0].Pos + 1);
			ConfigStore.Config.SetNumber(key, "Seed", (double)competitor.Compet[compet].Seed);
			// FormOfDay is a random form multiplier drawn against BaseMorale.
			ConfigStore.Config.SetNumber(key, "FormOfDay", (double)ComputePressureFactor(bank, BaseMorale, 0f));

			// The second pair member averages into the side's rank with integer division. Example:
			// 10 and 30 give 20.
			if (idx >= 2)
			{
				rankSum[idx & 1] = (rankSum[idx & 1] + bank.Rank) / 2;
			}
			else
			{
				rankSum[idx & 1] = bank.Rank;
			}

			idx++;
		}

		if (category.LevelInfo == CategoryKind.Tie)
		{
			// Margin is fixed for Tie categories and random in a narrow band for qualifying, with
			// the doubles band higher.
			Margin = 0.85f;
		}
		else
		{
			if (fixture.Qualif)
			{
				if (compet == 1)
				{
					Margin = 0.35f + ConfigStore.RandomValue() * 0.2f;
				}
				else
				{
					Margin = 0.3f + ConfigStore.RandomValue() * 0.15f;
				}
			}
			else
			{
				int best = info.GetBestPlayer();

				idx = 0;
				while (idx < 2)
				{
					if (compet == 1)
					{
						// Ranks are made relative to a reference: the average of the fixture's top
						// rank entry, or of its pair in doubles, and the best player value.
						// Example singles: Rank[0][0] 4 and best 2 subtract 3.
						rankSum[idx] -= ((fixture.Rank[0][0] + fixture.Rank[0][1]) / 2 + best) / 2;
					}
					else
					{
						rankSum[idx] -= (fixture.Rank[0][0] + best) / 2;
					}

					int id = players[idx];
					int seed = GetPlayer(id).Compet[compet].Seed;
					// A non-negative seed is averaged into the side value.
					if (seed >= 0)
					{
						rankSum[idx] = (rankSum[idx] + seed) / 2;
					}

					idx++;
				}

				// The larger side value is capped at 50 above the smaller. Example: 10 and 90
				// become 10 and 60.
				if (rankSum[0] < rankSum[1])
				{
					rankSum[1] = Mathf.Min(rankSum[1], rankSum[0] + 50);
				}
				else
				{
					rankSum[0] = Mathf.Min(rankSum[0], rankSum[1] + 50);
				}

				// The base shrinks with the round number: round 1 gives 1.0 and round 4 gives 0.8.
				// The multiplier lerps by round progress from a random 0.9–1.0 factor toward 0.4 +
				// 30.6 / max(51, sum + 50). A sum of 0 gives 1.0 and a sum of 100 gives about
				// 0.604.
				Margin = 0.4f + 3.6000001f / ((float)fixture.Round + 5f);
				Margin *= Mathf.Lerp(
					0.9f + ConfigStore.RandomValue() * 0.1f,
					0.4f + 30.6f / Mathf.Max(51, rankSum[0] + rankSum[1] + 50),
					((float)fixture.Round - 1f) / ((float)fixture.NbRound - 1f));

				if (compet == 1)
				{
					Margin *= 0.7f;
				}
			}
		}

		if (category.LevelInfo == CategoryKind.Tie)
		{
			// Tie categories show the Skill25 menu before the mode handling.
			OpenMenu(MessageKind.Skill25, slot, compet, firstHuman, 1f, 0f, false);
		}

		// Only Choice.First opens the Skill13 menu, and then RealTimeMatch keeps its stored value;
		// other modes set RealTimeMatch true only for Choice.Third.
		if (mode == Choice.First)
		{
			OpenMenu(MessageKind.Skill13, slot, compet, firstHuman, 0f, 0f, false);
		}
		else
		{
			ConfigStore.Config.SetBool("WT_Intern", "RealTimeMatch", mode == Choice.Third);
		}

		// The real-time path saves for Choice.Third and opens WT_StartRealTimeMatch, then returns
		// without the final NbSet write. With Human3dMatch on, NbSet is written only when no seat
		// holds a human-controlled player.
		if (ConfigStore.Config.GetBool("WT_Intern", "RealTimeMatch", false))
		{
			if (mode == Choice.Third)
			{
				SaveWorldTour(SaveKeyPrefix, false, compet);
			}
			if (ConfigStore.Config.GetBool("Menu", "Human3dMatch", false))
			{
				int seat = 0;
				while (seat < 4)
				{
					if (MatchPlayerIds[seat] != -1)
					{
						Competitor seatPlayer = GetPlayer(MatchPlayerIds[seat]);
						if (seatPlayer.Human && GetZoneCell(seatPlayer).Settings.Soul == PlayerRole.Human)
						{
							break;
						}
					}
					seat++;
				}
				if (seat == 4)
				{
					ConfigStore.Config.SetNumber(SaveKeyPrefix, "NbSet", (double)setCount);
				}
			}
			ConfigStore.Config.SetBool(SaveKeyPrefix, "WhiteOutfit", info.WhiteOutfit);
			OpenTopMenu("WT_StartRealTimeMatch", false);
			return;
		}

		// Non-real-time matches always get NbSet here.
		ConfigStore.Config.SetNumber(SaveKeyPrefix, "NbSet", (double)setCount);
	}

	/// <summary>
	/// Outside Career mode this does nothing; in Career it adds amount to skill slot 35, capped at
	/// 500.
	/// </summary>
	internal void AddEnergy(CPlayerBnk bank, float amount)
	{
		if (GameMode3 == GameMode2.Career)
		{
			bank.Skill[35] = Mathf.Min(500f, bank.Skill[35] + amount);
		}
	}

	/// <summary>
	/// Settles a finished match in two passes: first menus and achievements for a winning side with
	/// a human, then points, training and result processing for each human seat. A drawn score
	/// counts as a win for neither side.
	/// </summary>
	internal void ApplyMatchResult(int slot, Match2 match, int compet, int[] score, bool silent)
	{
		Fixture fixture = Brackets2[slot][compet];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[(int)info.Category];

		ActiveSchedule.HumanPlayed = true;

		int seat = 0;
		while (seat < 2)
		{
			int playerId = match.Player[seat];
			CAssert.Check(playerId >= 0, "");
			// A side counts as human when its player is human or, in doubles, when that player's
			// partner is.
			if (playerId >= 0 && (IsHumanSeat(playerId) || (compet == 1 && IsHumanSeat(GetPlayer(playerId).Partner[0]))) && score[seat] > score[seat ^ 1])
			{
				if (DrawType == BonusKind.Men)
				{
					AchievementTracker.AddStat(EAchievementStat.MatchesWon, 1, true);
					if (compet == 0)
					{
						int opponent = match.Player[seat ^ 1];
						// Only singles wins over the player at ranking position 0 unlock the
						// achievement.
						if (opponent >= 0 && GetPlayer(opponent).Compet[compet].Rank[0][0].Pos == 0)
						{
							AchievementTracker.Unlock(EAchievement.BeatWorldNumberOne);
						}
					}
				}
				// No menu for Tie categories, nor for Walkover categories after round 2. Later
				// rounds and qualifying use Skill0, and a first main-draw round uses Skill1 unless
				// silent.
				if (category.LevelInfo != CategoryKind.Tie && (category.LevelInfo != CategoryKind.Walkover || fixture.Round <= 2))
				{
					if (!IsHumanSeat(playerId))
					{
						// The menu is addressed to the human, so a non-human winner is replaced by
						// its partner.
						playerId = GetPlayer(playerId).Partner[0];
					}
					if (fixture.Round > 1 || fixture.Qualif)
					{
						OpenMenu(MessageKind.Skill0, slot, compet, playerId, 0f, 0f, false);
					}
					else if (!silent)
					{
						OpenMenu(MessageKind.Skill1, slot, compet, playerId, 0f, 0f, false);
					}
				}
			}
			seat++;
		}

		seat = 0;
		// Seats 2 and 3 map to the partners of the two match players.
		while (seat < 2 + compet * 2)
		{
			int playerId = match.Player[seat & 1];
			CAssert.Check(playerId >= 0, "");
			if (playerId >= 0)
			{
				if (seat >= 2)
				{
					playerId = GetPlayer(playerId).Partner[0];
				}
				CAssert.Check(playerId >= 0, "");
				if (playerId >= 0)
				{
					CAssert.Check(GetPlayer(playerId).Compet[compet].StartRound == slot, "");
					if (IsHumanSeat(playerId))
					{
						CPlayerBnk bank = GetPlayerBank(playerId);
						Competitor competitor = GetPlayer(playerId);
						float points = 0f;
						float factor = 1.1f;
						bool won = score[seat & 1] > score[(seat & 1) ^ 1];

						// Difficulty settings scale both ModifierState.Factor and the local
						// factor, each clamped to 0.1–100.
						ModifierState.Factor = Mathf.Clamp(ConfigStore.Config.GetFloat("WT_Training", DifficultyCfgKeys[Calendar.Difficulty], 1.5f), 0.1f, 100f);
						factor *= Mathf.Clamp(ConfigStore.Config.GetFloat("WT_Training", DifficultyCfgLabels[Calendar.Difficulty], 1f), 0.1f, 100f);

						if (category.LevelInfo == CategoryKind.Tie)
						{
							factor *= 1.1f;
							if (won)
							{
								// In a tie, a win in bracket round 1 earns 25 points and a later
								// win earns WildcardCount; a loss earns LossBonus.
								if (Brackets[ConfigStore.BoolToInt(fixture.Qualif)].Round == 1)
								{
									points += 25f;
								}
								else
								{
									points += (float)WildcardCount;
								}
							}
							else
							{
								points += (float)LossBonus;
							}
						}
						else
						{
							if (won)
							{
								if (fixture.Round == 1)
								{
									switch (category.LevelInfo)
									{
										// First-round wins earn 30, 25 or 20 by category, halved
										// when GetBestPlayer exceeds 20.
										case CategoryKind.Loss3: points += 30f; break;
										case CategoryKind.Walkover: points += 25f; break;
										default: points += 20f; break;
									}
									if (info.GetBestPlayer() > 20)
									{
										points *= 0.5f;
									}
								}
								else
								{
									int round = fixture.Round;
									if (round != 0)
									{
										// A bye, marked by a -2 player in the player's match,
										// bumps the effective round by one. Points are
										// WildcardCount / (NbRound - round + 1). Example:
										// WildcardCount 40, NbRound 6, round 4 gives 40 / 3 ≈
										// 13.3, or 20 after a bye.
										int position = IndexOfPlayer(fixture, playerId, false);
										if (position == -1 && compet == 1 && competitor.Partner[0] != -1)
										{
											position = IndexOfPlayer(fixture, competitor.Partner[0], false);
											CAssert.Check(position != -1, "");
										}
										if (position != -1 && (fixture.Match[position >> 1].Player[0] == -2 || fixture.Match[position >> 1].Player[1] == -2))
										{
											round++;
										}
									}
									points += (float)WildcardCount / ((float)fixture.NbRound - (float)round + 1f);
								}
								// In trial mode a main-draw round-2 win in a ForcedRank category
								// raises the TrialLimit alert for this player.
								if (GameSettings.m_Trial && fixture.Round == 2 && category.ForcedRank && !fixture.Qualif)
								{
									Alert.Mode = ModeKind.TrialLimit;
									Alert.Compet = compet;
									Alert.Index = playerId;
								}
							}
							else
							{
								points += (float)LossBonus;
							}
							if (fixture.Qualif)
							{
								points *= 0.5f;
							}
						}

						if (compet == 1)
						{
							points *= 0.5f;
							// Doubles halve points and train DoublesPlay by the truncated square
							// root of half the game total. Example: 6 and 4 give sqrt(5), so 2.
							ApplyTrainingEvent(playerId, SkillKind.DoublesPlay, (int)Mathf.Sqrt(0.5f * (float)(score[0] + score[1])), 1f, ChangeReason2.Medium);
						}

						if (bank.IsJuniorOnly())
						{
							factor *= 0.5f;
						}

						// Energy is the rounded-up product of points and factor and is only
						// applied in Career mode.
						AddEnergy(bank, Mathf.Ceil(points * factor));

						CAssert.Check(competitor.Compet[compet].StartRound != -1, "");
						// A missing StartRound is filled with this slot so the result processing
						// below has one.
						if (competitor.Compet[compet].StartRound == -1)
						{
							competitor.Compet[compet].StartRound = (sbyte)slot;
						}

						// (seat & 1) ^ 1 is the opposing side's index.
						ApplyMatchSkillGains(competitor, won, match, compet, (seat & 1) ^ 1);
						ProcessMatchResult(competitor, won, match, compet, (seat & 1) ^ 1);
					}
				}
			}
			seat++;
		}

		// Clears the in-match state so the saved game no longer reports a running match.
		CurrentState = EntryType.Direct;
		ConfigStore.Config.SetNumber("WT_Sav", "InMatch", 0.0);
	}

	/// <summary>
	/// Sums a run of counts that start at PlayerCount4 and fall by one per step, taking as many
	/// terms as the smaller argument, then adds the larger argument. Example: PlayerCount4 8 with
	/// (5, 2) gives 8 + 7 + 5 = 20.
	/// </summary>
	internal int SumSlotRange(int first, int second)
	{
		if (first > second)
		{
			ConfigStore.Swap(ref first, ref second);
		}
		int sum = 0;
		int count = PlayerCount4;
		int i = 0;
		while (i < first)
		{
			sum += count;
			i++;
			count--;
		}
		CAssert.Check(count >= 0, "");
		return sum + second;
	}

	/// <summary>
	/// Uses modifiers[42] as a blend weight. A negative weight moves values[1] toward values[0],
	/// and a positive weight moves it toward values[2]. Example: -0.5 gives 0.5·values[1] +
	/// 0.5·values[0].
	/// </summary>
	private static float ComputeBlend(float[] modifiers, float[] values)
	{
		if (modifiers[42] < 0f)
		{
			return values[1] * (1f + modifiers[42]) - values[0] * modifiers[42];
		}
		return values[1] * (1f - modifiers[42]) + values[2] * modifiers[42];
	}

	/// <summary>
	/// Scales a skill by the style table entry for that skill. Skills from 14 through
	/// ChanceIndexMid are damped by half the style's FatigueScale. A positive modifier adds to the
	/// factor, and a negative one divides the result by its magnitude. Example: value 50, factor
	/// 1.2, modifier -2 gives 60 / 2 = 30.
	/// </summary>
	internal float ApplyStyleModifier(float value, SkillKind skill, PlayStyle style, float[] modifiers)
	{
		float bonus = ((modifiers != null) ? modifiers[(int)skill] : 0f);
		float factor = StyleSkillDeltas[(int)(byte)style, (int)skill];

		if ((int)skill >= 14 && (int)skill <= ChanceIndexMid)
		{
			factor /= 1f + FatigueScale[(int)(byte)style] * 0.5f;
		}

		if (bonus > 0f)
		{
			factor += bonus;
		}
		value *= factor;
		if (bonus < 0f)
		{
			value /= 0f - bonus;
		}
		return value;
	}

	/// <summary>
	/// Starts from skill slot 34 and adds 25, capped at 100, when the player's current tournament
	/// is in the player's own country and is neither a Tie nor a Walkover category. Humans use
	/// their coach slot and get this only when GetLocationName returns null; others use
	/// competitor.Rating.
	/// </summary>
	internal float ComputeHomeAdvantage(int playerId)
	{
		CPlayerBnk bank = GetPlayerBank(playerId);
		Competitor competitor = GetPlayer(playerId);
		float value = bank.Skill[34];

		if (IsHumanSeat(playerId))
		{
			CoachState.PlayerState state = GetZoneCell(competitor);
			if (GetLocationName(state.SlotIndex) == null)
			{
				if (state.SlotIndex != -1)
				{
					TournamentInfo entry = SetCurrentEntry(state.SlotIndex);
					CategoryInfo entryCategory = Categories[(int)entry.Category];
					if (entryCategory.LevelInfo != CategoryKind.Tie && entryCategory.LevelInfo != CategoryKind.Walkover && entry.Country == bank.Country)
					{
						value = Mathf.Min(100f, value + 25f);
					}
				}

				if (!Teams[competitor.Reserved].IsSelected(playerId))
				{
					float bonus = GetEquipmentBonus(bank, global::CoachGrade.Mental, ArrayFactory.Closed);
					value = Mathf.Clamp(0f, value + bonus - 25f, 100f);
				}
			}
		}
		else if (competitor.Rating != -1)
		{
			TournamentInfo entry = SetCurrentEntry(competitor.Rating);
			CategoryInfo entryCategory = Categories[(int)entry.Category];
			if (entryCategory.LevelInfo != CategoryKind.Tie && entryCategory.LevelInfo != CategoryKind.Walkover && entry.Country == bank.Country)
			{
				value = Mathf.Min(100f, value + 25f);
			}
		}

		return value;
	}

	/// <summary>
	/// Mutates player's skills and talents in place against opponent, so repeated calls compound.
	/// It returns an extra bonus, and sets BonusMask bits on player's side (2, 4) or the opponent's
	/// (1, 8, 16, 32).
	/// </summary>
	internal float ApplyExchangeEffects(CPlayerBnk player, CPlayerBnk opponent, float[] modifiers, int side)
	{
		float bonus = 0f;
		float factor = 1f;

		player.Skill[34] = ComputeHomeAdvantage(player.TourNum);

		// Each of talents 31 and 32 lowers the factor on the opponent's slots 0 and 3 by 10% and
		// raises skill 13 by 10%.
		if (player.Talent[31] != 0f)
		{
			factor *= 0.9f;
			player.Skill[13] *= 1.1f;
		}
		if (player.Talent[32] != 0f)
		{
			factor *= 0.9f;
			player.Skill[13] *= 1.1f;
		}

		// When the opponent's average of slots 0 and 3, scaled by factor, beats player slot 22,
		// talents 0 and 1 are cleared before talent 1 is used below.
		if ((opponent.Skill[0] + opponent.Skill[3]) * factor * 0.5f > player.Skill[22])
		{
			player.Talent[0] = 0f;
			player.Talent[1] = 0f;
			BonusMask[side ^ 1] |= 1;
		}

		player.Skill[12] += player.Talent[1] * 100f / 100f;
		player.Skill[17] += player.Talent[1] * 100f / 100f;

		// Talent 7 × 1.25 feeds the bonus through modifiers[42], at half strength when it is
		// negative. Example: talent 20 with -0.4 gives 5, and with 0.4 gives 10.
		float value = player.Talent[7] * 100f * 1.25f / 100f;
		if (modifiers[42] < 0f)
		{
			bonus -= value * modifiers[42] * 0.5f;
		}
		else
		{
			bonus += value * modifiers[42];
		}

		player.Skill[10] *= StyleFactorTen[(int)(byte)opponent.Style];
		player.Skill[11] *= StyleFactorEleven[(int)(byte)opponent.Style];
		player.Skill[12] *= StyleFactorTwelve[(int)(byte)opponent.Style];

		// Reaching 60% of the opponent's slots 19 + 22 adds 100 and bit 2; reaching the full sum
		// adds 200 and bit 4 instead.
		if (player.Skill[12] >= (opponent.Skill[19] + opponent.Skill[22]) * 0.6f)
		{
			bonus += 100f;
			if (player.Skill[12] >= opponent.Skill[19] + opponent.Skill[22])
			{
				bonus += 100f;
				BonusMask[side] |= 4;
			}
			else
			{
				BonusMask[side] |= 2;
			}
		}

		// Multiplies slot 13 by 0.5 plus the opponent's slot 0 and 3 sum over 200, so 0.5 at zero
		// and 1.5 when both are 100.
		player.Skill[13] *= (opponent.Skill[0] + opponent.Skill[3]) / 200f + 0.5f;

		value = (opponent.Skill[0] * factor + opponent.Skill[1] + opponent.Skill[3] * factor + opponent.Skill[4] + opponent.Talent[0] / 10f) * 0.25f;
		// Above half of player's slots 22 + 32, slots 2 and 5 lose 10% (bit 8); at the full sum,
		// slots 1 and 4 also lose 10% (bit 16 instead).
		if (value > (player.Skill[22] + player.Skill[32]) * 0.5f)
		{
			player.Skill[2] *= 0.9f;
			player.Skill[5] *= 0.9f;
			if (value >= player.Skill[22] + player.Skill[32])
			{
				player.Skill[1] *= 0.9f;
				player.Skill[4] *= 0.9f;
				BonusMask[side ^ 1] |= 16;
			}
			else
			{
				BonusMask[side ^ 1] |= 8;
			}
		}

		value = (opponent.Skill[0] * factor + opponent.Skill[2] + opponent.Skill[3] * factor + opponent.Skill[5] + opponent.Talent[0] / 10f) * 0.25f;
		if (value > (player.Skill[22] + player.Skill[19]) * 0.5f)
		{
			player.Skill[2] *= 0.9f;
			player.Skill[5] *= 0.9f;
			player.Skill[1] *= 0.9f;
			player.Skill[4] *= 0.9f;
			BonusMask[side ^ 1] |= 32;
		}

		return bonus;
	}

	/// <summary>
	/// Doubles (compet 1 or -2) scale by 0.9–1.1 with slot 36; 50 gives 1.0. Slots 0–5 are weighted
	/// in pairs and normalised by WeightTotal. The result is blended 25/25/50 with slots 22 and 9
	/// and capped at 110.
	/// </summary>
	internal float ComputeBaseRating(CPlayerBnk bank, int compet, float[] modifiers = null)
	{
		float rating = 0f;
		float doublesFactor = 1f;

		if (compet == 1 || compet == -2)
		{
			doublesFactor = bank.Skill[36] / 100f * 0.2f + 0.9f;
		}

		for (int i = 0; i < 3; i++)
		{
			rating += bank.Skill[i] * SkillWeights[i];
			rating += bank.Skill[3 + i] * SkillWeights[i];
		}

		rating /= WeightTotal;
		rating = rating * 0.25f + bank.Skill[22] * 0.25f + bank.Skill[9] * 0.5f;

		if (modifiers != null)
		{
			rating *= modifiers[9];
		}

		return Mathf.Min(rating * doublesFactor, 110f);
	}

	/// <summary>
	/// Builds a style-modified skill total. compet 1 or -2 is doubles, 0 or above adds the surface
	/// penalty, and -1 or below normalises by extra at the end.
	/// </summary>
	internal float ComputeEffectiveRating(CPlayerBnk bank, int compet = -1, float[] modifiers = null, float extra = 0f, CPlayerBnk opponent = null, bool allSkills = true, int side = 0)
	{
		PlayStyle style = bank.Style;

		if (compet == 1 || compet == -2)
		{
			// In doubles, ServeAndVolley and NetRusher are rated as AllCourt and every other style
			// as NetRusher.
			if (style == PlayStyle.ServeAndVolley || style == PlayStyle.NetRusher)
			{
				style = PlayStyle.AllCourt;
			}
			else
			{
				style = PlayStyle.NetRusher;
			}
		}

		float sumA = ApplyStyleModifier(bank.Skill[0], SkillKind.ForehandPower, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[1], SkillKind.ForehandControl, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[2], SkillKind.ForehandSpin, style, modifiers);

		float sumB = ApplyStyleModifier(bank.Skill[0], SkillKind.BackhandPower, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[1], SkillKind.BackhandControl, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[2], SkillKind.BackhandSpin, style, modifiers);

		float sumC = ApplyStyleModifier(bank.Skill[3], SkillKind.BackhandPower, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[4], SkillKind.BackhandControl, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[5], SkillKind.BackhandSpin, style, modifiers);

		float sumD = ApplyStyleModifier(bank.Skill[3], SkillKind.ForehandPower, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[4], SkillKind.ForehandControl, style, modifiers)
			+ ApplyStyleModifier(bank.Skill[5], SkillKind.ForehandSpin, style, modifiers);

		// In singles, an opponent more than 25 ahead in slot 31 flattens the player. At 25–50
		// ahead each pair of sums drops to its minimum (bit 64). Beyond 50 the higher sum drops to
		// the lower one and the lower loses a further 10% (bit 128).
		if (compet == 0 && opponent != null && opponent.Skill[31] > bank.Skill[31] + 25f)
		{
			if (opponent.Skill[31] > bank.Skill[31] + 50f)
			{
				if (sumA < sumC)
				{
					sumC = sumA;
					sumA *= 0.9f;
				}
				else
				{
					sumA = sumC;
					sumC *= 0.9f;
				}
				if (sumB < sumD)
				{
					sumD = sumB;
					sumB *= 0.9f;
				}
				else
				{
					sumB = sumD;
					sumD *= 0.9f;
				}
				BonusMask[side ^ 1] |= 128;
			}
			else
			{
				sumA = sumC = Mathf.Min(sumA, sumC);
				sumB = sumD = Mathf.Min(sumB, sumD);
				BonusMask[side ^ 1] |= 64;
			}
		}

		// Only the larger of the two pairings counts toward the total.
		bool useSecond = sumA + sumC < sumB + sumD;
		// When slot 15 is below slot 14, their values swap before each meets its own modifier.
		bool swapErrors = bank.Skill[15] < bank.Skill[14];

		float total = useSecond ? (sumB + sumD) : (sumA + sumC);

		{
			// Adds slots 10–41, or only 10–26 when allSkills is false.
			int end = allSkills ? 42 : 27;
			int i = 10;
			while (i < end)
			{
				float value;
				if (swapErrors && (i == 15 || i == 14))
				{
					value = bank.Skill[(i == 15) ? 14 : 15];
				}
				else
				{
					value = bank.Skill[i];
				}
				total += ApplyStyleModifier(value, (SkillKind)i, style, modifiers);
				i++;
			}
		}

		if (compet > -1)
		{
			int surface = GetPlayer(bank.TourNum).Fatigue;
			// Fatigue holds a surface slot index from 37 to 41, and Energy in [-0.5, 0.5] blends
			// toward the neighbouring slot.
			CAssert.Check(surface >= 37 && surface <= 41, "GRF - Surface");

			float surfaceSkill = bank.Skill[surface];
			float blend = GetPlayer(bank.TourNum).Energy;
			if (blend != 0f)
			{
				CAssert.Check(Mathf.Abs(blend) <= 0.5f, "");
				int direction = ((blend < 0f) ? (-1) : 1);
				surfaceSkill = Mathf.Lerp(surfaceSkill, bank.Skill[surface + direction], Mathf.Abs(blend));
			}

			// The penalty is (1 - s/100)^1.5 times Bonus2; s 75 gives 0.125 and s 100 gives none.
			surfaceSkill = Mathf.Pow(1f - Mathf.Min(100f, surfaceSkill) * 0.01f, 1.5f);
			total *= 1f - Bonus2 * surfaceSkill;

			// An opponent with the CoachDelay talent at -1 costs this player 4% and sets bit 256
			// for the opponent.
			if (opponent != null && opponent.Talent[CoachDelay] == -1f)
			{
				BonusMask[side ^ 1] |= 256;
				total *= 0.96f;
			}
		}

		total *= 0.25f;

		if (compet == -2)
		{
			total *= 0.65f + 0.35f * bank.Skill[36] * 0.01f;
		}
		else if (compet != 1 && modifiers != null)
		{
			// pressure is positive below 50 in slot 18, and momentum is the signed square of
			// modifiers[42]. Example: slot 18 at 30 and 0.5 give 0.2 × 0.25 = 0.05, so the total
			// rises 0.95% and extra 0.7%.
			float pressure = (50f - bank.Skill[18]) / 100f;
			float momentum = Mathf.Abs(modifiers[42]) * modifiers[42];
			float effect = pressure * momentum;
			if (bank.Talent[11] != 0f)
			{
				if (momentum < 0f)
				{
					effect -= momentum * bank.Talent[11] * 0.01f * 0.02f;
				}
			}
			else if (bank.Talent[12] != 0f && momentum > 0f)
			{
				effect += momentum * bank.Talent[12] * 0.01f * 0.02f;
			}

			total *= 1f + effect * 0.19f;
			extra *= 1f + effect * 0.14f;
		}

		total += extra;

		// Negative compet values rescale the total by 100 / (10000 + extra).
		if (compet <= -1)
		{
			total *= 100f / (10000f + extra);
		}

		return total;
	}

	/// <summary>
	/// Scales the distance from 1 by weight and softens results below 0.35 toward zero. Example:
	/// 0.2 gives excess 1.15, so about 0.304; -1 gives about 0.149.
	/// </summary>
	internal float ScaleFactor(float value, float weight)
	{
		float result = 1f + (value - 1f) * weight;
		if (result < 0.35f)
		{
			float excess = -result + 1f + 0.35f;
			result = Mathf.Max(0.35f / excess, result);
		}
		return result;
	}

	/// <summary>
	/// The curve entry serves as both exponent and multiplier, and the sign is kept. Example: skill
	/// 81 with curve 0.5 gives 0.9 × 100 × 0.5 = 45. ServeControl first subtracts slot 6, so it can
	/// go negative.
	/// </summary>
	internal float ComputeSkillEffect(CPlayerBnk bank, SkillKind skill, float[] curve)
	{
		float power = curve[(int)skill];
		float value = bank.Skill[(int)skill] / 100f;

		if (skill == SkillKind.ServeControl)
		{
			value -= bank.Skill[6] * 0.01f;
		}

		if (this.IsActive)
		{
			value *= this.DefaultCurve;
		}

		return Mathf.Sign(value) * Mathf.Pow(Mathf.Abs(value), power) * 100f * curve[(int)skill];
	}

	/// <summary>
	/// Builds a serve rating from power and spin, talent and opponent bonuses, and a control
	/// multiplier, capped at 110. Without an opponent it returns that rating; otherwise it maps it
	/// to a probability between 0.01 and 0.99.
	/// </summary>
	internal float ComputeBreakChance(CPlayerBnk bank, int compet, float[] modifiers = null, float scale = 1f, CPlayerBnk opponent = null, CPlayerBnk partner = null, float target = 0f, int side = -1)
	{
		float doublesFactor = 1f;
		if (compet == 1 || compet == -2)
		{
			doublesFactor = bank.Skill[36] / 100f * 0.2f + 0.9f;
		}

		float total, primary;
		if (modifiers != null)
		{
			primary = ComputeSkillEffect(bank, SkillKind.ServePower, modifiers);
			total = primary + ComputeSkillEffect(bank, SkillKind.ServeSpin, modifiers);
		}
		else
		{
			primary = bank.Skill[6];
			total = bank.Skill[6] + bank.Skill[8];
		}

		float bonus = 0f;
		float mult = 1f;

		if (bank.Talent[CoachDelay] == -1f)
		{
			mult = 1.1f;
		}

		// A bonus of 5 applies when the opponent's slot is at most 35% of the scaled total and 70%
		// of the scaled primary; a partner halves it and can add 2.5.
		if (opponent != null && opponent.Skill[AchievementBaseId] <= total * scale * 0.35f && opponent.Skill[AchievementBaseId] <= primary * scale * 0.7f)
		{
			bonus = 5f;
			if (side != -1)
			{
				BonusMask[side] |= 512;
			}
		}

		if (partner != null)
		{
			bonus *= 0.5f;
			if (partner.Skill[AchievementBaseId] <= total * scale * 0.35f && partner.Skill[AchievementBaseId] <= primary * scale * 0.7f)
			{
				if (side != -1)
				{
					BonusMask[side] |= 512;
				}
				bonus += 2.5f;
			}
		}

		float diff;
		float high;

		if (modifiers != null)
		{
			// Momentum above -0.25 weights talent 4, and lower momentum weights talent 5.
			if (modifiers[42] > -0.25f)
			{
				float weight = modifiers[42] + 0.25f;
				bonus += bank.Talent[4] * mult * weight * 0.04f;
			}
			else if (modifiers[42] < 0.25f)
			{
				float weight = -modifiers[42] + 0.25f;
				bonus += bank.Talent[5] * weight * 0.04f;
			}
			bonus += bank.Talent[6] * mult * 0.04f;
		}
		else
		{
			bonus += bank.Talent[4] * mult * 0.03f;
			bonus += bank.Talent[5] * 0.03f;
			bonus += bank.Talent[6] * mult * 0.04f;
		}

		total = (total * 0.5f + bonus) * scale;
		total += 4f;

		if (modifiers != null)
		{
			mult = ComputeSkillEffect(bank, SkillKind.ServeControl, modifiers);
		}
		else
		{
			mult = bank.Skill[7] - bank.Skill[6];
		}
		mult *= doublesFactor;

		mult = (mult * 0.35f + 100f) / 100f;
		total = Mathf.Min(total * mult, 110f);

		if (opponent == null)
		{
			return total;
		}

		// The gap to target is compressed by a 0.95 power. A target above the rating lifts the
		// rating, and a target below it is lowered and then used as the blend weight.
		diff = target - total;
		if (diff > 0f)
		{
			total = target * (1f - Mathf.Pow(diff / target, 0.95f));
		}
		else if (diff < 0f)
		{
			target = total * (1f - Mathf.Pow((0f - diff) / total, 0.95f));
		}

		total *= 0.01f;
		// Lerps between two curves by target / 100. Example: rating 50 and target 50 give low ≈
		// 0.900, high ≈ 0.703, and a result of ≈ 0.80.
		high = Mathf.Clamp(1.28f - 1f / (0.833f + total * 1.8f), 0.01f, 0.99f);

		return Mathf.Lerp(
			Mathf.Clamp(1.167f - 1f / (1.5f + total * 4.5f), 0.01f, 0.99f),
			high,
			target * 0.01f);
	}

	internal float GetMoraleFactor(CPlayerBnk bank, float offset)
	{
		return ComputePressureFactor(bank, BaseMorale, offset);
	}

	/// <summary>
	/// Draws a random multiplier around 1. Rolls below threshold raise it up to 1 +
	/// spread·GoodInconstancy·(1 + 2·boost), and rolls above lower it down to 1 - spread. The
	/// CoachDelay slot sets spread and slot 27 sets the curve exponent; talent 16 raises the
	/// threshold.
	/// </summary>
	internal float ComputePressureFactor(CPlayerBnk bank, float threshold, float offset)
	{
		float roll = RandomFloat();
		float spread = Mathf.Clamp((100f - bank.Skill[CoachDelay]) * this.InconstancyMul + this.Accuracy, 0f, 1f);
		float exponent = bank.Skill[27] * this.ConcentrationPow + offset / 10f;
		float boost = bank.Talent[16] * 0.01f;

		threshold += boost * 0.2f;

		if (roll < threshold)
		{
			return 1f + Mathf.Pow(roll / threshold, exponent) * spread * this.GoodInconstancy * (1f + boost * 2f);
		}
		return 1f - Mathf.Pow((roll - threshold) / (1f - threshold), exponent) * spread;
	}

	internal float GetFitness(CPlayerBnk bank)
	{
		return bank.Skill[29] / 10f;
	}

	/// <summary>
	/// Copies only the CopiedSkills slots, at the same indexes, into slot.SkillValues.
	/// </summary>
	internal void SnapshotSkills(ClockSlot slot)
	{
		CPlayerBnk bank = slot.Player2;
		for (int i = 0; i < CopiedSkills.Length; i++)
		{
			int skill = (int)CopiedSkills[i];
			slot.SkillValues[skill] = bank.Skill[skill];
		}
	}

	/// <summary>
	/// Drains stamina slots 24 and 25 for one played stretch of points and rolls an injury. It
	/// returns true only when injured. While saving, non-human banks return false at once,
	/// untouched.
	/// </summary>
	internal bool PlayPoint(ClockSlot slot, int compet, int points, float effort, float weight, bool skipInjury)
	{
		CPlayerBnk bank = slot.Player2;

		float drain = bank.Skill[18] / (bank.Skill[20] + bank.Skill[23] + 100f);
		drain *= weight;
		float balance = (bank.Skill[20] - (bank.Skill[19] + bank.Skill[21]) * 0.5f
			+ (bank.Skill[23] - (bank.Skill[0] + bank.Skill[3]) * 0.5f) * 0.2f) * 0.05f;
		float recovery = drain * 0.1f + 0.9f - 0.05f * balance;
		drain = drain * 0.1f + 0.85f - 0.1f * balance;

		// Duration scales with sqrt(points / 6.3), so 6.3 points count as 1.
		float length = Mathf.Sqrt((float)points / 6.3f);
		drain *= length;
		recovery *= length;

		if (compet == 1)
		{
			drain *= 0.5f;
			recovery *= 0.5f;
		}
		else
		{
			if (bank.Talent[30] == -1f)
			{
				drain *= 1.1f;
				recovery *= 1.1f;
			}
			drain *= 0.9f - effort * 0.1f;
			recovery *= 0.95f - effort * 0.05f;
		}

		if (IsSaving)
		{
			if (!IsHumanBank(bank))
			{
				return false;
			}
			drain *= 0.75f;
			recovery *= 0.6f;
		}

		// Both slots floor at 0; slot 25 loses 0.28 of recovery.
		bank.Skill[24] = Mathf.Max(bank.Skill[24] - drain, 0f);
		bank.Skill[25] = Mathf.Max(bank.Skill[25] - recovery * 0.2f * 1.4f, 0f);

		this.SnapshotSkills(slot);

		if (!skipInjury)
		{
			weight = FixedMath.Smooth(weight) * ((compet == 1) ? 0.2f : 1f);
			// An injury returns before the stats below are counted.
			if (RollInjury(bank, true, weight, false))
			{
				return true;
			}
		}

		if (!IsSaving)
		{
			TotalPoints[compet] += points;
			PresetSizes[compet]++;
			// Statistics are logged once in week 50 and cleared, and week 51 re-arms the log; the
			// loop reuses compet.
			if (Calendar.Week == 50)
			{
				if (!StatsLogged)
				{
					StatsLogged = true;
					compet = 0;
					while (compet < 2)
					{
						if (PresetSizes[compet] != 0)
						{
							Debug.LogFormat("Points per game = {0:g} (NbPoint = {1:D} ; NbGame = {2:D})\n",
								(float)TotalPoints[compet] / (float)PresetSizes[compet], TotalPoints[compet], PresetSizes[compet]);
							Debug.LogFormat("Tiebreak per set = {0:g} (NbTieBreak = {1:D} ; NbSet = {2:D})\n",
								(float)TotalTieBreaks[compet] / (float)TotalSets[compet], TotalTieBreaks[compet], TotalSets[compet]);
						}
						compet++;
					}
					ArrayUtil.Clear(TotalPoints);
					ArrayUtil.Clear(PresetSizes);
					ArrayUtil.Clear(TotalTieBreaks);
					ArrayUtil.Clear(TotalSets);
				}
			}
			else if (Calendar.Week == 51)
			{
				StatsLogged = false;
			}
		}

		return false;
	}

	/// <summary>
	/// Plays a point for every seat and returns the side opposing an injured seat, or -1 when no
	/// seat is injured. When several are injured, each later one replaces the winner with 50%
	/// chance.
	/// </summary>
	internal int PickPointWinner(int compet, int server, int points, float effort, bool skipInjury = false)
	{
		int winner = -1;
		int seat = 0;

		while (seat < 2 + compet * 2)
		{
			float weight = 1f;
			if (PlayerStates[seat].Injury != 0)
			{
				// Injured seats use a weight from row 1 of MatchWeightTable by injury level.
				weight = MatchWeightTable[1, PlayerStates[seat].Injury - 1];
			}
			if (PlayPoint(PlayerStates[seat], compet, points, effort, weight, skipInjury))
			{
				if (winner == -1 || RandomFloat() < 0.5f)
				{
					winner = (seat & 1) ^ 1;
				}
			}
			seat++;
		}

		return winner;
	}
}
