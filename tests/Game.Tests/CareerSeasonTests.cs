using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

// A trial player's season in the career, through the career's menus in the player of its own
// process: the sponsor, the money, the team. The player is the career's new one (every skill at 5):
// it loses its first match of the Futures planned in the 4th week, and the next week, with nothing
// planned, stops at the tour's question.
public class CareerSeasonTests
{
	private const string PlanAndPlay = "click Tournaments and draws\nclick Week\nclick Week\nclick Week\nclick Week\nclick Plan the week's Futures\nclick Back\nclick Tour and saves\nclick Play on to the next match\nclick OK\nclick OK\nclick OK\nclick OK\nclick Play on to the next match\n";

	private const string SimulateMatch = "click Simulate the match\nclick Play the match out at once\nclick Back\nclick OK\nclick OK\nclick OK\nclick OK\nwait 30\n";

	// On to the next week's question (the week before is over, its results shown), left unanswered:
	// the day ends.
	private const string NextWeek = "click Tour and saves\nclick Play on to the next match\nclick OK\nclick No tournament planned\nclick Back\nclick OK\nclick Back\n";

	// The values shown after each line that reads the given text, in the order shown.
	internal static List<string> Values(string screen, string line)
	{
		List<string> lines = screen.Split('\n').Select(text => text.TrimEnd('\r')).ToList();
		List<string> values = new List<string>();
		for (int i = 0; i + 1 < lines.Count; i++)
		{
			if (lines[i] == line && lines[i + 1].Length > 0 && !lines[i + 1].StartsWith("[") && (char.IsDigit(lines[i + 1][0]) || lines[i + 1][0] == '-' || char.IsLetter(lines[i + 1][0])))
			{
				values.Add(lines[i + 1]);
			}
		}
		return values;
	}

	private static int Money(string value)
	{
		return int.Parse(value.Replace(",", ""), CultureInfo.InvariantCulture);
	}

	[Fact]
	public void ASponsorsOfferIsSignedAndPaidByTheWeek()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\n" + PlanAndPlay + SimulateMatch + "click Back\nclick Team and sponsors\nclick Sign the sponsor's offer (weeks of the contract)\nclick Sign the sponsor's offer (weeks of the contract)\nclick Back\n" + NextWeek + "click Team and sponsors\nwait 2\nquit\n", out string user);
		List<int> wage = Values(screen, "[Sponsor's wage]").Select(Money).ToList();
		List<int> weeks = Values(screen, "[Sign the sponsor's offer (weeks of the contract)]").Select(Money).ToList();
		// The offer (after the first week): the whole contract's wage, not signed yet. Signed, it
		// is paid by the week (rounded up) for its weeks; signing again changes nothing.
		Assert.Equal(0, weeks[0]);
		int total = weeks[1];
		Assert.InRange(total, 13, 52);
		Assert.Equal((wage[0] + total - 1) / total, wage[1]);
		// A week later: a week less, its wage paid.
		Assert.Equal(total - 1, weeks.Last());
		Assert.Equal(wage[1], wage.Last());
		Assert.Equal(wage[1], Money(Values(screen, "Last week's sponsor money").Last()));
		Assert.Equal(wage[1], Money(Values(screen, "This season's sponsor money").Last()));
	}

	[Fact]
	public void TheTournamentsPrizeAndTheWeeksExpensesMakeTheCash()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\n" + PlanAndPlay + SimulateMatch + "click Back\n" + NextWeek + "click Team and sponsors\nwait 2\nclick Back\nclick Matches and statistics\nclick Your season's prize money\nwait 2\nquit\n", out string user);
		// The prize of the round lost (a Futures' of Tour.*.Ini, or a qualifying's: the first
		// round's halved by the round), paid last week, in the season's accounts and on the
		// performance page.
		int prize = Money(Values(screen, "This season's prize money").Last());
		Assert.Contains(prize, new int[] { 100, 200, 400, 700, 1300, 2200, 50, 25, 12, 6, 3 });
		Assert.Equal(prize, Money(Values(screen, "Last week's prize money").Last()));
		Assert.Equal(prize, Money(Values(screen, "[Your season's prize money]").Last()));
		Assert.True(Money(Values(screen, "[Last week's spending]").Last()) < 0);
		// The income: the prize less its taxes (a main draw's 30%, a qualifying's 15%) and the
		// coach's 10% of the rest. The cash: the start's (Money.Ini) with the season's income and
		// its spending.
		int taxes = (int)(prize * (prize >= 100 ? 0.3f : 0.15f));
		int income = Money(Values(screen, "This season's income after taxes").Last());
		Assert.Equal(prize - taxes - (int)Math.Round((prize - taxes) * 0.1, MidpointRounding.ToEven), income);
		int spending = Money(Values(screen, "This season's spending").Last());
		Assert.True(spending < -2000);
		Assert.Equal(3000 + income + spending, Money(Values(screen, "Cash").Last()));
	}

	[Fact]
	public void AFitnessTrainerInTheTeamMakesTrainingGiveMore()
	{
		// A body training session from the career's start, then again from the same start (the
		// save loaded back) with Ana Ruiz of Team.Ini hired, the fitness trainer.
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Tour and saves\nclick Save slot (-1: the current one)\nclick Save in the slot\nclick Back\nclick Players\nclick Forehand power\nclick Back\nclick Training\nclick Train the body (10 hours)\nclick Back\nclick Players\nclick Forehand power\nclick Back\nclick Tour and saves\nclick Load the slot's save\nwait 5\nclick Back\nclick Players\nclick Forehand power\nclick Back\nclick Team and sponsors\nclick Trainer (0 to 2)\nclick Trainer's name\nclick Hire or fire the trainer\nclick Back\nclick Training\nclick Train the body (10 hours)\nclick Back\nclick Players\nclick Forehand power\nquit\n", out string user);
		Assert.Equal("Ana Ruiz", Values(screen, "[Trainer's name]").Last());
		// The stamina read after each session and load (each screen shows it again).
		List<float> stamina = new List<float>();
		foreach (string value in Values(screen, "Stamina"))
		{
			float reading = float.Parse(value, CultureInfo.InvariantCulture);
			if (stamina.Count == 0 || stamina.Last() != reading)
			{
				stamina.Add(reading);
			}
		}
		Assert.Equal(4, stamina.Count);
		Assert.Equal(stamina[0], stamina[2]);
		// Her 10% on the fitness skills.
		float alone = stamina[1] - stamina[0];
		float trained = stamina[3] - stamina[2];
		Assert.True(alone > 10f);
		Assert.True(trained > alone * 1.03f, alone + " then " + trained);
	}
}
