// Stand-in for UnityEngine.Events (UnityEvent and UnityAction: listeners added in code, invoked in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }

		public void RemoveListener(UnityAction call) { _listeners.Remove(call); }

		public void RemoveAllListeners() { _listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction a in _listeners.ToArray()) a();
		}
	}
}
