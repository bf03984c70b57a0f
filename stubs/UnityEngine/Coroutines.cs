// Stand-in for the engine's coroutine scheduler (Coroutine, YieldInstruction, WaitForSeconds, WaitForFixedUpdate, WaitForEndOfFrame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's YieldInstruction has no keepWaiting; there it is a public member of
	/// CustomYieldInstruction.
	/// </summary>
	public class YieldInstruction
	{
		// true while a coroutine that yielded this must keep waiting (WWW, AsyncOperation plug in here)
		internal virtual bool keepWaiting { get { return false; } }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Routine, Custom }

		internal MonoBehaviour _owner;
		internal string _methodName;
		internal IEnumerator _root;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal Wait _wait;
		internal double _resumeTime;
		internal int _yieldFrame;
		internal Coroutine _waitRoutine;
		internal YieldInstruction _waitCustom;

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> _all = new List<Coroutine>();

		internal static Coroutine _start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co._owner = owner;
			co._methodName = methodName;
			co._root = routine;
			co._stack.Push(routine);
			_all.Add(co);
			_step(co);
			return co;
		}

		static void _finish(Coroutine co)
		{
			co._done = true;
			co._stack.Clear();
		}

		static void _step(Coroutine co)
		{
			while (!co._done)
			{
				if (co._stack.Count == 0) { _finish(co); return; }
				IEnumerator top = co._stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					_finish(co);
					return;
				}
				if (co._done) return;
				if (!moved)
				{
					co._stack.Pop();
					if (co._stack.Count == 0)
					{
						_finish(co);
						_resumeWaiters(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				co._yieldFrame = Time.frameCount;
				if (y is IEnumerator)
				{
					co._stack.Push((IEnumerator)y);
					continue;
				}
				if (y is Coroutine)
				{
					Coroutine other = (Coroutine)y;
					if (other._done) continue;
					co._wait = Coroutine.Wait.Routine;
					co._waitRoutine = other;
					return;
				}
				if (y is WaitForSeconds)
				{
					co._wait = Coroutine.Wait.Seconds;
					co._resumeTime = Time._time + ((WaitForSeconds)y)._seconds;
					return;
				}
				if (y is WaitForFixedUpdate) { co._wait = Coroutine.Wait.Fixed; return; }
				if (y is WaitForEndOfFrame) { co._wait = Coroutine.Wait.EndOfFrame; return; }
				if (y is YieldInstruction)
				{
					co._wait = Coroutine.Wait.Custom;
					co._waitCustom = (YieldInstruction)y;
					return;
				}
				co._wait = Coroutine.Wait.Frame;
				return;
			}
		}

		// coroutines that yielded a finished one go on at once, as the engine does
		static void _resumeWaiters(Coroutine done)
		{
			foreach (Coroutine co in _all.ToArray())
			{
				if (co._done || co._wait != Coroutine.Wait.Routine || co._waitRoutine != done) continue;
				MonoBehaviour o = co._owner;
				if (o._destroyed || o._gameObject == null || !o._gameObject.activeInHierarchy) continue;
				co._waitRoutine = null;
				_step(co);
			}
		}

		static bool _ready(Coroutine co, int phase)
		{
			switch (co._wait)
			{
				case Coroutine.Wait.Fixed: return phase == 1;
				case Coroutine.Wait.EndOfFrame: return phase == 2;
			}
			if (phase != 0) return false;
			if (Time.frameCount <= co._yieldFrame) return false;
			switch (co._wait)
			{
				case Coroutine.Wait.Seconds: return Time._time + 1e-6 >= co._resumeTime;
				case Coroutine.Wait.Routine: return co._waitRoutine._done;
				case Coroutine.Wait.Custom:
					try { return !co._waitCustom.keepWaiting; }
					catch (Exception e) { Debug.LogException(e); return true; }
			}
			return true;
		}

		// phase 0: after Update, 1: after the fixed step, 2: end of frame
		internal static void _run(int phase)
		{
			foreach (Coroutine co in _all.ToArray())
			{
				if (co._done) continue;
				MonoBehaviour o = co._owner;
				if (o._destroyed || o._gameObject == null || !o._gameObject.activeInHierarchy) { _finish(co); continue; }
				if (!_ready(co, phase)) continue;
				co._waitRoutine = null;
				co._waitCustom = null;
				_step(co);
			}
			_all.RemoveAll(c => c._done);
		}

		internal static void _stop(MonoBehaviour owner, string methodName, IEnumerator routine, Coroutine coroutine)
		{
			foreach (Coroutine co in _all)
			{
				if (co._owner != (object)owner || co._done) continue;
				if ((methodName != null && co._methodName == methodName)
					|| (routine != null && co._root == routine)
					|| (coroutine != null && co == coroutine))
					_finish(co);
			}
		}

		internal static void _stopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in _all)
				if (co._owner == (object)owner) _finish(co);
		}

		internal static void _clear()
		{
			foreach (Coroutine co in _all) _finish(co);
			_all.Clear();
		}
	}
}
