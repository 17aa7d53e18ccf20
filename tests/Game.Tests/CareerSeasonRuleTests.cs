using System;
using Xunit;

// The rules a career's season rests on (sponsors, money, the team, injuries), run on the scheduler's
// own code in this process on a tour of two players, the first the career's own (a senior with a
// reputation of 100, ranked 150th), with the tables of data/Ini: its settings and the world tour
// are put back afterwards.
public class CareerSeasonRuleTests
{
	private static void WithTour(Action<TournamentScheduler, CoachState.PlayerState> test)
	{
		IniFile saved = ConfigStore.Config;
		TournamentScheduler savedTour = CGame.WorldTour;
		bool savedTe = CGame.TeEnabled;
		try
		{
			TestFolders.Use();
			ConfigStore.Config = new IniFile("Tennis.Ini", true, false);
			TournamentScheduler tour = CGame.WorldTour = new TournamentScheduler();
			tour.LoadIniData();
			tour.LoadCategories("Ini/TourCategory.ATP.Ini");
			tour.LoadTour(null, 0);
			tour.Players = new CPlayerBnk[] { new CPlayerBnk(), new CPlayerBnk() };
			tour.CupMatches = ArrayFactory.CreateFcUnitArray(2);
			for (int i = 0; i < 2; i++)
			{
				tour.GetPlayerBank(i).TourNum = (short)i;
				tour.ResetPlayer(i, true);
			}
			// The coach's fixed traits: a strokes coach (12%), a business focus of 0.25.
			tour.Teams[0].Initialize(0, false, true);
			tour.Teams[0].AddPlayer(0);
			Competitor player = tour.GetPlayer(0);
			tour.GetPlayerBank(0).Junior = false;
			player.Compet[0].Reputation = 100f;
			player.Compet[0].Rank[0][0].Pos = 150;
			player.Compet[1].Rank[0][0].Pos = 500;
			CoachState.PlayerState state = tour.GetZoneCell(player);
			state.PercentForCoach = 10;
			// The game itself plays with TE on (CGameTe's start sets it).
			CGame.TeEnabled = true;
			test(tour, state);
		}
		finally
		{
			// The messages its tour opened (without a running game they are not waited on).
			Array.Clear(GameSettings.m_BufferedMenu, 0, GameSettings.m_BufferedMenu.Length);
			CGame.TeEnabled = savedTe;
			CGame.WorldTour = savedTour;
			ConfigStore.Config = saved;
		}
	}

	[Fact]
	public void SponsorOffersAreSignedPaidWeeklyAndRenewedAtTheirEnd()
	{
		WithTour((tour, state) =>
		{
			// An offer of Sponsor.Ini by the reputation: the contract's length in the sponsor's
			// steps, the whole wage (reputation x 225 x the sponsor's scale x the years, the coach's
			// business bonus, rounded up to 25s in three digits), taxed at 10%, one objective.
			tour.AssignSponsor(0);
			int weeks = state.SponsorTotalWeek;
			int offer = state.SponsorWage;
			Assert.True(state.Sponsor == 0 || state.Sponsor == 1);
			Assert.Equal(0, state.SponsorNbWeek);
			int[] lengths = state.Sponsor == 0 ? new int[] { 26, 39, 52 } : new int[] { 13, 26 };
			int[] wages = state.Sponsor == 0 ? new int[] { 12500, 20000, 25000 } : new int[] { 3000, 6000 };
			Assert.Equal(wages[Array.IndexOf(lengths, weeks)], offer);
			Assert.Equal(10, state.SponsorTaxes);
			Assert.True(state.Objective == 0 || state.Objective == 1);
			Assert.Equal(1, state.NbObjective);
			// Signed: the wage is paid by the week, rounded up.
			tour.PrepareSponsorRenewal(0);
			int weekly = (offer + weeks - 1) / weeks;
			Assert.Equal(weeks, state.SponsorNbWeek);
			Assert.Equal(weekly, state.SponsorWage);
			// A week: the wage, its taxes and the coach's 10% of the rest; the weeks count down.
			int cash = state.Cash;
			tour.AssignSponsor(0);
			int taxes = weekly / 10;
			int share = (int)Math.Round((weekly - taxes) * 0.1, MidpointRounding.ToEven);
			Assert.Equal(weeks - 1, state.SponsorNbWeek);
			Assert.Equal(cash + weekly - taxes - share, state.Cash);
			Assert.Equal(weekly, state.Counters[0, 3]);
			Assert.Equal(-taxes, state.Counters[0, 1]);
			Assert.Equal(-share, state.Counters[0, 5]);
			Assert.Equal(weekly - taxes - share, state.Counters[0, 2]);
			// The objective of a Futures' semi final (Objective1): a quarter final misses it, a semi
			// final meets it and pays its wage once (taxed as the sponsor's); a Futures doesn't count
			// for a Challenger's objective (Objective2).
			TournamentScheduler.CategoryInfo futures = tour.Categories[4];
			state.Objective = 1;
			tour.AdvanceObjective(tour.GetPlayer(0), futures, 0, 0);
			Assert.Equal(0, state.NbObjectiveDone);
			state.Objective = 0;
			tour.UpdateSponsorObjective(state);
			Assert.True(state.ObjectiveWage > 0);
			tour.AdvanceObjective(tour.GetPlayer(0), futures, 3, 0);
			Assert.Equal(0, state.NbObjectiveDone);
			cash = state.Cash;
			tour.AdvanceObjective(tour.GetPlayer(0), futures, 2, 0);
			Assert.Equal(1, state.NbObjectiveDone);
			int bonusTaxes = (int)(state.ObjectiveWage * 0.1f);
			Assert.Equal(cash + state.ObjectiveWage - bonusTaxes - (int)Math.Round((state.ObjectiveWage - bonusTaxes) * 0.1, MidpointRounding.ToEven), state.Cash);
			cash = state.Cash;
			tour.AdvanceObjective(tour.GetPlayer(0), futures, 1, 0);
			Assert.Equal(cash, state.Cash);
			// The last week ends the contract; a reputation as high as at the signing renews it: the
			// same sponsor offers the same length again, its whole wage to sign.
			int sponsor = state.Sponsor;
			state.SponsorNbWeek = 1;
			tour.AssignSponsor(0);
			Assert.Equal(0, state.SponsorNbWeek);
			Assert.Equal(sponsor, state.Sponsor);
			Assert.Equal(weeks, state.SponsorTotalWeek);
			Assert.Equal(offer, state.SponsorWage);
			// Without a sponsor, a reputation above every sponsor's range gets no offer.
			state.Sponsor = -1;
			tour.GetPlayer(0).Compet[0].Reputation = 20000f;
			tour.AssignSponsor(0);
			Assert.Equal(-1, state.Sponsor);
		});
	}

