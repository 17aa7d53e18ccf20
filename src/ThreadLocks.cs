using System;
using System.IO;
using System.Threading;
using UnityEngine;

// The locks the main thread and the tour thread take around their work (one Monitor per LockKind),
// and the crash handling: an exception caught under a lock is written to the crash log in the user
// folder and leaves a report pending for the main loop to show.
internal static class ThreadLocks
{
	internal enum CrashKind
	{
		None,
		Crash,
		Bug,
		Message
	}

	private static readonly object[] Locks = new object[] { new object(), new object(), new object(), new object(), new object(), new object() };

	// The report the main loop has to show.
	internal static volatile ThreadLocks.CrashKind PendingCrash = ThreadLocks.CrashKind.None;

	// The lock the last crash happened under.
	internal static LockKind CurrentLock = LockKind.Main;

	internal const string CrashLogName = "CrashLog.txt";

	internal static void Enter(LockKind kind)
	{
		Monitor.Enter(ThreadLocks.Locks[(int)kind]);
	}

	// Leaves the lock if this thread holds it.
	internal static void Leave(LockKind kind)
	{
		object gate = ThreadLocks.Locks[(int)kind];
		if (Monitor.IsEntered(gate))
		{
			Monitor.Exit(gate);
		}
	}

	internal static void dyr(LockKind kind)
	{
		ThreadLocks.Leave(kind);
	}

	// Leaves the lock after a failure; an exception raises a crash report.
	internal static void LeaveWithError(LockKind kind, Exception error)
	{
		ThreadLocks.Leave(kind);
		if (error != null)
		{
			ThreadLocks.CurrentLock = kind;
			ThreadLocks.RequestReport(ThreadLocks.CrashKind.Crash);
		}
	}

	internal static void dys(LockKind kind, Exception error)
	{
		ThreadLocks.LeaveWithError(kind, error);
	}

	internal static void RequestReport(ThreadLocks.CrashKind kind)
	{
		if (ThreadLocks.PendingCrash == ThreadLocks.CrashKind.None)
		{
			ThreadLocks.PendingCrash = kind;
		}
	}

	// Adds the crash, with the state the game describes, to the crash log.
	internal static void Log(string title, Exception error, string state)
	{
		string text = string.Format("==== {0:yyyy-MM-dd HH:mm:ss} {1}\n{2}\n{3}\n\n", DateTime.Now, title, error, state);
		Debug.LogError(title + " : " + error);
		try
		{
			string path = FileUtil.GetRootPath() + ThreadLocks.CrashLogName;
			Directory.CreateDirectory(FileUtil.GetRootPath());
			lock (ThreadLocks.Locks)
			{
				File.AppendAllText(path, text);
			}
		}
		catch (IOException)
		{
		}
	}
}
