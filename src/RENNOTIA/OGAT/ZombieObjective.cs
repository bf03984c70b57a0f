/*
 * A breakable brain objective for the zombie mode. It tracks whether the local player stands in
 * its trigger, lets a team-1 player start eating once hp is at most 1, runs a countdown on every
 * client, and on the server sends "brainEaten" when the countdown expires. Start, breakGlass and
 * brainEaten switch between the full, broken and empty models. startCountdown, stopCountdown and
 * brainEaten drive the eating state, which OnGUI reads to show prompts, an hp bar or a progress
 * bar. Messages are sent through Server.sendGameMsgToServer and carry the objective's UID.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
	public class ZombieObjective : MonoBehaviour {
		public bool localPlayerNear = false;
		public string UID = string.Empty;
		public string objectName = string.Empty;
		public float hp = 100.0f;
		public float maxHP = 100.0f;
		public float countdown = 1000.0f;
		public float maxCountdown = 15.0f;
		public Transform model_full;
		public Transform model_broken;
		public Transform model_empty;
		public AudioClip sfx_glassBroken;
		public AudioClip sfx_glassHit;
		public AudioSource sfx_brainEat;
		public AudioSFXSettings audioSettings;

		private int _actorLayer;
		public bool _countdownStarted = false;
		public NetPlayer _eater = null;
		public bool isLocalEating = false;

		/// <summary>
		/// Does a linear scan over all live objectives and returns the first match, so UIDs need to
		/// be unique; an unknown UID throws an exception rather than returning null.
		/// </summary>
		public static ZombieObjective findByUID(string uid)
		{
			ZombieObjective[] obs =  FindObjectsOfType(typeof(ZombieObjective)) as ZombieObjective[];
			foreach(ZombieObjective ob in obs) {
				if(ob.UID == uid) {
					return ob;
				}
			}


			throw new System.Exception("ZombieObjective not found");
		}

		// Use this for initialization
		void Start () {
			// hp is reset to maxHP here, so any inspector value of hp is overwritten.
			hp = maxHP;
			_actorLayer = LayerMask.NameToLayer("actors");

			model_full.gameObject.SetActive(true);
			model_broken.gameObject.SetActive(false);
			model_empty.gameObject.SetActive(false);

		}
		
		/// <summary>
		/// Only colliders on the actors layer that carry LocalPlayer on the same object count as
		/// the local player.
		/// </summary>
		void OnTriggerEnter(Collider other) {
			if(other.gameObject.layer == _actorLayer) {
				LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
				if(lp!=null) {
					localPlayerNear = true;
				}
			}
		}
		
		void OnTriggerExit(Collider other) {
			if(other.gameObject.layer == _actorLayer) {
				LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
				if(lp!=null) {
					localPlayerNear = false;
					// Leaving the trigger while eating sends stopEating once and clears the local
					// flag.
					if(isLocalEating) {
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer,"stopEating",UID,string.Empty,string.Empty);
						isLocalEating = false;
					}
				}
			}
		}

		/// <summary>
		/// Restarts the countdown from maxCountdown, turns the eater's actor to face the brain and
		/// plays the eating sound at the configured volume.
		/// </summary>
		public void startCountdown(NetPlayer eater) {
			_eater = eater;
			_countdownStarted = true;
			countdown = maxCountdown;
			_eater.actor.setFaceTarget(transform.position);

			sfx_brainEat.volume = audioSettings.brain_eat;
			sfx_brainEat.Play();
		}

		/// <summary>
		/// Resets to the not-eating state; _eater is null-checked, so this can be called when no
		/// one is eating.
		/// </summary>
		public void stopCountdown() {
			sfx_brainEat.Stop();

			if(_eater!=null)
				_eater.actor.resetFaceTarget();
			
			_eater = null;
			_countdownStarted = false;
			isLocalEating = false;
			countdown = maxCountdown;
		}

		// Update is called once per frame
		void Update () {
			if(_countdownStarted) {
				// The countdown ticks down on every client, but only the server sends brainEaten
				// once it reaches zero.
				countdown -= Time.deltaTime;
				if(Network.isServer && countdown <= 0.0f) {
					//object was eaten, victory for the zombie
					Server.sendGameMsgToServer(_eater,"brainEaten",UID,string.Empty,string.Empty);
				}

			}
			// Eating starts only when the local player is on team 1, is inside the trigger, hp is
			// at most 1, no eating is in progress, and ACTION was pressed this frame.
			// _countdownStarted is set locally at once so the same press is not sent twice.
			if(NetPlayer.myNetPlayer.team == 1 && localPlayerNear && hp <= 1.0f && !_countdownStarted && PlayerInput.instance.GetKeyDown(InputKey.ACTION)) {
				Server.sendGameMsgToServer(NetPlayer.myNetPlayer,"startEating",UID,string.Empty,string.Empty);	
				_countdownStarted = true;
				isLocalEating = true;
			}
			// Releasing ACTION stops only an eating action that this client started.
			if(PlayerInput.instance.GetKeyUp(InputKey.ACTION) && _countdownStarted && isLocalEating) {
				Server.sendGameMsgToServer(NetPlayer.myNetPlayer,"stopEating",UID,string.Empty,string.Empty);
				isLocalEating = false;
			}
		}

		void drawEatingBar() {
			Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
			
			// WorldToScreenPoint measures y from the bottom, so Screen.height minus y converts it
			// to GUI coordinates. The bar is 5% of the screen width, centred, and 20 px above the
			// object.
			Rect labelRect = new Rect(screenPos.x,Screen.height-screenPos.y, Screen.width*0.05f , 6.0f);
			labelRect.x -= labelRect.width/2;
			labelRect.y -= 20.0f;
			
			GUI.Label(labelRect,"label","Timed Action BG");
			// fill grows from 0 to 1 as countdown falls from maxCountdown to 0. For example, with
			// 15 s total and 6 s left, fill is 0.6. Bars narrower than 2 px are not drawn.
			float fill = 1.0f - countdown / maxCountdown;
			labelRect.width *= fill;
			if(labelRect.width > 2.0f)
				GUI.Label(labelRect,"label","Timed Action FG");
		}


		void OnGUI() {
			GUI.depth = 90;
			// Nothing is drawn once the brain has been eaten.
			if(model_empty.gameObject.activeInHierarchy)
				return;

			// While someone eats, team 1 sees the progress bar, plus a protect message unless this
			// client is the eater.
			if(_eater!=null && NetPlayer.myNetPlayer.team == 1)
			{

				GUI.skin = Game.instance.guiSkin;
				if(!_eater.networkView.isMine) {
					string msg = string.Format("<color={0}>{1}</color> is eating the brain, protect him!","#d57801",_eater.profile.username);
					_drawMsg(msg);
				}			
				drawEatingBar();
				return;
			}

				

			if(!localPlayerNear)
				return;





			GUI.skin = Game.instance.guiSkin;
			//msg
			if(NetPlayer.myNetPlayer.team == 0)
			{
				string msg = string.Format("Protect the <color={0}>{1}</color> from the zombies","#d57801",objectName);
				_drawMsg(msg);

			}
			else
			{				
				if(model_broken.gameObject.activeInHierarchy)
				{
					string key = PlayerInput.instance.GetKeyString(InputKey.ACTION);
					string msg = string.Format("Press <color={0}>{1}</color> to eat the <color={0}>Big Brain</color>","#d57801",key);
					_drawMsg(msg);

				}
				else
				{
					string msg = string.Format("Destroy the <color={0}>Big Brain</color> protection","#d57801",objectName);
					_drawMsg(msg);
				}

			}

			if(hp > 0.0f)
			{
				
				Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
				
				Rect labelRect = new Rect(screenPos.x,Screen.height-screenPos.y, Screen.width*0.05f , 6.0f);
				labelRect.x -= labelRect.width/2;
				labelRect.y -= 20.0f;
				
				GUI.Label(labelRect,"label","Timed Action BG");
				// Example: hp 40 of maxHP 100 draws the foreground at 40% of the bar width.
				float fill = hp/maxHP;
				labelRect.width *= fill;
				if(labelRect.width > 2.0f)
					GUI.Label(labelRect,"label","Timed Action FG");
			}
		}


		void _drawMsg(string msg_color)
		{
			// A full-width strip 50 px tall at y=50; centring a full-width rect leaves x at 0.
			Rect rect = new Rect(0,0,Screen.width,50f);
			rect.x = (Screen.width-rect.width)/2;
			rect.y = 50;			
			
			// A black copy with the colour tags stripped, offset by 2 px, gives the coloured
			// message a shadow.
			GUI.color = Color.black;
			rect.x+=2;
			rect.y+=2;
			GUI.Label(rect,msg_color.getUncoloredString(),"InGame msg");
			GUI.color = Color.white;
			rect.x-=2;
			rect.y-=2;
			GUI.Label(rect,msg_color,"InGame msg");
		}

		public void breakGlass() {
			model_full.gameObject.SetActive(false);
			model_broken.gameObject.SetActive(true);
			model_empty.gameObject.SetActive(false);

			AudioManager.instance.playOneShot(sfx_glassBroken,audioSettings.brain_glass_broken,1.0f,this.transform.position);
		}

		public void playGlassHit() {
			
			// The random factor between 0.7 and 1.0 multiplies audioSettings.brain_glass_hit, and
			// a value between 0.95 and 1.05 goes in the third argument.
			float glass_hit_pitch = 0.7f + Random.value * 0.3f; 
			float vol = 0.95f + Random.value * 0.10f;
			AudioManager.instance.playOneShot(sfx_glassHit,audioSettings.brain_glass_hit * glass_hit_pitch,vol,this.transform.position);
		}
		
		/// <summary>
		/// Unlike stopCountdown, this dereferences _eater without a check and leaves countdown
		/// unchanged. Switching to the empty model makes OnGUI draw nothing from then on.
		/// </summary>
		public void brainEaten() {
			sfx_brainEat.Stop();
		
			_eater.actor.resetFaceTarget();
			_eater = null;
			_countdownStarted = false;
			model_full.gameObject.SetActive(false);
			model_broken.gameObject.SetActive(false);
			model_empty.gameObject.SetActive(true);
		}
	}
}
