/*
 * Sets an actor's slowdown flag when a collider on the actors layer enters this trigger and clears
 * it on exit. The local player is affected only when its player class has walkableWindow set,
 * while remote players are affected unconditionally.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class ThiefSlowdownTrigger : MonoBehaviour 
	{
		private int _actorLayer;

		/// <summary>
		/// The layer index is looked up again on every enable, before any trigger callbacks run.
		/// </summary>
		void OnEnable()
		{
			_actorLayer = LayerMask.NameToLayer("actors");
		}

		void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == _actorLayer)
			{
				Debug.Log("Slow Trigger enter");
				// Set slowdown = true
				LocalPlayer player = other.gameObject.GetComponent<LocalPlayer>();
				if (player != null)
				{
					// The check reads the class of NetPlayer.myNetPlayer, not of the entering
					// object.
					if(NetPlayer.myNetPlayer.playerClass.walkableWindow)
					{
						player.GetComponent<Actor>().slowdown = true;
					}
				}
				else
				{
					// Actor should be RemotePlayer
					RemotePlayer remotePlayer = other.gameObject.GetComponent<RemotePlayer>();
					if (remotePlayer != null)
					{
						remotePlayer.GetComponent<Actor>().slowdown = true;
					}
				}
			}
		}

		/// <summary>
		/// Mirrors OnTriggerEnter with the same layer and class checks, resetting slowdown to
		/// false.
		/// </summary>
		void OnTriggerExit(Collider other)
		{
			if (other.gameObject.layer == _actorLayer)
			{
				// Set slowdown = false
				LocalPlayer player = other.gameObject.GetComponent<LocalPlayer>();
				if (player != null)
				{
					if(NetPlayer.myNetPlayer.playerClass.walkableWindow)
                	{
						player.GetComponent<Actor>().slowdown = false;
					}
				}
				else
				{
					// Actor should be RemotePlayer
					RemotePlayer remotePlayer = other.gameObject.GetComponent<RemotePlayer>();
					if (remotePlayer != null)
					{
						remotePlayer.GetComponent<Actor>().slowdown = false;
					}
				}
			}
		}
	}
}
