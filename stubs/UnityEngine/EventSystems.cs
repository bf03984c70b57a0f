// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem) and the host's pointer entry UIHost (what the engine's input module and the scene's EventTrigger entries would do).
using System;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current;
		GameObject _selected;

		public GameObject currentSelectedGameObject { get { return _selected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			_selected = selected;
		}

		void OnEnable()
		{
			current = this;
		}

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.ResetHooks += () => { current = null; };
		}
	}

	// The host's pointer: sends the pointer messages to the scripts on one object (their OnPointer* methods, as the
	// scene's EventTrigger entries call them), and presses a Button there.
	public static class UIHost
	{
		public static void Click(GameObject go)
		{
			if (!_reachable(go)) return;
			_send(go, "OnPointerDown");
			_send(go, "OnPointerUp");
			_send(go, "OnPointerClick");
			Button b = go.GetComponent<Button>();
			if (b != null && b.enabled && b.interactable && b.onClick != null) b.onClick.Invoke();
		}

		public static void Enter(GameObject go)
		{
			if (!_reachable(go)) return;
			_send(go, "OnPointerEnter");
		}

		public static void Exit(GameObject go)
		{
			if (!_reachable(go)) return;
			_send(go, "OnPointerExit");
		}

		static bool _reachable(GameObject go)
		{
			return go != null && go.activeInHierarchy;
		}

		static void _send(GameObject go, string name)
		{
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed) continue;
				Engine._message(mb, name, null, false);
			}
		}
	}
}
