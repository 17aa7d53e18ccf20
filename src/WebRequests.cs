using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// The program's web requests (to the game's server and the crash report address). Every request
// goes to this machine: its scheme, host and port are replaced by the setting GAME_SERVER_URL (an
// environment variable, default http://127.0.0.1:8471, where stubs/GameServer listens), and a
// setting that names another machine stops the request.
internal static class WebRequests
{
	private const string DefaultServer = "http://127.0.0.1:8471";

	// Requests that should end before the program quits (see MatchState2.HasPendingRequests).
	internal static int ImportantCount;

	// Sends a GET (no form) or a POST; done hears (success, the answer's text or the error, null)
	// on the main thread.
	internal static UnityWebRequest Request(string url, WWWForm form, MatchState2.r done, bool important)
	{
		UnityWebRequest request = (form == null) ? UnityWebRequest.Get(url) : UnityWebRequest.Post(url, form);
		if (important)
		{
			WebRequests.ImportantCount++;
		}
		ConfigStore.RunCoroutine(WebRequests.Run(request, done, important));
		return request;
	}

	// Sends the request; what it gives is waited for (yield) until the answer is in.
	internal static AsyncOperation Wait(UnityWebRequest request)
	{
		string url = WebRequests.MapUrl(request.url);
		if (url == null)
		{
			Debug.LogWarningFormat("Web request to {0} not sent: GAME_SERVER_URL must name this machine", new object[] { request.url });
			return null;
		}
		request.url = url;
		return request.SendWebRequest();
	}

	// True unless the request was sent and answered with success.
	internal static bool HasError(UnityWebRequest request)
	{
		return !request.isDone || request.result != UnityWebRequest.Result.Success;
	}

	// The address on this machine that stands for url, or null when the setting names another one.
	internal static string MapUrl(string url)
	{
		string setting = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		Uri server;
		Uri given;
		if (!Uri.TryCreate(string.IsNullOrEmpty(setting) ? WebRequests.DefaultServer : setting, UriKind.Absolute, out server) || !server.IsLoopback || !Uri.TryCreate(url, UriKind.Absolute, out given))
		{
			return null;
		}
		return new Uri(server, given.PathAndQuery).ToString();
	}

	private static IEnumerator Run(UnityWebRequest request, MatchState2.r done, bool important)
	{
		yield return WebRequests.Wait(request);
		bool success = !WebRequests.HasError(request);
		if (important)
		{
			WebRequests.ImportantCount--;
		}
		if (!success)
		{
			Debug.LogWarningFormat("Web request {0} failed: {1}", new object[] { request.url, request.error });
		}
		if (done != null)
		{
			done(success, success ? request.downloadHandler.text : request.error, null);
		}
		request.Dispose();
	}
}
