// Stand-in for the person at the screen: reads the user's actions from a text file and writes the text GUI draws to the console.
//
// The action file has one action a line; blank lines and lines starting with '#' are skipped.
//   key NAME[+NAME...]  press keys together for one frame, by their KeyCode names (key Escape, key LeftShift+A, key Alpha1)
//                       (Backspace and Return also type '\b' and '\n', as in Unity)
//   click TEXT          click the label or button drawn with this text (exactly, else ignoring case); when no drawn
//                       text matches yet, the click waits for it for up to 600 frames, then is dropped with a warning
//   type TEXT           type TEXT then Return, in one frame (Input.inputString)
//   wait N              let N frames pass (the loop runs 60 frames a second)
//   pause S             let S seconds of real time pass, whatever the frame rate (for what the game times by the clock)
//   quit                ask the application to quit (Application.Quit); the end of the file does the same
// One action is taken a frame. Whenever the text drawn in a frame differs from the previous frame's, the console
// gets a "--- screen (frame N) ---" line and the drawn texts in drawing order, one a line, buttons in [brackets].
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	internal static class UserActions
	{
		private const int ClickPatience = 600;

		private sealed class Item
		{
			internal Rect rect;

			internal string text;

			internal bool button;
		}

		private static string[] lines;

		private static int nextLine;

		private static int waitFrames;

		private static DateTime pauseEnd;

		private static bool quitSent;

		private static string clickText;

		private static int clickPatience;

		// The text of the button clicked this frame, until a GUI.Button with it answers.
		private static string armedClick;

		private static List<Item> drawn = new List<Item>();

		private static List<Item> shown = new List<Item>();

		private static string lastScreen = "";

		internal static void Open(string path)
		{
			UserActions.lines = path == null ? null : File.ReadAllLines(path);
		}

		internal static void BeginFrame()
		{
			Input.NewFrame();
			if (UserActions.lines == null)
			{
				return;
			}
			if (UserActions.clickText != null)
			{
				UserActions.TryClick();
				return;
			}
			if (UserActions.waitFrames > 0)
			{
				UserActions.waitFrames--;
				return;
			}
			if (DateTime.UtcNow < UserActions.pauseEnd)
			{
				return;
			}
			string line = "";
			while (line.Length == 0 || line[0] == '#')
			{
				if (UserActions.nextLine >= UserActions.lines.Length)
				{
					if (!UserActions.quitSent)
					{
						UserActions.quitSent = true;
						Application.Quit();
					}
					return;
				}
				line = UserActions.lines[UserActions.nextLine++].Trim();
			}
			int space = line.IndexOf(' ');
			string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (verb)
			{
			case "key":
				foreach (string name in argument.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					if (Enum.TryParse(name, true, out KeyCode key))
					{
						Input.Press(key);
					}
					else
					{
						Console.WriteLine("Action: no key is named '" + name + "'");
					}
				}
				break;
			case "click":
				UserActions.clickText = argument;
				UserActions.clickPatience = UserActions.ClickPatience;
				UserActions.TryClick();
				break;
			case "type":
				Input.Type(argument + "\n");
				break;
			case "wait":
				if (!int.TryParse(argument, out UserActions.waitFrames))
				{
					Console.WriteLine("Action: wait needs a number of frames: '" + line + "'");
				}
				break;
			case "pause":
				if (!double.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds))
				{
					Console.WriteLine("Action: pause needs a number of seconds: '" + line + "'");
				}
				UserActions.pauseEnd = DateTime.UtcNow.AddSeconds(seconds);
				break;
			case "quit":
				UserActions.quitSent = true;
				Application.Quit();
				break;
			default:
				Console.WriteLine("Action: unknown '" + line + "'");
				break;
			}
		}

		// Clicks the middle of the text on the last screen that reads clickText.
		private static void TryClick()
		{
			Item item = UserActions.shown.Find(shown => shown.text == UserActions.clickText)
				?? UserActions.shown.Find(shown => string.Equals(shown.text, UserActions.clickText, StringComparison.OrdinalIgnoreCase));
			if (item != null)
			{
				Input.Click(item.rect.center);
				UserActions.armedClick = item.text;
				UserActions.clickText = null;
			}
			else if (--UserActions.clickPatience <= 0)
			{
				Console.WriteLine("Action: nothing drawn reads '" + UserActions.clickText + "'; the click is dropped");
				UserActions.clickText = null;
			}
		}

		// Keeps the text drawn during Repaint (its rectangle in screen pixels, through GUI.matrix); for a button,
		// answers whether the user clicked it.
		internal static bool Drawn(Rect position, string text, bool button)
		{
			if (Event.current != null && Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(text))
			{
				Vector3 min = GUI.matrix.MultiplyPoint3x4(new Vector3(position.xMin, position.yMin, 0f));
				Vector3 max = GUI.matrix.MultiplyPoint3x4(new Vector3(position.xMax, position.yMax, 0f));
				UserActions.drawn.Add(new Item { rect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y), text = text, button = button });
			}
			if (button && UserActions.armedClick != null && UserActions.armedClick == text)
			{
				UserActions.armedClick = null;
				return true;
			}
			return false;
		}

		internal static void EndFrame()
		{
			StringBuilder screen = new StringBuilder();
			foreach (Item item in UserActions.drawn)
			{
				screen.AppendLine(item.button ? "[" + item.text + "]" : item.text);
			}
			string text = screen.ToString();
			if (text != UserActions.lastScreen)
			{
				Console.Write("--- screen (frame " + Time.frameCount + ") ---\n" + text);
				UserActions.lastScreen = text;
			}
			List<Item> previous = UserActions.shown;
			UserActions.shown = UserActions.drawn;
			UserActions.drawn = previous;
			UserActions.drawn.Clear();
			UserActions.armedClick = null;
		}
	}
}
