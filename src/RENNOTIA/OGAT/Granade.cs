/*
 * Simulates a networked thrown explosive from launch to removal. A manager starts launch, which
 * places the object beside the thrower and gives it velocity. Update counts down from maxTime,
 * drives the light and trail curves by elapsed time, and at zero freezes the body, opens an
 * area-damage trigger and plays effects. After the blast, players tracked by the trigger callbacks
 * lose areaDamage per second, with the server broadcasting health and deaths, and the owner's
 * instance reports the explosion and destroys the object after timeAfterExplosion. Collisions play
 * bounce sounds and can deal touch damage or end the countdown early, while OnSerializeNetworkView
 * streams compressed position and velocity to other peers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using RENNOTIA.Util;

namespace RENNOTIA.OGAT 
{
	public class Granade : MonoBehaviour {
		/// <summary>
		/// Serves as the launch delay, the delay before the object is shown, the minimum gap
		/// between bounce sounds and the blend factor when correcting a received position.
		/// </summary>
		const float pauseBeforeLaunch = 0.1f;
	
		/// <summary>
		/// OnEnable resets this to maxTime and Update lowers it each frame. maxTime minus countdown
		/// is the elapsed time, and after the blast its negative is the time since the explosion.
		/// </summary>
		public float countdown = 100f;
		public float maxTime=5;
		public Vector3 force_throw = Vector3.zero;
		public float timeAfterExplosion = 5;
		/// <summary>
		/// GranadeManager sets this after spawning, and it is sent with the explosion message.
		/// </summary>
		[NonSerialized]
		public int weaponIndex = -1;
		
		[HeaderAttribute("Trail gfx")]
		public List<ParticleSystem> trailParticles = new List<ParticleSystem>();
	
		float _lastHitSndTime = 0;
		bool _exploded = false;
		
		public PlayerWeapon.WeaponSound snd_explosion;
		public PlayerWeapon.WeaponSound snd_bounce1;
		
		public Transform explosionFX;
		
		public Transform trailPrefab;
		
		public AnimationCurve lightCurve;
		
		//legacy
		public Light light;
		
		public AnimationCurve trailCurveAnim;
		
		public bool damageOnTouch = false;
		public bool explodeOnTouch = false;
		public int onHitDamage = 100;
		
		/// <summary>
		/// Index of the "actors" layer, cached in OnEnable for the trigger and collision checks.
		/// </summary>
		int _actorLayer;
		
		/// <summary>
		/// Server-side accumulator that makes health rebroadcast about once per second.
		/// </summary>
		float timeFromLastHPUpdate=0;
		
		/// <summary>
		/// OnTriggerEnter fills this list and OnTriggerExit empties it. A player can appear once
		/// for each of its colliders inside the trigger.
		/// </summary>
		[HideInInspector]
		public List<NetPlayer> playersInDamageArea = new List<NetPlayer>();
		/// <summary>
		/// Found in OnEnable from the network view's owner. It is named as the killer in
		/// Server.death and used to skip self-hits.
		/// </summary>
		[HideInInspector]
		public NetPlayer owner;
	
		[HeaderAttribute("Area damage")]
		public float areaDamage;
		public AnimationCurve areaDmgYAnim;
		public Transform areaDmgTrigger;
		
		private TrailRenderer trailRenderer;
		
		private bool _visible = false;
		/// <summary>
		/// Alternates between 0 and 1 on writing, so only every second serialization writes data.
		/// </summary>
		int numSync = 0;
		
		/// <summary>
		/// Renderers start hidden so nothing shows at the spawn point before launch moves the
		/// object. Update reveals them once pauseBeforeLaunch has elapsed.
		/// </summary>
		void OnEnable() {
			
			countdown = maxTime;
			
			_actorLayer = LayerMask.NameToLayer("actors");
			
			Renderer[] rends = gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rends) r.enabled = false;
			
			owner = NetPlayer.findNetPlayer(networkView.owner);
		}
		
		void OnDestroy() {
			
			if(trailRenderer != null) Destroy(trailRenderer.material);
			
		}
		
		/// <summary>
		/// Waits pauseBeforeLaunch, then places the body 1.5 up, 0.5 along dir and 0.2 to the right
		/// of the thrower and clears its velocity. One frame later it sets the throw velocity:
		/// force_throw.y is added to dir.y as lift, and the result is normalized and scaled by
		/// force_throw.z. Example: dir (0,0,1) with force_throw (0,0.5,10) gives (0,0.5,1),
		/// normalized to (0,0.447,0.894), so the velocity is (0,4.47,8.94).
		/// </summary>
		public IEnumerator launch(Vector3 dir, NetPlayer launcher) {
			
			yield return new WaitForSeconds(pauseBeforeLaunch);
			
			Vector3 startPos = launcher.actor.transform.position;
			startPos.y += 1.5f;
			startPos += dir*0.5f;
			startPos += transform.right*0.2f;
			
			transform.position = startPos;
			rigidbody.position = startPos;
			rigidbody.velocity = Vector3.zero;
			yield return null;
			dir.y += force_throw.y;
			rigidbody.velocity = dir.normalized * force_throw.z;
			yield return null;
		}
		
		/// <summary>
		/// Runs its body once, because _visible latches. It enables every child renderer, gives a
		/// random spin of up to 100 on each axis and parents a new trail to the object.
		/// </summary>
		void _showAllRenderers() {
			if(_visible) return;
			Renderer[] rends = gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rends) r.enabled = true;
			
			rigidbody.angularVelocity = new Vector3(UnityEngine.Random.value*100, 
                                               UnityEngine.Random.value*100, 
                                               UnityEngine.Random.value*100);
			
			//createa trail
			Transform t = GameObject.Instantiate(trailPrefab, transform.position, transform.rotation) as Transform;
			t.transform.parent = transform;
			trailRenderer = t.GetComponent<TrailRenderer>();
			
			
			_visible = true;
		}
		
		void Update () {
			countdown -= Time.deltaTime;
			
			//legacy
			if(light != null) light.intensity = lightCurve.Evaluate(maxTime - countdown);
			// Curves are sampled by time since enable, so the light and the trail fade follow the
			// same clock as the fuse.
			if(trailRenderer != null) {
				Color c = trailRenderer.material.GetColor("_TintColor");
				c.a = trailCurveAnim.Evaluate(maxTime -countdown);
				trailRenderer.material.SetColor("_TintColor", c);
			}
			
			if(!_visible && maxTime - countdown > pauseBeforeLaunch) _showAllRenderers();
			
            if (countdown <= 0) {
				// The blast happens once, guarded by _exploded, while countdown keeps falling
				// below zero.
				if(!_exploded) {
					_exploded = true;
					
					
					// Only solid colliders on the object and its children are turned off. Triggers
					// stay on so the damage area keeps reporting players.
					Collider[] colliders = gameObject.GetComponents<Collider>();
					foreach(Collider c in colliders) {
						if(!c.isTrigger) c.enabled = false;
					}
					colliders = gameObject.GetComponentsInChildren<Collider>();
					foreach(Collider c in colliders) {
						if(!c.isTrigger) c.enabled = false;
					}
					
					// Huge drag plus a full position and rotation freeze pin the body where it
					// burst.
					rigidbody.drag = 10000;
					
					renderer.enabled = false;
					rigidbody.rotation = Quaternion.identity;
					transform.rotation = Quaternion.identity;
					rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
					
					if(areaDmgTrigger != null) {
						areaDmgTrigger.collider.enabled = true;
					}
					
					//parcticles can be both child or reference to a scene object
					foreach(ParticleSystem ps in trailParticles) {
						if(ps != null) ps.enableEmission = false;
					}
					//legacy
					if(explosionFX != null) {
						Transform t = GameObject.Instantiate(explosionFX) as Transform;
						t.parent = transform;
						t.localPosition = Vector3.zero;
						t.gameObject.SetActive(true);
					}
					
					playSnd(snd_explosion, 1);
					
					// Only the owning peer reports the blast and schedules removal. The position
					// is sent as three values with two decimals joined by '|', for example
					// "12.30|1.05|-4.00".
					if(networkView.isMine) {
						StartCoroutine(selfDestruct(timeAfterExplosion));
						
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_grenadeExplosion", weaponIndex.ToString(),
						                           string.Format("{0:0.00}|{1:0.00}|{2:0.00}",rigidbody.position.x, rigidbody.position.y,rigidbody.position.z), string.Empty);
					}
				} 
				
            }
			
			if(_exploded) {
				if(areaDmgTrigger != null) {
					// After the blast, -countdown is the number of seconds since the explosion, so
					// the damage trigger's local height follows areaDmgYAnim over time.
					float cd = -countdown;
					Vector3 p = areaDmgTrigger.localPosition;
					float val = areaDmgYAnim.Evaluate(cd);
					p.y = val;
					
					areaDmgTrigger.localPosition = p;
				}
				
				// Destroyed players are dropped before the loop.
				playersInDamageArea.RemoveAll(p => p == null);
				HashSet<NetPlayer> damagedPlayers = new HashSet<NetPlayer>();
				foreach(NetPlayer player in  playersInDamageArea) {
					// A player listed once per collider is damaged only once per frame.
					if(!damagedPlayers.Add(player)) continue;
					// Players under 1 HP count as dead and are skipped.
					if(player.hp<0+1) continue;
				
					// Damage is per second, scaled by frame time: areaDamage 30 at 60 frames per
					// second removes 0.5 per frame.
					float dam = areaDamage * Time.deltaTime ;
					player.hp -= dam;
					if(player.localPlayer!=null && dam>0) player.pain = 1;
					
					// On the server, reaching 1 HP or less pushes the final value to the others
					// and records the kill for owner.
					if(Network.isServer && player.hp <= 0+1) {

						Server.instance.networkView.RPC("C_newHP", RPCMode.Others, player.networkView.viewID ,player.hp);
						Server.death(owner, player);
					}
				}
			}
			
			if(Network.isServer) {
				timeFromLastHPUpdate += Time.deltaTime;
				if(timeFromLastHPUpdate > 1) {
					// Subtracting 1 instead of zeroing keeps the leftover, so updates stay near
					// one per second; for example 1.02 becomes 0.02.
					timeFromLastHPUpdate--;
					foreach(NetPlayer player in playersInDamageArea) {
						if(player.hp<0+1) continue;
						
						Server.instance.networkView.RPC("C_newHP", RPCMode.Others, player.networkView.viewID ,player.hp);
					}
				}
			}
		}
		
		/// <summary>
		/// Plays up to two clips at the object's position. Clip A is weighted by ABMix and clip B
		/// by 1 - ABMix, and both are scaled by volume. Each clip gets volume and pitch jitter of
		/// up to half its random range either way, so A_volume 0.8 with A_volumeRandom 0.2 yields
		/// 0.7 to 0.9.
		/// </summary>
		public void playSnd(PlayerWeapon.WeaponSound snd, float volume) {
			float AB = snd.ABMix;

			if(snd.clip_shotA != null) {
                
                float volumeRandom = snd.A_volumeRandom;
                float volume_final = snd.A_volume + (UnityEngine.Random.value*volumeRandom - volumeRandom/2);

                float pitch = snd.A_pitch;
                float pitchRandom = snd.A_pitchRandom;
                float pitch_final = pitch+ (UnityEngine.Random.value * pitchRandom -pitchRandom/2);
				
                AudioManager.instance.playOneShot(snd.clip_shotA, volume_final*AB*volume, pitch_final, transform.position);
			}
            if (snd.clip_shotB != null)
            {

                float volumeRandom = snd.B_volumeRandom;
                float volume_final = snd.B_volume + (UnityEngine.Random.value*volumeRandom - volumeRandom/2);

                float pitch = snd.B_pitch;
                float pitchRandom = snd.B_pitchRandom;
                float pitch_final = pitch+ (UnityEngine.Random.value * pitchRandom -pitchRandom/2);
				
                AudioManager.instance.playOneShot(snd.clip_shotB, volume_final*(1f-AB)*volume, pitch_final, transform.position);
			}
			
		}
		
		

		IEnumerator selfDestruct(float time) {
			yield return new WaitForSeconds(time);
			
			// Clears the buffered RPCs of this view before the network destroy so they are not
			// replayed to peers joining later.
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(gameObject);
		}
		
		void OnTriggerEnter(Collider other) {

			if(other.gameObject.layer == _actorLayer) {
				// The NetPlayer sits on the parent of the actor collider, and a player may be
				// added once per collider.
				NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if(player != null) {
					playersInDamageArea.Add(player);
				}
			}
		}

		void OnTriggerExit(Collider other) {
			
			if(other.gameObject.layer == _actorLayer) {
				NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if(player != null) {
					// Removes one entry per exiting collider, then the server sends that player's
					// current health to the others.
					playersInDamageArea.Remove(player);
					
					if(Network.isServer) {
						Server.instance.networkView.RPC("C_newHP", RPCMode.Others, player.networkView.viewID ,player.hp);
					}
				}
			}
		}
		void OnCollisionEnter(Collision coll) {
			if(coll.collider.isTrigger) return;

			// Bounce sounds are limited to one per 0.1 s of real time. The volume is relative
			// speed over 12, clamped to 1, squared, then times 0.3: 6 units/s gives 0.5, which
			// gives 0.075.
			float time = Time.realtimeSinceStartup - _lastHitSndTime;
			
			if(time >= pauseBeforeLaunch) {
				_lastHitSndTime = Time.realtimeSinceStartup;


				//sound and bounce
				float force = Mathf.Lerp(0,1, coll.relativeVelocity.magnitude / 12);
				force = Mathf.Clamp01(force);
				
				playSnd(snd_bounce1, force*force*0.3f);
			}
			
			
			//hit stuff
			if(damageOnTouch) {
				//client side safe check
				if(networkView.isMine) {
					
					//shell hit destroyable object
					if(coll.collider.CompareTag("BreakableObject")) {
						// BreakableObject sits on the collider's parent, and its UID goes to the
						// server with the full onHitDamage.
						BreakableObject o = coll.collider.transform.parent.GetComponent<BreakableObject>();
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_breakObjBomb",
						                           o.UID, onHitDamage.ToString(), "");
					}
					
					//shel hit someone
					if(coll.gameObject.layer == _actorLayer) {
						NetPlayer target = coll.gameObject.transform.parent.GetComponent<NetPlayer>();
						// Hitting the owner returns at once, which also skips the explodeOnTouch
						// check below. Other players are reported with half of onHitDamage.
						if(owner == target) return; //you cacan't shoot yourself by throwing a knife!
						
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_throwHit", target.profile.uid, (onHitDamage/2f).ToString(), "");
					}
				}
				
				// explodeOnTouch is checked only when damageOnTouch is set. Contacts in the first
				// 0.05 s after enable are ignored; after that, countdown is set to 0 so the next
				// Update explodes.
				if(explodeOnTouch) {
					float time2HIT = maxTime - countdown;
					if(!_exploded && time2HIT>0.05f) {
						countdown = 0;
					}
				}
			}
		}
		
		/// <summary>
		/// Every second write sends the position as three shorts from Utils.encodePlayerPos over
		/// Config.mapSize. It sends the velocity as one int packing three bytes, each mapping a
		/// component into -20 to 20, plus a zero info byte. Readers ignore a zero position and snap
		/// when more than 0.5 off. They then move 10 percent toward the received position and 70
		/// percent toward the received velocity.
		/// </summary>
		void OnSerializeNetworkView( BitStream stream, NetworkMessageInfo info ) {
			
			Vector3 pos = Vector3.zero;
			float mag = 20;
			byte bvelX, bvelY, bvelZ, binfo=0;
			
		
			if(stream.isWriting) {
				numSync = (numSync+1)%2;
				if(numSync != 0) return;
				
				pos = rigidbody.position;
				
				
				//short version
				short xpos = Utils.encodePlayerPos(pos.x, Config.mapSize);
				stream.Serialize(ref xpos);
				short ypos = Utils.encodePlayerPos(pos.y, Config.mapSize);
				stream.Serialize(ref ypos);
				short zpos = Utils.encodePlayerPos(pos.z, Config.mapSize);
				stream.Serialize(ref zpos);
				
				bvelX = Utils.float2byte(rigidbody.velocity.x, -mag, mag);
				bvelY = Utils.float2byte(rigidbody.velocity.y, -mag, mag);
				bvelZ = Utils.float2byte(rigidbody.velocity.z, -mag, mag);
				
				int data = Utils.packBytes(bvelX, bvelY, bvelZ, binfo);

				stream.Serialize(ref data);
				
			} else {
				numSync++;
				
				short xpos=0;
				stream.Serialize(ref xpos);
				pos.x = Utils.decodePlayerPos(xpos, Config.mapSize);
				short ypos=0;
				stream.Serialize(ref ypos);
				pos.y = Utils.decodePlayerPos(ypos, Config.mapSize);
				short zpos=0;
				stream.Serialize(ref zpos);
				pos.z = Utils.decodePlayerPos(zpos, Config.mapSize);
				

				if(pos != Vector3.zero) {
					if(Vector3.Distance(rigidbody.position, pos) > 0.5f) {
						transform.position = pos;
						rigidbody.position= pos;
					}
					rigidbody.position = Vector3.Lerp(rigidbody.position, pos, pauseBeforeLaunch);
				}
				
				int data = 0;
				stream.Serialize(ref data);
				Utils.unpackBytes((uint)data,out bvelX, out bvelY, out bvelZ, out binfo);
				
				// pos is reused here to hold the decoded velocity.
				pos.x = Utils.byte2float(bvelX, -mag, mag);
				pos.y = Utils.byte2float(bvelY, -mag, mag);
				pos.z = Utils.byte2float(bvelZ, -mag, mag);
				
				rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, pos, 0.7f);
			}
		}
	}
}
