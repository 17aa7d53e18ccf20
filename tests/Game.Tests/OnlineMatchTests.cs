using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The tests that point GAME_SERVER_URL at a server of their own run one at a time.
[Collection("GameServer")]
public class OnlineMatchTests
{
	// A click that waits on the other copy, repeated: frames run without waiting, and a click waits
	// only 600 frames for its text.
	private static string Await(string text)
	{
		StringBuilder clicks = new StringBuilder();
		for (int i = 0; i < 2000; i++)
		{
			clicks.Append("click " + text + "\n");
		}
		return clicks.ToString();
	}

	// The match: the stroke key every ten frames (with chat, the first preset message every fifty
	// frames: it goes out only when leaving the match isn't blocked, such as between a point's end
	// and the next serve), then back to the main menu and, once the room list asked for before the
	// match is out of date (it is asked for again every 5 s of real time), to the rooms.
	private static string Play(bool chat)
	{
		StringBuilder actions = new StringBuilder();
		for (int i = 0; i < 4000; i++)
		{
			actions.Append(chat && i % 5 == 2 ? "key LeftAlt\nwait 9\nkey F6+Alpha1\n" : "key LeftAlt\nwait 9\n");
		}
		for (int i = 0; i < 20; i++)
		{
			actions.Append("click Back to the main menu\n");
		}
		return actions.Append("wait 30\npause 6\nclick Online\n").ToString();
	}

	// The host hosts a room and starts the match once the client is in; the client joins and its
	// match starts with the host's. Each copy plays its own player, the other one's comes over the
	// link; both end on the same result, see the host's chat, send the result with their Elo to the
	// server and go back to the main menu. The session ends there: the host opens its room again,
	// the client joins it, and once the host has seen it and left, the client is back at the rooms.
	[Fact]
	public async Task TwoCopiesPlayAnOnlineMatchToItsEndWithTheSameResult()
	{
		using (OnlineTests.GameServer server = new OnlineTests.GameServer())
		{
			string hostUser = null;
			string clientUser = null;
			string room = MatchTests.ShortMatch("NW_Host");
			// The host starts once its opponent shows; the client joins once the room is listed and
			// plays once its match shows.
			string hostActions = "wait 5\nclick Online\nclick Host a room\n" + OnlineMatchTests.Await("Player") + "wait 5\nclick Start the match\n" + OnlineMatchTests.Play(true);
			string clientActions = "wait 5\nclick Online\n" + OnlineMatchTests.Await("Player") + "click Join the room\n" + OnlineMatchTests.Await("Games") + OnlineMatchTests.Play(false);
			hostActions += "click Host a room\n" + OnlineMatchTests.Await("Player") + "wait 60\n";
			clientActions += OnlineMatchTests.Await("Player") + "click Join the room\n" + OnlineMatchTests.Await("Host a room");
			Task<string> hosting = Task.Run(() => ProgramRun.Run(hostActions, out hostUser, room, true));
			Task<string> joining = Task.Run(() => ProgramRun.Run(clientActions, out clientUser, null, true));
			string host = await hosting;
			string client = await joining;
			Assert.DoesNotContain("Exception", host);
			Assert.DoesNotContain("Exception", client);
			int[] ends = { host.IndexOf("Match over"), client.IndexOf("Match over") };
			Assert.True(ends[0] > 0, "the host's match did not end");
			Assert.True(ends[1] > 0, "the client's match did not end");
			// One set of one game (two to none, or a tie-break at one all): the same sets, points, score
			// and time on both.
			foreach (string label in new[] { "Sets won by player 1", "Sets won by player 2", "Points won by player 1", "Points won by player 2", "Score", "Time" })
			{
				Assert.Equal(MatchTests.ValueOf(host, ends[0], label), MatchTests.ValueOf(client, ends[1], label));
			}
			Assert.Equal(1, int.Parse(MatchTests.ValueOf(host, ends[0], "Sets won by player 1")) + int.Parse(MatchTests.ValueOf(host, ends[0], "Sets won by player 2")));
			Assert.Matches(@"^(2/0|0/2|2/1\(\d+\)|1/2\(\d+\))$", MatchTests.ValueOf(host, ends[0], "Score"));
			// The host's chat shows on both, then both are back at the main menu; the chat key refused
			// while the ball is in play shows its notice.
			Assert.Contains("\n> Hello!\n", host);
			Assert.Contains("\nNot now: the ball is in play\n", host);
			Assert.Contains("\n< Hello!\n", client);
			Assert.Contains("[Play a match]", host.Substring(ends[0]));
			Assert.Contains("[Play a match]", client.Substring(ends[1]));
			// The room again: listed under the host's name, the client in it, then back at the rooms.
			Assert.Contains("Host a room\nOpponent\nPlayer\n[Start the match]", host.Substring(ends[0]));
			int again = client.IndexOf("Join the room\nOpponent\nPlayer\n[Leave]", ends[1]);
			Assert.True(again > 0, "the client did not join the room again");
			Assert.True(client.IndexOf("Online\n[Host a room]", again) > 0, "the client is not back at the rooms");
			// Leaving the match-over menu, each copy sent its result to the server with the Elo it
			// worked out and saved as the match ended (a match played to its end: kind 0), the host's
			// with its room; the winner's Elo is not below the loser's.
			int[] elo = new int[2];
			string[] users = { hostUser, clientUser };
			for (int i = 0; i < 2; i++)
			{
				elo[i] = int.Parse(Regex.Match(File.ReadAllText(Path.Combine(users[i], "Profiles", "Default.ini")), @"\[OnlineRanking\][^\[]*?\nElo\s*=\s*(\d+)").Groups[1].Value);
				Assert.Matches(@"\nResult Id=" + (i == 0 ? "[1-9]" : "0&") + @".*&Kind=0&.*&Elo=" + elo[i] + "&", server.Log);
			}
			Assert.Equal(2, Regex.Matches(server.Log, "\nResult ").Count);
			int winner = MatchTests.ValueOf(host, ends[0], "Sets won by player 1") == "1" ? 0 : 1;
			Assert.True(elo[winner] >= elo[1 - winner], string.Join(" ", elo));
		}
	}
}
