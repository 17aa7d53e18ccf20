// Stand-in for the game's web server, written from what the game sends and reads. It listens on
// http://127.0.0.1:PORT/ (PORT: the first argument, else 8471; the game reaches it through its
// setting GAME_SERVER_URL) and keeps everything in memory:
//   .../*_ServerList.php   GET: the rooms, one a line of Key=Value&... fields (values escaped)
//   .../*_Server.php       POST Action=Update (a host's room; answers Id=N), Close, Join (answers
//                          Address=IP:PORT of the room's host), Result (a match's result, written
//                          to the log)
//   .../*_SessionAlive.php GET: a player's online ranking (kc, emc, State, Ac, s, ll)
//   .../*_ChatLog.php      POST: a session's chat lines
//   .../mail.php           POST: a crash report
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class Program
{
	// A room not updated for this long is dropped (its host has gone).
	private static readonly TimeSpan RoomLife = TimeSpan.FromSeconds(120);

	private static readonly Dictionary<int, Room> Rooms = new Dictionary<int, Room>();

	private static readonly Dictionary<string, Dictionary<string, string>> Rankings = new Dictionary<string, Dictionary<string, string>>();

	private static readonly List<Dictionary<string, string>> Results = new List<Dictionary<string, string>>();

	private static readonly List<string> ChatLogs = new List<string>();

	private static readonly List<string> CrashReports = new List<string>();

	private static int lastRoomId;

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8471;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			string answer;
			int status = 200;
			try
			{
				answer = Program.Handle(context.Request);
			}
			catch (Exception e)
			{
				status = 400;
				answer = "Error=" + Uri.EscapeDataString(e.Message);
			}
			Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, answer.Split('\n')[0]);
			byte[] body = Encoding.UTF8.GetBytes(answer);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	private static string Handle(HttpListenerRequest request)
	{
		string page = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1);
		Dictionary<string, string> fields = Program.Parse(request.Url.Query.TrimStart('?'));
		string contentType = request.ContentType ?? string.Empty;
		string body = null;
		if (request.HasEntityBody)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
			{
				foreach (KeyValuePair<string, string> field in Program.Parse(body))
				{
					fields[field.Key] = field.Value;
				}
			}
		}
		Program.DropOldRooms();
		if (page.EndsWith("_ServerList.php", StringComparison.OrdinalIgnoreCase))
		{
			return string.Join("\n", Program.Rooms.Values.Select(room => room.Listing()));
		}
		if (page.EndsWith("_Server.php", StringComparison.OrdinalIgnoreCase))
		{
			return Program.Server(fields, request.RemoteEndPoint.Address);
		}
		if (page.EndsWith("_SessionAlive.php", StringComparison.OrdinalIgnoreCase))
		{
			Program.Rankings[Program.Get(fields, "emc")] = fields;
			return "Ok";
		}
		if (page.EndsWith("_ChatLog.php", StringComparison.OrdinalIgnoreCase))
		{
			Program.ChatLogs.Add(Program.Get(fields, "Host") + ": " + Program.Get(fields, "Text"));
			return "Ok";
		}
		if (page.Equals("mail.php", StringComparison.OrdinalIgnoreCase))
		{
			// A multipart report (with the log attached) is kept as it came.
			Program.CrashReports.Add(fields.Count > 0 ? string.Join("&", fields.Select(f => f.Key + "=" + f.Value.Length + " chars")) : (body ?? string.Empty).Length + " bytes");
			return "Report " + Program.CrashReports.Count + " received";
		}
		throw new InvalidOperationException("unknown page " + page);
	}

	private static string Server(Dictionary<string, string> fields, IPAddress from)
	{
		string action = Program.Get(fields, "Action");
		int id;
		int.TryParse(Program.Get(fields, "Id"), out id);
		Room room;
		Program.Rooms.TryGetValue(id, out room);
		switch (action)
		{
		case "Update":
			if (room == null)
			{
				room = new Room { Id = ++Program.lastRoomId };
				Program.Rooms[room.Id] = room;
			}
			fields.Remove("Action");
			fields.Remove("Id");
			foreach (KeyValuePair<string, string> field in fields)
			{
				room.Fields[field.Key] = field.Value;
			}
			room.Address = from;
			room.Updated = DateTime.UtcNow;
			return "Id=" + room.Id;
		case "Close":
			Program.Rooms.Remove(id);
			return "Ok";
		case "Join":
			if (room == null || Program.Get(room.Fields, "Open") != "1")
			{
				throw new InvalidOperationException("no open room " + id);
			}
			return "Address=" + Uri.EscapeDataString(room.Address + ":" + Program.Get(room.Fields, "Port"));
		case "Result":
			Program.Results.Add(fields);
			Console.WriteLine("Result " + string.Join("&", fields.Where(f => f.Key != "Action").Select(f => f.Key + "=" + f.Value)));
			return "Ok";
		}
		throw new InvalidOperationException("unknown action " + action);
	}

	private static void DropOldRooms()
	{
		foreach (int id in Program.Rooms.Values.Where(room => DateTime.UtcNow - room.Updated > Program.RoomLife).Select(room => room.Id).ToList())
		{
			Program.Rooms.Remove(id);
		}
	}

	private static Dictionary<string, string> Parse(string text)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string pair in (text ?? string.Empty).Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int at = pair.IndexOf('=');
			string key = at < 0 ? pair : pair.Substring(0, at);
			string value = at < 0 ? string.Empty : pair.Substring(at + 1);
			fields[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
		}
		return fields;
	}

	private static string Get(Dictionary<string, string> fields, string key)
	{
		string value;
		return fields.TryGetValue(key, out value) ? value : string.Empty;
	}

	private sealed class Room
	{
		internal int Id;

		internal IPAddress Address;

		internal DateTime Updated;

		internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

		// What a client sees: the room's fields but the host's port, and the host's reputation
		// (100 less its give-up percentage).
		internal string Listing()
		{
			int ratio;
			int.TryParse(Program.Get(this.Fields, "Ratio"), out ratio);
			IEnumerable<string> pairs = this.Fields.Where(f => f.Key != "Port").Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value));
			return "Id=" + this.Id + "&" + string.Join("&", pairs) + "&Reputation=" + Math.Max(0, 100 - ratio);
		}
	}
}
