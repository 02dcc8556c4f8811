// Stand-in for Unity's yield instructions: a coroutine waits a frame on null, game time on
// WaitForSeconds, another coroutine, an AsyncOperation or a WWW, and resumes in the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object waiting;
		int frame;

		internal void Wait(object instruction)
		{
			waiting = instruction;
			frame = Time.frameCount;
			if (instruction is WaitForSeconds w)
				w.until = Time.time + w.seconds;
		}

		internal bool Ready()
		{
			switch (waiting)
			{
				case WaitForSeconds w: return Time.time >= w.until;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				case WWW www: return www.isDone;
				case WaitForEndOfFrame _: return true;
				default: return Time.frameCount > frame;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Resumes next frame here; Unity resumes it after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// Only 0 or 1 here; Unity reports fractions while loading.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority;
		public bool allowSceneActivation = true;
		internal void Complete() { isDone = true; }
	}
}
