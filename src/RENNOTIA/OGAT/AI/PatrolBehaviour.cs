/*
 * Drives a guard bot on the owning client: it walks between GuardPOI markers along NavMesh paths
 * and stops to face visible enemies. The think coroutine runs once a second, filters
 * GuardVision.nearPlayers into _enemyList, and either picks an enemy to face or a new POI.
 * FixedUpdate then steers bot.movDir and bot.rotYTarget along _waypointsToPOI. Reaching the last
 * waypoint schedules _choosePOI two seconds later, which starts the next leg. While bot.hp is 1 or
 * less the bot neither moves nor thinks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA.OGAT.AI
{
	public class PatrolBehaviour : MonoBehaviour 
	{
		public GuardPOI _targetPOI;
		public GuardVision _vision;
		public List<GuardPOI> _poiList = new List<GuardPOI>();
		List<Vector3> _waypointsToPOI = new List<Vector3>();
		List<NetPlayer> _enemyList= new List<NetPlayer>();
		NetPlayer enemy;
		public Bot bot;
		public LayerMask navMeshMask;

		public float randomLookAngle1 = 0f;
		public float randomLookAngle2 = 0f;

		void OnEnable()
		{
			// Non-owners are disabled and skip the setup below, including starting think.
			if(! networkView.isMine)
			{
				enabled = false;
				return;
			}

			_targetPOI = null;
			// Collected once on enable, so GuardPOIs created later are not patrolled.
			GuardPOI[] pois = FindObjectsOfType(typeof(GuardPOI)) as GuardPOI[];
			_poiList.Clear();
			_poiList.AddRange(pois);

			StartCoroutine(think());
		}

		void OnDisable()
		{
			StopAllCoroutines();
			_targetPOI = null;
			_waypointsToPOI.Clear();
		}
		
		void FixedUpdate()
		{
			if(bot.hp <= 1f)
			{
				bot.movDir = Vector3.zero;
				return;
			}

			if(_targetPOI != null)
				_handleWaypoints();

			foreach(NetPlayer pl in _enemyList)
			{
				Debug.DrawLine(transform.position, pl.actor.transform.position, Color.red);
			}
		}

		IEnumerator think()
		{
			WaitForSeconds pauseTime = new WaitForSeconds(1);

			while(true)
			{				
				yield return pauseTime;
				
				if(bot.hp <= 1f)
					continue;

				_enemyList.Clear();

				foreach(NetPlayer np in _vision.nearPlayers)
				{
					if(np == null)
						continue;

					// Players on team 0, outside light, or farther than 20 units are not enemies
					// even inside the vision trigger.
					if(np.team == 0)
						continue;

					if(np.actor.inLight <= 0)
						continue;
				
					if(Vector3.Distance(np.transform.position, transform.position) > 20)
						continue;
				
					if(! _enemyList.Contains(np))
						_enemyList.Add(np);
				}

				// An enemy that no longer passes the filters is dropped, letting the bot return to
				// patrolling.
				if(enemy != null && ! _enemyList.Contains(enemy))
				{
					Debug.Log("ho perso di vista il nemico");
					enemy = null; // was removed
				}

				if(_enemyList.Count > 0)
					_chooseEnemy();

				if(enemy != null)
					_attackEnemy();
				else if(_targetPOI == null)
					_choosePOI();
			}
		}

		void _chooseEnemy()
		{
			Debug.Log("Choosing enemy");
			_targetPOI = null;
			_waypointsToPOI.Clear();
			// The first listed player is taken on every tick, so the target changes whenever
			// another player comes first.
			enemy = _enemyList[0];
		}


		void _attackEnemy()
		{
			float heading= RENNOTIA.Util.Utils.computeActorHeading(enemy.actor.transform.position - transform.position);
			bot.rotYTarget = heading;
			bot.movDir = Vector3.zero;
		}

		void _choosePOI()
		{
			Debug.Log("[bot] choose POI");
			GuardPOI candidatePOI = null;

			// Up to 10 random picks, stopping early at one more than 5 units (XZ) from the current
			// target; when _targetPOI is null, as when think calls this, the tenth pick is used.
			// _poiList must hold at least one GuardPOI.
			for(int i = 0 ; i < 10 ; i++)
			{
				candidatePOI = _poiList[Random.Range(0, _poiList.Count)];
				
				if(_targetPOI != null && _distance2d(candidatePOI.transform.position, _targetPOI.transform.position) > 5)
					break;
			}
			
			_targetPOI = candidatePOI;			

			_pathFindToPOI();
		}

		void _pathFindToPOI()
		{
			_waypointsToPOI.Clear();

			for(int n = 0; n < 5; n++)
			{
				Vector3[] points = _findPath(rigidbody.position, _targetPOI.transform.position, "Go to POI");
				
				if(points == null)
				{
					Debug.Log("Non trovo un path per raggiungere il POI");
					// The target is cleared so that think picks a new POI and retries on its next tick.
					_targetPOI = null;
					return;
				}
				else
				{
					foreach(Vector3 pt in points)
						_waypointsToPOI.Add(pt);

					return;
				}
			}
		}

		Vector3[] _findPath(Vector3 fromPos, Vector3 toPos, string why)
		{
			Debug.Log("PF getPath: "+why);
			int layerMask = navMeshMask.value;
			NavMeshHit navHit;

			// The start must lie within 10 units of the NavMesh in the masked areas, otherwise
			// null is returned.
			bool onMesh = NavMesh.SamplePosition(fromPos, out navHit, 10, layerMask);

			if(onMesh)
			{
				NavMeshPath path = new NavMeshPath();
				
				if(NavMesh.CalculatePath(fromPos, toPos, layerMask, path))
				{
					// A partial path is still returned after logging, so the bot may stop short of
					// the POI.
					if(path.status != NavMeshPathStatus.PathComplete)
						Debug.LogError(path.status);
					
					return path.corners;
				}
				else
				{
					Debug.LogWarning("Errore nella creazione del path");
				}
			}

			return null;
		}

		static float _distance2d(Vector3 a, Vector3 b)
		{
			return Mathf.Sqrt((a.x-b.x) * (a.x-b.x) + (a.z-b.z) * (a.z-b.z));
		}

		void _handleWaypoints()
		{
			Vector3 myPos = rigidbody.position;

			if(_waypointsToPOI.Count > 0)
			{
				float dist = _distance2d(_waypointsToPOI[0], myPos);

				// Example: at (0,3,0) with next corner (0.3,0,0.3), the XZ distance is about 0.42,
				// so the corner counts as reached despite the height gap.
				if (dist < 0.5f)
				{
					_waypointsToPOI.RemoveAt(0);

					if(_waypointsToPOI.Count == 0)
					{
						Debug.LogWarning("Arrivato al POI!");
						bot.movDir = Vector3.zero;
						bot.rotYTarget = _targetPOI.transform.eulerAngles.y;
						// _targetPOI stays set during the 2-second wait, so the bot keeps turning
						// toward the POI's facing and _choosePOI then prefers a POI more than 5
						// units away.
						Invoke("_choosePOI", 2);
					}
				}
			}

			if(_waypointsToPOI.Count > 0)
				bot.movDir = (_waypointsToPOI[0] - myPos).normalized;

			// Within 5 units the bot turns 5% per step toward the POI's own y rotation; otherwise,
			// while moving, 5% toward its travel heading.
			if(Vector3.Distance(myPos, _targetPOI.transform.position) < 5f)
			{
				bot.rotYTarget = Mathf.LerpAngle(bot.rotYTarget, _targetPOI.transform.eulerAngles.y, 0.05f);
			}
			else if(bot.movDir.magnitude > 0.2f)
			{
				float heading = RENNOTIA.Util.Utils.computeActorHeading(bot.movDir.normalized);
				bot.rotYTarget = Mathf.LerpAngle(bot.rotYTarget, heading, 0.05f);
			}
			
			randomLookAngle1 += Time.fixedDeltaTime * 100f;
			if (randomLookAngle1 > 360)
				randomLookAngle1 -= 360;

			randomLookAngle2 += Time.fixedDeltaTime * 130f;
			if (randomLookAngle2 > 360)
				randomLookAngle2 -= 360;
		
		
			// The two sines, advancing 100 and 130 degrees per second, add at most 2 degrees (both
			// phases at 90 give +2); the sum is written back into rotYTarget and becomes the next
			// step's starting angle.
			float rotY = bot.rotYTarget + Mathf.Sin(Mathf.Deg2Rad * randomLookAngle1) + Mathf.Sin(Mathf.Deg2Rad * randomLookAngle2);
			
			if (rotY > 360)
				rotY -= 360;
			else if (rotY < 0)
				rotY += 360;
					
			bot.rotYTarget = rotY;
		}

		void OnGUI()
		{
			Rect r = new Rect(100,0,200,200);
			GUILayout.BeginArea(r);

			GUILayout.Label("<b>Near players</b>");
			
			foreach(NetPlayer pl in _vision.nearPlayers)
				GUILayout.Label("    Near: "+pl.profile.username);
			
			GUILayout.Label("<b>Enemy list</b>");
			
			foreach(NetPlayer e in _enemyList)
				GUILayout.Label("    Enemy: "+e.profile.username);
			
			GUILayout.Label("Enemy: "+(enemy != null ? enemy.profile.username : string.Empty));
			GUILayout.Label("POI: "+_targetPOI);

			GUILayout.EndArea();
		}
	}
}