	[Fact]
	public void PrizeMoneyIsTaxedAndEachWeekChargesTheExpensesOfTheRank()
	{
		WithTour((tour, state) =>
		{
			Competitor player = tour.GetPlayer(0);
			int futures = 4;
			// A main draw's prize pays 30% taxes, a qualifying's 15% (the categories' defaults),
			// then the coach's 10% of the rest.
			int cash = state.Cash;
			tour.DistributeIncome(player, 1000, futures, false);
			Assert.Equal(cash + 630, state.Cash);
			tour.DistributeIncome(player, 1000, futures, true);
			Assert.Equal(cash + 630 + 765, state.Cash);
			Assert.Equal(2000, state.Counters[0, 0]);
			Assert.Equal(-450, state.Counters[0, 1]);
			Assert.Equal(-155, state.Counters[0, 5]);
			// The week's end: equipment, basic needs and food of Money.Ini by the rank (100000 /
			// (150 + 100) each), then the week goes to last week's, the career's and the season's
			// rows and a new week starts.
			tour.SettleFinances(0);
			Assert.Equal(-400, state.Counters[1, 9]);
			Assert.Equal(-400, state.Counters[1, 10]);
			Assert.Equal(-400, state.Counters[1, 11]);
			Assert.Equal(-1200, state.Counters[1, 12]);
			Assert.Equal(1395, state.Counters[1, 2]);
			Assert.Equal(cash + 1395 - 1200, state.Cash);
			for (int column = 0; column < 13; column++)
			{
				Assert.Equal(state.Counters[1, column], state.Counters[2, column]);
				Assert.Equal(state.Counters[1, column], state.Counters[3, column]);
				Assert.Equal(0, state.Counters[0, column]);
			}
			// A sponsor with the serve advantage pays the equipment. In debt, the bank charges its
			// weekly interest and an adult who can't pay the food goes without (and tires).
			tour.Sponsors[0].Advantage = TournamentScheduler.Sponsor.AdvantageKind.Serve;
			state.Sponsor = 0;
			state.SponsorNbWeek = 10;
			state.Cash = -10000;
			float speed = state.Speed;
			tour.SettleFinances(0);
			Assert.Equal(0, state.Counters[1, 9]);
			Assert.Equal(-400, state.Counters[1, 10]);
			Assert.Equal(-(int)(10400 * tour.BankAgio + 0.25f), state.Counters[1, 1]);
			Assert.Equal(0, state.Counters[1, 11]);
			Assert.Equal(speed + 1f, state.Speed);
			Assert.Equal(-400, state.Counters[3, 9]);
			Assert.Equal(-800, state.Counters[3, 10]);
		});
	}

