// Stand-in for Unity's coroutine types: what a coroutine may yield, and the running coroutine itself.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// Waits until done (a web request, a load).
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone
		{
			get { return this.IsDone(); }
		}

		internal virtual bool IsDone()
		{
			return true;
		}
	}

	// A running coroutine: a stack of nested enumerators and what the innermost one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;

		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		internal object waitingFor;

		internal float resumeAt;

		internal int lastStepFrame;

		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.stack.Push(routine);
		}
	}
}
