using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The career's menus on the career's own player, as a new user goes through them: the schedules,
// the coach center's equipment, the team, the saves and the players' menu.
public class CareerMenuTests
{
	private static string Last(string screen, string line)
	{
		return CareerSeasonTests.Values(screen, line).Last();
	}

	// The values shown after the line, each change once.
	internal static string[] Steps(string screen, string line)
	{
		List<string> values = CareerSeasonTests.Values(screen, line);
		return values.Where((value, i) => i == 0 || value != values[i - 1]).ToArray();
	}

	// Two sessions recorded (a skill, the body) and kept in slot 1 under the name typed; training
	// by it raises the career's player's forehand again. The equipment shown first (14) is bought
	// with the coach's cash (7000), once, and its 3-D object is the coach center's; the next piece
	// costs more than the cash left and is not bought.
	[Fact]
	public void ARecordedScheduleIsKeptAndTrainedWithAndEquipmentIsBought()
	{
		string ini = File.ReadAllText(Path.Combine(FileUtil.GetDataFolder(), "Tennis.Ini")) + "\n[Coach]\nStartCash = 7000\n";
		string buy = "click Buy the equipment (5000)\n";
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Training\nclick Record the sessions as a schedule\nclick Train the skill (10 hours)\nclick Train the body (10 hours)\nclick Back\nclick Schedules and contracts\nclick Schedule slot (0 to 19)\nclick Keep the recording in the slot\nclick Name the schedule (click it, type, Return)\ntype Morning drills\nclick Back\nclick Players\nclick Back\nclick Schedules and contracts\nclick Train by the schedule\n" + buy + buy + "click Equipment (14 to 20)\n" + buy + "click Back\nclick Players\nwait 2\nquit\n", out string user, ini);
		Assert.DoesNotContain("Assertion failed", ProgramRun.Errors);
		Assert.Equal("Morning drills", Last(screen, "Schedule's name"));
		Assert.Equal("2", Last(screen, "Schedule's steps"));
		float[] forehand = Steps(screen, "[Forehand power]").Select(value => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		Assert.Equal(2, forehand.Length);
		Assert.True(forehand[1] > forehand[0] + 1f);
		Assert.Equal("EquipmentOn14", CareerSeasonTests.Values(screen, "Its object in the coach center")[0]);
		Assert.Equal(new[] { "7000", "2000" }, Steps(screen, "Coach's cash"));
		Assert.Equal(new[] { "0", "1" }, Steps(screen, "Conditioning (1: bought)"));
		Assert.Equal(new[] { "0" }, Steps(screen, "Recovery (1: bought)"));
	}

	// Player 3 recruited with a goal rank: a second player in the team, his coaching contract; let
	// go, the team is one again. The coach's charisma set; the sponsor's objective shown (none yet).
	[Fact]
	public void TheTeamRecruitsAndLetsGoThePlayerPicked()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Team and sponsors\nclick Player to recruit (number)\nclick Player to recruit (number)\nclick Player to recruit (number)\nclick Contract's goal rank\nclick Recruit the player\nclick Quality (0: speciality level, 1: charisma, 2: business, 3: potential, 4: luck)\nclick Its value (0 to 1)\nclick Its value (0 to 1)\nclick Its value (0 to 1)\nclick Set the coach's quality\nclick Back\nclick Schedules and contracts\nclick Back\nclick Team and sponsors\nclick Let the player go\nwait 2\nquit\n", out string user);
		Assert.Equal(new[] { "1", "2", "1" }, Steps(screen, "Players in the team"));
		Assert.Equal("1", Last(screen, "Coaching contracts"));
		Assert.False(string.IsNullOrEmpty(Last(screen, "Contract's player")));
		Assert.Equal("0.75", Last(screen, "Coach's charisma"));
		Assert.Equal("-1", Last(screen, "Sponsor's objective"));
	}

	// Saved in slots 1 and 2, the slots show their player, week and time; slot 1's save deleted
	// (in the career's tour folder), its line is empty and slot 2's stays. The days of the month
	// shown first (the calendar's, January), then of the next.
	[Fact]
	public void TheSlotPickedIsDeletedAndTheSlotsShowTheirSaves()
	{
		string slot = "click Save slot (-1: the current one)\n";
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Tour and saves\nclick Days in the month\nclick Month\nclick Days in the month\n" + slot + "click Save in the slot\n" + slot + "click Save in the slot\n" + string.Concat(Enumerable.Repeat(slot, 5)) + "click Delete the slot's save\nwait 2\nquit\n", out string user);
		// (A slot without a save shows its next label right after its player's.)
		Assert.Contains("Player", CareerSeasonTests.Values(screen, "Slot 1: player"));
		Assert.Equal("Slot 1: week", Last(screen, "Slot 1: player"));
		Assert.Equal("Player", Last(screen, "Slot 2: player"));
		Assert.Equal("52", Last(screen, "Slot 2: week"));
		Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d$", Last(screen, "Slot 2: saved on"));
		string[] saves = Directory.GetFiles(user, "Tour0*.sav", SearchOption.AllDirectories);
		Assert.Equal("Tour02.sav", Path.GetFileName(saves.Single()));
		Assert.Equal(new[] { "31", "28" }, Steps(screen, "[Days in the month]"));
	}

	// The start age, the country slid (France, then two on by name: Italy) and a talent's stars set
	// for the career's player, as his sheet shows them. The career opens (its courts' files read, its
	// players' names shortened) and the first match against an opponent never met is asked for, with
	// no assertion failing.
	[Fact]
	public void ThePlayersItemsActOnTheCareersPlayer()
	{
		string screen = ProgramRun.Run("wait 5\nclick Career\nclick Players\nclick Age to start at\nclick Age to start at\nclick Start at that age\nclick Country picked\nclick Country picked\nclick Play for the country picked\nclick Talent\nclick Stars to set\nclick Stars to set\nclick Set the talent's stars\nwait 2\nclick Back\nclick Matches and statistics\nclick Your first match against the opponent\nquit\n", out string user);
		Assert.DoesNotContain("Assertion failed", ProgramRun.Errors);
		Assert.Equal(new[] { "17", "13" }, Steps(screen, "Age"));
		Assert.Equal(new[] { "France", "Italy" }, Steps(screen, "Country"));
		Assert.Equal("Talent 2", Last(screen, "[Talent]"));
		Assert.Equal("2", Last(screen, "Stars in the talent"));
	}
}
