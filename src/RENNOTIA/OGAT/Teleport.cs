using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// Moves the local player to outTeleport when it enters this trigger. teamAllowed values other
	/// than 0 or 1 let every team through.
	/// </summary>
	public class Teleport : MonoBehaviour 
	{
		public Transform outTeleport;

		[HideInInspector]
		public int _actorLayer;

		public AudioClip sound_exit;

		public bool isIn = true;
		
		public int teamAllowed = -1; // -1 = any team  0 = team A only  1 = team B only

		void Start()
		{
			_actorLayer = LayerMask.NameToLayer("actors");
		}

		void OnTriggerEnter(Collider other)
		{
			if (outTeleport == null)
				return;

			if (other.gameObject.layer == _actorLayer)
			{
				// Actor-layer colliders are expected on a child object, with the NetPlayer on its
				// parent.
				NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if (player != null)
				{
					if (teamAllowed == 0 && player.team != (int)Team.TEAM.BLUE)
						return;

					if (teamAllowed == 1 && player.team != (int)Team.TEAM.RED)
						return;

					// If self local player -> teleport to outTeleport position
					if (player == NetPlayer.myNetPlayer)
					{
						// Make sure I am teleported at the same 'height'
						float height = player.actor.transform.position.y;
						Vector3 pos_outTeleport = outTeleport.transform.position;
						pos_outTeleport.y = height;
						player.actor.transform.position = pos_outTeleport;

						if (sound_exit != null)
						{
							// The exit sound plays at the exit point, not at the entrance.
							AudioManager.instance.playOneShot(sound_exit, 0.3f, 0.8f, pos_outTeleport);
						}
					}
				}
			}
		}
	}
}
