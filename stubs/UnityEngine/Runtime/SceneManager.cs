// Stand-in for Unity's scenes (UnityEngine.SceneManagement): one active scene by name; a scene holds no objects of its own.
using System;

namespace UnityEngine.SceneManagement
{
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
			}
		}
	}
}
