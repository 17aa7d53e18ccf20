/*
 * Turns tournament draws into the per-row values that script-driven bracket screens display, and
 * builds head-to-head histories from archived draws. ResolveDrawPosition maps a screen row in a
 * bracket column to the player shown there. WritePlayerInfo and DrawRoundLabels use that row
 * geometry to fill BracketState.Settings and draw one box per visible entry. PlaceH2hPair scans
 * each archived year's draws for a player and, optionally, one opponent. It either tallies
 * per-opponent records into PlayerRecords for a Deadlines slot or appends shared matches to a
 * Calendars path through RecordH2hMatch, which uses FindRankTable for ranks. SetH2hPlayers,
 * GetTourPlayerName, WriteH2hDetail and WriteMatchDetail pick or rebuild these four-entry caches
 * and copy their contents into ConfigStore.Config sections. Cache entries are reused by the
 * smallest SlotIndex, which is stamped from the increasing ProgressIndex.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using Object = System.Object;
using Debug = System.Diagnostics.Debug;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Returns the player id at a screen row of bracket column round (offset by depth), or -6 when
	/// the row holds no entry. On entry position is a row coordinate in which each entry of this
	/// column spans 2^(round+Height) rows. On return it is the index in Match of the match that fed
	/// the entry, or -1 when no earlier match exists. The bronze output is set only for the
	/// consolation bronze row.
	/// </summary>
	internal int ResolveDrawPosition(TournamentScheduler.Fixture fixture, int round, int depth, ref int position, int scroll, out bool bronze)
	{
		int roundSize = this.GetRoundSize(fixture, round + depth, false);
		bronze = false;
		if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
		{
			TournamentScheduler.Bracket2 bracket = this.Brackets[(!this.BracketState.Qualif) ? 0 : 1];
			// In C# + binds tighter than <<, so this is (1 << (round+Height)) - 1. With Height 1
			// and round 1 the mask is 3, and row 5 becomes 5-1=4. Because 4&3 is 0 the row is an
			// entry, and with scroll 0 it becomes entry 4>>2=1.
			int teamMask = (1 << round + this.BracketState.Height) - 1;
			position = position - teamMask / 2;
			if ((position & teamMask) != 0)
			{
				return -6;
			}
			position += scroll;
			position >>= round + this.BracketState.Height;
			if (position >= roundSize)
			{
				return -6;
			}
			// Rounds holds the first match index of each round, so doubling it gives the first
			// player slot of the round. slot>>1 is the match and slot&1 is the side.
			int slot = bracket.Rounds[round + depth] * 2 + position;
			short[] players = bracket.Match[ slot >> 1 ].Player;
			// In the qualifying team bracket a match with a -2 side is hidden when both sides are
			// -2, or when the remaining entrant's number is below the main draw size
			// 1<<(NbRound-1). DrawRoundLabels applies the same test so that drawn boxes and
			// resolved players stay aligned.
			if (this.BracketState.Qualif && (players[0] == -2 || players[1] == -2))
			{
				if (players[0] == -2 && players[1] == -2)
				{
					return -6;
				}
				short other = (players[0] != -2) ? players[0] : players[1];
				int mainDrawSize = 1 << this.Brackets[0].NbRound - 1;
				if ((int)other < mainDrawSize)
				{
					return -6;
				}
			}
			slot = (int)players[slot & 1];
			// An entry in round r came out of match Rounds[r-1]+position of the previous round.
			// First-column entries have no feeding match, so they report -1.
			if (round != 0)
			{
				position += (int)bracket.Rounds[round + depth - 1];
			}
			else
			{
				position = -1;
			}
			return slot;
		}
		else
		{
			// In country cup draws only the parity of round+depth picks the column height and the
			// Rounds entry. Columns therefore alternate between two layouts instead of growing
			// with each round.
			TournamentScheduler.CategoryInfo category = this.Categories[ (int)this.Tournaments[ ( int )fixture.BnkNum ].Category ];
			if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
			{
				int cupMask = (1 << (round + depth & 1) + this.BracketState.Height) - 1;
				position = position - cupMask / 2;
				if ((position & cupMask) != 0)
				{
					return -6;
				}
				position += scroll;
				position >>= (round + depth & 1) + this.BracketState.Height;
				if (position >= roundSize)
				{
					return -6;
				}
				if (round + depth >= 2)
				{
					// From column 2 onward an offset of Draw/2, halved again for odd columns,
					// moves the index past earlier ties. SubDraw*roundSize then selects the active
					// sub-draw.
					position += fixture.Draw / 2 >> (round + depth & 1);
				}
				position += this.BracketState.SubDraw * roundSize;
				int cupPlayer = fixture.GetPlayer(fixture.Rounds[round + depth & 1] * 2 + position);
				// Even-parity columns and the first visible column report no feeding match. Odd
				// columns point into the match block that Rounds[parity-1] starts.
				if (round == 0 || (round + depth & 1) == 0)
				{
					position = -1;
					return cupPlayer;
				}
				position += (int)fixture.Rounds[(round + depth & 1) - 1];
				return cupPlayer;
			}
			else
			{
				// The double elimination layout interleaves two screen columns per round. Even
				// columns (side 0) list the round's entrants and odd columns (side 1) list the
				// winners of its matches at half the count. The final visible even column is
				// empty, and columns at or beyond Columns*2 are outside the layout.
				if (category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination && depth < this.BracketState.Columns)
				{
					if (round + depth * 2 >= this.BracketState.Columns * 2)
					{
						return -6;
					}
					int side = round & 1;
					if (round == this.BracketState.NbRound - 1 && side == 0)
					{
						return -6;
					}
					int sideMask = (1 << side + this.BracketState.Height) - 1;
					position = position - sideMask / 2;
					if ((position & sideMask) != 0)
					{
						return -6;
					}
					position += scroll;
					position >>= side + this.BracketState.Height;
					// This folds the screen column back into a draw round. For example, with depth
					// 1 and screen round 3: (3+2)>>1 = round 2, side 1.
					round = round + depth * 2 >> 1;
					roundSize = this.GetRoundSize(fixture, round, false) >> side;
					if (position >= roundSize)
					{
						return -6;
					}
					int sidePlayer;
					if (side != 0)
					{
						TournamentScheduler.Match2 match = fixture.Match[fixture.Rounds[round] + position];
						int winner;
						// A match Winner of -1 means the match is undecided, so the winner column
						// shows -1 for that row.
						if (match.Winner == -1)
						{
							winner = -1;
						}
						else
						{
							winner = (int)match.Player[(int)match.Winner];
						}
						sidePlayer = winner;
						position += (int)fixture.Rounds[round];
					}
					else
					{
						sidePlayer = fixture.GetPlayer(fixture.Rounds[round] * 2 + position);
						position = -1;
					}
					return sidePlayer;
				}
				// The bronze row is tested before the normal entry check. It applies only to a
				// consolation category's main draw, in the last round column with round below 4,
				// at the row one full mask below the column centre after scroll. That row returns
				// the second slot of the match stored just past the last round's block.
				int roundMask = (1 << round + this.BracketState.Height) - 1;
				int offset = position - roundMask;
				bronze = (category.LevelInfo == TournamentScheduler.CategoryKind.Consolation && !fixture.Qualif && round + depth == (int)(fixture.NbRound - 1) && (offset & roundMask) == 0 && offset + scroll >> round + this.BracketState.Height == 0 && round < 4);
				if (bronze)
				{
					position = (int)(1 + fixture.Rounds[fixture.NbRound - 1]);
					return fixture.GetPlayer(fixture.Rounds[(int)fixture.NbRound] * 2 + 1);
				}
				// These are the plain knockout steps: centre, check alignment, scroll, shift to an
				// entry index, then reject rows past the round size.
				position = position - roundMask / 2;
				if ((position & roundMask) != 0)
				{
					return -6;
				}
				position += scroll;
				position >>= round + this.BracketState.Height;
				if (position >= roundSize)
				{
					return -6;
				}
				int drawPlayer = fixture.GetPlayer(fixture.Rounds[round + depth] * 2 + position);
				if (round != 0)
				{
					position += (int)fixture.Rounds[round + depth - 1];
					return drawPlayer;
				}
				position = -1;
				return drawPlayer;
			}
		}
	}

	/// <summary>
	/// Script entry that takes a bracket column and row and writes the entry's display fields into
	/// BracketState.Settings. A non-positive Margin forces the empty result -6. Results of -1 and
	/// -6 write NameCode with that value, and -2 clears Partner and Seed. Any real player id fills
	/// names, seed, rank and score.
	/// </summary>
	internal void WritePlayerInfo(ScriptHost.ScriptCall call)
	{
		if (this.BracketState.Draw2 == null)
		{
			return;
		}
		int round = call.Args.GetInt(0);
		int position = call.Args.GetInt(1);
		int player;
		int index;
		bool bronze = false;
		if (this.BracketState.Margin <= 0)
		{
			player = -6;
		}
		else
		{
			player = this.ResolveDrawPosition(this.BracketState.Draw2, round, this.BracketState.Depth, ref position, this.BracketState.Scroll, out bronze);
		}
		// Bronze is written before any branch so that every return path leaves it current.
		this.BracketState.Settings.SetBool("Bronze", bronze, ConfigStore.Config);
		if (player == -2)
		{
			this.BracketState.Settings.SetNumber("NameCode", -2.0, ConfigStore.Config);
			this.BracketState.Settings.SetNumber("PartnerNum", -1.0, ConfigStore.Config);
			this.BracketState.Settings.SetNumber("Seed", -1.0, ConfigStore.Config);
			return;
		}
		if (player != -1 && player != -6)
		{
			this.BracketState.Settings.SetNumber("NameCode", 0.0, ConfigStore.Config);
			if (this.BracketState.Mode == TournamentScheduler.DrawMode.Net)
			{
				// In net mode the id indexes teams, and country strings come from the team's
				// Country entry.
				TournamentScheduler.Bracket2 bracket = this.Brackets[(!this.BracketState.Qualif) ? 0 : 1];
				TournamentScheduler.Bracket2.TeamEntry team = bracket.Team[player];
				this.BracketState.Settings.SetString("Name", this.Countries[(int)team.Country].Country2, ConfigStore.Config);
				this.BracketState.Settings.SetString("NameS", this.Countries[(int)team.Country].Country2, ConfigStore.Config);
				this.BracketState.Settings.SetString("NameVS", this.Countries[(int)team.Country].Venue, ConfigStore.Config);
				this.BracketState.Settings.SetString("Country", this.Countries[(int)team.Country].Country2, ConfigStore.Config);
				this.BracketState.Settings.SetString("CountryS", this.Countries[(int)team.Country].Venue, ConfigStore.Config);
				this.BracketState.Settings.SetNumber("Seed", (double)(team.Seed), ConfigStore.Config);
				// Max keeps a -1 position from indexing outside Match. The match is only read
				// further when position is not -1.
				TournamentScheduler.Match2 match = bracket.Match[Mathf.Max(0, position)];
				if (position != -1 && match.Score[0][0] != -1)
				{
					this.BracketState.Settings.SetString("Score", this.FormatScore(match, false), ConfigStore.Config);
					// The line converts the absolute match index into an index within its round.
					position -= bracket.Rounds[(int)match.Round];
					if (this.BracketState.Qualif)
					{
						// In qualifying, only matches with a first set score other than -1 are
						// counted before this one. Unplayed matches therefore take no number.
						for (int i = index = 0; i < position; i++)
						{
							if (bracket.Match[ bracket.Rounds[ (int)match.Round ] + i ].Score[0][0] != -1)
							{
								index++;
							}
						}
					}
					else
					{
						index = position;
					}
					player = bracket.Byes[(int)match.Round] + index;
					// Num is encoded as -2 minus (Byes of the round plus the index). For example,
					// Byes 4 and index 1 give -7.
					this.BracketState.Settings.SetNumber("Num", (double)(-2 - player), ConfigStore.Config);
					return;
				}
				this.BracketState.Settings.SetNumber("Score", -1.0, ConfigStore.Config);
				this.BracketState.Settings.SetNumber("Num", -1.0, ConfigStore.Config);
				return;
			}
			else
			{
				index = this.IndexOfPlayer(this.BracketState.Draw2, player, false);
				// Set totals from the DrawEntry picked by the player's seed are shown only for
				// double elimination when the view is scrolled past the first round (Depth not 0).
				if (this.BracketState.CatType == TournamentScheduler.CategoryKind.DoubleElimination && this.BracketState.Depth != 0)
				{
					int seed = (int)this.BracketState.Draw2.Seed[index];
					TournamentScheduler.DrawEntry entry = this.BracketState.Draws[seed];
					this.BracketState.Settings.SetNumber("Win", (double)entry.WinnerSets, ConfigStore.Config);
					this.BracketState.Settings.SetNumber("Loss", (double)entry.LoserSets, ConfigStore.Config);
				}
				TourLevel level = this.BracketState.Draw2.GetTypeInfo().Tour;
				int code = player + TournamentScheduler.LeafIndexOffset;
				int count = this.BracketState.Count;
				int flags = 0;
				IniFile.CSection section = this.BracketState.Settings;
				// An index of -1, meaning the player was not found in the draw, gives partner -1
				// instead of reading Partner[-1].
				int partner = (index == -1) ? -1 : this.BracketState.Draw2.Partner[index];
				this.FillPartnerSection( level, code, count, flags, section, partner, TournamentScheduler.Placing.First, 0, -1 );
				if (position != -1)
				{
					TournamentScheduler.Match2 scoreMatch = this.BracketState.Draw2.Match[position];
					this.BracketState.Settings.SetString("Score", this.FormatScore(scoreMatch, true), ConfigStore.Config);
				}
				else
				{
					this.BracketState.Settings.SetNumber("Score", -1.0, ConfigStore.Config);
				}
				// Non-negative seeds are shown 1-based, while negative seed values pass through
				// unchanged.
				this.BracketState.Settings.SetNumber("Seed", (double)((this.BracketState.Draw2.Seed[index] >= 0) ? (this.BracketState.Draw2.Seed[index] + 1) : this.BracketState.Draw2.Seed[index]), ConfigStore.Config);
				this.BracketState.Settings.SetNumber("Rank", (double)(this.BracketState.Draw2.Rank[index][0] + 1), ConfigStore.Config);
				// RankPartner reads the second rank column and is written only when Count equals
				// 1.
				if (this.BracketState.Count == 1)
				{
					this.BracketState.Settings.SetNumber("RankPartner", (double)(this.BracketState.Draw2.Rank[index][1] + 1), ConfigStore.Config);
					return;
				}
				return;
			}
		}
		this.BracketState.Settings.SetNumber("NameCode", (double)player, ConfigStore.Config);
		if (player == -1)
		{
			this.BracketState.Settings.SetNumber("PartnerNum", -1.0, ConfigStore.Config);
			this.BracketState.Settings.SetNumber("Seed", -1.0, ConfigStore.Config);
			if (position >= 0)
			{
				// ViewMatch is true only when Score[4][2] is 0. Rows with no feeding match write
				// -1 instead.
				this.BracketState.Settings.SetBool("ViewMatch", this.BracketState.Draw2.Match[position].Score[4][2] == 0, ConfigStore.Config);
				return;
			}
			this.BracketState.Settings.SetNumber("ViewMatch", -1.0, ConfigStore.Config);
			return;
		}
	}

	/// <summary>
	/// Draws one layout box per visible entry of a bracket column and sets the Last flag for that
	/// column. The first box drawn carries the Header flag. In double elimination only odd (winner)
	/// screen columns draw, and in country cups only odd-parity columns draw, though both still
	/// write Last. Area height is changed temporarily and restored at the end.
	/// </summary>
	internal void DrawRoundLabels(ScriptHost host, Vector2 origin, CMenu menu)
	{
		if (this.BracketState.Draw2 == null || this.BracketState.Margin <= 0)
		{
			return;
		}
		int count;
		int round = host.Params.GetInt(3);
		int shift = round;
		bool last = false;
		float sizeFactor = 1f;
		if (this.BracketState.CatType == TournamentScheduler.CategoryKind.DoubleElimination && this.BracketState.Depth < (int)this.BracketState.Columns)
		{
			if (round + this.BracketState.Depth * 2 >= (int)(this.BracketState.Columns * 2))
			{
				return;
			}
			// shift is the column's extra height exponent. For double elimination it is the side
			// bit, and the round is folded as in ResolveDrawPosition, minus Depth because Depth is
			// added back below. sizeFactor halves the entry count for winner columns.
			shift = round & 1;
			last = shift != 0;
			if (round == (int)(this.BracketState.NbRound - 1) && shift == 0)
			{
				return;
			}
			round = (round + this.BracketState.Depth * 2 >> 1);
			round -= this.BracketState.Depth;
			sizeFactor = 0.5f;
		}
		if (this.BracketState.CatType == TournamentScheduler.CategoryKind.CountryCup && (round + this.BracketState.Depth & 1) != 0)
		{
			this.BracketState.Settings.SetNumber("Last", 1.0, ConfigStore.Config);
		}
		else if (round + this.BracketState.Depth >= (int)this.BracketState.Rows || round >= (int)(this.BracketState.NbRound - 1))
		{
			this.BracketState.Settings.SetNumber("Last", 1.0, ConfigStore.Config);
		}
		else
		{
			this.BracketState.Settings.SetBool("Last", last, ConfigStore.Config);
		}
		if (this.BracketState.CatType == TournamentScheduler.CategoryKind.CountryCup)
		{
			shift = round + this.BracketState.Depth & 1;
			if (shift == 0)
			{
				return;
			}
		}
		if (this.BracketState.CatType == TournamentScheduler.CategoryKind.DoubleElimination && shift == 0)
		{
			return;
		}
		// rows is the number of entries that fit in the column. For example, with Spacing 32,
		// Height 1 and shift 1 it is 32>>2 = 8 entries, each 2*rowHeight tall.
		int rows = this.BracketState.Spacing >> shift + this.BracketState.Height;
		LayoutBox layout = host.Layout;
		float rowHeight = layout.Area.height / (float)(rows * 2);
		float unit = layout.Area.height / (float)((int)this.BracketState.Spacing);
		float savedHeight = layout.Area.height;
		// This moves the first box down to the centre of its first entry. With shift+Height = 2
		// the offset is ((1<<1)-1)*0.5 = 0.5 unit.
		origin.y += unit * (float)((1 << shift + this.BracketState.Height - 1) - 1) * 0.5f;
		layout.Area.height = rowHeight + 1.5f;
		count = (int)((float)(this.GetRoundSize(this.BracketState.Draw2, round + this.BracketState.Depth, false) * sizeFactor));
		// Rows are limited to the entries left after the scroll, which is counted in the column's
		// own entry units.
		rows = Mathf.Min(rows, count - (int)(this.BracketState.Scroll >> shift));
		LayoutBox.LayoutFlags flags = LayoutBox.LayoutFlags.Header;
		int minSeed = 0;
		int matchIndex = 0;
		TournamentScheduler.Bracket2 bracket = this.Brackets[(!this.BracketState.Qualif) ? 0 : 1];
		bool qualifTeams = this.BracketState.Mode == TournamentScheduler.DrawMode.Net && this.BracketState.Qualif;
		if (qualifTeams)
		{
			minSeed = 1 << (int)(this.Brackets[0].NbRound - 1);
			// matchIndex starts at the first previous-round match visible after scroll, so each
			// row tests the match that feeds it.
			matchIndex = (int)bracket.Rounds[round + this.BracketState.Depth - 1] + (int)(this.BracketState.Scroll >> shift);
		}
		// Doubling gives the full entry pitch. Skipped qualifying rows still advance by it so that
		// later boxes line up with ResolveDrawPosition.
		rowHeight *= 2f;
		for (count = 0; count < rows; count++)
		{
			if (qualifTeams)
			{
				short[] players = bracket.Match[matchIndex++].Player;
				if (players[0] == -2 || players[1] == -2)
				{
					if (players[0] == -2 && players[1] == -2)
					{
						origin.y += rowHeight;
						continue;
					}
					short other = (players[0] != -2) ? players[0] : players[1];
					if ((int)other < minSeed)
					{
						origin.y += rowHeight;
						continue;
					}
				}
			}
			layout.Draw(menu, origin, flags);
			origin.y += rowHeight;
			flags = LayoutBox.LayoutFlags.None;
		}
		// The layout box is shared, so its original height has to be restored.
		layout.Area.height = savedHeight;
	}

	/// <summary>
	/// Script entry that writes nine weights. The first goes to the call result and the other eight
	/// go to outputs 1 to 8.
	/// </summary>
	internal void WriteRankColumns(ScriptHost.ScriptCall call)
	{
		float[] weights = new float[9];
		int index = call.Args.GetInt(0);
		this.ResetWeights(index, weights);
		call.Args.SetResult((double)weights[0], -1);
		for (int i = 1; i < 9; i++)
		{
			call.Args.GetOutput(i).SetValue(weights[i]);
		}
	}

	/// <summary>
	/// Every element is filled with 50. The index argument does not change the result.
	/// </summary>
	internal void ResetWeights(int index, float[] weights)
	{
		ArrayUtil.Fill<float>(weights, 50f, -1);
	}

	/// <summary>
	/// Binary search for the ranking snapshot whose Version equals the given value in a player
	/// database entry. The search moves right when the middle Version is larger, so it relies on
	/// Rankings being sorted by descending Version. For example, in [9,7,4] a search for 4 checks 7
	/// and then finds index 2. It returns null when there are no rankings or no match.
	/// </summary>
	internal TournamentScheduler.BankSnapshot FindRankTable(int version, TourLevel level, int year)
	{
		CAssert.Check(year >= 0 && year <= (int)this.Calendar.StartOffset, "");
		if (this.ActivePlayerDb[(int)(sbyte)level][year].Rankings == null)
		{
			return null;
		}
		int low = 0;
		int high = this.ActivePlayerDb[(int)(sbyte)level][year].Rankings.Length - 1;
		int middle;
		for (;;)
		{
			middle = low + high >> 1;
			int difference = this.ActivePlayerDb[(int)(sbyte)level][year].Rankings[middle].Version - version;
			if (difference == 0)
			{
				break;
			}
			if (difference >= 0)
			{
				low = middle + 1;
			}
			else
			{
				high = middle - 1;
			}
			if (low > high)
			{
				return null;
			}
		}
		return this.ActivePlayerDb[(int)(sbyte)level][year].Rankings[middle];
	}

	/// <summary>
	/// Appends one match to the head-to-head path in Calendars[slot]. It fills date, venue, round
	/// code, both players' ranks and a copy of the match with the winner moved to side 0. Once
	/// MaxMatches entries are stored, further matches are dropped without notice. NbMatch is
	/// incremented last, so the record being filled is the one at the current count.
	/// </summary>
	internal void RecordH2hMatch(int slot, TournamentScheduler.Fixture fixture, TournamentScheduler.Match2 match, int round, int matchIndex = -1, bool bronze = false)
	{
		TournamentScheduler.ChampionPath path = this.Calendars[slot];
		if (path.NbMatch >= TournamentScheduler.MaxMatches)
		{
			return;
		}
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
		TournamentScheduler.CategoryInfo category = this.Categories[ (int)info.Category ];
		TournamentScheduler.MatchRecord record = path.Matches[ (int)path.NbMatch ];
		record.Year = fixture.Year;
		// Qualifying is dated one week before the tournament week. A resulting week 0 wraps to
		// week 52 of the previous year.
		record.Week = (sbyte)(info.Week - (sbyte)((!fixture.Qualif) ? 0 : 1));
		if (record.Week == 0)
		{
			record.Week = 52;
			record.Year -= 1;
		}
		record.BnkNum = fixture.BnkNum;
		record.Qualif = fixture.Qualif;
		if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
		{
			// For example, with NbMatch 16 and matchIndex 9, the tie index is (9/2) % (16>>2) = 4
			// % 4 = 0.
			int tie = matchIndex / 2 % (int)(fixture.NbMatch >> 2);
			record.Ground = fixture.Ground[tie];
			record.Stadium = fixture.Stadium[tie];
			record.Round = (byte)(this.Brackets[0].NbRound - info.DavisRound);
			TournamentScheduler.Bracket2 bracket = this.Brackets[(!fixture.Qualif) ? 0 : 1];
			record.Seed5 = (short)(bracket.Byes[(int)info.DavisRound] + tie);
		}
		else
		{
			record.Ground = info.Ground;
			record.Stadium = (short)info.GetStadium(0);
			// 23 marks the bronze match. Otherwise the round code counts down from the final, and
			// double elimination codes above 2 collapse to 10.
			if (bronze)
			{
				record.Round = 23;
			}
			else
			{
				if (round == -1)
				{
					int r;
					// When no round is given, the round is the first r whose next round starts
					// after matchIndex. For example, with Rounds [0,8,12,14] and matchIndex 10 the
					// round is r=1.
					for (r = 0; fixture.Rounds[r + 1] <= matchIndex; r++)
					{
						CAssert.Check(r < (int)fixture.NbRound, "");
						if (r >= (int)fixture.NbRound)
						{
							break;
						}
					}
					round = r;
				}
				record.Round = (byte)(fixture.NbRound - round);
				if (category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination && record.Round > 2)
				{
					record.Round = 10;
				}
			}
		}
		int week = record.Week;
		int year = record.Year;
		// The week-52 wrap is reversed here, so the rank lookup reads week 0 of the following
		// year.
		if (week == 52)
		{
			week = 0;
			year++;
		}
		for (int i = 0; i < 2; i++)
		{
			// The player id is passed as the version key. The rank stored is the 1-based Pos of
			// the first group entry for the week.
			TournamentScheduler.BankSnapshot snapshot = this.FindRankTable(path.Player[i], category.Tour, year);
			CAssert.Check(snapshot != null, "");
			if (snapshot != null)
			{
				record.Rank[i] = (short)(snapshot.Groups[week][0][0].Pos + 1);
			}
		}
		record.Match.CopyFrom(match);
		// The stored match is normalised so the winner sits at side 0. Players and all five set
		// scores swap together so they stay paired.
		if (match.Winner != 0)
		{
			ConfigStore.Swap<short>( ref record.Match.Player[ 0 ], ref record.Match.Player[ 1 ] );
			for (int i = 0; i < 5; i++)
			{
				ConfigStore.Swap<sbyte>( ref record.Match.Score[ i ][ 0 ], ref record.Match.Score[ i ][ 1 ] );
			}
			record.Match.Winner = 0;
		}
		path.NbMatch++;
	}

	/// <summary>
	/// This method has two modes. When opponent is -1, it rebuilds the per-opponent win/loss
	/// records of Deadlines[deadline] for one player over the years of their career. When an
	/// opponent is given, it finds or reuses one of the four Calendars paths for the pair and fills
	/// it with their meetings, returning at once without rescanning if the pair is already cached.
	/// It returns the path slot, or -1 in record mode.
	/// </summary>
	internal int PlaceH2hPair(int player, TourLevel level, int deadline, int opponent = -1)
	{
		// A player of -1 means the player already assigned to this deadline slot is used.
		if (player == -1)
		{
			player = (int)this.Deadlines[deadline].Player;
			CAssert.Check(player != -1, "");
		}
		CPlayerBnk bank = this.GetPlayerBank(player);
		// The scan starts at the GetRetireYear result and ends at BirthAndCareerDates[4]+[5]. Both
		// are converted to offsets from StartYear and clamped to the archive range.
		int firstYear = Mathf.Max(0, bank.GetRetireYear((sbyte)level != 0) - (int)this.Calendar.StartYear);
		int lastYear = Mathf.Min(TournamentScheduler.MaxYear2, (int)(bank.BirthAndCareerDates[4] + bank.BirthAndCareerDates[5] - (int)this.Calendar.StartYear));
		int pathSlot = -1;
		if (opponent != -1)
		{
			CPlayerBnk otherBank = this.GetPlayerBank(player);
			firstYear = Mathf.Max(firstYear, otherBank.GetRetireYear((sbyte)level != 0) - (int)this.Calendar.StartYear);
			lastYear = Mathf.Min(lastYear, (int)(otherBank.BirthAndCareerDates[4] + otherBank.BirthAndCareerDates[5] - (int)this.Calendar.StartYear));
			CAssert.Check(this.Deadlines[deadline].Player == (short)player, "");
			int oldest = 0;
			for (pathSlot = 0; pathSlot < 4; pathSlot++)
			{
				TournamentScheduler.ChampionPath path = this.Calendars[pathSlot];
				if (path.Tour == level)
				{
					if (((int)path.Player[0] == player && (int)path.Player[1] == opponent) || ((int)path.Player[0] == opponent && (int)path.Player[1] == player))
					{
						// Finished is true when player > opponent, and then the player is stored
						// at index 1. The lower id therefore always sits in Player[0], and the
						// Finished index always points at the caller's player.
						path.Finished = (player > opponent);
						return pathSlot;
					}
				}
				// The path with the smallest SlotIndex is the one reused. Each newly filled slot
				// takes the next ProgressIndex, so its stamp is larger than every existing one.
				if (path.SlotIndex < this.Calendars[oldest].SlotIndex)
				{
					oldest = pathSlot;
				}
			}
			pathSlot = oldest;
			TournamentScheduler.ChampionPath reused = this.Calendars[pathSlot];
			reused.Tour = level;
			reused.Finished = (player > opponent);
			reused.NbMatch = 0;
			int counter = this.ProgressIndex + 1;
			this.ProgressIndex = counter;
			reused.SlotIndex = counter;
			reused.Player[reused.Finished ? 1 : 0] = (short)player;
			reused.Player[reused.Finished ? 0 : 1] = (short)opponent;
		}
		else
		{
			// Records are cleared before rescanning, because the tallies below only add to them.
			for (int i = 0; i < this.PlayerRecords[deadline].Length; i++)
			{
				this.PlayerRecords[deadline][i].Reset();
			}
			TournamentScheduler.Deadline entry = this.Deadlines[deadline];
			int counter = this.ProgressIndex + 1;
			this.ProgressIndex = counter;
			entry.SlotIndex = counter;
			this.Deadlines[deadline].Player = (short)player;
		}
		this.Deadlines[deadline].Tour = level;
		// The bound is exclusive and covers years up to and including StartOffset, the current
		// year.
		lastYear = Mathf.Min((int)this.Calendar.StartOffset + 1, lastYear);
		for (int year = firstYear; year < lastYear; year++)
		{
			if (this.Archives[year] != null)
			{
				for (int tour = 0; tour < (int)this.TournamentCount; tour++)
				{
					TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(tour);
					TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
					if (level == TourLevel.Any || category.Tour == level)
					{
						for (int q = 0; q < 2; q++)
						{
							bool mainDraw = q == 0;
							TournamentScheduler.BracketNode node = info.DrawSettings[0][mainDraw ? 1 : 0];
							// Years with no stored draw (MatchCounts -1) are skipped. In the
							// current year, draws whose week (the tournament week, plus
							// DrawSeeds[0] for qualifying) has not yet been reached are also
							// skipped.
							if ((int)node.MatchCounts[year] != -1 && (year != this.Calendar.StartOffset || (int)this.Calendar.Week >= (int)(mainDraw ? ((int)info.Week) : ((int)(info.Week + info.DrawSeeds[0])))))
							{
								BinaryStream stream = this.Archives[year];
								// The archive holds NbPlayer 16-bit ids at this offset. A draw is
								// built only if the search loop breaks early, which means the
								// player (and the opponent in pair mode) appears in it.
								BinaryStream.Seek(node.MatchCounts[year] + node.Cut);
								int i;
								if (opponent != -1)
								{
									int found = 0;
									for (i = 0; i < (int)node.NbPlayer; i++)
									{
										short id = stream.ReadInt16(0, true);
										if ((int)id == player)
										{
											// Bits 1 and 2 record each player's presence, so 3
											// means both were found.
											found |= 1;
										}
										if ((int)id == opponent)
										{
											found |= 2;
										}
										if (found == 3)
										{
											break;
										}
									}
								}
								else
								{
									for (i = 0; i < (int)node.NbPlayer; i++)
									{
										if ((int)stream.ReadInt16(0, true) == player)
										{
											break;
										}
									}
								}
								if (i != (int)node.NbPlayer)
								{
									TournamentScheduler.Fixture draw = this.BuildDraw(tour, 0, mainDraw, year, 0, true);
									CAssert.Check(draw.Rounds[(int)node.NbRound] == node.NbMatch, "");
									// Country cup and double elimination draws are not a single
									// elimination tree, so every match of the draw is scanned.
									if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup || category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination)
									{
										for (i = 0; i < (int)node.NbMatch; i++)
										{
											TournamentScheduler.Match2 match = draw.Match[i];
											if (((int)match.Player[0] == player || (int)match.Player[1] == player) && !match.IsBye)
											{
												if (opponent != -1)
												{
													if ((int)match.Player[0] == opponent || (int)match.Player[1] == opponent)
													{
														this.RecordH2hMatch(pathSlot, draw, match, -1, i, false);
													}
												}
												else if (match.Winner >= 0 && (int)match.Player[(int)match.Winner] == player)
												{
													// Records are indexed by the other player's id. Win
													// counts this player's victories over them, and
													// Streak is positive for consecutive wins and
													// negative for losses. A change of direction resets
													// Streak to 0 before counting.
													if (match.Player[(int)(match.Winner ^ 1)] >= 0)
													{
														ushort index = (ushort)match.Player[ (int) ( match.Winner ^ 1 ) ];
														TournamentScheduler.PlayerRecord beaten = this.PlayerRecords[deadline][index];
														beaten.Win += 1;
														if (beaten.Streak < 0)
														{
															beaten.Streak = 0;
														}
														beaten.Streak++;
													}
												}
												else if (match.Winner >= 0 && match.Player[(int)match.Winner] >= 0)
												{
													TournamentScheduler.PlayerRecord winner = this.PlayerRecords[deadline][(int)match.Player[(int)match.Winner]];
													winner.Loss += 1;
													if (winner.Streak > 0)
													{
														winner.Streak = 0;
													}
													winner.Streak -= 1;
												}
											}
										}
									}
									else
									{
										// Knockout draws are followed along the tree. The player's
										// first-round match column is found first. Each round won
										// halves the column, and the walk stops at the round the
										// player lost.
										for (i = 0; i < (int)draw.Rounds[1]; i++)
										{
											TournamentScheduler.Match2 first = draw.Match[i];
											if ((int)first.Player[0] == player || (int)first.Player[1] == player)
											{
												break;
											}
										}
										if (i < (int)draw.Rounds[1])
										{
											int column = i;
											// Consolation draws get a second pass starting at the
											// last round, column 1, which is where the bronze
											// match is read. That pass ends as soon as the player
											// is not in the match.
											for (int pass = 0; pass < ((category.LevelInfo != TournamentScheduler.CategoryKind.Consolation) ? 1 : 2); pass++)
											{
												bool bronzePass = pass == 1;
												i = (bronzePass ? (node.NbRound - 1) : 0);
												while (i < (int)node.NbRound)
												{
													TournamentScheduler.Match2 match = draw.Match[draw.Rounds[i] + column];
													if (bronzePass && (int)match.Player[0] != player && (int)match.Player[1] != player)
													{
														break;
													}
													CAssert.Check((int)match.Player[0] == player || (int)match.Player[1] == player, "");
													CAssert.Check(match.Winner != -1, "");
													if (match.Winner >= 0)
													{
														if (opponent != -1)
														{
															if ((!match.IsBye && (int)match.Player[0] == opponent) || (int)match.Player[1] == opponent)
															{
																this.RecordH2hMatch(pathSlot, draw, match, i, -1, bronzePass);
																break;
															}
															if ((int)match.Player[(int)match.Winner] != player)
															{
																break;
															}
															column >>= 1;
														}
														else if ((int)match.Player[(int)match.Winner] == player)
														{
															if (!match.IsBye && match.Player[(int)(match.Winner ^ 1)] >= 0)
															{
																ushort index = (ushort)match.Player[ (int) ( match.Winner ^ 1 ) ];
																TournamentScheduler.PlayerRecord beaten = this.PlayerRecords[deadline][index];
																beaten.Win += 1;
																if (beaten.Streak < 0)
																{
																	beaten.Streak = 0;
																}
																beaten.Streak++;
															}
															column >>= 1;
														}
														else
														{
															if (match.IsBye || match.Player[(int)match.Winner] < 0)
															{
																break;
															}
															TournamentScheduler.PlayerRecord winner = this.PlayerRecords[deadline][(int)match.Player[(int)match.Winner]];
															winner.Loss += 1;
															if (winner.Streak > 0)
															{
																winner.Streak = 0;
															}
															winner.Streak -= 1;
															break;
														}
													}
													i++;
												}
												if (category.LevelInfo == TournamentScheduler.CategoryKind.Consolation)
												{
													column = 1;
												}
											}
										}
										else
										{
											CAssert.Check(i < (int)draw.Rounds[1], "");
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return pathSlot;
	}

	/// <summary>
	/// Writes H2H_Win, H2H_Loss and name fields into a config section for player against the
	/// entrant at seat, using a cached Deadlines slot owned by either side and rebuilding the
	/// oldest one if neither has one. It returns the slot, or -1 for invalid or identical players.
	/// Seed2 only makes sure a slot exists for player and writes no fields. The optional call
	/// receives the slot and the record index as outputs 4 and 5.
	/// </summary>
	internal int SetH2hPlayers(string section, int player, int seat, TourLevel level, TournamentScheduler.AnnounceKind kind = TournamentScheduler.AnnounceKind.Unseeded, ScriptHost.ScriptCall call = null)
	{
		if (player < 0 || (seat < 0 && kind != TournamentScheduler.AnnounceKind.Seed2))
		{
			ConfigStore.Config.SetNumber(section, "H2H_NameS", -1.0);
			return -1;
		}
		// For an unseeded human player whose morale is not above the seat's, the next seat's
		// player is used, wrapping at PlayerCount2.
		if (kind == TournamentScheduler.AnnounceKind.Unseeded && this.IsHumanSeat(player) && this.GetPlayer(player).Morale <= this.GetPlayerAt(seat, -1).Morale)
		{
			seat = (seat + 1) % this.PlayerCount2;
		}
		CPlayerBnk bank = this.GetPlayerBank(player);
		int other = kind == TournamentScheduler.AnnounceKind.Seed3 ? seat : (kind == TournamentScheduler.AnnounceKind.Seed2 ? -1 : this.GetBankAt(seat, -1).TourNum);
		if (kind == TournamentScheduler.AnnounceKind.Seed2)
		{
			// For Seed2 the player becomes other and player becomes -2, so the slot search matches
			// only the owner.
			other = player;
			player = -2;
		}
		if (other == player)
		{
			ConfigStore.Config.SetNumber(section, "H2H_NameS", -1.0);
			return -1;
		}
		int oldest = 0;
		// swapped records whether the slot owner is other, not player. When that is the case, the
		// owner's Win and Loss describe the opposite side, so the keys are exchanged.
		bool swapped = kind != TournamentScheduler.AnnounceKind.Seed1;
		int slot;
		for (slot = 0; slot < 4; slot++)
		{
			TournamentScheduler.Deadline entry = this.Deadlines[slot];
			if ((int)entry.Player == player && entry.Tour == level)
			{
				break;
			}
			if ((int)this.Deadlines[slot].Player == other && entry.Tour == level)
			{
				swapped = !swapped;
				break;
			}
			if (this.Deadlines[slot].SlotIndex < this.Deadlines[oldest].SlotIndex)
			{
				oldest = slot;
			}
		}
		if (slot == 4)
		{
			// The oldest slot is rebuilt with other as its owner. The check below then flips
			// swapped accordingly.
			this.PlaceH2hPair(other, level, oldest, -1);
			slot = oldest;
			if ((int)this.Deadlines[slot].Player == other)
			{
				swapped = !swapped;
			}
		}
		int recordIndex = -2;
		if (kind != TournamentScheduler.AnnounceKind.Seed2)
		{
			// The record indexed is always the non-owner side of the pair, which is -2 for Seed2.
			recordIndex = (((int)this.Deadlines[slot].Player == other) ? player : other);
			TournamentScheduler.PlayerRecord record = this.PlayerRecords[slot][recordIndex];
			ConfigStore.Config.SetUInt(section, swapped ? "H2H_Loss" : "H2H_Win", (ulong)record.Win);
			ConfigStore.Config.SetUInt(section, swapped ? "H2H_Win" : "H2H_Loss", (ulong)record.Loss);
			if (kind == TournamentScheduler.AnnounceKind.Seed1)
			{
				ConfigStore.Config.SetString(section, "H2H_Name", bank.Name);
				ConfigStore.Config.SetString(section, "H2H_NameS", bank.ShortName);
				ConfigStore.Config.SetNumber(section, "H2H_OtherNum", (double)player);
			}
			else
			{
				ConfigStore.Config.SetString(section, "H2H_Name", this.GetPlayerBank(other).Name);
				ConfigStore.Config.SetString(section, "H2H_NameS", this.GetPlayerBank(other).ShortName);
				ConfigStore.Config.SetNumber(section, "H2H_OtherNum", (double)other);
			}
		}
		if (call != null)
		{
			NumericOutput slotOutput = call.Args.GetOutput(4);
			NumericOutput recordOutput = call.Args.GetOutput(5);
			slotOutput.SetValue((float)slot);
			if (kind != TournamentScheduler.AnnounceKind.Seed2)
			{
				recordOutput.SetValue((float)recordIndex);
			}
		}
		return slot;
	}

	internal void GetTourPlayerName(ScriptHost.ScriptCall call)
	{
		// Clamps the player id and the tour level, makes sure a cached slot exists for the player,
		// and returns the slot along with its owner's name. A player of -1 returns -1 and an empty
		// name.
		int player = Mathf.Clamp(call.Args.GetInt(0), -1, this.PlayerCount4 - 1);
		TourLevel level = (TourLevel)(sbyte)Mathf.Clamp(call.Args.GetInt(1), -1, 1);
		NumericOutput nameOutput = call.Args.GetOutput(2);
		if (player != -1)
		{
			int slot = this.SetH2hPlayers(null, player, -1, level, TournamentScheduler.AnnounceKind.Seed2, null);
			call.Args.SetResult((double)slot, -1);
			nameOutput.SetText(this.GetPlayerBank(this.Deadlines[slot].Player).Name);
			return;
		}
		call.Args.SetResult(-1.0, -1);
		nameOutput.SetText(string.Empty);
	}

	internal void ReadH2hDetail(ScriptHost.ScriptCall call)
	{
		int deadline = call.Args.GetInt(0);
		int opponent = call.Args.GetInt(1);
		string section = call.Args.GetString(2);
		TourLevel level = (TourLevel)(sbyte)Mathf.Clamp(call.Args.GetInt(3), -1, 1);
		this.WriteH2hDetail(deadline, opponent, section, level);
	}

	/// <summary>
	/// Writes the full head-to-head summary between the owner of Deadlines[deadline] and opponent
	/// into a section. PlaceH2hPair finds or fills the pair's path. Because Finished orders the
	/// pair, the first-side fields are always the deadline owner.
	/// </summary>
	internal void WriteH2hDetail(int deadline, int opponent, string section, TourLevel level)
	{
		int slot = this.PlaceH2hPair(-1, level, deadline, opponent);
		TournamentScheduler.ChampionPath path = this.Calendars[slot];
		ConfigStore.Config.SetNumber(section, "H2hDetailCache", (double)slot);
		ConfigStore.Config.SetNumber(section, "NbMatch", (double)path.NbMatch);
		TournamentScheduler.PlayerRecord record = this.PlayerRecords[deadline][opponent];
		// This check expects the path match count to equal the owner's win/loss totals against
		// this opponent, which come from the separate record cache.
		CAssert.Check((int)path.NbMatch == (int)record.Win + (int)record.Loss, "");
		Competitor first = this.GetPlayer(path.Player[ path.Finished ? 1 : 0 ]);
		CPlayerBnk firstBank = this.GetPlayerBank(first.TourNum);
		Competitor second = this.GetPlayer(path.Player[ path.Finished ? 0 : 1 ]);
		CPlayerBnk secondBank = this.GetPlayerBank(second.TourNum);
		ConfigStore.Config.SetString(section, "Name", firstBank.Name);
		ConfigStore.Config.SetString(section, "NameS", firstBank.ShortName);
		ConfigStore.Config.SetNumber(section, "Num", (double)first.TourNum);
		// Level is clamped at 0, so the Any level (-1) reads the first rank table.
		ConfigStore.Config.SetNumber(section, "CurrentRank", (double)first.Compet[0].Rank[Mathf.Max(0, (int)((sbyte)level))][0].Pos);
		ConfigStore.Config.SetString(section, "OtherName", secondBank.Name);
		ConfigStore.Config.SetString(section, "OtherNameS", secondBank.ShortName);
		ConfigStore.Config.SetNumber(section, "OtherNum", (double)second.TourNum);
		ConfigStore.Config.SetNumber(section, "OtherCurrentRank", (double)second.Compet[0].Rank[Mathf.Max(0, (int)((sbyte)level))][0].Pos);
		ConfigStore.Config.SetUInt(section, "TotalWin", (ulong)record.Win);
		ConfigStore.Config.SetUInt(section, "TotalLoss", (ulong)record.Loss);
	}

	/// <summary>
	/// Writes one stored meeting of a Calendars path into the named section. An index past NbMatch
	/// falls back to match 0 after the check.
	/// </summary>
	internal void WriteMatchDetail(ScriptHost.ScriptCall call)
	{
		int slot = call.Args.GetInt(0);
		int matchIndex = call.Args.GetInt(1);
		string sectionName = call.Args.GetString(2);
		IniFile.CSection section = ConfigStore.Config.GetSection(sectionName, true, false);
		TournamentScheduler.ChampionPath path = this.Calendars[slot];
		CAssert.Check(matchIndex < (int)path.NbMatch, "");
		if (matchIndex >= (int)path.NbMatch)
		{
			matchIndex = 0;
		}
		TournamentScheduler.MatchRecord record = path.Matches[matchIndex];
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(record.BnkNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
		// Records store year offsets, so StartYear is added here to give the absolute year.
		section.SetNumber("Year", (double)(record.Year + (int)this.Calendar.StartYear), ConfigStore.Config);
		section.SetNumber("Week", (double)record.Week, ConfigStore.Config);
		section.SetString("Tournament", info.Name, ConfigStore.Config);
		section.SetString("CatName", category.Rules.GetText(false), ConfigStore.Config);
		if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
		{
			// Cup records report -2 minus the stored tie number and have no location. Other
			// records report their tournament entry and country.
			section.SetNumber("BnkNum", (double)(-2 - (int)record.Seed5), ConfigStore.Config);
			section.SetNumber("Location", -1.0, ConfigStore.Config);
			section.SetNumber("Qualif", 0.0, ConfigStore.Config);
		}
		else
		{
			section.SetNumber("BnkNum", (double)record.BnkNum, ConfigStore.Config);
			section.SetString("Location", this.Countries[(int)info.Country].Country2, ConfigStore.Config);
			section.SetBool("Qualif", record.Qualif, ConfigStore.Config);
		}
		section.SetNumber("Ground", (double)this.MapGroundId(record.Ground), ConfigStore.Config);
		section.SetNumber("Stadium", (double)record.Stadium, ConfigStore.Config);
		// The ground is clamped to 0–519 before the surface lookup, while the raw mapped ground is
		// still written above.
		section.SetNumber("SurfaceType", (double)((int)this.GetCourtSurface(Mathf.Clamp((int)record.Ground, 0, 519), (int)record.Stadium)), ConfigStore.Config);
		// As in WriteH2hDetail, the Finished index selects the path's own player, so Rank belongs
		// to that side and OtherRank to the opponent.
		section.SetNumber("Rank", (double)record.Rank[ path.Finished ? 1 : 0 ], ConfigStore.Config);
		section.SetNumber("OtherRank", (double)record.Rank[ path.Finished ? 0 : 1 ], ConfigStore.Config);
		// The stored match always has the winner at side 0 (see RecordH2hMatch). WinnerNum is true
		// when the winner's id differs from the Player entry that ToIndex(Finished) selects.
		CPlayerBnk winner = this.GetPlayerBank(record.Match.Player[(int)record.Match.Winner]);
		section.SetString("Winner", winner.ShortName, ConfigStore.Config);
		section.SetBool("WinnerNum", (winner.TourNum != path.Player[ ConfigStore.ToIndex( path.Finished ) ]), ConfigStore.Config);
		section.SetString("Score", this.FormatScore(record.Match, true), ConfigStore.Config);
		section.SetNumber("Round", (double)this.GetRoundCode((int)record.Round, record.Qualif, 0, info, false, 0, false), ConfigStore.Config);
		section.SetNumber("Tour", (double)((sbyte)category.Tour), ConfigStore.Config);
	}
}
