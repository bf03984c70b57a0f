/*
 * Keeps the list of NetPlayers whose actor colliders on the actors layer are inside this object's
 * trigger, skipping its own Actor; PatrolBehaviour reads nearPlayers once a second to pick
 * enemies.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA.OGAT.AI
{
	public class GuardVision : MonoBehaviour 
	{
		Actor _actor;
		int _actorLayer;
		public List<NetPlayer> nearPlayers= new List<NetPlayer>();
		public float maxDistance = 15;

		void OnEnable()
		{
			_actor = GetComponent<Actor>();
			_actorLayer = LayerMask.NameToLayer("actors");
			nearPlayers.Clear();
		}

		void OnTriggerEnter(Collider other)
		{
			if(other.gameObject.layer != _actorLayer)
				return;

			Actor actor = other.gameObject.GetComponent<Actor>();
			
			if(actor == null)
				return;
			
			if(actor == _actor)
				return;
			
			// The NetPlayer sits on the actor's parent; if the parent has none, a null entry can
			// be added, which PatrolBehaviour's think skips.
			NetPlayer pl = actor.transform.parent.GetComponent<NetPlayer>();

			if(! nearPlayers.Contains(pl))
				nearPlayers.Add(pl);
		}

		void OnTriggerExit(Collider other)
		{
			if(other.gameObject.layer != _actorLayer)
				return;
			
			Actor actor = other.gameObject.GetComponent<Actor>();
			
			if(actor == null)
				return;
			
			if(actor == _actor)
				return;
			
			NetPlayer pl = actor.transform.parent.GetComponent<NetPlayer>();

			nearPlayers.Remove(pl);
		}
	}
}
