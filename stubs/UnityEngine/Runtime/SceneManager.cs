// Stand-in for Unity's scenes (UnityEngine.SceneManagement): one active scene by name; a scene holds no objects of its own.
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal Scene(string name)
		{
			this.name = name;
		}

		public string name { get; }

		public string path
		{
			get { return this.name; }
		}
	}

	public static class SceneManager
	{
		// The scene the host starts in.
		private static Scene active = new Scene("Main");

		private static string pending;

		// The host builds a loaded scene's objects here (the stand-in has no scene files).
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static int sceneCount
		{
			get { return 1; }
		}

		public static Scene GetActiveScene()
		{
			return SceneManager.active;
		}

		public static Scene GetSceneAt(int index)
		{
			if (index != 0)
			{
				throw new ArgumentException("Invalid scene index " + index);
			}
			return SceneManager.active;
		}

		// The load completes at the start of the next frame, as in Unity.
		public static void LoadScene(string sceneName)
		{
			SceneManager.pending = sceneName;
		}

		internal static void FinishLoad()
		{
			if (SceneManager.pending != null)
			{
				FrameLoop.DestroyScene();
				SceneManager.active = new Scene(SceneManager.pending);
				SceneManager.pending = null;
				SceneManager.sceneLoaded?.Invoke(SceneManager.active, LoadSceneMode.Single);
			}
		}
	}
}
