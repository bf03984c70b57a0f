// Stand-in for UnityEngine.MonoBehaviour (scripts: coroutines, Invoke, messages).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _onEnableCalled;
		internal bool _started;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine quietly gives null, whereas Unity throws a NullReferenceException.
			if (routine == null) return null;
			if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines._start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine._findMethod(GetType(), methodName, value == null ? -1 : 1, value);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator e;
			try
			{
				e = m.Invoke(this, args) as IEnumerator;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
				return null;
			}
			if (e == null) return null;
			if (_destroyed || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines._start(this, e, methodName);
		}

		public void StopCoroutine(string methodName) { Coroutines._stop(this, methodName, null, null); }
		public void StopCoroutine(IEnumerator routine) { Coroutines._stop(this, null, routine, null); }
		public void StopCoroutine(Coroutine routine) { Coroutines._stop(this, null, null, routine); }
		public void StopAllCoroutines() { Coroutines._stopAll(this); }

		// ---- invoke ----

		public void Invoke(string methodName, float time)
		{
			Engine._invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = -1f });
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine._invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = repeatRate });
		}

		public void CancelInvoke()
		{
			Engine._invokes.RemoveAll(i => i.target == (object)this);
		}

		public void CancelInvoke(string methodName)
		{
			Engine._invokes.RemoveAll(i => i.target == (object)this && i.method == methodName);
		}

		public bool IsInvoking()
		{
			return Engine._invokes.Exists(i => i.target == (object)this);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine._invokes.Exists(i => i.target == (object)this && i.method == methodName);
		}
	}
}
