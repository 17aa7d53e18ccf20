// Stand-in for Unity's player loop: runs the frames, sends the MonoBehaviour messages in Unity's order and runs coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// The host creates its scene objects (their Awake and OnEnable run as the components are added), then calls Run.
	public static class FrameLoop
	{
		private const double FrameSeconds = 1.0 / 60.0;

		private enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		internal static readonly HashSet<GameObject> sceneObjects = new HashSet<GameObject>();

		// Awoken behaviours in creation order; the list only grows during a phase and is pruned between phases.
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		private static readonly List<Coroutine> routines = new List<Coroutine>();

		private static readonly List<Object> pendingDestroy = new List<Object>();

		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		internal static bool quitRequested;

		// Runs frames at up to 60 a second until the application quits. actionFile names the user's actions
		// (see UserActions), or is null to run without them. With GAME_NO_FRAME_WAIT=1 the frames run one after
		// another without waiting, each still counted as 1/60 s.
		public static void Run(string actionFile)
		{
			bool noWait = Environment.GetEnvironmentVariable("GAME_NO_FRAME_WAIT") == "1";
			UserActions.Open(actionFile);
			FrameLoop.RunInitializeOnLoadMethods();
			Stopwatch clock = Stopwatch.StartNew();
			double frameStart = 0.0;
			while (true)
			{
				double now = clock.Elapsed.TotalSeconds;
				Time.BeginFrame(Time.frameCount == 0 || noWait ? (float)FrameLoop.FrameSeconds : (float)(now - frameStart));
				frameStart = now;
				FrameLoop.RunFrame();
				if (FrameLoop.quitRequested)
				{
					FrameLoop.quitRequested = false;
					if (Application.AllowQuit())
					{
						break;
					}
				}
				double wait = frameStart + FrameLoop.FrameSeconds - clock.Elapsed.TotalSeconds;
				if (wait > 0.0 && !noWait)
				{
					Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
			}
			FrameLoop.Shutdown();
		}

		private static void RunFrame()
		{
			UserActions.BeginFrame();
			SceneManager.FinishLoad();
			FrameLoop.StartPending();
			if (Time.frameCount == 1)
			{
				FrameLoop.SendAll("OnApplicationFocus", false, true);
			}
			Time.inFixedStep = true;
			while (Time.NextFixedStep())
			{
				FrameLoop.SendAll("FixedUpdate", true);
				FrameLoop.Resume(Phase.Fixed);
			}
			Time.inFixedStep = false;
			FrameLoop.ProcessDestroys();
			FrameLoop.StartPending();
			FrameLoop.SendAll("Update", true);
			FrameLoop.Resume(Phase.Update);
			FrameLoop.ProcessDestroys();
			FrameLoop.SendAll("LateUpdate", true);
			FrameLoop.ProcessDestroys();
			FrameLoop.SendToCameras("OnPreRender");
			Event.current = new Event(EventType.Layout);
			FrameLoop.SendAll("OnGUI", true);
			Event.current = new Event(EventType.Repaint);
			FrameLoop.SendAll("OnGUI", true);
			Event.current = null;
			UserActions.EndFrame();
			FrameLoop.Resume(Phase.EndOfFrame);
			FrameLoop.ProcessDestroys();
		}

		private static void Shutdown()
		{
			FrameLoop.SendAll("OnApplicationQuit", false);
			foreach (GameObject go in new List<GameObject>(FrameLoop.sceneObjects))
			{
				if (go && go.transform.parent == null)
				{
					FrameLoop.DestroyNow(go);
				}
			}
			FrameLoop.routines.Clear();
			FrameLoop.behaviours.Clear();
		}

		// Methods marked [RuntimeInitializeOnLoadMethod] in the assemblies built on this one run once before the first frame.
		private static void RunInitializeOnLoadMethods()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (Array.Find(assembly.GetReferencedAssemblies(), reference => reference.Name == "UnityEngine") == null)
				{
					continue;
				}
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type == null)
					{
						continue;
					}
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
						{
							FrameLoop.Invoke(method, null, null);
						}
					}
				}
			}
		}

		// Start runs once, before the first update of an enabled behaviour on an active object; a Start that is a coroutine is started.
		private static void StartPending()
		{
			for (int i = 0; i < FrameLoop.behaviours.Count; i++)
			{
				MonoBehaviour behaviour = FrameLoop.behaviours[i];
				if (!behaviour.started && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.started = true;
					if (FrameLoop.Send(behaviour, "Start") is IEnumerator routine)
					{
						FrameLoop.StartCoroutine(behaviour, routine);
					}
				}
			}
		}

		// Sends to the behaviours on active objects awoken before the call; when onlyRunning, to the started, enabled ones.
		private static void SendAll(string message, bool onlyRunning, params object[] args)
		{
			int count = FrameLoop.behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour behaviour = FrameLoop.behaviours[i];
				if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy && (!onlyRunning || (behaviour.started && behaviour.enabled)))
				{
					FrameLoop.Send(behaviour, message, args);
				}
			}
		}

		private static void SendToCameras(string message)
		{
			int count = FrameLoop.behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour behaviour = FrameLoop.behaviours[i];
				if (!behaviour.destroyed && behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
				{
					Camera camera = behaviour.GetComponent<Camera>();
					if (camera && camera.enabled)
					{
						FrameLoop.Send(behaviour, message);
					}
				}
			}
		}

		// Calls the message if the behaviour's class (or a base class of the game's) declares it, private or not;
		// an exception is logged and the frame goes on, as in Unity.
		internal static object Send(MonoBehaviour behaviour, string message, params object[] args)
		{
			Type type = behaviour.GetType();
			if (!FrameLoop.messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (candidate.Name == message && candidate.GetParameters().Length == args.Length)
						{
							method = candidate;
							break;
						}
					}
				}
				FrameLoop.messages[(type, message)] = method;
			}
			return method == null ? null : FrameLoop.Invoke(method, behaviour, args);
		}

		private static object Invoke(MethodInfo method, object target, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
				return null;
			}
		}

		internal static void Activate(MonoBehaviour behaviour)
		{
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				FrameLoop.behaviours.Add(behaviour);
				FrameLoop.Send(behaviour, "Awake");
			}
			if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
			{
				FrameLoop.Send(behaviour, "OnEnable");
			}
		}

		// Deactivating the object stops the behaviour's coroutines, as in Unity.
		internal static void Deactivate(MonoBehaviour behaviour)
		{
			if (behaviour.awoken && behaviour.enabled)
			{
				FrameLoop.Send(behaviour, "OnDisable");
			}
			foreach (Coroutine routine in FrameLoop.routines)
			{
				if (routine.owner == behaviour)
				{
					routine.done = true;
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(owner, routine);
			FrameLoop.Step(coroutine);
			if (!coroutine.done)
			{
				FrameLoop.routines.Add(coroutine);
			}
			return coroutine;
		}

		// Runs the coroutine to its next yield; a yielded IEnumerator runs nested, and the outer one goes on when it ends.
		private static void Step(Coroutine coroutine)
		{
			coroutine.lastStepFrame = Time.frameCount;
			while (coroutine.stack.Count > 0 && !coroutine.done)
			{
				IEnumerator top = coroutine.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					break;
				}
				if (!more)
				{
					coroutine.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					coroutine.stack.Push(nested);
					continue;
				}
				coroutine.waitingFor = current;
				if (current is WaitForSeconds wait)
				{
					coroutine.resumeAt = Time.time + wait.seconds;
				}
				return;
			}
			coroutine.done = true;
		}

		private static void Resume(Phase phase)
		{
			foreach (Coroutine coroutine in FrameLoop.routines.ToArray())
			{
				if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
				{
					coroutine.done = true;
				}
				if (!coroutine.done && FrameLoop.IsReady(coroutine, phase))
				{
					FrameLoop.Step(coroutine);
				}
			}
			FrameLoop.routines.RemoveAll(coroutine => coroutine.done);
		}

		// WaitForFixedUpdate resumes after a fixed step, WaitForEndOfFrame after drawing; anything else after Update,
		// at the earliest on the next frame.
		private static bool IsReady(Coroutine coroutine, Phase phase)
		{
			object waitingFor = coroutine.waitingFor;
			if (phase == Phase.Fixed)
			{
				return waitingFor is WaitForFixedUpdate;
			}
			if (phase == Phase.EndOfFrame)
			{
				return waitingFor is WaitForEndOfFrame;
			}
			if (waitingFor is WaitForFixedUpdate || waitingFor is WaitForEndOfFrame || coroutine.lastStepFrame == Time.frameCount)
			{
				return false;
			}
			if (waitingFor is WaitForSeconds)
			{
				return Time.time >= coroutine.resumeAt;
			}
			if (waitingFor is Coroutine other)
			{
				return other.done;
			}
			if (waitingFor is AsyncOperation operation)
			{
				return operation.isDone;
			}
			return true;
		}

		internal static void DestroyLater(Object obj)
		{
			if (obj)
			{
				FrameLoop.pendingDestroy.Add(obj);
			}
		}

		private static void ProcessDestroys()
		{
			while (FrameLoop.pendingDestroy.Count > 0)
			{
				Object[] pending = FrameLoop.pendingDestroy.ToArray();
				FrameLoop.pendingDestroy.Clear();
				foreach (Object obj in pending)
				{
					FrameLoop.DestroyNow(obj);
				}
			}
			FrameLoop.behaviours.RemoveAll(behaviour => behaviour.destroyed);
		}

		// OnDisable and OnDestroy go to the behaviours that were awoken; the object then compares equal to null.
		internal static void DestroyNow(Object obj)
		{
			if (!obj || obj is Transform)
			{
				return;
			}
			if (obj is GameObject go)
			{
				bool active = go.activeInHierarchy;
				go.transform.Detach();
				FrameLoop.DestroyTree(go, active);
			}
			else if (obj is Component component)
			{
				FrameLoop.DestroyComponent(component, component.gameObject.activeInHierarchy);
				component.gameObject.components.Remove(component);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		private static void DestroyTree(GameObject go, bool active)
		{
			foreach (Component component in go.components.ToArray())
			{
				FrameLoop.DestroyComponent(component, active);
			}
			foreach (GameObject child in go.Children())
			{
				FrameLoop.DestroyTree(child, active && child.activeSelf);
			}
			go.destroyed = true;
			FrameLoop.sceneObjects.Remove(go);
		}

		private static void DestroyComponent(Component component, bool active)
		{
			if (component is MonoBehaviour behaviour && behaviour.awoken)
			{
				if (behaviour.enabled && active)
				{
					FrameLoop.Send(behaviour, "OnDisable");
				}
				FrameLoop.Send(behaviour, "OnDestroy");
			}
			component.destroyed = true;
		}

		// Loading a scene destroys every root object that was not kept with DontDestroyOnLoad.
		internal static void DestroyScene()
		{
			foreach (GameObject go in new List<GameObject>(FrameLoop.sceneObjects))
			{
				if (go && go.transform.parent == null && !go.persistent)
				{
					FrameLoop.DestroyNow(go);
				}
			}
		}
	}
}
