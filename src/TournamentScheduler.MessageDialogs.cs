/*
 * Answers script and dialog requests for the world-tour scheduler by reading bracket, player and
 * calendar state and writing results back through script call arguments, outputs and named
 * ConfigStore sections. FindNextMatch scans single or doubles brackets for where a competitor
 * stands and returns a group index and cell. OpenMenu fills the WT_Intern section and the shared
 * static MenuArgs array for one message kind, then opens the matching menu through OpenTopMenu. It
 * can wait for that menu to close and then read the player's choices back. FillTournamentList
 * fills RoundRanks and sets DavisPhase through GetCountryRelation, and ApplyTournamentBank later
 * reads RoundRanks by index, so the list must be filled first. IsDrawQualified and
 * ScheduleRoundPlay share the same qualifying cutoff test over AltSlots.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	internal void FindNextMatch(ScriptHost.ScriptCall call)
	{
		NumericOutput competOutput = call.Args.GetOutput(0);
		NumericOutput cellOutput = call.Args.GetOutput(2);
		NumericOutput tourOutput = call.Args.GetOutput(6);
		int posOid = call.Args.GetInt(1);
		int cellStep = call.Args.GetInt(3);
		int qualif = call.Args.GetInt(4);
		int yearOffset = call.Args.GetInt(5);
		// Argument -1 selects the mode: 0 scans every bracket slot, a positive value means
		// Tournaments[value - 1] and its freshly built draw, -1 returns with no result set, and
		// anything below -1 sets the result at once.
		int tournament = call.Args.GetInt(-1);
		// The tour filter read from output 6 is clamped into -1..1 before the cast, so
		// out-of-range script values still give a valid level.
		TourLevel tour = (TourLevel)(sbyte)Mathf.Clamp(tourOutput.GetInt(), -1, 1);
		int foundCompet = 0;
		int foundCell = 0;
		int foundIndex = -1;
		int foundBank = -1;
		int compet = 0;
		int index = 0;
		bool activeYear = true;
		if (tournament != 0)
		{
			if (tournament < -1)
			{
				// Result is -(tournament + 2); for example tournament -5 gives 3.
				call.Args.SetResult((double)(-(tournament + 1 - -1)), -1);
				return;
			}
			if (tournament == -1)
			{
				return;
			}
			activeYear = this.Tournaments[tournament - 1].IsActiveYear(this.Calendar.StartYear + yearOffset);
			// Group indexes found in this tournament are offset by the slots that come before it,
			// so they line up with the numbering of the all-slots scan.
			index = this.CountSlotsBefore(tournament - 1, 53);
		}
		bool partPlayer = true;
		if (posOid < 0)
		{
			// A negative posOid encodes -(n + 1) for a tour number n, which is converted to a
			// position id. Clearing partPlayer turns on the tour filter below and keeps output 6
			// from being reset at the end.
			posOid = this.FindTourNumber(-(posOid + 1), -1);
			partPlayer = false;
		}
		compet = call.Args.GetInt(0);
		if (activeYear)
		{
			// Two passes at most: when the first competition finishes its scan without a decisive
			// hit, index restarts at 0 and compet flips between 0 and 1. In tournament mode the
			// slot loop breaks at slot 0, so only one pass runs.
			int pass = 0;
			while (pass < 2)
			{
				int slot = 0;
				for (; slot < MaxSlots; slot++)
				{
					// In tournament mode the draw is rebuilt on each call instead of being read
					// from Brackets2.
					Fixture fixture = (tournament != 0) ? this.BuildDraw(tournament - 1, compet, qualif != 0, yearOffset, 0, true) : this.Brackets2[slot][compet];
					// Empty slots (BnkNum -1) are skipped and do not advance index.
					if (fixture.BnkNum != -1)
					{
						CategoryInfo category = this.Categories[(int)this.Tournaments[(int)fixture.BnkNum].Category];
						if (partPlayer || tour == TourLevel.Any || category.Tour == tour)
						{
							// Rounds holds the start of each round in the Match array, so the gap
							// between the first two rounds is the number of first-round matches;
							// for example Rounds[0]=0 and Rounds[1]=16 gives 32 draw positions.
							int drawSize = (fixture.Rounds[1] - fixture.Rounds[0]) * 2;
							int groupSize = drawSize;
							int groupCount = 1;
							// Tie categories are split into groups of 2 for compet 1 and 8 for
							// compet 0, and each group counts as its own index; for example Draw
							// 32 with compet 0 gives 4 groups.
							if (category.LevelInfo == CategoryKind.Tie)
							{
								groupSize = ((compet == 1) ? 2 : 8);
								groupCount = fixture.Draw / groupSize;
							}
							int player = posOid;
							int pos;
							for (pos = 0; pos < drawSize; pos++)
							{
								if (fixture.GetPlayer(pos) == posOid)
								{
									break;
								}
								// In doubles a match on the partner column redirects player to the
								// entrant at that position, because match records store only that
								// entrant.
								if (compet == 1 && fixture.Partner[pos] == posOid)
								{
									player = fixture.GetPlayer(pos);
									break;
								}
							}
							if (pos < drawSize)
							{
								// The competitor is followed up the bracket by halving the match
								// number each round; for example position 13 is match 6, then 3,
								// then 1. The walk stops once they are absent from a match, or
								// marks pending when a match they are in has no winner yet.
								int matchIndex = pos / 2;
								bool pending = false;
								for (int round = 0; round < (int)fixture.NbRound; round++)
								{
									Match2 match = fixture.Match[matchIndex + (int)fixture.Rounds[round]];
									if (match.Player[0] != player && match.Player[1] != player)
									{
										break;
									}
									if (match.Winner == -1)
									{
										pending = true;
										break;
									}
									matchIndex >>= 1;
								}
								// The first hit is kept unless a later one is pending; a pending
								// match, or a hit in the active bracket, ends the scan.
								if (foundIndex == -1 || pending)
								{
									if (category.LevelInfo == CategoryKind.Tie && compet == 0)
									{
										// For compet 0 the Tie group size of 8 is halved to 4
										// before positions are mapped into groups.
										groupSize >>= 1;
									}
									// Example: pos 13 with groupSize 4 adds 3 to index and leaves
									// pos 1; in non-Tie draws groupSize equals drawSize, so index
									// is unchanged.
									index += pos / groupSize;
									pos %= groupSize;
									foundCompet = compet;
									// The cell is the position rounded down to a multiple of
									// cellStep; pos 5 with cellStep 4 gives 4.
									foundCell = pos - pos % cellStep;
									foundIndex = index;
									foundBank = (int)fixture.BnkNum;
									if (pending || slot == this.ActiveBracket)
									{
										break;
									}
								}
							}
							if (tournament == 0)
							{
								// When scanning all slots, every bracket that passes the filter
								// advances index by its group count, so indexes run across slots.
								index += groupCount;
							}
						}
					}
					if (tournament != 0)
					{
						break;
					}
				}
				// slot below MaxSlots means the loop was left early by a decisive hit or by
				// tournament mode, so the other competition is not tried.
				if (slot < MaxSlots)
				{
					break;
				}
				index = 0;
				pass++;
				compet ^= 1;
			}
		}
		if (foundIndex != -1)
		{
			competOutput.SetValue((float)foundCompet);
			cellOutput.SetValue((float)foundCell);
			call.Args.SetResult((double)foundIndex, -1);
			// A result code for the found tournament bank is stored in Board/LastResult; when
			// nothing is found it is set to -1 below.
			ConfigStore.Config.SetNumber("Board", "LastResult", (double)this.GetLastResultCode(this.GetPlayer(posOid), this.Tournaments[foundBank], compet));
		}
		else
		{
			if (tournament == 0)
			{
				call.Args.SetResult(0.0, -1);
			}
			else
			{
				// When nothing is found in tournament mode, the result is still the slot offset
				// computed before the scan, or 0 if the year was inactive.
				call.Args.SetResult((double)index, -1);
			}
			ConfigStore.Config.SetNumber("Board", "LastResult", -1.0);
		}
		// The tour filter output is reset to -1 only for a direct player id, and only when
		// something was found or a single tournament was asked for.
		if (partPlayer && (foundIndex != -1 || tournament != 0))
		{
			tourOutput.SetValue(-1f);
		}
	}

	internal void OpenMenu(MessageKind kind, int cellX, int cellY, int posOid, float olympVic = 0f, float retireRatio = 0f, bool dontWait = false)
	{
		// While an alert mode is set, every kind except Skill37 is ignored.
		if ((int)this.Alert.Mode != 0 && kind != MessageKind.Skill37)
		{
			return;
		}
		// If either coordinate is -1, slot [0][0], bank 0 and category 0 stand in for the fixture
		// data. A cellX at or above MaxSlots selects AltSlots instead of Brackets2.
		bool noCell = cellX == -1 || cellY == -1;
		Fixture fixture = (cellX >= MaxSlots) ? this.AltSlots[cellX - MaxSlots][cellY] : this.Brackets2[noCell ? 0 : cellX][noCell ? 0 : cellY];
		int bankNum = noCell ? 0 : ((int)fixture.BnkNum);
		TournamentInfo info = this.SetCurrentEntry(bankNum);
		CategoryInfo category = this.Categories[noCell ? 0 : (int)info.Category];
		// posOid -1 is clamped to 0 for the lookups, and partner is then forced to -1.
		Competitor player = this.GetPlayer(Mathf.Max(0, posOid));
		CPlayerBnk bank = this.GetPlayerBank(Mathf.Max(0, posOid));
		int partner = (posOid == -1) ? -1 : ((int)player.Partner[0]);
		string section = "WT_Intern";
		bool showTeam = false;
		// MenuArgs is static and shared by every call; it is cleared here so values left by an
		// earlier kind do not reach this menu, and at the end its entries are copied by index into
		// menu.Vars.
		ArrayUtil.Clear<float>(TournamentScheduler.MenuArgs);
		switch (kind)
		{
		default:
			// Unknown kinds fail the assertion and return without opening a menu.
			CAssert.Check(false, "");
			return;
		case MessageKind.Skill38:
			TournamentScheduler.MenuArgs[0] = -1f;
			break;
		case MessageKind.Skill0:
			showTeam = true;
			ConfigStore.Config.SetString(section, "TrnName", info.Name);
			ConfigStore.Config.SetNumber(section, "Round", (double)this.GetRoundCode((int)(fixture.Round - 1), fixture.Qualif, cellY, info, false, 0, false));
			break;
		case MessageKind.Skill1:
			if (category.LevelInfo == CategoryKind.Tie)
			{
				ConfigStore.Config.SetNumber(section, "TrnNum", 0.0);
			}
			else if (category.LevelInfo == CategoryKind.Walkover)
			{
				ConfigStore.Config.SetNumber(section, "TrnNum", 1.0);
			}
			else
			{
				ConfigStore.Config.SetNumber(section, "TrnNum", -1.0);
			}
			ConfigStore.Config.SetString(section, "TrnName", info.Name);
			ConfigStore.Config.SetNumber(section, "VictoryCup", (double)info.VictoryCup);
			ConfigStore.Config.SetNumber(section, "Victory", 0.0);
			ConfigStore.Config.SetString(section, "VictoryCupName", info.GetCupName());
			showTeam = true;
			// When neither settings flag nor the user code check passes, saves are marked locked,
			// trial mode is turned on and a license error is raised on the current game.
			if (!GameSettings.m_Steam && !GameSettings.CheckCode(GameSettings.m_UserCode, 19, 49, 4))
			{
				this.FixLockedSaves(true);
				GameSettings.m_Trial = true;
				GameSettings.m_pCurrent.SetError(ErrorCode.LicenseError);
			}
			break;
		case MessageKind.Skill2:
		case MessageKind.Skill3:
			// Skill3 is Skill2 with MenuArgs[1] set to 1; kind is rewritten so the Skill2 menu
			// name and post-processing are used.
			if (kind == MessageKind.Skill3)
			{
				TournamentScheduler.MenuArgs[1] = 1f;
				kind = MessageKind.Skill2;
			}
			TournamentScheduler.MenuArgs[0] = player.Morale + 1;
			showTeam = true;
			// Resetting cellY to 0 makes the team name below the player's full name, not a doubles
			// pair.
			cellY = 0;
			break;
		case MessageKind.Skill4:
		case MessageKind.Skill7:
		case MessageKind.Skill41:
			// Skill7 shows the second partner and passes the competition in MenuArgs[2], with
			// MenuArgs[1] set to -1 for singles and -2 for doubles.
			if (kind == MessageKind.Skill7)
			{
				partner = player.Partner[1];
				TournamentScheduler.MenuArgs[0] = player.Morale + 1;
				TournamentScheduler.MenuArgs[1] = ((cellY == 0) ? -1f : -2f);
				TournamentScheduler.MenuArgs[2] = (float)cellY;
			}
			showTeam = true;
			ConfigStore.Config.SetString(section, "TrnName", info.Name);
			ConfigStore.Config.SetNumber(section, "Ground", (double)this.MapGroundId((int)info.Ground));
			ConfigStore.Config.SetNumber(section, "Stadium", (double)info.GetStadium(0));
			ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
			// olympVic and retireRatio are general numeric payloads whose meaning depends on kind;
			// here olympVic is written as the wildcard value.
			ConfigStore.Config.SetNumber(section, "Wildcard", (double)olympVic);
			ConfigStore.Config.SetBool(section, "Qualif", fixture.Qualif);
			ConfigStore.Config.SetNumber(section, "TypeRank", (double)((sbyte)category.TypeRank));
			ConfigStore.Config.SetString(section, "CatName", category.Rules.GetName(false));
			ConfigStore.Config.SetBool(section, "ProposeWC", kind == MessageKind.Skill41);
			break;
		case MessageKind.Skill5:
		case MessageKind.Skill6:
		case MessageKind.Skill10:
		case MessageKind.Skill11:
		case MessageKind.Skill12:
		case MessageKind.Skill29:
		case MessageKind.Skill31:
			if (kind == MessageKind.Skill29)
			{
				ConfigStore.Config.SetString(section, "TrnName", info.Name);
				ConfigStore.Config.SetNumber(section, "CatType", (double)olympVic);
			}
			if (kind == MessageKind.Skill5 || kind == MessageKind.Skill6)
			{
				ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
				ConfigStore.Config.SetUnsigned(section, "CatNum", (ulong)info.Category);
			}
			// These kinds always show the single-player team name.
			if (kind == MessageKind.Skill29 || kind == MessageKind.Skill10 || kind == MessageKind.Skill11 || kind == MessageKind.Skill12 || kind == MessageKind.Skill6)
			{
				cellY = 0;
			}
			showTeam = true;
			TournamentScheduler.MenuArgs[0] = olympVic;
			break;
		case MessageKind.Skill19:
		{
			CoachState.PlayerState cell = this.GetZoneCell(player);
			string location = this.GetLocationName(cell.SlotIndex);
			// The location name falls back first to the tournament at SlotIndex, then, when
			// SlotIndex is -1, to the coach center name.
			ConfigStore.Config.SetString(section, "CurrentLocation", (location != null) ? location : ((cell.SlotIndex != -1) ? this.Tournaments[(int)cell.SlotIndex].Name : this.CoachCenterInfo.GetName(false)));
			showTeam = true;
			ConfigStore.Config.SetNumber("WT_Intern", "Yes", 1.0);
			// Skill19 only writes config values and returns here, so no menu opens, no team name
			// is written and ForceReload is not set.
			return;
		}
		case MessageKind.Skill8:
			ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
			cellY = 0;
			showTeam = true;
			ConfigStore.Config.SetNumber(section, "Reason", (double)olympVic);
			break;
		case MessageKind.Skill13:
			CAssert.Check(this.SaveKeyPrefix.Equals("WorldTour", StringComparison.OrdinalIgnoreCase), "");
			this.SaveWorldTour(this.SaveKeyPrefix, false, cellY);
			// NbPlayer is 2 for cellY 0 and 4 for cellY 1.
			ConfigStore.Config.SetNumber("Intern", "NbPlayer", (double)(2 + cellY * 2));
			ConfigStore.Config.SetNumber("WT_Intern", "Tour", (double)((sbyte)category.Tour));
			break;
		case MessageKind.Skill9:
		{
			bool anyPrize = false;
			// Both competitions are reported, singles into WT_Intern and doubles into WT_Intern2.
			// A Seed of -1 means no result for that competition, and if neither has one the method
			// returns without a menu.
			for (cellY = 0; cellY < 2; cellY++)
			{
				string sectionName = (cellY == 0) ? section : "WT_Intern2";
				MatchState state = bank.Gear[cellY][0];
				if (state.Seed == -1)
				{
					ConfigStore.Config.SetNumber(sectionName, "PrizeF", -1.0);
				}
				else
				{
					TournamentInfo stateInfo = this.Tournaments[(int)state.Seed];
					CategoryInfo stateCategory = this.Categories[(int)stateInfo.Category];
					anyPrize = true;
					ConfigStore.Config.SetString(sectionName, "TrnName", stateInfo.Name);
					int lostRound = this.GetRoundCode(state.LostRound, state.HasFlag(MatchState.MatchFlags.Ready), cellY, stateInfo, false, 0, state.HasFlag(MatchState.MatchFlags.Pinned));
					ConfigStore.Config.SetNumber(sectionName, "LostRound", (double)lostRound);
					ConfigStore.Config.SetNumber(sectionName, "EntryPoints", (double)state.Points[(int)((sbyte)stateCategory.Tour)][0]);
					ConfigStore.Config.SetNumber(sectionName, "RacePoints", (double)state.Points[(int)((sbyte)stateCategory.Tour)][1]);
					// Stored positions are zero-based and shown one-based.
					ConfigStore.Config.SetNumber(sectionName, "EntryPos", (double)((int)(state.Pos[(int)((sbyte)stateCategory.Tour)][0] + 1)));
					ConfigStore.Config.SetNumber(sectionName, "RacePos", (double)((int)(state.Pos[(int)((sbyte)stateCategory.Tour)][1] + 1)));
					ConfigStore.Config.SetNumber(sectionName, "EntryDelta", (double)player.Compet[cellY].Rank[(int)((sbyte)stateCategory.Tour)][0].Delta);
					ConfigStore.Config.SetNumber(sectionName, "RaceDelta", (double)player.Compet[cellY].Rank[(int)((sbyte)stateCategory.Tour)][1].Delta);
					ConfigStore.Config.SetString(sectionName, "PrizeF", ConfigStore.FormatMoney((float)state.Gain, " $"));
					ConfigStore.Config.SetString(sectionName, "TotalPrizeF", ConfigStore.FormatMoney((float)player.Compet[cellY].Stats[(int)((sbyte)stateCategory.Tour)][1].Gain, " $"));
					// Adding 0.99 before truncation rounds the tax up unless the fraction is under
					// 0.01; a gain of 1001 at 10 percent gives 100.1 + 0.99, truncated to 101. The
					// rate index is 1 when the Ready flag is set.
					int taxes = (int)((float)state.Gain * stateCategory.Taxes[state.HasFlag(MatchState.MatchFlags.Ready) ? 1 : 0] / 100f + 0.99f);
					ConfigStore.Config.SetString(sectionName, "TaxeF", ConfigStore.FormatMoney((float)taxes, " $"));
				}
			}
			if (!anyPrize)
			{
				return;
			}
			showTeam = true;
			cellY = 0;
			break;
		}
		case MessageKind.Skill14:
			TournamentScheduler.MenuArgs[0] = player.Morale;
			break;
		case MessageKind.Skill15:
		case MessageKind.Skill16:
		case MessageKind.Skill17:
			if (kind == MessageKind.Skill17)
			{
				TournamentScheduler.MenuArgs[1] = 1f;
				// For Skill17 olympVic shifts kind; MenuArgs[0] then carries the kind's value
				// minus 15, and kind is mapped back to Skill15 so all three share one menu.
				kind = (MessageKind)((int)kind + (int)olympVic);
			}
			TournamentScheduler.MenuArgs[0] = (float)((int)kind - 15);
			ConfigStore.Config.SetNumber(section, "OtherQualif", (double)((kind == MessageKind.Skill15) ? olympVic : 0f));
			kind = MessageKind.Skill15;
			partner = (int)player.Partner[1];
			showTeam = true;
			// Without a cell, olympVic is taken as a Tournaments index for the name.
			if (noCell)
			{
				ConfigStore.Config.SetString(section, "TrnName", this.Tournaments[(int)olympVic].Name);
			}
			else
			{
				ConfigStore.Config.SetString(section, "TrnName", info.Name);
			}
			ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
			break;
		case MessageKind.Skill40:
			ConfigStore.Config.SetNumber(section, "OtherQualif", (double)olympVic);
			showTeam = true;
			break;
		case MessageKind.Skill18:
		{
			TournamentScheduler.MenuArgs[0] = player.Morale;
			ConfigStore.Config.SetNumber(section, "TravelBasePrice", (double)olympVic);
			ConfigStore.Config.SetNumber(section, "TravelToTrn", (double)retireRatio);
			CoachState.PlayerState travel = this.GetZoneCell(player);
			// Negative cash sets plane class and hotel star to 1 on the live player state before
			// they are shown.
			if (travel.Cash < 0)
			{
				travel.HotelStar = 1;
				travel.PlaneClass = 1;
			}
			ConfigStore.Config.SetUnsigned(section, "PlaneClass", (ulong)travel.PlaneClass);
			ConfigStore.Config.SetUnsigned(section, "HotelStar", (ulong)travel.HotelStar);
			ConfigStore.Config.SetBool(section, "HaveCash", travel.Cash > 0f);
			ConfigStore.Config.SetBool(section, "GoWithCoach", travel.IsInTeam);
			ConfigStore.Config.SetNumber(section, "Cash", (double)travel.Cash);
			showTeam = true;
			// The bank chosen by player.Morale writes its photo entries straight into the
			// WT_Intern section.
			this.GetBankAt(player.Morale, -1).WritePhotos(ConfigStore.Config.GetSection(section, true, false));
			break;
		}
		case MessageKind.Skill20:
		{
			CoachState.PlayerState efficiency = this.GetZoneCell(player);
			this.SaveWorldTour("WorldTour", true, -1);
			TournamentScheduler.MenuArgs[0] = player.Morale;
			TournamentScheduler.MenuArgs[1] = olympVic;
			TournamentScheduler.MenuArgs[2] = retireRatio;
			// Fatigue and efficiency factors are shown as whole percentages, rounded down.
			ConfigStore.Config.SetNumber(section, "TrainEfficiency", (double)Mathf.Floor(100f * efficiency.GetFatigueFactor()));
			ConfigStore.Config.SetNumber(section, "PlayEfficiency", (double)Mathf.Floor(100f * efficiency.GetEfficiency()));
			ConfigStore.Config.SetNumber(section, "NbFullRecoveringDay", (double)this.GetInjuryRest((int)player.TourNum, false, true));
			if (olympVic == 3f)
			{
				ConfigStore.Config.SetString(section, "TrnName", info.Name);
			}
			break;
		}
		case MessageKind.Skill21:
			showTeam = true;
			ConfigStore.Config.SetNumber(section, "InjuryNum", (double)olympVic);
			ConfigStore.Config.SetNumber(section, "InjuryGravity", (double)retireRatio);
			break;
		case MessageKind.Skill22:
			showTeam = true;
			// cellX -1 means olympVic names a tournament by index, and the menu gets 0 in place of
			// olympVic.
			if (cellX != -1)
			{
				ConfigStore.Config.SetString(section, "TrnName", info.Name);
				TournamentScheduler.MenuArgs[0] = olympVic;
			}
			else
			{
				ConfigStore.Config.SetString(section, "TrnName", this.Tournaments[(int)olympVic].Name);
				TournamentScheduler.MenuArgs[0] = 0f;
			}
			ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
			break;
		case MessageKind.Skill23:
		case MessageKind.Skill24:
			showTeam = true;
			TournamentScheduler.MenuArgs[0] = player.Morale;
			break;
		case MessageKind.Skill25:
			TournamentScheduler.MenuArgs[0] = 0f;
			TournamentScheduler.MenuArgs[1] = (float)(posOid + 1);
			TournamentScheduler.MenuArgs[2] = olympVic;
			TournamentScheduler.MenuArgs[3] = retireRatio;
			ConfigStore.Config.SetNumber("WT_Static", "Compet", (double)cellY);
			break;
		case MessageKind.Skill26:
			TournamentScheduler.MenuArgs[0] = olympVic;
			break;
		case MessageKind.Skill27:
			this.SaveWorldTour("WorldTour", true, -1);
			TournamentScheduler.MenuArgs[0] = player.Morale + 1;
			showTeam = true;
			ConfigStore.Config.SetString(section, "TrnName", info.Name);
			ConfigStore.Config.SetNumber(section, "Forced", (double)olympVic);
			break;
		case MessageKind.Skill28:
			showTeam = true;
			ConfigStore.Config.SetNumber(section, "Performance", (double)olympVic);
			ConfigStore.Config.SetNumber(section, "Compet", (double)cellY);
			// Only performance values 1 to 6 index RankThresholds2; any other value writes TopNum
			// -1.
			if (olympVic > 0f && olympVic < 7f)
			{
				ConfigStore.Config.SetUnsigned(section, "TopNum", (ulong)TournamentScheduler.RankThresholds2[(int)olympVic]);
			}
			else
			{
				ConfigStore.Config.SetNumber(section, "TopNum", -1.0);
			}
			partner = -1;
			break;
		case MessageKind.Skill30:
			showTeam = true;
			ConfigStore.Config.SetNumber(section, "NbYear", (double)olympVic);
			break;
		case MessageKind.Skill32:
		{
			CoachState coach = this.Teams[this.CurrentTeamIndex];
			CoachState.PlayerState goal = this.GetZoneCell(player);
			TournamentScheduler.MenuArgs[0] = player.Morale + 1;
			TournamentScheduler.MenuArgs[1] = olympVic;
			TournamentScheduler.MenuArgs[2] = player.Discipline;
			// The goal is checked only for olympVic 0 or 2 and discipline 0 or 2. It counts as
			// reached when the ranking order is at or under GoalRank, or in doubles when the
			// player is one place short and the partner sits exactly at GoalRank.
			if (olympVic == 0f || olympVic == 2f)
			{
				if (player.Discipline == 2 || player.Discipline == 0)
				{
					if (player.Compet[(int)goal.GoalCompet].Rank[(int)((sbyte)goal.GoalTour)][0].Order <= goal.GoalRank)
					{
						goal.GoalDone = true;
					}
					if (goal.GoalCompet == 1 && partner != -1 && player.Compet[(int)goal.GoalCompet].Rank[(int)((sbyte)goal.GoalTour)][0].Order == goal.GoalRank + 1 && this.GetPlayer(partner).Compet[1].Rank[(int)((sbyte)goal.GoalTour)][0].Order == goal.GoalRank)
					{
						goal.GoalDone = true;
					}
				}
			}
			// A reached goal advances the coach's week offset, updates the coach rank and closes
			// the contract as reached; otherwise, unless olympVic is 1, the day offset advances
			// and the contract closes as missed. Either way the world tour is saved afterwards.
			if (goal.GoalDone)
			{
				coach.WeekOffset++;
				this.UpdateCoachRank(player, -1f, -1f);
				this.CloseContract(posOid, CareerResult.GoalReached);
			}
			else if (olympVic != 1f)
			{
				coach.DayOffset++;
				this.CloseContract(posOid, CareerResult.GoalMissed);
			}
			this.SaveWorldTour("WorldTour", true, -1);
			break;
		}
		case MessageKind.Skill33:
			TournamentScheduler.MenuArgs[0] = player.Morale + 1;
			this.SaveWorldTour("WorldTour", true, -1);
			break;
		case MessageKind.Skill34:
			TournamentScheduler.MenuArgs[0] = 1f;
			showTeam = true;
			break;
		case MessageKind.Skill35:
			TournamentScheduler.MenuArgs[0] = 1f;
			TournamentScheduler.MenuArgs[1] = olympVic;
			break;
		case MessageKind.Skill36:
			TournamentScheduler.MenuArgs[0] = olympVic;
			break;
		case MessageKind.Skill37:
			showTeam = true;
			TournamentScheduler.MenuArgs[0] = olympVic;
			if (!this.Alert.IsLocked)
			{
				string saveName;
				// Slots are tried from 21 down to 0 for the first save file that does not exist
				// yet; if all exist, slot 21 is overwritten. The slot is shown as a letter from
				// 'A', so slot 21 is 'V'.
				int saveSlot = 21;
				for (; saveSlot >= 0; saveSlot--)
				{
					saveName = string.Format("Tour{0:00}.sav", saveSlot);
					if (!FileUtil.Exists(GameSettings.GetFullPath(saveName, this.IsActive ? "WTA" : null), true))
					{
						break;
					}
				}
				if (saveSlot < 0)
				{
					saveSlot = 21;
				}
				saveName = string.Format("Tour{0:00}.sav", saveSlot);
				CGame.WorldTour.SaveWorld(saveName, SaveKind.Zero);
				ConfigStore.Config.SetString(section, "TrialSaveSlot", ((char)(65 + saveSlot)).ToString());
			}
			else
			{
				// A locked alert is unlocked instead of saving, and -1 tells the menu there is no
				// save slot.
				this.Alert.IsLocked = false;
				ConfigStore.Config.SetNumber(section, "TrialSaveSlot", -1.0);
			}
			break;
		case MessageKind.Skill39:
		{
			Competitor partnerPlayer = this.GetPlayerAt(posOid, -1);
			// The status key is the prefix plus "_p" and a digit from '1' upward by Morale; Morale
			// 0 gives "_p1".
			string statusKey = this.SaveKeyPrefix + "_p" + ((char)(49 + partnerPlayer.Morale)).ToString();
			this.SavePartnerStatus(partnerPlayer, Localizer.Translate(statusKey), true);
			TournamentScheduler.MenuArgs[0] = (float)(partnerPlayer.Morale + 1);
			showTeam = true;
			break;
		}
		case MessageKind.Skill42:
			TournamentScheduler.MenuArgs[0] = olympVic;
			TournamentScheduler.MenuArgs[1] = retireRatio;
			showTeam = (posOid != -1);
			break;
		case MessageKind.Skill43:
			TournamentScheduler.MenuArgs[3] = olympVic;
			break;
		}
		if (showTeam)
		{
			// Doubles with a known partner show both short names joined by " / "; every other case
			// shows the player's full name.
			string teamName = (cellY == 1 && partner != -1) ? (bank.ShortName + " / " + this.GetPlayerBank(partner).ShortName) : bank.Name;
			ConfigStore.Config.SetString(section, "TeamName", teamName);
		}
		// If the localizer is busy or the game is not initialized and waiting was requested, the
		// call warns and falls back to not waiting instead of blocking.
		CAssert.Check(!Localizer.IsBusy && CGame.IsInitialized | dontWait, "");
		if (Localizer.IsBusy || (!CGame.IsInitialized && !dontWait))
		{
			Debug.LogWarningFormat("Warning: wrong call of WaitForMenu with {0} ; setting 'DontWait'", new object[]
			{
				kind
			});
			dontWait = true;
		}
		string menuName = TournamentScheduler.MenuNames[(int)kind];
		// With CGame.TeEnabled, Skill1 opens the menu whose name has "Main" appended.
		if (CGame.TeEnabled && kind == MessageKind.Skill1)
		{
			menuName += "Main";
		}
		CMenu menu = TournamentScheduler.OpenTopMenu(menuName, false);
		if (menu != null)
		{
			for (int i = 0; i < TournamentScheduler.MenuArgs.Length; i++)
			{
				menu.Vars.SetValue(i, (double)TournamentScheduler.MenuArgs[i]);
			}
			if (dontWait)
			{
				return;
			}
			// Blocks on the menu thread until the menu is unlinked from its neighbors; a false
			// return from the wait leaves the method early, skipping post-processing and
			// ForceReload.
			do
			{
				if (!CGameTe.WaitForMenuThread("WaitForMenu " + menu, true))
				{
					return;
				}
			}
			while (menu.Next != null || menu.Previous != null);
		}
		else
		{
			Debug.LogWarningFormat("Warning: WaitForMenu() => can't find menu '{0}'\n", new object[]
			{
				TournamentScheduler.MenuNames[(int)kind]
			});
		}
		// This runs after a wait or when the menu was not found; with dontWait the method has
		// already returned.
		switch (kind)
		{
		case MessageKind.Skill1:
			GameSettings.SetDifficulty(Difficulty3.Level3, false);
			// Without a victory flag from the dialog, saving is switched off and the game is sent
			// back to the menu.
			if (!ConfigStore.Config.GetBool("WT_Intern", "Victory", false))
			{
				ConfigStore.Config.SetNumber("WT_Intern", "NoSave", 1.0);
				GameSettings.m_pCurrent.SetError(ErrorCode.ReturnToMenu);
			}
			break;
		case MessageKind.Skill18:
		{
			CoachState.PlayerState travelChoice = this.GetZoneCell(player);
			CoachState coachState = this.Teams[this.CurrentTeamIndex];
			// The dialog's choices are read back from WT_Intern, with the current values as
			// defaults, and the player is marked busy.
			travelChoice.PlaneClass = (byte)ConfigStore.Config.GetInt("WT_Intern", "PlaneClass", (int)travelChoice.PlaneClass, true);
			travelChoice.HotelStar = (byte)ConfigStore.Config.GetInt("WT_Intern", "HotelStar", (int)travelChoice.HotelStar, true);
			travelChoice.IsInTeam = ConfigStore.Config.GetBool("WT_Intern", "GoWithCoach", travelChoice.IsInTeam);
			travelChoice.IsBusy = true;
			if (travelChoice.IsInTeam)
			{
				// Travelling with the coach requires the coach to be free (-2) or already assigned
				// to the same slot, then binds the coach to it.
				CAssert.Check(coachState.Status == -2 || coachState.Status == travelChoice.SlotIndex, "");
				coachState.Status = travelChoice.SlotIndex;
			}
			break;
		}
		case MessageKind.Skill7:
			break;
		}
		// Every path that reaches the end requests a reload, including the case where the menu was
		// not found.
		CGame.ForceReload = true;
	}

	internal static CMenu OpenTopMenu(string name, bool initWheel = false)
	{
		// A null menu is returned as is, with nothing shown or registered.
		CMenu menu = Localizer.FindMenu(name);
		if (menu != null)
		{
			menu.Show();
			if (initWheel)
			{
				menu.Vars.Reset();
			}
			int i = 0;
			// The menu goes into the first free buffered slot; when all are full only an error is
			// logged, and the shown menu is still returned.
			for (; i < GameSettings.m_BufferedMenu.Length; i++)
			{
				if (GameSettings.m_BufferedMenu[i] == null)
				{
					GameSettings.m_BufferedMenu[i] = menu;
					break;
				}
			}
			if (i == GameSettings.m_BufferedMenu.Length)
			{
				Debug.LogErrorFormat("Error: Too many buffered Top Menus at once ! (Last one = {0})", new object[]
				{
					name
				});
			}
		}
		return menu;
	}

	internal void SortNationsByName(ScriptHost host, ref int linkNext, int addVal, ref bool swap, ref int cellY)
	{
		ScriptHost.ScriptCall call = host.Calls[linkNext];
		// The current country comes from the numeric argument, clamped to a valid country index.
		int current = Mathf.Clamp((int)call.Args.GetNumber(-1), 0, CGame.WorldTour.CountryCount2 - 1);
		bool byCode = false;
		int i;
		int found = -1;
		// When flag 65536 is set and a random ratio is available, a country is picked by ratio and
		// returned by id. For example ratio 0.5 over 40 countries gives index 20, capped at the
		// last index.
		if (Localizer.RandomRatio != -1f && (host.Flags & 65536) != 0)
		{
			found = Mathf.Min((int)(Localizer.RandomRatio * (float)this.CountryCount2), this.CountryCount2 - 1);
			if (Localizer.RandomCount != 0L)
			{
				cellY = 0;
			}
			Localizer.RandomCount = 1L;
			call.Args.SetResultId(this.Countries[found].FirstName, -1, false);
			return;
		}
		// Index 0 with a string argument other than "0" treats the string as a country code, and
		// the result is then returned as an id, not an index.
		if (current == 0)
		{
			string text = call.Args.GetString(-1);
			if (text != null && text != "0")
			{
				byCode = true;
				current = this.FindCountryIndex(text, CountryCode.Medium, "unknown");
			}
		}
		string currentName = this.Countries[current].Country2;
		// The sign of addVal sets the direction: +1 finds the nearest name after the current one,
		// and -1 the nearest before it, compared case-insensitively. With names A, C, E and
		// current C, +1 gives E and -1 gives A.
		for (i = 0; i < this.CountryCount2; i++)
		{
			if (found == -1)
			{
				if (string.Compare(this.Countries[i].Country2, currentName, true) * addVal > 0)
				{
					found = i;
				}
			}
			else if (string.Compare(this.Countries[i].Country2, this.Countries[found].Country2, true) * addVal < 0 && string.Compare(this.Countries[i].Country2, currentName, true) * addVal > 0)
			{
				found = i;
			}
		}
		// With flag 256 the search wraps: when no neighbor exists, it takes the first name in the
		// direction of travel, so +1 returns the alphabetically smallest name.
		if (found == -1 && (host.Flags & 256) != 0)
		{
			found = 0;
			for (i = 1; i < this.CountryCount2; i++)
			{
				if (string.Compare(this.Countries[i].Country2, this.Countries[found].Country2, true) * addVal < 0)
				{
					found = i;
				}
			}
		}
		// When no country is found, no result is set.
		if (found != -1)
		{
			if (byCode)
			{
				call.Args.SetResultId(this.Countries[found].FirstName, -1, false);
				return;
			}
			call.Args.SetResult((double)found, -1);
		}
	}

	internal CountryRelation GetCountryRelation(int posOid)
	{
		// Both brackets are searched among their first Phase teams for the player's country; the
		// four results cover presence in both, only Brackets[1], only Brackets[0], or neither.
		int country = this.GetPlayerBank(posOid).Country;
		int first;
		for (first = 0; first < this.Brackets[1].Phase; first++)
		{
			if (this.Brackets[1].Team[first].Country == country)
			{
				break;
			}
		}
		int second;
		for (second = 0; second < this.Brackets[0].Phase; second++)
		{
			if (this.Brackets[0].Team[second].Country == country)
			{
				break;
			}
		}
		if (first < this.Brackets[1].Phase)
		{
			if (second < this.Brackets[0].Phase)
			{
				return CountryRelation.Wet;
			}
			return CountryRelation.Damp;
		}
		else
		{
			if (second < this.Brackets[0].Phase)
			{
				return CountryRelation.Dry;
			}
			return CountryRelation.None;
		}
	}

	internal int FillTournamentList(int startWeek, bool repeat, int currPosOid, TourLevel needTour, int yearWeek = 0, int country = -1, int ground = -1)
	{
		if (yearWeek == 0)
		{
			// A zero yearWeek derives the year: weeks over 52, or else weeks already past in the
			// current year, fall in the next year.
			yearWeek = this.Calendar.StartOffset + this.Calendar.StartYear;
			if (startWeek > 52 || startWeek < this.Calendar.Week)
			{
				yearWeek++;
			}
			// The week is folded into 1..52; for example 55 becomes 3.
			startWeek = (startWeek - 1) % 52 + 1;
		}
		// With repeat the list is for the following week, and week 52 wraps to 1.
		int week = repeat ? (startWeek % 52 + 1) : startWeek;
		// RoundRanks receives the bank numbers of the matching tournaments; count is how many
		// entries are valid.
		int count = this.CollectWeekTournaments(this.RoundRanks, yearWeek, 2, week, -1, needTour, country, ground, currPosOid);
		// With repeat and a known player, tournaments the player cannot still enter are removed
		// from the list.
		if (repeat && currPosOid >= 0)
		{
			CAssert.Check(currPosOid != -1, "");
			Competitor player = this.GetPlayerAt(currPosOid, -1);
			Competitor partner = this.GetPlayer(player.Partner[0]);
			for (int i = 0; i < count; i++)
			{
				TournamentInfo info = this.SetCurrentEntry(this.RoundRanks[i]);
				CategoryInfo category = this.Categories[(int)info.Category];
				bool canEnter = false;
				for (int compet = 0; compet < 2; compet++)
				{
					int bestPos = (int)player.Compet[compet].Rank[(int)((sbyte)category.Tour)][0].Pos;
					if (compet == 1)
					{
						// Doubles are skipped without a partner, or when the partner's Rating is
						// not this bank and the partner still has a running entry (started, not
						// yet lost) in either competition.
						if (player.Partner[0] == -1 || (partner.Rating != this.RoundRanks[i] && ((partner.Compet[0].StartRound != -1 && partner.Compet[0].LostRound == -1) || (partner.Compet[1].StartRound != -1 && partner.Compet[1].LostRound == -1))))
						{
							continue;
						}
						// For doubles the better, smaller position of the pair is used.
						if ((int)partner.Compet[compet].Rank[(int)((sbyte)category.Tour)][0].Pos < bestPos)
						{
							bestPos = (int)partner.Compet[compet].Rank[(int)((sbyte)category.Tour)][0].Pos;
						}
					}
					// Entry is only reconsidered when the tournament has a draw for this
					// competition and the category has a qualifying draw.
					if (info.Draw[compet] != 0 && this.Categories[(int)info.Category].Qualif[compet].Draw != 0)
					{
						for (int slot = 0; slot < MaxSlots; slot++)
						{
							Fixture fixture = this.AltSlots[slot][compet];
							if (fixture.BnkNum == this.RoundRanks[i])
							{
								// A Points3 of -1 means the slot has no cutoff entrant, so the
								// player can still enter.
								if (fixture.Points3 == -1)
								{
									canEnter = true;
									break;
								}
								int lastPos = (int)this.GetPlayer(fixture.Points3).Compet[compet].Rank[(int)((sbyte)category.Tour)][0].Pos;
								// Otherwise entry needs bestPos above the cutoff entrant's
								// position and the qualifying rounds must fit in the days left
								// this week; on DayOfWeek 2 at most 4 rounds fit.
								if (bestPos > lastPos && category.Qualif[compet].NbRound <= 7 - (int)(this.Calendar.DayOfWeek + 1))
								{
									canEnter = true;
									break;
								}
								// Only the first slot matching the bank is checked.
								break;
							}
						}
					}
				}
				if (!canEnter)
				{
					// The entry is removed by shifting the rest left and putting -1 in the freed
					// last cell; i is stepped back so the shifted entry is checked next.
					Array.Copy(this.RoundRanks, i + 1, this.RoundRanks, i, count - (i + 1));
					this.RoundRanks[count - 1] = -1;
					count--;
					i--;
				}
			}
		}
		if (currPosOid >= 0)
		{
			// DavisPhase follows the player's country when a tour number is found, and is None
			// otherwise.
			currPosOid = this.FindTourNumber(currPosOid, -1);
		}
		if (currPosOid >= 0)
		{
			this.DavisPhase = this.GetCountryRelation(currPosOid);
		}
		else
		{
			this.DavisPhase = CountryRelation.None;
		}
		return count;
	}

	internal void ApplyTournamentBank(ScriptHost.ScriptCall call)
	{
		int index = call.Args.GetInt(0);
		// The player is clamped to -1 .. PlayerCount2 - 1, so -1 passes through unchanged.
		int posOid = Mathf.Clamp(call.Args.GetInt(1), -1, this.PlayerCount2 - 1);
		string varTable = call.Args.GetString(2);
		// An out-of-range index only writes BnkNum -1 to the named section.
		if (index < 0 || index >= MaxSlots)
		{
			ConfigStore.Config.SetNumber(varTable, "BnkNum", -1.0);
			return;
		}
		this.WriteEntryOptions(this.RoundRanks[index], posOid, varTable, false);
	}

	internal void SavePlannedStatus(ScriptHost.ScriptCall call)
	{
		int index = call.Args.GetInt(0);
		string varTable = call.Args.GetString(2);
		IniFile.CSection section = ConfigStore.Config.GetSection(varTable, true, false);
		// FirstOfWeek is written before the bounds check, so it is set even for invalid indexes.
		section.SetBool("FirstOfWeek", index == 0, ConfigStore.Config);
		// The unsigned compare also rejects negative indexes, since -1 becomes a very large value.
		if ((uint)index >= 45U || this.PlannedSlots[index] == -1)
		{
			section.SetNumber("BnkNum", -1.0, ConfigStore.Config);
			return;
		}
		index = this.PlannedSlots[index];
		// Planned values below MaxSlots point at singles brackets, and higher values at doubles
		// brackets at value - MaxSlots.
		Fixture fixture = (index < MaxSlots) ? this.Brackets2[index][0] : this.Brackets2[index - MaxSlots][1];
		TournamentInfo info = this.SetCurrentEntry((int)fixture.BnkNum);
		this.WriteEntryOptions((int)fixture.BnkNum, -1, varTable, false);
		// A set bye flag means the competition is not planned.
		section.SetBool("SinglePlanned", !info.ByeFlags[0], ConfigStore.Config);
		section.SetBool("DoublePlanned", !info.ByeFlags[1], ConfigStore.Config);
	}

	internal bool IsDrawQualified(int bnkNum, int posOid, int compet)
	{
		TournamentInfo info = this.SetCurrentEntry(bnkNum);
		CategoryInfo category = this.Categories[(int)info.Category];
		Competitor player = this.GetPlayer(posOid);
		// The position comes from the bank's second Gear record for this competition and tour; in
		// doubles the partner's better, smaller value is used.
		int bestPos = (int)this.GetPlayerBank(posOid).Gear[compet][1].Pos[(int)((sbyte)category.Tour)][0];
		if (compet == 1 && player.Partner[0] != -1)
		{
			CPlayerBnk partnerBank = this.GetPlayerBank((int)player.Partner[0]);
			bestPos = Mathf.Min(bestPos, (int)partnerBank.Gear[compet][1].Pos[(int)((sbyte)category.Tour)][0]);
		}
		if (info.Draw[compet] != 0 && this.Categories[(int)info.Category].Qualif[compet].Draw != 0)
		{
			// Only the first AltSlots entry for this bank decides. The result is true only when it
			// has a cutoff entrant and bestPos is above that entrant's position; every other case
			// returns false.
			for (int i = 0; i < MaxSlots; i++)
			{
				Fixture fixture = this.AltSlots[i][compet];
				if (fixture.BnkNum == bnkNum)
				{
					if (fixture.Points3 == -1)
					{
						break;
					}
					int lastPos = (int)this.GetPlayer(fixture.Points3).Compet[compet].Rank[(int)((sbyte)category.Tour)][0].Pos;
					if (bestPos <= lastPos)
					{
						break;
					}
					return true;
				}
			}
		}
		return false;
	}

	internal void ScheduleRoundPlay(ScriptHost.ScriptCall call)
	{
		int posOid = Mathf.Clamp(call.Args.GetInt(0), 0, this.PlayerCount2 - 1);
		int competMask = call.Args.GetInt(1);
		int bnkNum = call.Args.GetInt(2);
		Competitor player = this.GetPlayerAt(posOid, -1);
		// Bits 0 and 1 of the mask select singles and doubles; mask 3 handles both.
		for (int i = 0; i < 2; i++)
		{
			if ((competMask & 1 << i) != 0)
			{
				// The bank is passed as -(bnkNum + 1), so bank 0 becomes -1.
				this.ApplyTournamentChoice(posOid, i, -1, -(bnkNum + 1), 0, TourLevel.Any, -1, -1);
				// A bracket slot is looked up only when the tournament falls in the current
				// calendar week, using the qualification result for that competition.
				if ((int)this.SetCurrentEntry(bnkNum).Week == this.Calendar.Week)
				{
					bool qualified = this.IsDrawQualified(bnkNum, player.TourNum, i);
					this.FindBankSlot(player.TourNum, bnkNum, false, true, i, qualified, false);
				}
			}
		}
	}
}
