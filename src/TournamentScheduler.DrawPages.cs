/*
 * Maps draw page numbers from the script side to tournament fixtures, and fills the configuration
 * sections that a bracket page is drawn from. A page index is counted over the calendar's
 * tournaments in Rally mode, or over the 45 Brackets2 entries of one draw type in default mode,
 * and a team-tie tournament takes one index per sub-draw. CountAvailableSlots gives the total
 * number of indices, FindSlotPosition gives the index of a known bank number, and GetDrawSlot
 * turns an index back into a fixture plus BracketState.SubDraw. BuildPageState runs that lookup,
 * then writes tournament, scroll and per-column values using GetRoundSize and GetRoundCode. All of
 * these share BracketState: the counting calls store Mode there, later calls branch on it, and
 * IsLoaded and LastTrnNum carry the previous page into the next BuildPageState call.
 */
using System;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Counts the flat page indices used by tournaments 0..maxIndex-1, stopping early at the first
	/// one whose Week reaches maxWeek. Each tournament takes one index, and a Tie tournament adds
	/// one more for each extra sub-draw. The tie count here must match the one in GetDrawSlot's
	/// Rally branch, or the page total and the page lookup disagree.
	/// </summary>
	internal int CountSlotsBefore(int maxIndex, int maxWeek = 53)
	{
		int count = 0;
		// Subtraction binds tighter than <<, so this is 1 << (NbRound - 1); for example, NbRound 4
		// gives 8.
		int firstRoundTies = 1 << this.Brackets[0].NbRound - 1;
		for (int i = 0; i < this.TournamentCount; i++)
		{
			TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(i);
			// This breaks rather than skips, so no tournament after the first late one is counted.
			if (info.Week >= maxWeek || i >= maxIndex)
			{
				break;
			}
			count++;
			if (this.Categories[(int)info.Category].LevelInfo == TournamentScheduler.CategoryKind.Tie)
			{
				if (info.DavisRound == 0 || info.DavisRound > this.Brackets[1].NbRound)
				{
					// Example: Brackets[0].NbRound 4 and DavisRound 0 give 1 << 3 = 8 sub-draws,
					// so 7 extra indices are added.
					count += (1 << this.Brackets[0].NbRound - info.DavisRound - 1) - 1;
				}
				else
				{
					// Example with firstRoundTies 8 and Brackets[1].NbRound 2: DavisRound 1 gives
					// 8 << 1 = 16, which the next step halves to 8; DavisRound 2 gives 8 << 0 = 8
					// and is not halved.
					int ties = firstRoundTies << this.Brackets[1].NbRound - (int)info.DavisRound;
					if ((int)info.DavisRound < this.Brackets[1].NbRound)
					{
						ties >>= 1;
					}
					count += ties - 1;
				}
			}
		}
		return count;
	}
	/// <summary>
	/// Script args: 0 draw mode, 1 draw type clamped to 0..1, 2 tour clamped to -1..1, 3 week
	/// limit. The mode is stored in BracketState before anything else, because GetDrawSlot and
	/// GetRoundSize branch on it later. The count is both passed to call.hso.dmu and returned.
	/// </summary>
	internal int CountAvailableSlots(ScriptHost.ScriptCall call)
	{
		this.BracketState.Mode = (TournamentScheduler.DrawMode)call.hso.dmp(0);
		int drawType = UnityEngine.Mathf.Clamp(call.hso.dmp(1), 0, 1);
		int weekLimit = call.hso.dmp(3);
		TourLevel tour = (TourLevel)((sbyte)UnityEngine.Mathf.Clamp(call.hso.dmp(2), -1, 1));
		int count = 0;
		// Net mode always has exactly one page.
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
		{
			call.hso.dmu(1.0, -1);
			return 1;
		}
		// Any mode other than Net and the default is rewritten to Rally, so later calls only ever
		// see three modes.
		if (this.BracketState.Mode != default(TournamentScheduler.DrawMode))
		{
			this.BracketState.Mode = TournamentScheduler.DrawMode.Rally;
			// When StartOffset exceeds the week limit, the whole year is counted (weeks below 53).
			// Otherwise only tournaments up to and including the current week are counted.
			if (this.Calendar.StartOffset > weekLimit)
			{
				count = this.CountSlotsBefore(this.TournamentCount, 53);
			}
			else
			{
				count = this.CountSlotsBefore(this.TournamentCount, this.Calendar.Week + 1);
			}
			call.hso.dmu((double)count, -1);
			return count;
		}
		// Default mode walks the fixed 45 entries for this draw type, skipping empty ones (BnkNum
		// -1) and those outside the requested tour.
		for (int i = 0; i < 45; i++)
		{
			TournamentScheduler.Fixture fixture = this.Brackets2[i][drawType];
			if (fixture.BnkNum != -1)
			{
				TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[(int)fixture.BnkNum].Category];
				if (tour == TourLevel.Any || category.Tour == tour)
				{
					if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
					{
						// A Tie fixture contributes Draw/8 indices for draw type 0 and Draw/2 for
						// type 1; with Draw 16 that is 2 or 8 indices.
						count += fixture.Draw / ((drawType == 1) ? 2 : 8);
					}
					else
					{
						count++;
					}
				}
			}
		}
		call.hso.dmu((double)count, -1);
		return count;
	}
	/// <summary>
	/// Inverse of GetDrawSlot's default-mode walk: it returns the flat index of the fixture with
	/// the given bank number and qualifying flag, plus subDraw for ties. Args: 0 sub-draw, 1 bank
	/// number, 2 mode, 3 draw type, 4 qualifying flag, 5 tour. In non-default, non-Net modes it
	/// switches Mode to Rally and returns -1 without calling dmu; a bank that is not found also
	/// returns -1.
	/// </summary>
	internal int FindSlotPosition(ScriptHost.ScriptCall call)
	{
		int subDraw = call.hso.dmp(0);
		int bankNum = call.hso.dmp(1);
		this.BracketState.Mode = (TournamentScheduler.DrawMode)call.hso.dmp(2);
		int drawType = UnityEngine.Mathf.Clamp(call.hso.dmp(3), 0, 1);
		bool qualif = call.hso.dmr(4);
		TourLevel tour = (TourLevel)((sbyte)UnityEngine.Mathf.Clamp(call.hso.dmp(5), -1, 1));
		int position = 0;
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
		{
			call.hso.dmu(0.0, -1);
			return 0;
		}
		if (this.BracketState.Mode != default(TournamentScheduler.DrawMode))
		{
			this.BracketState.Mode = TournamentScheduler.DrawMode.Rally;
			return -1;
		}
		for (int i = 0; i < 45; i++)
		{
			TournamentScheduler.Fixture fixture = this.Brackets2[i][drawType];
			if (fixture.BnkNum != -1)
			{
				TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[(int)fixture.BnkNum].Category];
				// The match is tested before the tour filter, so the target is found even outside
				// the filtered tour. Its position still counts only preceding entries that pass
				// the filter, matching how GetDrawSlot consumes indices.
				if (fixture.BnkNum == bankNum && fixture.Qualif == qualif)
				{
					if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
					{
						// For a tie, the sub-draw offset selects that sub-draw's own index inside
						// the block of Draw/8 or Draw/2 indices the fixture takes.
						position += subDraw;
					}
					call.hso.dmu((double)position, -1);
					return position;
				}
				if (tour == TourLevel.Any || category.Tour == tour)
				{
					if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
					{
						position += fixture.Draw / ((drawType == 1) ? 2 : 8);
					}
					else
					{
						position++;
					}
				}
			}
		}
		return -1;
	}
	/// <summary>
	/// Orders CachedSelection[0..RankedCount) in place by the chosen key, with best rank, then
	/// BirthAndCareerDates[4], then name as tie-breaks. DeckOrder, DealIndex and SortPlayer
	/// remember the last sort, so a repeat request returns without work. Modes 3 and 4 read
	/// PlayerRecords for deadlineIndex; without a deadline they fall back to mode 0.
	/// </summary>
	internal void SortRankedPlayers(int sortMode, int rankIndex, int deadlineIndex)
	{
		bool playerSort = false;
		if (sortMode == 3 || sortMode == 4)
		{
			if (deadlineIndex != -1)
			{
				// For record sorts, the cached order is reused only if the mode, the deadline's
				// player and the rank index are all unchanged.
				if (sortMode == this.DeckOrder && this.Deadlines[deadlineIndex].Player == this.SortPlayer && rankIndex == this.DealIndex)
				{
					return;
				}
				this.SortPlayer = this.Deadlines[deadlineIndex].Player;
				playerSort = true;
			}
			else
			{
				// Mode 3 or 4 without a deadline cannot read PlayerRecords, so it becomes mode 0
				// and only the fallback keys apply.
				sortMode = 0;
				this.SortPlayer = -1;
			}
		}
		else
		{
			this.SortPlayer = -1;
		}
		// playerSort skips this check because the record-sort case was already checked above, and
		// a changed SortPlayer must force a re-sort.
		if (!playerSort && sortMode == this.DeckOrder && rankIndex == this.DealIndex)
		{
			return;
		}
		this.DeckOrder = sortMode;
		this.DealIndex = rankIndex;
		// Each pair i<j is compared and exchanged when cmp > 0, so after the inner loop slot i
		// holds the first of the remaining entries. This costs O(n²) comparisons, each with fresh
		// GetPlayer and GetPlayerBank lookups.
		for (int i = 0; i < this.RankedCount; i++)
		{
			for (int j = i + 1; j < this.RankedCount; j++)
			{
				Competitor first = this.GetPlayer((int)this.CachedSelection[i]);
				Competitor second = this.GetPlayer((int)this.CachedSelection[j]);
				CPlayerBnk firstBank = this.GetPlayerBank(first.TourNum);
				CPlayerBnk secondBank = this.GetPlayerBank(second.TourNum);
				int cmp = 0;
				TournamentScheduler.ScheduleSlot slot = (TournamentScheduler.ScheduleSlot)sortMode;
				switch (slot)
				{
				case TournamentScheduler.ScheduleSlot.Slot2:
					// Case-insensitive name order.
					cmp = string.Compare(firstBank.Name, secondBank.Name, true);
					break;
				case TournamentScheduler.ScheduleSlot.Slot3:
					// Country2 is compared with the default, case-sensitive string.Compare
					// overload.
					cmp = string.Compare(this.Countries[(int)firstBank.Country].Country2, this.Countries[(int)secondBank.Country].Country2);
					break;
				case TournamentScheduler.ScheduleSlot.Slot4:
				case TournamentScheduler.ScheduleSlot.Slot5:
				{
					TournamentScheduler.PlayerRecord firstRecord = this.PlayerRecords[deadlineIndex][(int)first.TourNum];
					TournamentScheduler.PlayerRecord secondRecord = this.PlayerRecords[deadlineIndex][(int)second.TourNum];
					// Descending order: mode 3 puts more wins first, any other mode here puts more
					// losses first.
					cmp = ((sortMode == 3) ? (secondRecord.Win - firstRecord.Win) : (secondRecord.Loss - firstRecord.Loss));
					if (cmp == 0)
					{
						// On equal counts, a player with at least one result goes ahead of one
						// with none; e.g. second played, first not gives cmp 1, so they are
						// exchanged.
						int firstPlayed = firstRecord.Win + firstRecord.Loss;
						int secondHasPlayed;
						if (secondRecord.Win + secondRecord.Loss == 0)
						{
							secondHasPlayed = 0;
						}
						else
						{
							secondHasPlayed = 1;
						}
						int firstHasPlayed;
						if (firstPlayed == 0)
						{
							firstHasPlayed = 0;
						}
						else
						{
							firstHasPlayed = 1;
						}
						cmp = secondHasPlayed - firstHasPlayed;
						if (cmp == 0)
						{
							// A last record tie-break: mode 3 puts fewer losses first, other modes
							// put fewer wins first.
							cmp = ((sortMode == 3) ? (firstRecord.Loss - secondRecord.Loss) : (firstRecord.Win - secondRecord.Win));
						}
					}
					break;
				}
				case TournamentScheduler.ScheduleSlot.Slot6:
					// Lower GetAge(true) value first.
					cmp = firstBank.GetAge(true) - secondBank.GetAge(true);
					break;
				}
				// Shared fallback for every key; sort modes that hit no switch case are ordered by
				// these keys alone.
				if (cmp == 0)
				{
					cmp = (int)(first.BestRank[rankIndex] - second.BestRank[rankIndex]);
					if (cmp == 0)
					{
						cmp = (int)(firstBank.BirthAndCareerDates[4] - secondBank.BirthAndCareerDates[4]);
						// Mode 1 leaves the name out of the tie-break, so fully equal entries keep
						// their current relative order.
						if (cmp == 0 && sortMode != 1)
						{
							cmp = string.Compare(firstBank.Name, secondBank.Name, true);
						}
					}
				}
				if (cmp > 0)
				{
					ConfigStore.dzi<short>(ref this.CachedSelection[i], ref this.CachedSelection[j]);
				}
			}
		}
	}
	/// <summary>
	/// Resolves a flat page index into a fixture and sets BracketState.SubDraw. Net mode, or a
	/// negative index, returns the first entry. Rally mode builds the draw for the tournament found
	/// by walking the calendar. Default mode picks from Brackets2, either by running through the
	/// flat index or, for indices from day*2 up, by bank number.
	/// </summary>
	internal TournamentScheduler.Fixture GetDrawSlot(int index, int drawType, TourLevel tour, bool qualif, int selection, int buildMode = 0)
	{
		bool byBank = false;
		int slot;
		// A negative index is only expected in Net mode; outside it the check fails, but the first
		// entry is still returned.
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net || index < 0)
		{
			this.BracketState.SubDraw = 0;
			CAssert.Check(this.BracketState.Mode == TournamentScheduler.DrawMode.Net, "");
			return this.Brackets2[0][0];
		}
		if (this.BracketState.Mode != default(TournamentScheduler.DrawMode))
		{
			CAssert.Check(this.BracketState.Mode == TournamentScheduler.DrawMode.Rally, "");
			// Trace with T0 plain, T1 a tie of 4 sub-draws (3 extra), T2 plain. Index 3 lands in
			// T1 at SubDraw 2. Index 5 subtracts T1's 3 extra, leaving remaining 2, and lands on
			// T2.
			int remaining = index;
			int firstRoundTies = 1 << this.Brackets[0].NbRound - 1;
			this.BracketState.SubDraw = 0;
			slot = 0;
			while (slot <= remaining)
			{
				// Running past the last tournament trips the check and falls back to building the
				// last tournament.
				if (slot >= this.TournamentCount)
				{
					CAssert.Check(slot < this.TournamentCount, "");
					return this.BuildDraw(slot - 1, drawType, qualif, selection, buildMode, true);
				}
				TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(slot);
				if (this.Categories[(int)info.Category].LevelInfo == TournamentScheduler.CategoryKind.Tie)
				{
					int ties;
					if (info.DavisRound == 0 || info.DavisRound > this.Brackets[1].NbRound)
					{
						ties = 1 << this.Brackets[0].NbRound - (int)info.DavisRound - 1;
					}
					else
					{
						ties = firstRoundTies << this.Brackets[1].NbRound - (int)info.DavisRound;
						if ((int)info.DavisRound < this.Brackets[1].NbRound)
						{
							ties >>= 1;
						}
					}
					ties--;
					// True when the index falls inside this tie's block; SubDraw becomes the
					// offset from the block's first index. For index 3 at slot 1: 3 - 3 = 0 <= 1,
					// so SubDraw is 3 - 1 = 2.
					if (remaining - ties <= slot)
					{
						this.BracketState.SubDraw = remaining - slot;
						slot++;
						break;
					}
					remaining -= ties;
				}
				slot++;
			}
			// The loop always exits one past the tournament found, so this steps back onto it.
			slot--;
			return this.BuildDraw(slot, drawType, qualif, selection, buildMode, true);
		}
		// Indices from day*2 upward encode a bank number, which BuildPageState uses to fetch the
		// other draw type of the same bank. SubDraw is deliberately left unchanged on this path so
		// the caller's sub-draw carries over.
		if (index >= this.day * 2)
		{
			byBank = true;
			index -= this.day * 2;
		}
		else
		{
			this.BracketState.SubDraw = 0;
		}
		slot = 0;
		while (slot < 45)
		{
			TournamentScheduler.Fixture fixture = this.Brackets2[slot][drawType];
			if (byBank)
			{
				if (fixture.BnkNum == index && fixture.Qualif == qualif)
				{
					break;
				}
			}
			else if (fixture.BnkNum != -1)
			{
				TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[(int)fixture.BnkNum].Category];
				if (tour == TourLevel.Any || category.Tour == tour)
				{
					if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
					{
						// A tie consumes Draw/2 or Draw/8 indices; an index inside that range
						// selects the sub-draw and stops the walk.
						int ties = fixture.Draw / ((drawType == 1) ? 2 : 8);
						if (index < ties)
						{
							this.BracketState.SubDraw = index;
							break;
						}
						index -= ties;
					}
					else
					{
						if (index == 0)
						{
							this.BracketState.SubDraw = 0;
							break;
						}
						index--;
					}
				}
			}
			slot++;
		}
		// Only a bank-number search must succeed. An index past the end falls back to the last of
		// the 45 entries.
		CAssert.Check(slot != 45 || !byBank, "");
		if (slot == 45)
		{
			slot = 44;
		}
		return this.Brackets2[slot][drawType];
	}
	/// <summary>
	/// Ids 0..519 are looked up in IdMap. The unsigned cast makes negative ids such as -1 fail the
	/// range test, so they are returned unchanged, as are ids of 520 and above.
	/// </summary>
	internal int MapGroundId(int groundId)
	{
		if ((uint)groundId < 520u)
		{
			return this.IdMap[groundId];
		}
		return groundId;
	}
	/// <summary>
	/// Fills BracketState and the page's settings section from script args: 0 page index, 1 draw
	/// type, 2 tour, 3 first visible round, 4 visible round columns, 5 qualifying, 6 section name,
	/// 7 auto-scroll, 8 players per page, 9 scroll, 10 selection. Tie pages that land on an
	/// unusable sub-draw correct the page number through a sink and call this method again.
	/// </summary>
	internal void BuildPageState(ScriptHost.ScriptCall call)
	{
		bool autoScroll = call.hso.dmr(7);
		this.BracketState.TrnNum = call.hso.dmp(0);
		this.BracketState.Count = UnityEngine.Mathf.Clamp(call.hso.dmp(1), 0, 1);
		this.BracketState.Tour = (TourLevel)((sbyte)UnityEngine.Mathf.Clamp(call.hso.dmp(2), -1, 1));
		this.BracketState.Depth = call.hso.dmp(3);
		this.BracketState.NbRound = call.hso.dmp(4);
		this.BracketState.Qualif = call.hso.dmr(5);
		this.BracketState.Spacing = call.hso.dmp(8);
		this.BracketState.Scroll = call.hso.dmp(9);
		int selection = call.hso.dmp(10);
		string sectionName = call.hso.dmw(6);
		this.BracketState.Settings = ConfigStore.Config.emr(sectionName, true, false);
		int playerCount = 0;
		int index;
		int value = 0;
		// buildMode 1 is passed here, while the fixtures fetched for point totals below use 0.
		this.BracketState.Draw2 = this.GetDrawSlot(this.BracketState.TrnNum, this.BracketState.Count, this.BracketState.Tour, this.BracketState.Qualif, selection, 1);
		TournamentScheduler.TournamentInfo info;
		if (this.BracketState.Draw2.BnkNum == -1)
		{
			info = null;
		}
		else
		{
			info = this.SetCurrentEntry(this.BracketState.Draw2.BnkNum);
		}
		// With no bank there is no TournamentInfo, so category 0 stands in and info stays null.
		TournamentScheduler.CategoryInfo category = this.Categories[(this.BracketState.Draw2.BnkNum == -1) ? 0 : info.Category];
		// Net mode picks the bracket from the requested qualifying flag; other modes use the flag
		// of the fixture actually found.
		TournamentScheduler.Bracket2 bracket = this.Brackets[((this.BracketState.Mode == TournamentScheduler.DrawMode.Net) ? this.BracketState.Qualif : this.BracketState.Draw2.Qualif) ? 1 : 0];
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
		{
			if (this.BracketState.Mode != default(TournamentScheduler.DrawMode))
			{
				this.BracketState.Draws = this.BracketState.Draw2.SetScores;
			}
			else
			{
				this.BracketState.Draws = info.SetScores[this.BracketState.Count];
			}
		}
		else
		{
			this.BracketState.Draws = null;
		}
		this.BracketState.Settings.emh("TrnBnkNum", (double)this.BracketState.Draw2.BnkNum, ConfigStore.Config);
		this.BracketState.Settings.emh("DavisRound", -1.0, ConfigStore.Config);
		this.BracketState.Settings.emh("TrnLastYear", 0.0, ConfigStore.Config);
		this.BracketState.Settings.emh("JuniorTour", (double)category.Tour, ConfigStore.Config);
		bool empty = false;
		bool qualifDraw;
		int skippedRounds = -1;
		// Phase, when set (not -1), overrides Round as the first round to show.
		int startRound = (this.BracketState.Draw2.Phase != -1) ? this.BracketState.Draw2.Phase : this.BracketState.Draw2.Round;
		// With CpuMatch View on, outside Net mode, every round from 0 is shown. The skipped count
		// is subtracted again when auto-scroll computes the depth.
		if (ConfigStore.Config.ena("CpuMatch", "View", false) && this.BracketState.Mode != TournamentScheduler.DrawMode.Net)
		{
			skippedRounds = startRound;
			startRound = 0;
		}
		// Example: NbRound 6 starting at round 2 gives 5 rounds, and with 4 visible columns, 1
		// scroll round.
		int roundCount = this.BracketState.Draw2.NbRound + 1 - startRound;
		int scrollRounds = UnityEngine.Mathf.Max(0, roundCount - this.BracketState.NbRound);
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
		{
			this.BracketState.Settings.emh("TrnName", -1.0, ConfigStore.Config);
			// With no current round and a nonzero StartOffset, the page shows week 52 of the
			// previous shown year.
			if (this.Brackets[0].Round == -1 && this.Calendar.StartOffset != 0)
			{
				this.BracketState.Settings.emh("TrnWeek", 52.0, ConfigStore.Config);
				this.BracketState.Settings.emh("TrnYear", (double)(this.Calendar.ShownYear - 1), ConfigStore.Config);
			}
			else
			{
				this.BracketState.Settings.emh("TrnWeek", (double)this.Calendar.ShownWeek, ConfigStore.Config);
				this.BracketState.Settings.emh("TrnYear", (double)this.Calendar.ShownYear, ConfigStore.Config);
			}
			this.BracketState.Settings.emh("Group", 0.0, ConfigStore.Config);
			this.BracketState.Settings.emh("Ground", -1.0, ConfigStore.Config);
			this.BracketState.Settings.emh("SurfaceType", -1.0, ConfigStore.Config);
			this.BracketState.Settings.emh("CatType", 3.0, ConfigStore.Config);
			this.BracketState.Settings.emg("CatName", category.Rules.dnn(false), ConfigStore.Config);
			this.BracketState.Settings.emh("Draw", (double)bracket.Phase, ConfigStore.Config);
			this.BracketState.Settings.emh("Team0", -1.0, ConfigStore.Config);
			this.BracketState.Settings.emh("Win", -2.0, ConfigStore.Config);
			// A Won first outcome moves the start back one round, so the decided round stays on
			// screen.
			startRound = (int)bracket.Round;
			if (bracket.Outcomes[0] == TournamentScheduler.Bracket2.BracketState.Won)
			{
				startRound--;
			}
			roundCount = bracket.NbRound + 1 - startRound;
			scrollRounds = UnityEngine.Mathf.Max(0, roundCount - this.BracketState.NbRound);
			if (bracket.Team[0].Country == -1)
			{
				empty = true;
			}
			this.BracketState.Rows = bracket.NbRound;
			this.BracketState.Margin = bracket.NbRound;
			this.BracketState.CatType = TournamentScheduler.CategoryKind.Win3;
			qualifDraw = this.BracketState.Qualif;
		}
		else
		{
			if (this.BracketState.Draw2.BnkNum == -1)
			{
				autoScroll = false;
				this.BracketState.Settings.emh("TrnName", -1.0, ConfigStore.Config);
			}
			else
			{
				// Marks tournaments not yet reached this week (one week earlier for qualifying) as
				// showing last year's results.
				if (this.BracketState.Mode == TournamentScheduler.DrawMode.Rally && info.Week >= this.Calendar.Week + (this.BracketState.Draw2.Qualif ? 1 : 0))
				{
					this.BracketState.Settings.emh("TrnLastYear", 1.0, ConfigStore.Config);
				}
				this.BracketState.Settings.emg("TrnName", info.Name, ConfigStore.Config);
				this.BracketState.Settings.emh("Group", 0.0, ConfigStore.Config);
				this.BracketState.Settings.emh("CatType", (double)category.TypeRank, ConfigStore.Config);
				this.BracketState.Settings.emg("CatName", category.Rules.dnn(false), ConfigStore.Config);
				index = 0;
				// Raises scrollRounds to at least the number of leading rounds whose size exceeds
				// half a page, capped at roundCount-1. With Spacing 16 and sizes 64, 32, 16, 8 it
				// stops at 8, giving 3.
				while (index < this.BracketState.NbRound && scrollRounds < roundCount - 1)
				{
					value = this.GetRoundSize(this.BracketState.Draw2, index, false);
					if (value <= this.BracketState.Spacing * 0.5f)
					{
						break;
					}
					if (scrollRounds < index + 1)
					{
						scrollRounds++;
					}
					index++;
				}
				if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
				{
					if (this.BracketState.Draw2.Qualif)
					{
						// A qualifying tie with DavisRound 0 is shown as one page, so a page on a
						// later sub-draw is redirected before anything is written.
						if (info.DavisRound == 0 && this.BracketState.SubDraw != 0)
						{
							ValueReference.FilterSink sink = call.hso.dml(0).Link as ValueReference.FilterSink;
							if (sink != null)
							{
								// IsLoaded and LastTrnNum describe the previous page. Moving
								// forward from a qualifying page jumps past this tie's remaining
								// sub-draws; otherwise the page steps back to sub-draw 0.
								if (this.IsLoaded && this.BracketState.TrnNum >= this.LastTrnNum)
								{
									CAssert.Check(this.BracketState.TrnNum > this.LastTrnNum, "");
									index = 1 << this.Brackets[0].NbRound - 1;
									CAssert.Check(index > (int)this.BracketState.SubDraw, "");
									this.BracketState.TrnNum += index - (int)this.BracketState.SubDraw;
								}
								else
								{
									this.BracketState.TrnNum -= (int)this.BracketState.SubDraw;
								}
								sink.ItemParams.dmu((double)this.BracketState.TrnNum, -1);
								this.BuildPageState(call);
								return;
							}
						}
						// NbSubDraw is bracket.Phase shifted right by DavisRound, halved again
						// while DavisRound is below the bracket's NbRound.
						index = (int)(bracket.Phase >> (int)info.DavisRound);
						if ((int)info.DavisRound < bracket.NbRound)
						{
							index >>= 1;
						}
						this.BracketState.Settings.emh("NbSubDraw", (double)index, ConfigStore.Config);
						if (info.DavisRound != 0)
						{
							int davisRound = this.GetRoundCode((int)(bracket.NbRound - (int)info.DavisRound + 1), this.BracketState.Draw2.Qualif, (int)this.BracketState.Count, info, false, 0, false);
							this.BracketState.Settings.emh("DavisRound", (double)davisRound, ConfigStore.Config);
						}
					}
					else
					{
						// Only the first 1 << (NbRound - DavisRound - 1) sub-draws of a main-draw
						// tie have their own page; higher SubDraw values are redirected.
						int subDrawCount = 1 << (int)(bracket.NbRound - (int)info.DavisRound - 1);
						if ((int)this.BracketState.SubDraw >= subDrawCount)
						{
							ValueReference.FilterSink sink2 = call.hso.dml(0).Link as ValueReference.FilterSink;
							if (sink2 != null)
							{
								if (!this.IsLoaded && this.BracketState.TrnNum >= this.LastTrnNum)
								{
									CAssert.Check(this.BracketState.TrnNum > this.LastTrnNum, "");
									index = (int)(this.Brackets[1].Phase >> (int)info.DavisRound);
									if ((int)info.DavisRound < this.Brackets[1].NbRound)
									{
										index >>= 1;
									}
									CAssert.Check(index > (int)this.BracketState.SubDraw, "");
									this.BracketState.TrnNum += index - (int)this.BracketState.SubDraw;
								}
								else
								{
									// Steps back to the last valid sub-draw; e.g. subDrawCount 4
									// and SubDraw 6 subtract 3, landing on sub-draw 3.
									this.BracketState.TrnNum -= (int)this.BracketState.SubDraw - subDrawCount + 1;
								}
								sink2.ItemParams.dmu((double)this.BracketState.TrnNum, -1);
								this.BuildPageState(call);
								return;
							}
						}
						int davisRound2 = this.GetRoundCode((int)(bracket.NbRound - (int)info.DavisRound), this.BracketState.Draw2.Qualif, (int)this.BracketState.Count, info, false, 0, false);
						this.BracketState.Settings.emh("DavisRound", (double)davisRound2, ConfigStore.Config);
						this.BracketState.Settings.emh("NbSubDraw", (double)subDrawCount, ConfigStore.Config);
					}
					// Draw type 0 ties show four rubbers and type 1 shows one, and tie pages never
					// subtract skipped rounds.
					if (this.BracketState.Count == 0)
					{
						roundCount = 4;
						this.BracketState.Settings.emh("Draw", 4.0, ConfigStore.Config);
						skippedRounds = -1;
					}
					else
					{
						roundCount = 1;
						this.BracketState.Settings.emh("Draw", 2.0, ConfigStore.Config);
						skippedRounds = -1;
					}
					// PointCounts is static and is reset here, then summed over both draw types
					// for the current sub-draw.
					TournamentScheduler.PointCounts[0] = (TournamentScheduler.PointCounts[1] = 0);
					for (int i = 0; i < 2; i++)
					{
						int matchCount = (i == 0) ? 4 : 1;
						playerCount = (i == 0) ? 4 : 2;
						TournamentScheduler.Fixture fixture;
						if (i != (int)this.BracketState.Count)
						{
							if (this.BracketState.Mode != default(TournamentScheduler.DrawMode))
							{
								fixture = this.GetDrawSlot(this.BracketState.TrnNum, i, this.BracketState.Tour, this.BracketState.Draw2.Qualif, selection, 0);
							}
							else
							{
								// The bank-number form of the index keeps BracketState.SubDraw, so
								// the other draw type is read at the same sub-draw.
								fixture = this.GetDrawSlot(this.BracketState.Draw2.BnkNum + this.day * 2, i, this.BracketState.Tour, this.BracketState.Draw2.Qualif, selection, 0);
							}
						}
						else
						{
							fixture = this.BracketState.Draw2;
						}
						index = 0;
						while (index < matchCount)
						{
							// Example for type 0 at SubDraw 1: base 2, so indices 0 and 1 read
							// matches 2 and 3, and indices 2 and 3 read the same pair offset by
							// Draw/4.
							int matchIndex = (index & 1) + (int)this.BracketState.SubDraw * (playerCount >> 1);
							if (index >= 2)
							{
								matchIndex += fixture.Draw / 4;
							}
							if (fixture.Match[matchIndex].Winner != -1)
							{
								TournamentScheduler.PointCounts[(int)fixture.Match[matchIndex].Winner]++;
							}
							index++;
						}
					}
					playerCount = ((this.BracketState.Count == 0) ? 4 : 2);
					this.BracketState.Settings.emh("Point0", (double)TournamentScheduler.PointCounts[0], ConfigStore.Config);
					this.BracketState.Settings.emh("Point1", (double)TournamentScheduler.PointCounts[1], ConfigStore.Config);
					for (index = 0; index < 2; index++)
					{
						// Both team slots of the sub-draw must hold players; if either is missing,
						// Team0 is set to -1 and no team names are written.
						value = this.BracketState.Draw2.GetPlayer((int)this.BracketState.SubDraw * playerCount + index);
						if (value <= -1)
						{
							this.BracketState.Settings.emh("Team0", -1.0, ConfigStore.Config);
							break;
						}
						int country = this.GetPlayerBank(value).Country;
						this.BracketState.Settings.emg((index == 0) ? "Team0" : "Team1", this.Countries[country].Country2, ConfigStore.Config);
					}
					this.BracketState.Rows = playerCount - 1;
					this.BracketState.Settings.emh("Ground", (double)this.MapGroundId((int)this.BracketState.Draw2.Ground[(int)this.BracketState.SubDraw]), ConfigStore.Config);
					this.BracketState.Settings.emh("Stadium", (double)this.BracketState.Draw2.Stadium[(int)this.BracketState.SubDraw], ConfigStore.Config);
					this.BracketState.Settings.emh("SurfaceType", (double)this.BracketState.Draw2.GetCourt((int)this.BracketState.SubDraw), ConfigStore.Config);
					this.BracketState.Settings.emh("SubDraw", (double)this.BracketState.SubDraw, ConfigStore.Config);
					this.BracketState.Settings.emh("TrnWeek", (double)(FixedMath.dbb(info.Week - 1, 52) + 1), ConfigStore.Config);
					this.BracketState.Settings.emh("TrnYear", (double)(this.BracketState.Draw2.Year + this.Calendar.StartYear), ConfigStore.Config);
					ConfigStore.Config.eni("WT_Intern", "CustomCourtBg", -1.0);
				}
				else
				{
					this.BracketState.Rows = this.BracketState.Draw2.NbRound;
					this.BracketState.Settings.emh("Draw", (double)this.BracketState.Draw2.Draw, ConfigStore.Config);
					this.BracketState.Settings.emh("Ground", (double)this.MapGroundId(info.Ground), ConfigStore.Config);
					info.ApplyCustomCourtBg();
					this.BracketState.Settings.emh("Stadium", (double)info.GetStadium(0), ConfigStore.Config);
					this.BracketState.Settings.emh("SurfaceType", (double)info.GetCourt(), ConfigStore.Config);
					this.BracketState.Settings.emh("Team0", -1.0, ConfigStore.Config);
					// Qualifying draws are shown one week earlier; when the shown week comes out
					// as 52, the year is decremented.
					int week = FixedMath.dbb(info.Week - (this.BracketState.Qualif ? 1 : 0) - 1, 52) + 1;
					this.BracketState.Settings.emh("TrnWeek", (double)week, ConfigStore.Config);
					int year = (int)(this.BracketState.Draw2.Year + this.Calendar.StartYear);
					if (this.BracketState.Qualif && week == 52)
					{
						year--;
					}
					this.BracketState.Settings.emh("TrnYear", (double)year, ConfigStore.Config);
					if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
					{
						// Columns is the count of group columns (Draw/2 - 1), and Rows is extended
						// by the same amount.
						this.BracketState.Columns = this.BracketState.Draw2.Draw / 2 - 1;
						// When the draw has moved past its start round and exactly Columns+1
						// rounds remain, one column is dropped and skipped rounds are no longer
						// subtracted.
						if (this.BracketState.Draw2.Phase != this.BracketState.Draw2.Round && roundCount == this.BracketState.Columns + 1)
						{
							roundCount = this.BracketState.Columns;
							skippedRounds = -1;
						}
						this.BracketState.Rows += this.BracketState.Columns;
						if (roundCount > this.BracketState.Columns)
						{
							scrollRounds = this.BracketState.Columns;
						}
						else
						{
							scrollRounds = this.BracketState.Columns - 1;
						}
					}
				}
			}
			// No bank, or a draw with no rounds, produces the empty page below.
			if (this.BracketState.Draw2.BnkNum == -1 || this.BracketState.Draw2.NbRound <= 0)
			{
				empty = true;
			}
			this.BracketState.Margin = this.BracketState.Draw2.NbRound;
			this.BracketState.CatType = category.LevelInfo;
			qualifDraw = this.BracketState.Draw2.Qualif;
			this.BracketState.Settings.emh("Win", -1.0, ConfigStore.Config);
		}
		// These are set before the empty return, so the next call's forward/back direction test
		// always sees this page.
		this.IsLoaded = this.BracketState.Draw2.Qualif;
		this.LastTrnNum = this.BracketState.TrnNum;
		if (empty)
		{
			this.BracketState.Margin = 0;
			this.BracketState.Settings.emh("NbTotalRound", 0.0, ConfigStore.Config);
			this.BracketState.Settings.emh("NbScrollRound", 0.0, ConfigStore.Config);
			this.BracketState.Settings.emh("NbRound", 0.0, ConfigStore.Config);
			this.BracketState.Settings.emh("NbPlayer", 0.0, ConfigStore.Config);
			this.BracketState.Settings.emh("NbDrawPage", -1.0, ConfigStore.Config);
			return;
		}
		if (autoScroll)
		{
			ValueReference.FilterSink sink3 = call.hso.dml(3).Link as ValueReference.FilterSink;
			if (sink3 != null)
			{
				if (skippedRounds != -1)
				{
					// Undoes the CpuMatch expansion so the depth is measured from the real start
					// round.
					roundCount -= skippedRounds;
				}
				if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Walkover)
				{
					if (roundCount > this.BracketState.Columns)
					{
						this.BracketState.Depth = this.BracketState.Columns;
					}
					else
					{
						this.BracketState.Depth = UnityEngine.Mathf.Max(0, this.BracketState.Margin - this.BracketState.Draw2.Round - 1);
					}
				}
				else
				{
					// Scrolls so the last visible column shows the latest round; e.g. 7 rounds and
					// 4 columns give Depth 3.
					this.BracketState.Depth = UnityEngine.Mathf.Max(0, roundCount - this.BracketState.NbRound);
				}
				sink3.ItemParams.dmu((double)this.BracketState.Depth, -1);
			}
		}
		this.BracketState.Settings.emh("NbTotalRound", (double)this.BracketState.Margin, ConfigStore.Config);
		this.BracketState.Settings.emh("NbScrollRound", (double)scrollRounds, ConfigStore.Config);
		this.BracketState.Settings.emh("NbRound", (double)(roundCount - this.BracketState.Depth), ConfigStore.Config);
		this.BracketState.Settings.emh("Loss", -1.0, ConfigStore.Config);
		this.BracketState.Settings.emh("PartnerNum", -1.0, ConfigStore.Config);
		call.hso.dml(5).dmj(qualifDraw);
		bool pairedRound = false;
		// From here startRound walks the visible columns, starting at the first visible round.
		startRound = this.BracketState.Depth;
		if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Tie)
		{
			// Tie columns alternate full and half size, so an odd depth starts on a half column.
			pairedRound = ((startRound & 1) != 0);
		}
		else if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Walkover && startRound < this.BracketState.Columns)
		{
			playerCount = this.GetRoundSize(this.BracketState.Draw2, 0, false);
			this.BracketState.Settings.emh("Group", 1.0, ConfigStore.Config);
		}
		int entryPoint = -1;
		int racePoint = -1;
		for (index = 0; index < this.BracketState.NbRound; index++)
		{
			string name = "Round" + index.ToString("D2");
			// In Tie and group layouts, each full column is followed by a half column written by
			// the else branch below.
			if (!pairedRound)
			{
				if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Tie)
				{
					pairedRound = true;
				}
				else if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Walkover && startRound < this.BracketState.Columns)
				{
					pairedRound = true;
				}
				else
				{
					playerCount = this.GetRoundSize(this.BracketState.Draw2, startRound, false);
				}
				ConfigStore.Config.eni(name, "NbPlayer", (double)playerCount);
				if (startRound == this.BracketState.Depth)
				{
					this.BracketState.Settings.emh("NbPlayer", (double)playerCount, ConfigStore.Config);
					// Pages are the player count divided by page size, rounded up. Height counts
					// doublings that still fit a page: 2 players with Spacing 16 gives 4, 8, 16,
					// so Height 3 and one page.
					this.BracketState.Settings.emh("NbDrawPage", (double)((playerCount + this.BracketState.Spacing - 1) / this.BracketState.Spacing), ConfigStore.Config);
					this.BracketState.Height = 0;
					if (playerCount * 2 <= this.BracketState.Spacing && playerCount != 0)
					{
						ConfigStore.Config.eni(name, "Odd", 1.0);
						value = playerCount;
						while (value * 2 <= this.BracketState.Spacing)
						{
							this.BracketState.Height++;
							value <<= 1;
						}
					}
					else
					{
						ConfigStore.Config.eni(name, "Odd", 0.0);
					}
				}
				else
				{
					ConfigStore.Config.eni(name, "Odd", 1.0);
				}
				if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Tie)
				{
					// The tie round value is 9 for the first column, 8 while index + Depth is
					// below playerCount, and -1 after that.
					value = index + this.BracketState.Depth;
					if (value == 0)
					{
						value = 9;
					}
					else if (value < playerCount)
					{
						value = 8;
					}
					else
					{
						value = -1;
					}
				}
				else
				{
					value = this.GetRoundCode(this.BracketState.Margin - startRound, qualifDraw, (int)this.BracketState.Count, info, this.BracketState.Mode == TournamentScheduler.DrawMode.Net, 0, false);
					if (this.BracketState.CatType == TournamentScheduler.CategoryKind.Walkover)
					{
						// A group page hides columns past the group, and a page starting in the
						// group hides its last visible column.
						if ((this.BracketState.Depth < this.BracketState.Columns && startRound >= this.BracketState.Columns) || (startRound < this.BracketState.Columns && index == this.BracketState.NbRound - 1))
						{
							value = -1;
						}
					}
					if (value != -1 && this.BracketState.Mode != TournamentScheduler.DrawMode.Net)
					{
						int rankRound;
						// Round 0 reads rank slot 7; later rounds use the number of rounds left.
						// Only the last written entry and race points reach RoundPoint.
						if (startRound == 0)
						{
							rankRound = 7;
						}
						else
						{
							rankRound = this.BracketState.Margin - startRound;
						}
						entryPoint = (int)category.SetRanks[(int)category.Tour][0][qualifDraw ? 1 : 0][rankRound];
						racePoint = (int)category.SetRanks[(int)category.Tour][1][qualifDraw ? 1 : 0][rankRound];
						ConfigStore.Config.eni(name, "EntryPoint", (double)entryPoint);
						ConfigStore.Config.eni(name, "RacePoint", (double)racePoint);
					}
					startRound++;
				}
				ConfigStore.Config.eni(name, "Round", (double)value);
			}
			else
			{
				// A half column shows half the previous player count, and is marked -1 once past
				// Rows.
				ConfigStore.Config.eni(name, "NbPlayer", (double)(playerCount >> 1));
				ConfigStore.Config.eni(name, "Odd", 1.0);
				ConfigStore.Config.eni(name, "Round", (index + this.BracketState.Depth > this.BracketState.Rows) ? -1f : 0f);
				pairedRound = false;
				ConfigStore.Config.eni(name, "EntryPoint", -1.0);
			}
		}
		// Up to five RoundNN sections exist; any unused ones are marked -1.
		while (index < 5)
		{
			string name2 = "Round" + index.ToString("D2");
			ConfigStore.Config.eni(name2, "Round", -1.0);
			index++;
		}
		ConfigStore.Config.eni("RoundPoint", "Entry", (double)entryPoint);
		ConfigStore.Config.eni("RoundPoint", "Race", (double)racePoint);
	}
	internal int IndexOfPlayer(TournamentScheduler.Fixture fixture, int playerId, bool allMatches = false)
	{
		// With allMatches every player slot is scanned, otherwise only the raw first-round size;
		// -1 means not found.
		int count = allMatches ? (fixture.NbMatch * 2) : this.GetRoundSize(fixture, 0, true);
		for (int i = 0; i < count; i++)
		{
			if (fixture.GetPlayer(i) == playerId)
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Builds the score from up to five sets of games, opponent games and tie-break, stopping at
	/// the first set whose games value is -1.
	/// </summary>
	internal string FormatScore(TournamentScheduler.Match2 match, bool withStatus = true)
	{
		string text = string.Empty;
		for (int i = 0; i < 5; i++)
		{
			int games = match.Score[i][0];
			int opponentGames = match.Score[i][1];
			int tieBreak = match.Score[i][2];
			if (games == -1)
			{
				break;
			}
			// When Winner is not 0 the two counts are exchanged, so the winner's games come first.
			if (match.Winner != 0)
			{
				ConfigStore.dzi<int>(ref games, ref opponentGames);
			}
			if (i != 0)
			{
				text += " ";
			}
			// A set with a tie-break reads like 7/6(5); sets are separated by single spaces.
			if (tieBreak != -1)
			{
				text += string.Format("{0:D}/{1:D}({2:D})", games, opponentGames, tieBreak);
			}
			else
			{
				text += string.Format("{0:D}/{1:D}", games, opponentGames);
			}
		}
		if (withStatus)
		{
			// A bye replaces the whole score with the DB_WO text, while a retirement appends
			// DB_Retired to it.
			if (match.IsBye)
			{
				text = Localizer2.dns("DB_WO", true, 0);
			}
			else if (match.Retired)
			{
				text += Localizer2.dns("DB_Retired", true, 0);
			}
		}
		return text;
	}
	/// <summary>
	/// Returns the player count of a round. In Net mode and for non-tie fixtures it uses the
	/// cumulative Rounds offsets; non-raw Tie fixtures use the fixed layout of four or two players.
	/// </summary>
	internal int GetRoundSize(TournamentScheduler.Fixture fixture, int round, bool raw = false)
	{
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
		{
			TournamentScheduler.Bracket2 bracket = this.Brackets[this.BracketState.Qualif ? 1 : 0];
			// Example: Rounds {0, 4, 6, 7} with NbRound 3 give 8, 4 and 2 players for rounds 0 to
			// 2, and 1 for the final slot.
			if (round == (int)bracket.NbRound)
			{
				return bracket.Rounds[round] - bracket.Rounds[round - 1];
			}
			if (round < (int)bracket.NbRound)
			{
				return (bracket.Rounds[round + 1] - bracket.Rounds[round]) * 2;
			}
			return 0;
		}
		else if (this.Categories[(int)this.Tournaments[(int)fixture.BnkNum].Category].LevelInfo == TournamentScheduler.CategoryKind.Tie && !raw)
		{
			// Draw type 0 ties give sizes 4, 2, 4, 2 and then 0; type 1 gives 2, 1 and then 0.
			int size = (this.BracketState.Count == 0) ? 4 : 2;
			if (round >= size)
			{
				return 0;
			}
			if ((round & 1) != 0)
			{
				return size >> 1;
			}
			return size;
		}
		else
		{
			if (round == fixture.NbRound)
			{
				return fixture.Rounds[round] - fixture.Rounds[round - 1];
			}
			if (round < fixture.NbRound)
			{
				return (fixture.Rounds[round + 1] - fixture.Rounds[round]) * 2;
			}
			return 0;
		}
	}
	/// <summary>
	/// Same as ResolveDrawPosition, with its out flag discarded.
	/// </summary>
	internal int ResolveDrawSlot(TournamentScheduler.Fixture fixture, int drawType, int slot, ref int position, int option)
	{
		bool ignored;
		return this.ResolveDrawPosition(fixture, drawType, slot, ref position, option, out ignored);
	}
}
