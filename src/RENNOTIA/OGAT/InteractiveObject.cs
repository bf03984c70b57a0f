/*
 * Lets the local player use a scene object from inside its trigger. At start, each object
 * registers with the scene's InteractiveObjectManager. Entering with a player on an allowed team
 * shows a key prompt, and any other team sees otherText. Pressing the action key tells the server
 * and then runs use locally, which plays the sound and passes the mine flag to every target.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class InteractiveObject : MonoBehaviour {
	
		public enum UsableBy {GUARD, THIEF, ALL}
	
		public AudioSFXSettings audioSFXSettings;
		public InteractiveObjectTarget[] targets;
		public AudioClip sound;
		public string text = "Press <color=#d57801>[E]</color> to use the object";
		public string otherText = "";
		public string objName = "object";
		public string id = "obj_01";
		public UsableBy usableBy = UsableBy.ALL;
		public float soundVolume = 1;
		
		int _actorLayer;
		bool showActionMsg = false;
		bool _showOtherMsg = false;

		void OnEnable() {
			
			string key = PlayerInput.instance.GetKeyString(InputKey.ACTION);
			
			// Rebuilds the prompt from the bound action key and objName, replacing the text set in
			// the inspector.
			text = string.Format("Press <color=#d57801>[{0}]</color> to use the {1}", key, objName);
		}
		
		void Start() {
			
			if(audioSFXSettings == null) {
				Debug.LogError("AudioSFXSettings not found");
				// Debug.Break pauses the editor so that missing settings get noticed.
				Debug.Break();
			}
			
			InteractiveObjectManager iom = FindObjectOfType(typeof(InteractiveObjectManager)) as InteractiveObjectManager;
			// Registering makes the object findable by id through the manager.
			iom.register(this);
			
			_actorLayer = LayerMask.NameToLayer("actors");
		}
		
		void Update() {
		
			// showActionMsg also acts as the in-range flag, so the key works only while the local
			// player is inside the trigger on an allowed team.
			if(showActionMsg && PlayerInput.instance.GetKeyDown(InputKey.ACTION)) {
				Server.useObject(NetPlayer.myNetPlayer, this);
				
				use(true);
			}
		}
		
		public void use(bool mine) {
			
			AudioManager.instance.playOneShot(sound, soundVolume*audioSFXSettings.interactiveObject, 1, transform.position);
			
			foreach(InteractiveObjectTarget t in targets) {
				t.OnObjectUsed(mine);
			}
		}
		void OnTriggerEnter(Collider other) {
			
			if(other.gameObject.layer != _actorLayer) return;
			
			// Reacts only to colliders carrying a LocalPlayer component. Team 0 matches GUARD and
			// team 1 matches THIEF.
			LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
			
			if(lp != null) {
				if(usableBy == UsableBy.ALL ||
					(NetPlayer.myNetPlayer.team==0 && usableBy==UsableBy.GUARD) ||
					(NetPlayer.myNetPlayer.team==1 && usableBy==UsableBy.THIEF)) {
					
					showActionMsg = true;
					
				} else {
					_showOtherMsg = true;
				}
				
			}
		}
		void OnTriggerExit(Collider other) {
			
			if(other.gameObject.layer != _actorLayer) return;
			
			LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
			
			if(lp != null) {

				// Leaving clears both prompts.
				showActionMsg = false;
				_showOtherMsg = false;
				
			}
		}
		
		void OnGUI() {
			if(!showActionMsg && !_showOtherMsg) return;
			if(NetworkGame.instance == null) return;
			
			GUI.skin = Game.instance.guiSkin;
			
			if(showActionMsg) _drawMsg(text);
			if(_showOtherMsg) _drawMsg(otherText);
		}
		
		void _drawMsg(string msg) {
			Rect r = new Rect(0,0, Screen.width, 50);
			r.x = (Screen.width - r.width)/2;
			r.y = 50;
			
			
			// First draws a black copy with color tags stripped, 2 px down and right, as a shadow,
			// so rich-text colors do not tint it. The colored text then goes on top at the
			// original spot.
			GUI.color = Color.black;
			r.x+=2;
			r.y+=2;
			
			GUI.Label(r, Util.Utils.getUncoloredString(msg), "InGame msg");
			
			
			GUI.color = Color.white;
			r.x-=2;
			r.y-=2;
			GUI.Label(r, msg, "InGame msg");
		}
	}
}
