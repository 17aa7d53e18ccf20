internal partial class TournamentScheduler
{
	/// <summary>
	/// Plays out a run of points one at a time until both remaining counts reach zero. On each
	/// point it decides which side wins, keeps the game score in CupSettingsInstance.Score when
	/// Year2 is zero, and adds to the per-side stats in SetStats. It then sends one SendMatchEvent
	/// describing the rally. Early points are drawn at random from the sides' remaining counts,
	/// while the last points and the game-point guards are forced so the side holding more points
	/// ends up winning the game. Returns false only when WaitForMenuThread fails during the pacing
	/// wait; otherwise it returns true.
	/// </summary>
	internal bool SimulateMatch(TournamentScheduler.Match2 match, int player, float[] weights, int sideGames, int otherGames)
	{
		CMenu menu = Localizer.CurrentMenu;
		// Score is reset only when Year2 is zero, and the game-score rules and the final checks
		// below run under the same condition.
		if (this.CupSettingsInstance.Year2 == 0)
		{
			ArrayUtil.Clear<int>(this.CupSettingsInstance.Score);
		}
		// Stores the server as player when Finished is false and as player with its low bit
		// flipped when Finished is true, for example 2 becomes 3.
		ConfigStore.Config.SetDouble("WT_Intern", "Server", (double)(player ^ ((!this.CupSettingsInstance.Finished) ? 0 : 1)));
		int playerIndex = player;
		// side is the low bit of player, so players 0 and 2 map to side 0 and players 1 and 3 map
		// to side 1; opponent is the other slot of the two-entry Score and SetStats arrays.
		int side = player & 1;
		int opponent = side ^ 1;
		// sideGames and otherGames are the points each side still has to win. sideLoses is true
		// only when the side has strictly fewer, so a tie counts as a side win.
		bool sideLoses = sideGames < otherGames;
		int gamesLeft = sideGames + otherGames;
		// game counts the points still to play. Each pass decrements exactly one of sideGames or
		// otherGames, so both reach zero together with game.
		for (int game = gamesLeft; game > 0; game--)
		{
			// The scores are saved before each point is resolved, so the saved state lags one
			// point behind the loop.
			this.SaveMatchScores(match, false);
			double waitStart = ConfigStore.Time;
			float waitTime = ConfigStore.Config.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);
			// Pacing only happens while both ShowMatch and PointByPoint are set. WaitTimePerGame
			// is read again on each pass, so a change to it takes effect mid-wait.
			while (ConfigStore.Time - waitStart < (double)waitTime && ConfigStore.Config.GetBool("WT_Intern", "ShowMatch", true) && ConfigStore.Config.GetBool("WT_Static", "PointByPoint", false))
			{
				// A failed menu-thread wait abandons the simulation with false, leaving any points
				// already applied in place.
				if (!CGameTe.WaitForMenuThread(null, true))
				{
					return false;
				}
				waitTime = ConfigStore.Config.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);
				// Whenever the current menu differs from the one captured at entry, the wait timer
				// restarts, so the pause does not run down while that other menu is showing.
				if (!object.ReferenceEquals(Localizer.CurrentMenu, menu))
				{
					waitStart = ConfigStore.Time;
				}
			}
			bool sideWins = false;
			bool breakPoint = false;
			// A break point is counted for the opponent when it has at least 3 and leads, for
			// example 3-1 or 4-3 after deuce.
			if (this.CupSettingsInstance.Year2 == 0 && this.CupSettingsInstance.Score[opponent] >= 3 && this.CupSettingsInstance.Score[opponent] > this.CupSettingsInstance.Score[side])
			{
				this.CupSettingsInstance.SetStats[opponent].BreakPoints[1]++;
				breakPoint = true;
			}
			switch (game)
			{
			// The last point always goes to the side that finishes with more points.
			case 1:
				sideWins = !sideLoses;
				break;
			case 2:
				// With two points left and level scores, both go to the eventual winner. Otherwise
				// the guards below settle the point so that the last point can finish the game.
				if (this.CupSettingsInstance.Score[side] == this.CupSettingsInstance.Score[opponent])
				{
					sideWins = !sideLoses;
				}
				else if (sideLoses)
				{
					// Example with the side losing: at 1-2 the opponent leads, but its score is 2,
					// so the side takes this point to reach 2-2, and the opponent wins the last
					// point 2-3.
					sideWins = (this.CupSettingsInstance.Score[opponent] > this.CupSettingsInstance.Score[side] && this.CupSettingsInstance.Score[opponent] != 2);
				}
				else
				{
					sideWins = (this.CupSettingsInstance.Score[side] <= this.CupSettingsInstance.Score[opponent] || this.CupSettingsInstance.Score[side] == 2);
				}
				break;
			default:
				// If a side already leads on 3 or more, the next point goes against it. This stops
				// the game from ending before all counted points are played.
				if (this.CupSettingsInstance.Score[side] > this.CupSettingsInstance.Score[opponent] && this.CupSettingsInstance.Score[side] >= 3)
				{
					sideWins = false;
				}
				else if (this.CupSettingsInstance.Score[side] < this.CupSettingsInstance.Score[opponent] && this.CupSettingsInstance.Score[opponent] >= 3)
				{
					sideWins = true;
				}
				else
				{
					// Each weight is the smaller of the points a side still has to win and the
					// points it needs to reach 4. For example, with 5 points left and a score of
					// 1, the weight is 3.
					float sideWeight = UnityEngine.Mathf.Min((float)sideGames, (float)(4 - this.CupSettingsInstance.Score[side]));
					float otherWeight = UnityEngine.Mathf.Min((float)otherGames, (float)(4 - this.CupSettingsInstance.Score[opponent]));
					// A zero weight means that side has nothing left to win, so the point must go
					// to the other side.
					if (sideWeight == 0f)
					{
						sideWins = false;
					}
					else if (otherWeight == 0f)
					{
						sideWins = true;
					}
					else
					{
						// At 3-3, the eventual winner's weight is boosted, by 1.25 for the
						// opponent or 1.75 for the side, to push the game toward its set outcome.
						if (this.CupSettingsInstance.Score[side] == 3 && this.CupSettingsInstance.Score[opponent] == 3)
						{
							if (sideLoses)
							{
								otherWeight *= 1.25f;
							}
							else
							{
								sideWeight *= 1.75f;
							}
						}
						// The chance stays between 0.25 and 0.75. Equal weights give 0.5, and
						// weights of 3 and 1 give 0.5 × (0.5 + 0.75) = 0.625.
						sideWins = (RandomFloat() < 0.5f * (0.5f + sideWeight / (sideWeight + otherWeight)));
					}
				}
				break;
			}
			if (sideWins)
			{
				sideGames--;
			}
			else
			{
				otherGames--;
			}
			if (this.CupSettingsInstance.Year2 == 0)
			{
				// Adds one to side when sideWins is true, and to opponent otherwise.
				this.CupSettingsInstance.Score[opponent ^ ((!sideWins) ? 0 : 1)]++;
				// Reaching 4-4 is folded back to 3-3, so the score steps 3-3, 4-3, 4-4, 3-3 and a
				// game ends only when one side reaches 4 with a lead.
				if (this.CupSettingsInstance.Score[side] >= 4 && this.CupSettingsInstance.Score[opponent] >= 4)
				{
					CAssert.Check(this.CupSettingsInstance.Score[side] == this.CupSettingsInstance.Score[opponent], "");
					int[] score = this.CupSettingsInstance.Score;
					int index = side;
					int deuce = 3;
					this.CupSettingsInstance.Score[opponent] = deuce;
					score[index] = deuce;
				}
			}
			// The branches below only add to these stats and choose the event. They never change
			// who won the point.
			TournamentScheduler.MatchStats sideStats = this.CupSettingsInstance.SetStats[side];
			TournamentScheduler.MatchStats otherStats = this.CupSettingsInstance.SetStats[opponent];
			if (sideWins)
			{
				int secondServe = 0;
				// Timings[0] is the first-serve chance on points the side wins. Index 0 of the
				// FirstServeWins and SecondServeWins pairs is bumped only on won points, and index
				// 1 on every point.
				if (RandomFloat() < this.CupSettingsInstance.Timings[0])
				{
					sideStats.FirstServes[0]++;
					sideStats.FirstServeWins[0]++;
					sideStats.FirstServeWins[1] += 1;
				}
				else
				{
					secondServe = 1;
					sideStats.SecondServeWins[0]++;
					sideStats.SecondServeWins[1] += 1;
				}
				// secondServe shifts each lookup to the next Timings entry, so Timings[2] applies
				// after a first serve and Timings[3] after a second serve.
				if (RandomFloat() < this.CupSettingsInstance.Timings[2 + secondServe])
				{
					sideStats.Aces++;
					this.PlayerStates[playerIndex].Player2.AddStat(EAchievementStat.Aces);
					if (breakPoint)
					{
						this.PlayerStates[playerIndex].Player2.UnlockAchievement(EAchievement.AceOnBreakPoint);
						TournamentScheduler.CupSettings settings = this.CupSettingsInstance;
						// Phase counts aces hit on break points and is not reset in this method.
						// The three-ace achievement unlocks only on the step that makes it exactly
						// 3.
						int breakAces = settings.Phase + 1;
						settings.Phase = breakAces;
						if (breakAces == 3)
						{
							this.PlayerStates[playerIndex].Player2.UnlockAchievement(EAchievement.ThreeAcesOnBreakPoint);
						}
					}
					// An ace after a second serve also adds to Returns and sends Option1 instead
					// of Option0.
					if (secondServe != 0)
					{
						sideStats.Returns++;
						this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option1);
					}
					else
					{
						this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option0);
					}
				}
				else if (RandomFloat() < this.CupSettingsInstance.Timings[5 + secondServe])
				{
					// When Timings[9] is hit, the side is credited with a winner. Otherwise the
					// point is recorded as an opponent unforced error, sent under the opponent's
					// index.
					if (RandomFloat() < this.CupSettingsInstance.Timings[9])
					{
						sideStats.Winners++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[13])
						{
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[21])
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option7);
							}
							else
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option8);
							}
						}
						else
						{
							this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option3);
						}
					}
					else
					{
						otherStats.UnforcedErrors++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[17])
						{
							otherStats.NetApproaches[1]++;
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option6);
						}
						else
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option5);
						}
					}
				}
				else
				{
					// In this branch the side's NetApproaches counts both entries, while the
					// opponent only ever gains index 1.
					sideStats.NetApproaches[0]++;
					sideStats.NetApproaches[1]++;
					// Timings[10] and Timings[15] in this branch take the place of Timings[9] and
					// Timings[13] in the branch above.
					if (RandomFloat() < this.CupSettingsInstance.Timings[10])
					{
						sideStats.Winners++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[15])
						{
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[21])
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option11);
							}
							else
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option12);
							}
						}
						else
						{
							this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option4);
						}
					}
					else
					{
						// Timings[22] decides between each event pair on the opponent-error paths,
						// while Timings[21] is used on the winner paths.
						otherStats.UnforcedErrors++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[18])
						{
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[22])
							{
								this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option13);
							}
							else
							{
								this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option14);
							}
						}
						else if (RandomFloat() < this.CupSettingsInstance.Timings[22])
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option9);
						}
						else
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option10);
						}
					}
				}
			}
			else
			{
				int secondServe = 0;
				// On points the side loses, Timings[1] replaces Timings[0], and only index 1 of
				// the serve stats is increased.
				if (RandomFloat() < this.CupSettingsInstance.Timings[1])
				{
					sideStats.FirstServes[0]++;
					sideStats.FirstServeWins[1] += 1;
				}
				else
				{
					secondServe = 1;
					sideStats.SecondServeWins[1] += 1;
				}
				// A double fault can only happen after a second serve, because secondServe is
				// checked before any random draw.
				if (secondServe != 0 && RandomFloat() < this.CupSettingsInstance.Timings[4])
				{
					sideStats.DoubleFaults++;
					this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option2);
				}
				else if (RandomFloat() < this.CupSettingsInstance.Timings[7 + secondServe])
				{
					// Timings[11] splits lost points between the side's own unforced errors and
					// the opponent's winners.
					if (RandomFloat() < this.CupSettingsInstance.Timings[11])
					{
						sideStats.UnforcedErrors++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[19])
						{
							otherStats.NetApproaches[0]++;
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[21])
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option9);
							}
							else
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option10);
							}
						}
						else
						{
							this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option5);
						}
					}
					else
					{
						otherStats.Winners++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[19])
						{
							otherStats.NetApproaches[0]++;
							otherStats.NetApproaches[1]++;
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option4);
						}
						else
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option3);
						}
					}
				}
				else
				{
					// This branch gives the side only NetApproaches[1]. Timings[12] and
					// Timings[20] take the place of Timings[11] and Timings[19].
					sideStats.NetApproaches[1]++;
					if (RandomFloat() < this.CupSettingsInstance.Timings[12])
					{
						sideStats.UnforcedErrors++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[20])
						{
							otherStats.NetApproaches[0]++;
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[21])
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option13);
							}
							else
							{
								this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option14);
							}
						}
						else
						{
							this.SendMatchEvent(side, TournamentScheduler.MatchEvent.Option6);
						}
					}
					else
					{
						otherStats.Winners++;
						if (RandomFloat() < this.CupSettingsInstance.Timings[20])
						{
							otherStats.NetApproaches[0]++;
							otherStats.NetApproaches[1]++;
							if (RandomFloat() < this.CupSettingsInstance.Timings[22])
							{
								this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option11);
							}
							else
							{
								this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option12);
							}
						}
						else if (RandomFloat() < this.CupSettingsInstance.Timings[22])
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option7);
						}
						else
						{
							this.SendMatchEvent(opponent, TournamentScheduler.MatchEvent.Option8);
						}
					}
				}
			}
		}
		// When scoring is on, the finished game must show a winner that matches sideLoses, with
		// more than 3 and strictly ahead of the other side.
		if (this.CupSettingsInstance.Year2 == 0)
		{
			CAssert.Check(this.CupSettingsInstance.Score[side] != this.CupSettingsInstance.Score[opponent], "");
			// XOR with sideLoses picks the winner's slot: side when sideLoses is false, and
			// opponent when it is true.
			CAssert.Check(this.CupSettingsInstance.Score[side ^ ((!sideLoses) ? 0 : 1)] > 3, "");
			CAssert.Check(this.CupSettingsInstance.Score[side ^ ((!sideLoses) ? 0 : 1)] > this.CupSettingsInstance.Score[side ^ ((!sideLoses) ? 0 : 1) ^ 1], "");
		}
		return true;
	}
}
