using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The career's messages, through the career's menus in the player of its own process: the tour
// waits on each message, and reads back the choices made in it.
public class CareerMessageTests
{
	// Plans the Futures of the 4th week from the calendar, then lets the tour run to it: the first
	// message is the entry's (the qualifying offered, or a place in the draw), left as it is.
	private const string PlanAndPlay = "wait 5\nclick Career\nclick Tournaments and draws\nclick Week\nclick Week\nclick Week\nclick Week\nclick Plan the week's Futures\nclick Back\nclick Tour and saves\nclick Play on to the next match\n";

	// The screens (their lines) that begin with the given title, in the order shown.
	private static List<List<string>> Screens(string output, string title)
	{
		List<string> lines = output.Split('\n').Select(text => text.TrimEnd('\r')).ToList();
		List<List<string>> screens = new List<List<string>>();
		for (int i = 0; i + 1 < lines.Count; i++)
		{
			if (lines[i].StartsWith("--- screen") && lines[i + 1] == title)
			{
				screens.Add(lines.Skip(i + 1).TakeWhile(line => !line.StartsWith("--- screen")).ToList());
			}
		}
		return screens;
	}

	private static string Value(List<string> screen, string line)
	{
		return screen[screen.IndexOf(line) + 1];
	}

	// A new career enters the Futures of the first week offered (its qualifying, the week before):
	// the week's training counts the days from the career's start, the draw made is the player's
	// (the draws' week mode set as it opens), and no assertion fails.
	[Fact]
	public void ANewCareersFirstWeekTrainsAndShowsItsDraw()
	{
		string output = ProgramRun.Run("wait 5\nclick Career\nclick Tour and saves\nclick Set up a new career\nclick Start the new career\nwait 5\nclick Play on to the next match\nclick Enter the Futures\nclick OK\nclick OK\nclick OK\nclick OK\nquit\n", out string user, null, true);
		Assert.DoesNotContain("Assertion failed", ProgramRun.Errors);
		List<string> training = Screens(output, "The week's training").Single();
		Assert.True(int.Parse(Value(training, "Days")) > 0);
		Assert.Matches(@"^\d+(:\d\d)?$", Value(training, "Hours"));
		List<string> draw = Screens(output, "Your draw is made")[0];
		Assert.Equal(Value(Screens(output, "No tournament planned")[0], "[Enter the Futures]"), Value(draw, "The draw's tournament"));
	}

	[Fact]
	public void TheTripsChoicesReachTheTrip()
	{
		// The trip to the Futures: three-star hotel, with the coach; the draw shown; the match
		// simulated (at times other qualifying draws are offered then, left as they are); the trip
		// home shows what the player's travel now holds.
		string output = ProgramRun.Run(PlanAndPlay + "click OK\nclick Hotel stars (1 to 4)\nclick Hotel stars (1 to 4)\nclick Go with the coach\nclick OK\nclick OK\nclick OK\nclick Play on to the next match\nclick Simulate the match\nclick Play the match out at once\nclick Back\nclick Other qualifying draws are open this week\nclick OK\nclick Your trip\nquit\n", out string user, null, true);
		List<List<string>> trips = Screens(output, "Your trip");
		Assert.Equal("0", Value(trips[0], "[Go with the coach]"));
		Assert.Equal("3", Value(trips.First(trip => Value(trip, "[Go with the coach]") == "1"), "[Hotel stars (1 to 4)]"));
		// Read back when the message was left: the coach goes along (the trip home starts from
		// the tournament).
		List<string> home = trips.Last();
		Assert.Equal(Value(trips[0], "To"), Value(home, "From"));
		Assert.Equal("1", Value(home, "[Go with the coach]"));
		Assert.Contains("Your match", output);
	}
}
