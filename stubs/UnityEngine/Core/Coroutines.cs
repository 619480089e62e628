// Stand-in for the Unity engine: coroutines and what they can wait for (YieldInstruction, Coroutine, WaitForSeconds, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// What a coroutine can wait on besides the engine's own yields (WWW, AsyncOperation).
	internal interface IEngineWaitable { bool keepWaiting { get; } }

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction, IEngineWaitable
	{
		internal bool m_done;
		bool IEngineWaitable.keepWaiting { get { return !m_done; } }
	}

	// Runs to its first yield when started; then resumed once a frame (after Update) when what it waits for is over.
	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		readonly MonoBehaviour owner;
		readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitFor;
		int yieldFrame;
		float resumeTime;
		bool done;

		Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine(owner, routine, methodName);
			running.Add(co);
			co.Step();
			return co;
		}

		void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.Exception(e); done = true; return; }
				if (done) return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				waitFor = y;
				yieldFrame = Time.frameCount;
				if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}

		bool Ready
		{
			get
			{
				if (Time.frameCount <= yieldFrame) return false;
				if (waitFor is WaitForSeconds) return Time.time >= resumeTime;
				if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
				if (waitFor is IEngineWaitable) return !((IEngineWaitable)waitFor).keepWaiting;
				return true;
			}
		}

		internal static void ResumeAll()
		{
			foreach (Coroutine co in running.ToArray())
			{
				// Only a destroyed owner ends a coroutine in this stub; Unity also stops a
				// behaviour's coroutines when its GameObject is deactivated, and this stub does
				// not.
				if (co.owner.m_destroyed) co.done = true;
				if (!co.done && co.Ready) co.Step();
			}
			running.RemoveAll(co => co.done);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in running) if (ReferenceEquals(co.owner, owner) && co.methodName == methodName) co.done = true;
		}
		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in running) if (ReferenceEquals(co.owner, owner)) co.done = true;
		}
	}
}
