/*
 * Lets a scene object react when used, by one of three actions chosen in the inspector: toggling
 * its own active state, toggling its light, or hiding it as a stolen objective. A steal disables
 * the renderers and InteractiveObjects on the object and its children and remembers them. reset
 * can then re-enable them, and isStolen can report whether any remembered one is still off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA
{
	namespace OGAT
	{
		public class InteractiveObjectTarget : MonoBehaviour
		{
			public enum Action
			{
				GAMEOBJECT_ENABLER,
				THIEF_OBJECTIVE,
				LIGHT_ENABLER,
			}
			public Action action = Action.GAMEOBJECT_ENABLER;
			public Texture2D icon;
			public string param1 = string.Empty;
			
			private List<Renderer> allRend = new List<Renderer>();
			private List<InteractiveObject> allObj = new List<InteractiveObject>();
			
			/// <summary>
			/// mine marks the local player's use; only then is the stolenObj message with param1
			/// sent, while the hiding itself runs on every caller.
			/// </summary>
			public virtual void OnObjectUsed (bool mine)
			{
				switch(action) {
				case Action.GAMEOBJECT_ENABLER:
					gameObject.SetActive(!gameObject.activeSelf);
					break;
				case Action.LIGHT_ENABLER:
					light.enabled = !light.enabled;
					{
						PointLightCollider plCollider = light.GetComponent<PointLightCollider>();
						// Tells an attached PointLightCollider the new state after the toggle.
						if (plCollider != null) {
							plCollider.onLightStateChange(light.enabled);
						}
					}
					break;
				case Action.THIEF_OBJECTIVE:
					_stolenObj();
					if (mine) {
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "stolenObj", param1, string.Empty, string.Empty);
					}
					break;
				}
			}
			public void reset () {
				foreach (Renderer r in allRend) {
					r.enabled = true;
				}
				foreach (InteractiveObject o in allObj) {
					o.enabled = true;
				}
			}
			public void setStolen () {
				_stolenObj();
			}
			public bool isStolen () {
				foreach (InteractiveObject o in allObj) {
					if (!o.enabled) return true;
				}
				return false;
			}
			
			private void _stolenObj () {
				Renderer[] rends = transform.GetComponents<Renderer>();
				foreach (Renderer r in rends) {
					allRend.Add(r);
					r.enabled = false;
				}
				rends = transform.GetComponentsInChildren<Renderer>();
				foreach (Renderer r in rends) {
					allRend.Add(r);
					r.enabled = false;
				}
				
				InteractiveObject[] objs = transform.GetComponents<InteractiveObject>();
				foreach (InteractiveObject o in objs) {
					allObj.Add(o);
					o.enabled = false;
				}
				objs = transform.GetComponentsInChildren<InteractiveObject>();
				foreach (InteractiveObject o in objs) {
					allObj.Add(o);
					o.enabled = false;
				}
			}
		}
	}
}
