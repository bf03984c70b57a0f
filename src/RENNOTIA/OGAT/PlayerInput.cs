/*
 * Reads the local player's input each frame while the game is in the InGame state. Update casts
 * rays from the mouse through the main camera and places a pointer mesh on the nearest floor hit.
 * It turns the actor toward that pointer, drives the player's car if there is one, and maps mouse
 * buttons and bound keys to shooting, building, object actions, invisibility and the flashlight,
 * depending on the mode's short name and the weapon type. OnGUI writes the movement direction from
 * the same bindings. OnEnable must run first: it publishes the static instance, resolves layer
 * numbers and loads the InputSettings whose keys array every key lookup indexes by InputKey.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace RENNOTIA.OGAT {
public class PlayerInput : MonoBehaviour {

	public Actor _actor;
	public LocalPlayer _localPlayer;

	public Ray _pointerRay;
	public Ray _pointerObjectsRay;
	public LayerMask pointerLayerMask;
	public Transform pointerMesh;
	public Transform pointerMesh2;

	public Transform prefab_guardBot;

	void OnEnable(){
		PlayerInput.instance = this;
		_floorLayer = LayerMask.NameToLayer("floor");
		_floor2Layer = LayerMask.NameToLayer("floor2");
		_objInfoLayer = LayerMask.NameToLayer("ObjInfo");
		_nearestFloor = new RaycastHit();
		settings = new InputSettings();
		settings.LoadSavedConf();
	}

	int _floorLayer = 0;
	int _floor2Layer = 0;
	int _objInfoLayer = 0;
	RaycastHit _nearestFloor;
	ObjectInfo objInfo;

	IEnumerator _exitCar() {
		yield return new WaitForSeconds(0.1f);
		Server.sendGameMsgToServer(NetPlayer.myNetPlayer,"ExitCar",string.Empty,string.Empty,string.Empty);
	}

	void Update() {
		if(_actor == null) return;
		// The LocalPlayer is fetched from the actor once and then reused.
		if(_localPlayer == null) _localPlayer = _actor.GetComponent<LocalPlayer>();

		var en = Game.instance.currentState as State.InGame;
		if(en == null) return;

		var np = NetPlayer.myNetPlayer;
		// This uses the same hp and spectator gate as OnGUI, so a player at 1 hp gets no aiming or
		// actions.
		if(np.hp <= 1) return;
		if(np.spectator) return;
		if(Input.GetMouseButton(2)) return;
		if(PlayerCamera.instance.freeCamActive) return;






		// This must come before the raycasts, because it fills both _pointerRay and
		// _pointerObjectsRay for this frame.
		_computePointerPos();
		transform.position = _actor.transform.position;
		bool flatFloor = false;
		if(flatFloor) {
			RaycastHit rc;
			if(Physics.Raycast(_pointerRay,out rc,100.0f, pointerLayerMask)) {
				pointerMesh.position = rc.point;
			}
		}
		else {
			var hits = Physics.RaycastAll(_pointerRay,100.0f, pointerLayerMask);
			// Resetting the distance to infinity lets the first floor hit win any comparison. If
			// no floor is hit, _nearestFloor keeps the point from the last frame that had one.
			_nearestFloor.distance = Mathf.Infinity;
			foreach(var hit in hits){
				int layer = hit.collider.gameObject.layer;
				if(layer == _floorLayer || layer == _floor2Layer) {
					if(hit.distance < _nearestFloor.distance) {
						_nearestFloor = hit;
					}
				}
			}
			pointerMesh.position = _nearestFloor.point;

			objInfo = null;
			// The object ray keeps the unlowered camera origin. When several ObjInfo colliders or
			// floors are hit, the last one visited sets objInfo and pointerMesh2.
			hits = Physics.RaycastAll(_pointerObjectsRay,100.0f, pointerLayerMask);
			foreach(var hit in hits){
				int layer = hit.collider.gameObject.layer;
				if(layer == _objInfoLayer) {
					objInfo = hit.collider.GetComponent<ObjectInfo>();
					objInfo.showTxt();
				}
				if(layer == _floorLayer || layer == _floor2Layer) {
					pointerMesh2.position = hit.point;
					Debug.DrawLine(_pointerObjectsRay.origin, hit.point,Color.blue,0.0f);
				}
			}
		}


		// The transform was moved to the actor's position above, so the yaw taken here is the
		// direction from the actor to the pointer.
		transform.LookAt(pointerMesh);
		_actor.rotYTarget.val = transform.eulerAngles.y;

		var car = _actor.netPlayer.car;
		if(car != null) {
			car.controls.throttle = Input.GetKey((KeyCode)settings.keys[(int)InputKey.FORWARD]) ? 1 : 0;
			car.controls.brakes = Input.GetKey((KeyCode)settings.keys[(int)InputKey.BACKWARD]) ? 1 : 0;
			// Steering is -1 for left and +1 for right. Holding both keys gives 0.
			car.controls.steering = Input.GetKey((KeyCode)settings.keys[(int)InputKey.LEFT]) ? -1 : 0;
			car.controls.steering += Input.GetKey((KeyCode)settings.keys[(int)InputKey.RIGHT]) ? 1 : 0;

			// The player can leave the car only when its speed is between -5 and 5 kph. The exit
			// message is sent after a 0.1 s delay.
			if(car.kph > -5.0f && car.kph < 5.0f && GetKeyDown(InputKey.ACTION)) {
				Debug.Log("Uscire dall'auto!");
				StartCoroutine(_exitCar());
			}
		}




		// A hotControl of 0 means no IMGUI control owns the mouse, so clicks on GUI elements do
		// not also fire.
		if(GUIUtility.hotControl == 0) {
			var player = NetPlayer.myNetPlayer;

			if(player.weapon != null) {
				// An autoRepeat weapon fires every frame while the button is held and bullets
				// remain. With 0 bullets it falls through to the click branch, so a fresh click
				// still calls doShot.
				if(Input.GetMouseButton(0) && player.weapon.bulletsLeft.val > 0 && player.weapon.settings.autoRepeat) {
					_localPlayer.doShot();
				}
				else if(Input.GetMouseButtonDown(0)) {
					if(player.weapon.settings.weaponType == PlayerWeapon.WeaponType.BUILDTOOLS) {
						// This cast expects the current game mode to be Mode_MAP whenever build
						// tools are held.
						var mapGameMode = (Mode_MAP) Game.instance.gameMode;
						mapGameMode.placeObject();
					}
					else if(Game.instance.gameMode.config.modeNameShort == "SL" && player.team == 1) {
						// In "SL", a team 1 player cannot shoot while the invisible material is in
						// use.
						if(!player.useInvisibleMat) {
							_localPlayer.doShot();
						}
					}
					else {
						_localPlayer.doShot();
					}
				}
			}

			var gameMode = Game.instance.gameMode.config.modeNameShort;
			if(Input.GetMouseButtonDown(1)) {
				// Without a weapon, the player is treated as holding a KNIFE, so the mode checks
				// below decide the action.
				var wpnType = PlayerWeapon.WeaponType.KNIFE;
				if(player.weapon != null) {
					wpnType = player.weapon.settings.weaponType;
				}
				if(wpnType == PlayerWeapon.WeaponType.BUILDTOOLS) {
					var mapGameMode = (Mode_MAP) Game.instance.gameMode;
					mapGameMode.deleteObject();
				}
				else if(gameMode == "RP" || gameMode == "sbTDM" || gameMode == "RAC"){
					if(objInfo != null) {
						objInfo.showActions();
					}
					else {
						Debug.LogWarning("Nessun objInfo!");
					}
				}
				else if(gameMode == "SL" && player.team == 1){
					// Invisibility may be toggled only when inLight is 0, meaning no enabled
					// PointLightCollider light covers the actor, and the player is not in
					// torchlight.
					if(player.actor.inLight == 0 && !player.GetComponentInChildren<SlenderDamageTrigger>().inTorchlight) {
						Server.sendGameMsgToServer(player, "toggleInvisible", string.Empty, string.Empty, string.Empty);
					}
				}
				else {
					if(player.weapon != null && player.weapon.settings.hasFlashlight) {
						_localPlayer.doSpotlight();
					}
				}
			}

			if(GetKeyDown(InputKey.RELOAD)) {
				_localPlayer.doReload();
			}
			if(GetKeyDown(InputKey.FLASHLIGHT)) {
				// The flashlight key has an effect only in the "RP" and "sbTDM" modes.
				if(gameMode == "RP" || gameMode == "sbTDM") {
					_localPlayer.doSpotlight();
				}
			}
		}




	}
	/// <summary>
	/// Both rays start as the same camera ray. Only the floor ray's origin is lowered by 1.5 units;
	/// its direction is unchanged, so the ray meets the floor at a shifted point.
	/// </summary>
	void _computePointerPos() {
		mousePos.x = Input.mousePosition.x;
		mousePos.y = Input.mousePosition.y;

		_pointerRay = Camera.main.ScreenPointToRay(mousePos);
		_pointerObjectsRay = _pointerRay;
		var origin = _pointerRay.origin;
		origin.y -= 1.5f;
		_pointerRay.origin = origin;

		Debug.DrawRay(_pointerRay.origin, _pointerRay.direction * 50, Color.green, 0.0f);
	}

	/// <summary>
	/// The actor's movement is zeroed outside the InGame state so it does not keep the last keys
	/// pressed.
	/// </summary>
	void OnGUI() {
		if(_actor == null) return;
		var en = Game.instance.currentState as State.InGame;
		if(en == null) {
			_actor.movDir.x = 0;
			_actor.movDir.z = 0;
			return;
		}

		var player = NetPlayer.myNetPlayer;
		if(player.hp <= 1 || player.spectator) {
		//хп 1 нужно для того чтобы был трек куда переносить убитого
			_actor.movDir.x = 0;
			_actor.movDir.z = 0;
			return;
		}

		_actor.movDir.x = Input.GetKey((KeyCode)settings.keys[(int)InputKey.LEFT]) ? -1 : 0;
		_actor.movDir.x += Input.GetKey((KeyCode)settings.keys[(int)InputKey.RIGHT]) ? 1 : 0;
		_actor.movDir.z = Input.GetKey((KeyCode)settings.keys[(int)InputKey.FORWARD]) ? 1 : 0;
		_actor.movDir.z += Input.GetKey((KeyCode)settings.keys[(int)InputKey.BACKWARD]) ? -1 : 0;
		// Diagonal input such as (1,0,1) has sqrMagnitude 2 and is scaled to about
		// (0.707,0,0.707), so diagonal movement is no faster. Single-axis input is left as it is.
		if(_actor.movDir.sqrMagnitude > 1.0f) {
			_actor.movDir.Normalize();
		}
	}





	public InputSettings settings;

	/// <summary>
	/// Bindings are stored as ints in settings.keys at the InputKey index and cast to KeyCode for
	/// each Unity query.
	/// </summary>
	public bool GetKey(InputKey key) {
		return Input.GetKey((KeyCode)settings.keys[(int)key]);
	}

	public bool GetKeyDown(InputKey key) {
		return Input.GetKeyDown((KeyCode)settings.keys[(int)key]);
	}

	public bool GetKeyUp(InputKey key) {
		return Input.GetKeyUp((KeyCode)settings.keys[(int)key]);
	}

	public string GetKeyString(InputKey key) {
		return ((KeyCode)settings.keys[(int)key]).ToString();
	}

	public Vector3 mousePos;
	public static PlayerInput instance = null;
}
}
