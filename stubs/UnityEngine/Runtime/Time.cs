// Stand-in for Unity's Time: frame and fixed-step clocks kept by FrameLoop.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		// A long frame counts as a third of a second at most, as in Unity.
		private const float MaximumDeltaTime = 1f / 3f;

		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private static float frameDelta;

		private static float frameTime;

		private static float fixedTime;

		private static float fixedStep = 0.02f;

		// Inside FixedUpdate (and coroutines resumed after it) time and deltaTime are the fixed step's.
		internal static bool inFixedStep;

		public static float timeScale { get; set; } = 1f;

		public static float fixedDeltaTime
		{
			get { return Time.fixedStep; }
			set { Time.fixedStep = Math.Max(value, 0.0001f); }
		}

		public static float deltaTime
		{
			get { return Time.inFixedStep ? Time.fixedStep : Time.frameDelta; }
		}

		public static float time
		{
			get { return Time.inFixedStep ? Time.fixedTime : Time.frameTime; }
		}

		public static float unscaledDeltaTime { get; private set; }

		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)Time.clock.Elapsed.TotalSeconds; }
		}

		internal static void BeginFrame(float realDelta)
		{
			Time.unscaledDeltaTime = realDelta;
			Time.frameDelta = Math.Min(realDelta, Time.MaximumDeltaTime) * Time.timeScale;
			Time.frameTime += Time.frameDelta;
			Time.frameCount++;
		}

		// Advances the fixed clock by one step when it is behind the frame clock.
		internal static bool NextFixedStep()
		{
			if (Time.fixedTime + Time.fixedStep > Time.frameTime)
			{
				return false;
			}
			Time.fixedTime += Time.fixedStep;
			return true;
		}
	}
}