	[Fact]
	public void StaffHelpWhereThePlayerIsAndArePaidWhileSomeoneCan()
	{
		WithTour((tour, state) =>
		{
			CPlayerBnk bank = tour.GetPlayerBank(0);
			CoachState coach = tour.Teams[0];
			// The player at home with the coach: the strokes coach's 12%, nothing else.
			Assert.Equal(12f, tour.GetEquipmentBonus(bank, CoachGrade.Strokes, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(0f, tour.GetEquipmentBonus(bank, CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Closed));
			// Ana Ruiz of Team.Ini hired (at home): fitness 10%, mind 5%, 1% on the rest but the
			// physio's and doctor's care; training multiplies by 1 + bonus / 100.
			coach.Slots[0].Num = 1;
			coach.Slots[0].SlotIndex = -1;
			coach.Slots[0].PayFor = 1;
			coach.HiredCount++;
			Assert.Equal(10f, tour.GetEquipmentBonus(bank, CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(5f, tour.GetEquipmentBonus(bank, CoachGrade.Mind, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(1f, tour.GetEquipmentBonus(bank, CoachGrade.Touch, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(0f, tour.GetEquipmentBonus(bank, CoachGrade.Physio, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(1.1f, tour.GetEquipmentBonus(bank, CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Open), 4);
			// At a tournament the staff left at home help no more, unless they travel with the
			// player.
			state.SlotIndex = 3;
			Assert.Equal(0f, tour.GetEquipmentBonus(bank, CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(0f, tour.GetEquipmentBonus(bank, CoachGrade.Strokes, TournamentScheduler.ArrayFactory.Closed));
			coach.Slots[0].TravelWith = 1;
			state.IsBusy = true;
			Assert.Equal(10f, tour.GetEquipmentBonus(bank, CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Closed));
			// The week's wages: the trainer's 800 from the player who pays; once nobody can, the
			// last wage is shared out and the trainer leaves.
			int cash = state.Cash;
			coach.SettleAllPayments();
			Assert.Equal(cash - 800, state.Cash);
			Assert.Equal(-800, state.Counters[0, 6]);
			Assert.Equal(1, coach.Slots[0].Num);
			state.Cash = 0;
			coach.SettleAllPayments();
			Assert.Equal(-800, state.Cash);
			Assert.Equal(-1, coach.Slots[0].Num);
			Assert.Equal(0, coach.HiredCount);
		});
	}

	[Fact]
	public void ATripToATournamentIsPaidByThePlayerAndForTheStaffWhoGo()
	{
		WithTour((tour, state) =>
		{
			Competitor player = tour.GetPlayer(0);
			CoachState coach = tour.Teams[0];
			// Ana Ruiz (plane class 2) goes with the player, Marc Petit (1) stays at home.
			for (int slot = 0; slot < 2; slot++)
			{
				coach.Slots[slot].Num = (sbyte)(1 - slot);
				coach.Slots[slot].SlotIndex = -1;
				coach.Slots[slot].PayFor = 1;
				coach.Slots[slot].TravelWith = (short)(1 - slot);
				coach.HiredCount++;
			}
			// From the coach's country to Osaka's Futures: the plane price of Money.Ini between
			// their zones; the trip's answer (its choices kept: plane class 1, see
			// CareerMessageTests) sends the player off.
			int price = tour.PlanCoachTrip(player, false, 2);
			Assert.True(price > 0);
			Assert.Equal(2, state.SlotIndex);
			state.IsBusy = true;
			// The flights: the player's own at its class, the travelling trainer's at hers, who is
			// then at the tournament and helps there; the one at home does neither.
			tour.SettleFlights();
			Assert.Equal(-price, state.Counters[0, 7]);
			Assert.Equal(-price * 2, state.Counters[0, 6]);
			Assert.Equal(2, coach.Slots[0].SlotIndex);
			Assert.Equal(-1, coach.Slots[1].SlotIndex);
			Assert.False(state.IsBusy);
			Assert.Equal(10f, tour.GetEquipmentBonus(tour.GetPlayerBank(0), CoachGrade.Fitness, TournamentScheduler.ArrayFactory.Closed));
			Assert.Equal(1f, tour.GetEquipmentBonus(tour.GetPlayerBank(0), CoachGrade.Strokes, TournamentScheduler.ArrayFactory.Closed));
		});
	}

	[Fact]
	public void OpponentsRetireInjuredWhileTheCareersOwnPlayerIsNeverInjured()
	{
		WithTour((tour, state) =>
		{
			// A certain roll (a load far past any chance) on the opponent in the player's match:
			// retired from the match, the player told of an injury of Injury.Ini, minor or major.
			tour.DrawType = TournamentScheduler.BonusKind.Men;
			ConfigStore.Config.SetNumber("WT_Intern", "InjuryNum", -1.0);
			Assert.True(tour.RollInjury(tour.GetPlayerBank(1), true, 10000f));
			Assert.True(tour.GetPlayer(1).Retired);
			Assert.InRange(ConfigStore.Config.GetInt("WT_Intern", "InjuryNum", -1, true), 0, 2);
			Assert.InRange(ConfigStore.Config.GetInt("WT_Intern", "InjuryGravity", -1, true), (int)InjuryLevel.Minor, (int)InjuryLevel.Major);
			Assert.Equal(0, tour.GetInjuryRest(1, true, true));
			// The career's own player rolls nothing with TE on: never injured, never retired.
			Assert.False(tour.RollInjury(tour.GetPlayerBank(0), true, 10000f));
			Assert.False(tour.GetPlayer(0).Retired);
			Assert.False(state.IsInjured());
			Assert.Equal(-1, tour.GetInjuryRest(0, true, true));
		});
	}
}
