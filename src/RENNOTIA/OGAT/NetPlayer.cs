/*
 * Represents one networked participant as a persistent Unity component that owns team, class,
 * loadout, stats, per-player properties and the spawned local or remote character body. Start
 * spawns the body, and OnEnable registers the instance in the shared static players list. For the
 * owner, OnEnable also records the instance in myNetPlayer and sends profile info once a nonzero
 * stok exists. On each sync tick OnSerializeNetworkView writes the owner's compact player or car
 * state, and remote copies decode it into lastNetPos_* targets that FixedUpdate blends toward.
 * OnLevelWasLoaded resets per-level state and rebuilds weapons and model, while the show* methods
 * and OnGUI draw hit effects, names, chat bubbles and icons.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{ 
/// <summary>
/// Instances order by descending win ratio through CompareTo, so sorting a list of them puts the
/// best ratio first.
/// </summary>
public class NetPlayer : MonoBehaviour, IComparable 
{	
	/// <summary>
	/// Set in OnEnable to the instance whose network view is owned here. Checks elsewhere compare
	/// against its team and spectator flag, so remote players rely on it when they draw or apply
	/// materials.
	/// </summary>
	static public NetPlayer myNetPlayer = null;
	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable. The static lookups and the level reset in
	/// _resetPropertiesAndInventory scan it.
	/// </summary>
	static public List<NetPlayer> players = new List<NetPlayer>();
	public const int team_blue = (int)Team.TEAM.BLUE, team_red = (int)Team.TEAM.RED;
	
	/// <summary>
	/// Each car velocity component is packed into one char over -30..30, and the sender and the
	/// receiver must use the same bound.
	/// </summary>
	const float maxSyncVelocity = 30f;
	/// <summary>
	/// Each car angular velocity component is packed into one char over -8..8, with the same bound
	/// on both ends.
	/// </summary>
	const float maxSyncAngVelocity = 8f;
	
	
	#region Misc
	/// <summary>
	/// Set to 1 when the local victim is hurt, and FixedUpdate lowers it by 1.5 per second, so a
	/// full hit fades in about 0.67 s. It never goes below 0.
	/// </summary>
	public float pain = 0;
	
	[HeaderAttribute("___Config___")]
	// assets
	public ParticleSystem bulletHitEnvironmentPrefab;
	public ParticleSystem bulletHitPlayerPrefab;
	/// <summary>
	/// Created on first use and then moved and re-emitted, so one particle system per player serves
	/// all hits of that kind.
	/// </summary>
	ParticleSystem bulletHitEnvPS;
	ParticleSystem bulletHitPlayerPS;
	
	// Character prefabs
	public Transform localPlayerPrefab;
	public Transform remotePlayerPrefab;
	
	#region GUI
	[HeaderAttribute("___GUI___")]
	public GUIStyle styleName;
	public GUIStyle styleNameBlack;
	public GUIStyle styleQuickChat;
	Rect chatRect;
	/// <summary>
	/// An empty string means no bubble. OnGUI clears the message 5 seconds after _teamChatMsgTime.
	/// </summary>
	string _teamChatMsg = string.Empty;
	float _teamChatMsgTime = 0;
	#endregion // GUI
	
	// Character
	public float spawnTime = -1f;
	
	/// <summary>
	/// Seconds on the realtime clock since setSpawnPos last ran. Before any spawn, spawnTime is -1,
	/// so the value is the time since startup plus one.
	/// </summary>
	public float timeFromRespawn
	{
		get{ return Time.realtimeSinceStartup - spawnTime; }
	}
	
	void Awake() 
	{
		// Keeps the player across scene loads, which is why OnLevelWasLoaded has to reset
		// per-level state by hand.
		DontDestroyOnLoad( this );
	}
	
	/// <summary>
	/// Stores the message, timestamps it for the 5-second expiry in OnGUI and sizes chatRect from
	/// the quick-chat style with 10 px horizontal and 4 px vertical padding. Quick-chat text is
	/// wrapped in an orange color tag. The tag renders as color because OnEnable turns on richText
	/// for styleQuickChat.
	/// </summary>
	public void setTeamChatMsg( string msg, bool quickChat )
	{
		_teamChatMsgTime = Time.realtimeSinceStartup;
		if( quickChat )
			_teamChatMsg = string.Format( "<color={0}>{1}</color>", "#d57801", msg );
		else
			_teamChatMsg = msg;
		
		Vector2 size = styleQuickChat.CalcSize( new GUIContent(_teamChatMsg) );
		chatRect.width = size.x+10;
		chatRect.height = size.y+4;
	}
	
	#endregion // Misc

	#region IComparable Members
	// sorts by win ratio, best first
	public int CompareTo( object obj )
	{
		if( obj == null) return 1;

		NetPlayer np = (NetPlayer)obj;
		if( np == null ) return 1;
		if( this.Equals(np) ) return 0;
		
		// A player with zero plays counts as ratio 0 instead of dividing by zero. Example: 3 wins
		// of 4 plays (0.75) against 1 win of 2 (0.5) returns -1, so this player sorts ahead.
		float myWinRatio = 	profile.nPlays > 0 ? (float)profile.nWins / (float)profile.nPlays : 0f;
		float otherWinRatio = np.profile.nPlays > 0 ? (float)np.profile.nWins / (float)np.profile.nPlays : 0f;
		// A higher ratio returns -1, so a sort gives descending order. Equal ratios return 0.
		if( myWinRatio < otherWinRatio ) return 1;
		else if( myWinRatio > otherWinRatio ) return -1;
		else return 0;
	}
	#endregion // IComparable Members
	
	#region Stats
	/// <summary>
	/// Stats are held in wrapper objects that are read and written through .val. These properties
	/// only forward to them.
	/// </summary>
	public int kills{
		get{ return _kills.val; }
		set{ _kills.val = value; }
	}
	
	public int deaths{
		get{ return _deaths.val; }
		set{ _deaths.val = value; }
	}
	
	public float hp{
		get{ return _safeHP.val; }
		set{ _safeHP.val = value; }
	}
	
	public int nErrors{
		get{ return _nErrors.val; }
		set{ _nErrors.val = value; }
	}
	
	public int team{
		get{ return _team.val; }
		set{ _team.val = value; }
	}
	#endregion // Stats
	
	#region Class and loadout
	
	public int getClassIndex()
	{
		return _classIndex.val;	
	}
	
	public int getClassSkinIndex()
	{
		return _classSkinIndex.val;	
	}
	
	/// <summary>
	/// Does nothing when both indices already match, so repeated calls do not rebuild equipment.
	/// Only the owning side reports the change to Server, while remote copies just store what they
	/// were told. Either way, the weapon array is then rebuilt from the new class.
	/// </summary>
	public void setClassIndex( int clsIndex, int skinIndex )
	{
		if( _classIndex.val == clsIndex && _classSkinIndex.val == skinIndex )
			return; // already in place
		if( networkView.isMine ){
			_classIndex.val = clsIndex;
			_classSkinIndex.val = skinIndex;
			Server.setClassIndex(this, _classIndex.val, _classSkinIndex.val);
		}
		else{
			_classIndex.val = clsIndex;
			_classSkinIndex.val = skinIndex;
		}
		createWeaponArray();
	}
	
	/// <summary>
	/// Rebuilds equip from playerClass. Primary and secondary are always created. Each of the three
	/// gadget slots takes the consumable if one is set, otherwise the weapon, otherwise it stays
	/// empty after the clear. Any exception, such as a class index outside the prefab arrays, is
	/// logged and leaves equip partly filled.
	/// </summary>
	public void createWeaponArray()
	{
		try{
			equip.clear();
			equip.weapon_primary = new Weapon(playerClass.weapon_primary);
			equip.weapon_secondary = new Weapon(playerClass.weapon_secondary);
			
			if( playerClass.gadget1_cons != null ) equip.setGadget(0, new Consumable(playerClass.gadget1_cons) );
			else if( playerClass.gadget1_wpn != null ) equip.setGadget(0, new Weapon(playerClass.gadget1_wpn), null);
			
			if( playerClass.gadget2_cons != null ) equip.setGadget(1, new Consumable(playerClass.gadget2_cons) );
			else if( playerClass.gadget2_wpn != null ) equip.setGadget(1, new Weapon(playerClass.gadget2_wpn), null);
			
			if( playerClass.gadget3_cons != null ) equip.setGadget(2, new Consumable(playerClass.gadget3_cons) );
			else if( playerClass.gadget3_wpn != null ) equip.setGadget(2, new Weapon(playerClass.gadget3_wpn), null);
		}
		catch( Exception e ){
			Debug.LogError(e.ToString());
			Debug.LogError(e.StackTrace);
		}
	}
	
	/// <summary>
	/// Looks among the children of the skinned mesh's parent for one named InHandObj and returns
	/// its renderer, preferring the local body over the remote one. Returns null and logs an error
	/// when neither body exists or no such child is found.
	/// </summary>
	private SkinnedMeshRenderer _findObjectInHand()
	{
		Transform t = null;
		if( localPlayer != null && localPlayer.playerSkinnedMesh != null ){
			t = localPlayer.playerSkinnedMesh.transform.parent;
		}else if( remotePlayer != null && remotePlayer.playerSkinnedMesh != null ){
			t = remotePlayer.playerSkinnedMesh.transform.parent;
		}
		
		if( t != null ){
			foreach( Transform sisterT in t.transform ){
				if( sisterT.name == "InHandObj" ){
					return sisterT.GetComponent<SkinnedMeshRenderer>();
				}
			}	
		}
		
		Debug.LogError("Can't find InHandObj");
		return null;
	}
	
	/// <summary>
	/// Team 0 picks from the blue class prefabs, and any other team value picks from the red ones,
	/// indexed by the class index.
	/// </summary>
	public PlayerClass playerClass
	{
		get{ 
			if( team == 0 )	return Game.instance.prefab_blueClasses[ getClassIndex() ]; 
			else return Game.instance.prefab_redClasses[ getClassIndex() ]; 
		}
	}
	
	
	/// <summary>
	/// Same lookup as playerClass, returning that class's max_hp. _drawPlayerName uses it for its
	/// color thresholds.
	/// </summary>
	public float maxHP
	{
		get{
			if( team == 0 ){
				return Game.instance.prefab_blueClasses[ getClassIndex() ].max_hp.val;
			}
			else{ 
				return Game.instance.prefab_redClasses[ getClassIndex() ].max_hp.val;
			}
		}
	}
	
	
	// nWeapon: 0 = primary, 1 = secondary, 2-4 = gadgets
	public Weapon getWeaponByIndex( int index )
	{
		// Index 0 maps to primary and 1 to secondary, and 2 to 4 map to gadget weapon slots 0 to
		// 2. An empty slot, a slot without settings or any other index gives null.
		Weapon w = null;
		if( index == 0 ){
			if( equip.weapon_primary != null && equip.weapon_primary.settings != null ) w = equip.weapon_primary;
		}
		else if( index == 1 ){
			if( equip.weapon_secondary != null && equip.weapon_secondary.settings != null ) w = equip.weapon_secondary;
		}
		else if( index == 2 ){
			if( equip.gadget_wpn[0] != null && equip.gadget_wpn[0].settings != null ) w = equip.gadget_wpn[0];
		}
		else if( index == 3 ){
			if( equip.gadget_wpn[1] != null && equip.gadget_wpn[1].settings != null ) w = equip.gadget_wpn[1];
		}
		else if( index == 4 ){
			if( equip.gadget_wpn[2] != null && equip.gadget_wpn[2].settings != null ) w = equip.gadget_wpn[2];
		}
		return w;
	}
	
	/// <summary>
	/// On clients, a currentWeapon with settings (set through setCurrentWeapon) overrides the
	/// indexed slot. The server always resolves through weaponIndex.
	/// </summary>
	public Weapon weapon
	{
		get{
			if( Network.isServer == false ){
				if( currentWeapon != null && currentWeapon.settings != null ){
					return currentWeapon;
				}
			}
			return getWeaponByIndex( weaponIndex );
		}
	}
	#endregion // Class and loadout
	
	#region Inventory
	/// <summary>
	/// Counts backpack magazines whose settings name equals the current weapon's magazine type name
	/// and that still hold bullets. The count is zeroed first, so a missing weapon or magazine type
	/// leaves 0.
	/// </summary>
	public void updateMagazinesAvailable()
	{
		magazinesLeftForCurrentWeapon = 0;
		if( weapon == null || weapon.settings == null ) return;
		if( weapon.settings.magazineType == null ) return;
		
		string magType = weapon.settings.magazineType.name;
		
		foreach( Magazine mag in backpack.magazines ){
			if( mag.settings.name != magType ) continue;
			if( mag.numBullets.val <= 0 ) continue;
			magazinesLeftForCurrentWeapon++;
		}
	}
	
	
	/// <summary>
	/// Returns base damage scaled by the weapon's distance curve, with the curve value clamped to
	/// 0..1. Example: damage 40 with a curve value of 0.5 at this distance gives 20. A curve value
	/// of 1.3 is clamped to 1 and gives 40.
	/// </summary>
	public float getWeaponDamage( float distance )
	{
		float damage = weapon.settings.damage.val;
	
		float realDamage = Mathf.Clamp01( weapon.settings.damageByDistance.Evaluate(distance) );
		return damage * realDamage;
	}
	#endregion // Inventory
	
	#region Game
	#region NetPlayer
	void OnEnable() 
	{
		// Turns off GUILayout for this behaviour, since OnGUI here uses only fixed-rect GUI calls.
		useGUILayout = false;
		
		players.Add( this ); // for local list
		// Only the server's own player creates the shared stok, and only once, because a nonzero
		// value is kept. Server.instance receives the same number.
		if( Network.isServer && networkView.isMine && stok == 0 ){
			stok = generateStok();
			Server.instance.stok = stok;	
		}
		
		// The owner becomes myNetPlayer and reuses the profile component on NetworkGame. Remote
		// copies get their own empty UserProfile added to this object.
		if( networkView.isMine ){
			myNetPlayer = this;
			if( this.profile == null ){
				this.profile = NetworkGame.instance.GetComponent<UserProfile>();
			}
			// Sending waits inside the coroutine until stok is nonzero.
			StartCoroutine(this._sendProfileInfo());
		}
		else if( this.profile == null ){
			this.profile = gameObject.AddComponent<UserProfile>();	
		}
		

		StartCoroutine(this.countPackets());
		
		// Clearing the message also sizes chatRect, using styleQuickChat as it stands before it is
		// replaced below.
		setTeamChatMsg(string.Empty, false);
		
		// Quick chat copies the name style with rich text enabled, so color tags from
		// setTeamChatMsg render.
		styleQuickChat = new GUIStyle(styleName);
		styleQuickChat.richText = true;
	}
	
	/// <summary>
	/// Runs once per second until OnDisable stops it. Each pass stores the packets received during
	/// the wait, per second, in syncRate. While in game it compares the count against the
	/// configured send rate. Example: with Network.sendRate 15 and 1.0 s elapsed, maxRate is 15, so
	/// 20 packets add 20 to nErrors and 31 packets add 100. In game it also calls Server.sendSync
	/// on every pass.
	/// </summary>
	IEnumerator countPackets()
	{
		WaitForSeconds pause = new WaitForSeconds(1);
		float lastTime = Time.realtimeSinceStartup;
		for(;;){
			// OnSerializeNetworkView increments syncCount on reads, and it is reset here at the
			// start of each window.
			this.syncCount = 0;
			yield return pause;
			float elapsed = Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			this.syncRate = Mathf.RoundToInt( this.syncCount / elapsed );
			
			if( Game.instance.currentState is State.InGame ){
				float syncPerSec = Network.sendRate;
				int maxRate = (int)(syncPerSec * elapsed);
				if( this.syncCount > maxRate*2 ){
					Debug.LogError("too many sync packets? User:'"+this.profile.username+"'");
					this.nErrors += 100;
				}
				else if( this.syncCount > maxRate ){
					Debug.LogError("too many sync packets - "+this.syncCount + "? User:'"+this.profile.username+"'");
					this.nErrors += 20;
				}
				
				Server.sendSync();
			}
		}
	}
	
	/// <summary>
	/// Polls every 0.25 s until stok becomes nonzero, then sends this player's profile once.
	/// </summary>
	IEnumerator _sendProfileInfo()
	{
		while( this.stok == 0 ){
			yield return new WaitForSeconds(0.25f);	
		}
		Server.sendMyProfileInfo( this );
	}
	
	void OnDisable() 
	{
		// Removing the player here keeps the static list and lookups free of disabled players.
		// Stopping coroutines ends the packet counter and any pending profile send.
		players.Remove( this ); // for local list
		this.StopAllCoroutines();
	}
	#endregion // NetPlayer
	
	#region Level loaded
	/// <summary>
	/// Clears the properties of every listed player, not only this one, then empties this player's
	/// equipment and backpack.
	/// </summary>
	void _resetPropertiesAndInventory()
	{
		foreach( NetPlayer np in players ){
			np.properties.Clear();	
		}
		
		equip.clear();
		backpack.clear();
	}
	/// <summary>
	/// Resets per-level state that DontDestroyOnLoad would otherwise carry over. The respawn count
	/// is cleared only when the local player exists and is not a spectator. The body is parked at
	/// (-500, 0, -500) on both transform and rigidbody, then weapons and the character model are
	/// rebuilt for the new level.
	/// </summary>
	void OnLevelWasLoaded( int nLevel ) 
	{
		this.nErrors = 0;
		this.stolenObjects.Clear();
		this.hasBomb = false;
		this.icon = null;
		this.respawnCountdown = 0;
		this._killChain.val = 0;
		this.useInvisibleMat = false;
		this.speedModifier.val = 1f;
		this.currentWeapon = null;
		this.car = null;
		if( myNetPlayer != null && myNetPlayer.spectator == false ){
			this.nRespawns.val = 0;
		}
		
		this.actor.inLight = 0;
		this.actor.resetBushes();
		this.actor.resetFaceTarget();
		
		// The level named _empty also wipes properties and inventory.
		if( Application.loadedLevelName == "_empty" ){
			_resetPropertiesAndInventory();	
		}
		
		this.weaponIndex = 0;
		this.actor.collider.enabled = true;
		if( this.localPlayer != null ){
			this.localPlayer.weaponCollider.enabled = false;
			this.localPlayer.transform.position = new Vector3( -500, 0, -500 );
			this.localPlayer.rigidbody.position = new Vector3( -500, 0, -500 );
		}
		else{
			this.remotePlayer.weaponCollider.enabled = false;
			this.remotePlayer.transform.position = new Vector3( -500, 0, -500 );
			this.remotePlayer.rigidbody.position = new Vector3( -500, 0, -500 );
		}
		this.createWeaponArray();
		this.loadCharacterModel();
	}
	
	/// <summary>
	/// Chooses materials for this player's body and is skipped on a dedicated server. In SL mode, a
	/// cloaked player shows the invisible effect to itself, teammates and spectators, and no
	/// material to enemies. Otherwise the owner sees an outline or plain material per the
	/// ShowMyPlayerOutline preference (default 1, meaning outline). Teammates and spectators see
	/// outlines, enemies see plain materials, and team 0 uses the guard variants while other teams
	/// use the thief variants.
	/// </summary>
	public void applyMaterials()
	{
		if( Config.dedicated_server_active ) return;
	
		if( networkView.isMine ){
			// Local player
			if( this.useInvisibleMat && Game.instance.gameMode.config.modeNameShort == "SL" ){
				localPlayer.useMaterialRecursive(this.mat_invisibleFX);
			}
			else{
				bool renderOutline = PlayerPrefs.GetInt("ShowMyPlayerOutline", 1) == 1;
				if( renderOutline ){
					Material mat = (this.team == 0) ? localPlayer.mat_guard_outline : localPlayer.mat_thief_outline;
					localPlayer.useMaterialRecursive(mat);
				}
				else{
					Material mat = (this.team == 0) ? localPlayer.mat_guard : localPlayer.mat_thief;
					localPlayer.useMaterialRecursive(mat);	
				}
			}
		}
		else{
			// Remote player
			if( myNetPlayer.team == this.team || myNetPlayer.spectator ){
				if( this.useInvisibleMat && Game.instance.gameMode.config.modeNameShort == "SL" )
					remotePlayer.useMaterialRecursive( mat_invisibleFX );
				else
					remotePlayer.useMaterialRecursive(  this.team == 0 ? remotePlayer.mat_guard_outline: remotePlayer.mat_thief_outline );
			}
			else{
				if( this.useInvisibleMat && Game.instance.gameMode.config.modeNameShort == "SL" )
					remotePlayer.useMaterialRecursive( mat_None );
				else
					remotePlayer.useMaterialRecursive(  this.team == 0 ? remotePlayer.mat_guard : remotePlayer.mat_thief );
			}
		}
	}
	

	/// <summary>
	/// Picks the skin model by team, class index and skin index, and loads it into the matching
	/// body. A dedicated server loads models only for remote players. A failure on a remote model
	/// on a full client is only logged as a warning. Afterwards materials are applied, and the
	/// current weapon index is set again to refresh the in-hand mesh.
	/// </summary>
	public void loadCharacterModel()
	{
		Game g = Game.instance;
		if( Config.dedicated_server_active == false ) // full game
		{
			if( networkView.isMine ){
				if( team == 0 ){
					ClassModel model = g.prefab_blueClasses[ getClassIndex() ].skins[getClassSkinIndex()];
					localPlayer.loadCharacterModel(model.model);
				}
				else{
					ClassModel model = g.prefab_redClasses[ getClassIndex() ].skins[getClassSkinIndex()];
					localPlayer.loadCharacterModel(model.model);
				}
			}
			else{
				try{
					
					if( team == 0 ){
						ClassModel model = g.prefab_blueClasses[ getClassIndex() ].skins[getClassSkinIndex()];
						remotePlayer.loadCharacterModel(model.model);
					}
					else{
						ClassModel model = g.prefab_redClasses[ getClassIndex() ].skins[getClassSkinIndex()];
						remotePlayer.loadCharacterModel(model.model);
					}
				}
				catch( System.Exception e ){
					Debug.LogWarning(e);
				}
			}
		}
		else{ // server
			if( networkView.isMine == false ){
				if( team == 0 ){
					ClassModel model = g.prefab_blueClasses[ getClassIndex() ].skins[getClassSkinIndex()];
					remotePlayer.loadCharacterModel(model.model);
				}
				else{
					ClassModel model = g.prefab_redClasses[ getClassIndex() ].skins[getClassSkinIndex()];
					remotePlayer.loadCharacterModel(model.model);
				}
			}
		}
	
		applyMaterials();
		setCurrentWeaponIndex( weaponIndex );
	}

	/// <summary>
	/// Spawns the body as a child at (-99, -99, -99). The owner gets the local prefab and hands its
	/// Actor to the scene's PlayerInput, and others get the remote prefab. Only one of localPlayer
	/// and remotePlayer is assigned, and much of this class branches on which one it is.
	/// </summary>
	void Start() 
	{
		if( networkView.isMine ){
			name = "_player local";
			
			Transform clone = Instantiate( localPlayerPrefab, new Vector3(-99,-99,-99), Quaternion.identity ) as Transform;
			clone.parent = transform;
			localPlayer = clone.GetComponent<LocalPlayer>();
			actor = clone.GetComponent<Actor>();
			
			// hook player controls to the new player
			PlayerInput control = FindObjectOfType(typeof(PlayerInput)) as PlayerInput;
			control._actor = localPlayer.GetComponent<Actor>();
		}
		else{
			name = "_player remote";
			
			Transform clone = Instantiate( remotePlayerPrefab, new Vector3(-99,-99,-99), Quaternion.identity ) as Transform;
			clone.parent = transform;
			remotePlayer = clone.GetComponent<RemotePlayer>();
			actor = clone.GetComponent<Actor>();
		}
	}
	
	CapsuleCollider capsuleCollider;
	/// <summary>
	/// For a dead player, the capsule is moved 100 units below its original center and the
	/// rigidbody is frozen completely. For a living player, the center is restored and only
	/// rotation and vertical position are frozen. The body's setCollidersPosition gets the same
	/// flag.
	/// </summary>
	public void _setColliderYOffset( bool dead )
	{
		if( capsuleCollider == null ){
			// The capsule is looked up once and cached.
			capsuleCollider = GetComponentInChildren<CapsuleCollider>();	
		}
		
		capsuleCollider.center = colliderCenterOrig + new Vector3( 0, dead ? -100f : 0f, 0 );
		if( dead )
		{
			actor.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		}
		else{
			actor.rigidbody.constraints = RigidbodyConstraints.FreezeRotation
				| RigidbodyConstraints.FreezePositionY;
		}
		
		if( localPlayer != null ) localPlayer.setCollidersPosition( dead );
		else remotePlayer.setCollidersPosition( dead );
	}
	
	
	/// <summary>
	/// Plays the taunt on this actor. Only the owner forwards it to the server, so other copies do
	/// not echo it.
	/// </summary>
	public void showTaunt(){
		actor.taunt = true;
		if( networkView.isMine ){
			Server.sendGameMsgToServer(myNetPlayer, "_Taunt", string.Empty, string.Empty, string.Empty);
		}
	}
	
	
	/// <summary>
	/// Plays the knife attack and stab sound, and is skipped when this player is dead (hp 1 or
	/// less). With a victim, it hurts a local victim if friendly fire is on or the teams differ. It
	/// then pulls the hit point toward the victim and emits 30 particles facing a point 1.5 units
	/// above this player's body.
	/// </summary>
	public void showZombieAtk( NetPlayer killer, NetPlayer victim, Vector3 bulletHitPos )
	{
		if( this.hp <= 1f ) return;

		killer.actor.doKnifeAttack();
		ActorSFX sfx = GetComponentInChildren<ActorSFX>();
		sfx.playStab( victim != null );
		
		if( victim != null ){
			// teammates feel no pain without friendly fire
			bool canHurt = Game.instance.match.opt_friendlyFire || killer.team != victim.team;
			if( canHurt && victim.localPlayer != null ) victim.pain = 1f;
			
			Vector3 victimPos = (victim.localPlayer!=null) ? victim.localPlayer.transform.position : victim.remotePlayer.transform.position;
			victimPos.y = bulletHitPos.y;
			float distance = Vector3.Distance( victimPos, bulletHitPos );
			// The hit point is moved halfway toward the victim when it is more than 0.5 units away
			// horizontally. Example: a hit 2 units away ends up 1 unit away.
			if( distance > 0.5f ) bulletHitPos = Vector3.Lerp( bulletHitPos, victimPos, 0.5f );
			if( bulletHitPlayerPS == null ){
				bulletHitPlayerPS = Instantiate( bulletHitPlayerPrefab, bulletHitPos, Quaternion.identity ) as ParticleSystem;
			}
			
			Vector3 cameraPos = (localPlayer != null) ? localPlayer.transform.position : remotePlayer.transform.position;
			cameraPos.y += 1.5f;
			bulletHitPlayerPS.transform.position = bulletHitPos;
			bulletHitPlayerPS.transform.LookAt( cameraPos );
			bulletHitPlayerPS.Emit( 30 );
		}
	}
	
	/// <summary>
	/// Works like showZombieAtk, but skips the blood particles when the killer's weapon damage is
	/// negative.
	/// </summary>
	public void showPlayerStab( NetPlayer killer, NetPlayer victim, Vector3 bulletHitPos ){
		if( this.hp <= 1f ) return;
		
		killer.actor.doKnifeAttack();
		ActorSFX sfx = GetComponentInChildren<ActorSFX>();
		sfx.playStab( victim != null );
		
		if( victim != null ){
			// teammates feel no pain without friendly fire
			bool canHurt = Game.instance.match.opt_friendlyFire || killer.team != victim.team;
			if( canHurt && victim.localPlayer != null ) victim.pain = 1f;
			
			Vector3 victimPos = (victim.localPlayer!=null) ? victim.localPlayer.transform.position : victim.remotePlayer.transform.position;
			victimPos.y = bulletHitPos.y;
			float distance = Vector3.Distance( victimPos, bulletHitPos );
			if( distance > 0.5f ) bulletHitPos = Vector3.Lerp( bulletHitPos, victimPos, 0.5f );
			
			// A negative damage value marks the weapon as fatal here, and such hits emit no
			// particles.
			bool isFatal = killer.weapon.settings.damage.val < 0f;
			if( isFatal == false )
			{
				if( bulletHitPlayerPS == null ){
					bulletHitPlayerPS = Instantiate( bulletHitPlayerPrefab, bulletHitPos, Quaternion.identity ) as ParticleSystem;
				}
				
				Vector3 cameraPos = (localPlayer != null) ? localPlayer.transform.position : remotePlayer.transform.position;
				cameraPos.y += 1.5f;
				bulletHitPlayerPS.transform.position = bulletHitPos;
				bulletHitPlayerPS.transform.LookAt( cameraPos );
				bulletHitPlayerPS.Emit( 30 );
			}
		}
	}
	
	/// <summary>
	/// Handles a gunshot on a victim. It hurts a local victim under the friendly fire rule and
	/// shows this shooter's muzzle flash toward the adjusted hit point. It plays the gunshot sound
	/// and, unless the killer's damage is negative, emits hit particles. Unlike the stab methods,
	/// it expects a non-null victim.
	/// </summary>
	public void showPlayerShot( NetPlayer killer, NetPlayer victim, Vector3 bulletHitPos )
	{
		if( hp <= 1f ) return;
		
		// teammates feel no pain without friendly fire
		bool canHurt = Game.instance.match.opt_friendlyFire || killer.team != victim.team;
		if( canHurt && victim.localPlayer != null ) victim.pain = 1f;
		
		Vector3 victimPos = (victim.localPlayer!=null) ? victim.localPlayer.transform.position : victim.remotePlayer.transform.position;
		victimPos.y = bulletHitPos.y;
		float distance = Vector3.Distance( victimPos, bulletHitPos );
		if( distance > 0.5f ) bulletHitPos = Vector3.Lerp( bulletHitPos, victimPos, 0.5f );
		
		if( localPlayer != null ){
			localPlayer.showMuzzleFlash( bulletHitPos, weapon.settings.hasMuzzleFlash );
		}
		else{
			remotePlayer.showMuzzleFlash( bulletHitPos, weapon.settings.hasMuzzleFlash );
		}
		
		ActorSFX sfx = GetComponentInChildren<ActorSFX>();
		sfx.playGunshot( weapon.settings );

		bool isFatal = killer.weapon.settings.damage.val < 0f;
		if( isFatal == false )
		{
			if( bulletHitPlayerPS == null ){
				bulletHitPlayerPS = Instantiate( bulletHitPlayerPrefab, bulletHitPos, Quaternion.identity ) as ParticleSystem;
			}
			
			Vector3 cameraPos = (localPlayer != null) ? localPlayer.transform.position : remotePlayer.transform.position;
			cameraPos.y += 1.5f;
			bulletHitPlayerPS.transform.position = bulletHitPos;
			bulletHitPlayerPS.transform.LookAt( cameraPos );
			bulletHitPlayerPS.Emit( 30 );
		}
	}
	
	
	/// <summary>
	/// Only remote bodies play the reload sound here, using the current weapon's settings.
	/// </summary>
	public void showReload(){
		if( remotePlayer != null ){
			ActorSFX sfx = GetComponentInChildren<ActorSFX>();
			sfx.playReload( weapon.settings, false );
		}
	}
	
	/// <summary>
	/// Handles a shot that hit scenery: a muzzle flash on whichever body exists and the gunshot
	/// sound if an ActorSFX is found. It also emits 30 environment particles aimed 1.5 units above
	/// this body, reusing one particle system created on first use.
	/// </summary>
	public void showEnvShot( Vector3 bulletHitPos )
	{
		if( localPlayer != null ){
			localPlayer.showMuzzleFlash( bulletHitPos, weapon.settings.hasMuzzleFlash );
		}
		else if( remotePlayer != null ){
			remotePlayer.showMuzzleFlash( bulletHitPos, weapon.settings.hasMuzzleFlash );
		}
		
		ActorSFX sfx = GetComponentInChildren<ActorSFX>();
		if( sfx != null ) sfx.playGunshot( weapon.settings );
		
		// spawn hit particle effect
		if( bulletHitEnvPS == null ){
			bulletHitEnvPS = Instantiate( bulletHitEnvironmentPrefab, bulletHitPos, Quaternion.identity ) as ParticleSystem;
		}
		Vector3 cameraPos = (localPlayer != null) ? localPlayer.transform.position : remotePlayer.transform.position;
		cameraPos.y += 1.5f;
		bulletHitEnvPS.transform.position = bulletHitPos;
		bulletHitEnvPS.transform.LookAt( cameraPos );
		bulletHitEnvPS.Emit( 30 );
	}
	#endregion // Level loaded
	
	#region Network sync
	/// <summary>
	/// Set when a car packet is decoded and cleared once FixedUpdate has applied it, so each packet
	/// is blended in only once.
	/// </summary>
	bool hasCarNetPos = false;
	
	/// <summary>
	/// Stores the new health. At 1 or below the player counts as dead: blood is shown, the collider
	/// is dropped and the ragdoll is enabled with a push opposite the body's forward direction.
	/// </summary>
	public void setNewHP( float newHP )
	{
		hp = newHP;
		if( hp <= 1f ){ // dead
			if( localPlayer != null ){
				localPlayer.blood.gameObject.SetActive(true);
				_setColliderYOffset( true );
			}
			else{
				remotePlayer.blood.gameObject.SetActive(true);
				_setColliderYOffset( true );
			}
			// the body falls as if shot from the front
			RagdollSetup ragdoll = GetComponentInChildren<RagdollSetup>();
			if( ragdoll != null ) ragdoll.enableRagdoll( -actor.transform.forward );
		}
	}
	
	public Vector3 lastNetPos_player = Vector3.zero;
	public Vector3 lastNetPos_car = Vector3.zero;
	public Vector3 lastNetVel_car = Vector3.zero;
	public Vector3 lastNetAngVel_car = Vector3.zero;
	public Vector3 lastNetRot_car = Vector3.zero;
	public int ping = -2;
	public SafeInt spawnPointIndex = new SafeInt(-1);
	public SafeInt _deaths = new SafeInt(0);
	public SafeInt _kills = new SafeInt(0);
	/// <summary>
	/// The capsule's center while alive, which _setColliderYOffset offsets from.
	/// </summary>
	public Vector3 colliderCenterOrig = Vector3.zero;
	/// <summary>
	/// Zero means unset. _computeRealSpeed reseeds it from the current position, and setSpawnPos
	/// clears it for that reason.
	/// </summary>
	Vector3 lastSpeedSamplePos = Vector3.zero;
	[HideInInspector]
	public Vector3 realLinVel = (Vector3)Vector2.zero;

	public SafeInt stat_nShots = new SafeInt(0);
	public SafeInt _nErrors = new SafeInt(0);
	[HeaderAttribute("___Misc___")]
	public SafeFloat _safeHP = new SafeFloat(0);
	public SafeFloat aimError = new SafeFloat(0f);
	public SafeFloat speedModifier = new SafeFloat(1f);
	public SafeFloat _killChain = new SafeFloat(0);
	
	/// <summary>
	/// Writes the owner-side player packet in this order: one status char with bit 0 clear, the
	/// target yaw packed into one char over 0..360, and the move direction's x and z packed into
	/// one char over -1..1. Then come the x and z positions as shorts encoded against
	/// Config.mapSize. _deserialisePlayer reads the same fields in the same order after the status,
	/// so the two must change together. Nothing is written if the remote body or its rigidbody is
	/// missing.
	/// </summary>
	void _serialisePlayer( BitStream stream )
	{
		// rigidbody.position != transform.position
		// If we serialise transform.position, then transform.position will move with tranform.rotation too, 
		// which wont represent where the player really is
		// ------------
		
		Vector3 posToSend = Vector3.zero;
		if( localPlayer != null )
			posToSend = localPlayer.rigidbody.position;
		else{
			if( remotePlayer == null ) return;
			if( remotePlayer.rigidbody == null ) return;
			posToSend = remotePlayer.rigidbody.position;
		}
		
		char status = (char)0;
		Utils.setBit( ref status, 0, false ); // this is not a car	
		
		stream.Serialize( ref status );

		
		char rotYFixed = (char)Utils.float2byte( actor.rotYTarget.val, 0, 360 );
		stream.Serialize( ref rotYFixed );	

		char movDirFixed = (char)Utils.floatCouple2byte( actor.movDir.x, actor.movDir.z, -1, 1 );
		stream.Serialize( ref movDirFixed );	
		
			short playerX = Utils.encodePlayerPos( posToSend.x, Config.mapSize );
			short playerZ = Utils.encodePlayerPos( posToSend.z, Config.mapSize );
			stream.Serialize( ref playerX );
			stream.Serialize( ref playerZ );
	}
	
	/// <summary>
	/// Writes the car packet. It starts with a status char with bit 0 set and bits 1 to 4 for
	/// throttle, brakes, steer left and steer right beyond 0.1. Then come position as three shorts,
	/// linear velocity as three chars over ±30, angular velocity as three chars over ±8 and
	/// rotation as three chars over 0..360. _deserialiseCar must read in exactly this order.
	/// </summary>
	void _serialiseCar( BitStream stream )
	{
		char status = (char)0;
		Utils.setBit( ref status, 0, true ); // this is a car	
		Utils.setBit( ref status, 1, car.controls.throttle > 0.1f );
		Utils.setBit( ref status, 2, car.controls.brakes > 0.1f );
		Utils.setBit( ref status, 3, car.controls.steering < -0.1f );
		Utils.setBit( ref status, 4, car.controls.steering > 0.1f );
		
		stream.Serialize( ref status );

		Vector3 pos = car.rigidbody.position;
		
		short posX = Utils.encodePlayerPos( pos.x, Config.mapSize );
		stream.Serialize( ref posX );
		short posY = Utils.encodePlayerPos( pos.y, Config.mapSize );
		stream.Serialize( ref posY );
		short posZ = Utils.encodePlayerPos( pos.z, Config.mapSize );
		stream.Serialize( ref posZ );

		
		Vector3 vel = car.rigidbody.velocity;
		char velX = (char)Utils.float2byte( vel.x, -maxSyncVelocity, maxSyncVelocity );
		stream.Serialize( ref velX );
		char velY = (char)Utils.float2byte( vel.y, -maxSyncVelocity, maxSyncVelocity );
		stream.Serialize( ref velY );
		char velZ = (char)Utils.float2byte( vel.z, -maxSyncVelocity, maxSyncVelocity );
		stream.Serialize( ref velZ );
		
		vel = car.rigidbody.angularVelocity;
		velX = (char)Utils.float2byte( vel.x, -maxSyncAngVelocity, maxSyncAngVelocity );
		stream.Serialize( ref velX );
		velY = (char)Utils.float2byte( vel.y, -maxSyncAngVelocity, maxSyncAngVelocity );
		stream.Serialize( ref velY );
		velZ = (char)Utils.float2byte( vel.z, -maxSyncAngVelocity, maxSyncAngVelocity );
		stream.Serialize( ref velZ );
		
		// Euler angles are shifted into 0..360 to match the packing range.
		Vector3 rot = car.rigidbody.rotation.eulerAngles;
		if( rot.x < 0 ) rot.x += 360;
		if( rot.y < 0 ) rot.y += 360;
		if( rot.z < 0 ) rot.z += 360;
		
		char rotX = (char)Utils.float2byte( rot.x, 0, 360 );
		stream.Serialize( ref rotX );
		char rotY = (char)Utils.float2byte( rot.y, 0, 360 );
		stream.Serialize( ref rotY );
		char rotZ = (char)Utils.float2byte( rot.z, 0, 360 );
		stream.Serialize( ref rotZ );
	}
	
	/// <summary>
	/// Decodes the player fields that follow the status char. Components under 0.01 become 0, and
	/// any direction shorter than 0.7 becomes zero. Example: (0.5, 0.4) has a length of about 0.64
	/// and is dropped. Y keeps the remote body's current height, and only x and z come from the
	/// packet, stored in lastNetPos_player for FixedUpdate.
	/// </summary>
	void _deserialisePlayer( BitStream stream )
	{
		char rotYFixed = (char)0;
		stream.Serialize( ref rotYFixed );
		actor.rotYTarget.val = Utils.byte2float( (byte)rotYFixed, 0, 360 );
		
		char movDirFixed = (char)0;
		stream.Serialize( ref movDirFixed );
		Utils.byte2floatCouple( (byte)movDirFixed, -1, 1, out actor.movDir.x, out actor.movDir.z );
		if( Mathf.Abs( actor.movDir.x ) < 0.01f ) actor.movDir.x = 0;
		if( Mathf.Abs( actor.movDir.z ) < 0.01f ) actor.movDir.z = 0;
		if( actor.movDir.magnitude < 0.7f ) actor.movDir = Vector3.zero;
		
		Vector3 posToReceive = Vector3.zero;
		posToReceive.y = remotePlayer.rigidbody.position.y;
		
		short encodedX = 0;
		short encodedZ = 0;
		stream.Serialize( ref encodedX );
		stream.Serialize( ref encodedZ );
		
		posToReceive.x = Utils.decodePlayerPos( encodedX, Config.mapSize );
		posToReceive.z = Utils.decodePlayerPos( encodedZ, Config.mapSize );
	
		lastNetPos_player = posToReceive;
	}
	
	/// <summary>
	/// Reads the car fields in the order _serialiseCar wrote them. Control bits become full inputs,
	/// with steering -1, 0 or 1 (both steering bits set cancel to 0), and they are applied only if
	/// a car is attached. Position, velocities and rotation are always read and stored for
	/// FixedUpdate.
	/// </summary>
	void _deserialiseCar( char status, BitStream stream )
	{
		if( car != null ){
			car.controls.throttle = Utils.isBitSet( status, 1 ) ? 1 : 0;
			car.controls.brakes = Utils.isBitSet( status, 2 ) ? 1 : 0;
			car.controls.steering = Utils.isBitSet( status, 3 ) ? -1 : 0;
			car.controls.steering += Utils.isBitSet( status, 4 ) ? 1 : 0;
		}
		
		// pos
		Vector3 posToReceive = Vector3.zero;
		
		short posX = 0;
		short posY = 0;
		short posZ = 0;
		
		stream.Serialize( ref posX );
		stream.Serialize( ref posY );
		stream.Serialize( ref posZ );
		
		posToReceive.x = Utils.decodePlayerPos( posX, Config.mapSize );
		posToReceive.y = Utils.decodePlayerPos( posY, Config.mapSize );
		posToReceive.z = Utils.decodePlayerPos( posZ, Config.mapSize );
		lastNetPos_car = posToReceive;
		hasCarNetPos = true;
		
		// linear velocity
		char velXFixed = (char)0;
		char velYFixed = (char)0;
		char velZFixed = (char)0;
		stream.Serialize( ref velXFixed );
		lastNetVel_car.x = Utils.byte2float( (byte)velXFixed, -maxSyncVelocity, maxSyncVelocity );
		stream.Serialize( ref velYFixed );
		lastNetVel_car.y = Utils.byte2float( (byte)velYFixed, -maxSyncVelocity, maxSyncVelocity );
		stream.Serialize( ref velZFixed );
		lastNetVel_car.z = Utils.byte2float( (byte)velZFixed, -maxSyncVelocity, maxSyncVelocity );
		
		// angular velocity
		stream.Serialize( ref velXFixed );
		lastNetAngVel_car.x = Utils.byte2float( (byte)velXFixed, -maxSyncAngVelocity, maxSyncAngVelocity );
		stream.Serialize( ref velYFixed );
		lastNetAngVel_car.y = Utils.byte2float( (byte)velYFixed, -maxSyncAngVelocity, maxSyncAngVelocity );
		stream.Serialize( ref velZFixed );
		lastNetAngVel_car.z = Utils.byte2float( (byte)velZFixed, -maxSyncAngVelocity, maxSyncAngVelocity );
		
		// make some very very small values as zero
		if( lastNetVel_car.x < 0.12f && lastNetVel_car.x > -0.12 ) lastNetVel_car.x = 0;
		if( lastNetVel_car.y < 0.12f && lastNetVel_car.y > -0.12 ) lastNetVel_car.y = 0;
		if( lastNetVel_car.z < 0.12f && lastNetVel_car.z > -0.12 ) lastNetVel_car.z = 0;
		if( lastNetAngVel_car.x < 0.04f && lastNetAngVel_car.x > -0.04 ) lastNetAngVel_car.x = 0;
		if( lastNetAngVel_car.y < 0.04f && lastNetAngVel_car.y > -0.04 ) lastNetAngVel_car.y = 0;
		if( lastNetAngVel_car.z < 0.04f && lastNetAngVel_car.z > -0.04 ) lastNetAngVel_car.z = 0;
		
		// ROTATION
		char rotXFixed = (char)0;
		char rotYFixed = (char)0;
		char rotZFixed = (char)0;
		stream.Serialize( ref rotXFixed );
		lastNetRot_car.x	 = Utils.byte2float( (byte)rotXFixed, 0, 360 );
		stream.Serialize( ref rotYFixed );
		lastNetRot_car.y = Utils.byte2float( (byte)rotYFixed, 0, 360 );
		stream.Serialize( ref rotZFixed );
		lastNetRot_car.z = Utils.byte2float( (byte)rotZFixed, 0, 360 );
	}
	
	/// <summary>
	/// Unity calls this on each sync tick. When writing, it sends nothing while this player is dead
	/// or, on a client, while the local player is a spectator. Otherwise it picks the car or player
	/// format depending on whether car is set. When reading, it counts the packet for countPackets
	/// and records the gap since the last packet in netDataDelta. For a dead player it stops
	/// movement and reads nothing more; otherwise bit 0 of the status char selects the decoder.
	/// </summary>
	void OnSerializeNetworkView( BitStream stream, NetworkMessageInfo info ) 
	{
		if( actor == null ) return;
		
		if( stream.isWriting )  // write data to stream
		{	
			if( hp <= 1f ) return;
			if( Network.isServer == false && myNetPlayer.spectator == true ) return; // spectators are frozen
			
			if( car == null ) _serialisePlayer( stream );
			else _serialiseCar( stream );
		}
		else{ // read stream data
			syncCount++;
			
			if( remotePlayer == null ) return;
			if( remotePlayer.rigidbody == null ) return;
			
			netDataDelta = (float)(Network.time - lastNetUpdateTime);
			this.lastNetUpdateTime = Network.time;
			
			if( hp <= 1f ){
				actor.movDir = Vector3.zero;
				return;
			}
			
			char status = '\0';
			stream.Serialize( ref status );
			if( Utils.isBitSet( status, 0 ) == false ){
				_deserialisePlayer( stream );
			}
			else{
				_deserialiseCar( status, stream );
			}
		}
	}
	#endregion // Network sync

	#region position/velocity prediction
	
	/// <summary>
	/// Places this player at pos on both transform and rigidbody, marks spawnTime, clears movement
	/// and the speed sample, and turns off the ragdoll. For the owner, the camera's level-load
	/// handler is run with -1 first.
	/// </summary>
	public void setSpawnPos( Vector3 pos )
	{
		// fix
		if( networkView.isMine ) PlayerCamera.instance.OnLevelWasLoaded(-1);
		
		this.spawnTime = Time.realtimeSinceStartup;
		this.lastNetPos_player = pos;
		this.actor.movDir = Vector3.zero;
		lastSpeedSamplePos = Vector3.zero;

		if( localPlayer != null ){
			localPlayer.transform.position = pos;
			localPlayer.rigidbody.position = pos;
		}
		else{
			remotePlayer.transform.position = pos;
			remotePlayer.rigidbody.position = pos;
		}
		RagdollSetup ragdoll = GetComponentInChildren<RagdollSetup>();
		if( ragdoll != null ) ragdoll.disableRagdoll();
	}
	
	/// <summary>
	/// Outside the in-game state, speed is 0. Otherwise the per-tick displacement divided by
	/// fixedDeltaTime is blended into realVel with a factor of 0.2. Example: moving 0.3 units in a
	/// 0.02 s tick is 15 units/s, and realVel goes from 0 to 3 that tick. Above 11 while not in a
	/// car, realVel is reset to 0 and nErrors rises by one.
	/// </summary>
	void _computeRealSpeed()
	{
		if( Game.instance.currentState is State.InGame == false ){
			realVel = 0f;
			return;
		}
		
		Vector3 currentPos = localPlayer != null ? localPlayer.rigidbody.position : remotePlayer.rigidbody.position;
		if( lastSpeedSamplePos.sqrMagnitude == 0f ){
			lastSpeedSamplePos = currentPos;
		}
		realLinVel = (lastSpeedSamplePos - currentPos) / Time.fixedDeltaTime;
		lastSpeedSamplePos = currentPos;
		
		float dist = realLinVel.magnitude;
		realVel = Mathf.Lerp( realVel, dist, 0.2f );
		
		// anti speed hack:
		if( realVel > 11 && car == null )
		{
			realVel = 0;
			nErrors++;
		}
	}
	
	/// <summary>
	/// On each physics tick this decays pain and aim error, holds players at startPosition while
	/// they are not in play and measures speed. It attaches the body to a car's enter anchor when
	/// in a car. On remote copies it then blends the body or car toward the latest network state.
	/// </summary>
	void FixedUpdate()
	{
		pain = Mathf.Max( 0, pain - Time.fixedDeltaTime*1.5f );
		
		if( Game.instance.currentState == Game.instance.state_inGame )
		{
			if( this.weapon != null ){
				// Aim error shrinks by the weapon's cooldown every tick but never goes below its
				// minimum.
				aimError.val = Mathf.Max( this.weapon.settings.aimErrorMin.val, this.aimError.val - this.weapon.settings.aimErrorCooldown.val );
			}
			
			// In game, a player with no respawns yet is held at startPosition on a client that is
			// not spectating. Outside the in-game state, every player is held there.
			if( this.nRespawns.val == 0 && Config.dedicated_server_active == false && NetPlayer.myNetPlayer.spectator == false ){
				lastNetPos_player = startPosition;
				actor.rigidbody.position = startPosition;
				actor.transform.position = startPosition;
				actor.rigidbody.MovePosition( startPosition );
			}
		}
		else{
			lastNetPos_player = startPosition;
			actor.rigidbody.position = startPosition;
			actor.transform.position = startPosition;
			actor.rigidbody.MovePosition( startPosition );
		}
		
		// Player FixedUpdate: Real tick!!
		_computeRealSpeed();
		
		if( car != null ){
			actor.rigidbody.position = car.playerEnterAnchor.position;
			actor.rigidbody.rotation = car.playerEnterAnchor.rotation;
		}
		
		#region Position smooth
		// only remote players get updates from the net
		if( remotePlayer == null ) return;
		
		// fix on_movement_key_released bug
		if( netDataDelta > 0.2f ) actor.movDir = Vector3.zero;
			
			// A remote player more than 5 units off snaps to the net position. Otherwise it lerps
			// by lerpRun while the rigidbody moves faster than 1 unit/s and by lerpSlow when
			// slower. Example with defaults: a 2-unit gap closes by 0.2 per tick when running and
			// by 0.6 when slow.
			if( car == null ){ // player
				if( Vector3.Distance( remotePlayer.rigidbody.position, lastNetPos_player ) > 5 ){
					remotePlayer.rigidbody.position = lastNetPos_player;
				}
				if( remotePlayer.rigidbody.velocity.magnitude > 1 ){
					remotePlayer.rigidbody.position = Vector3.Lerp( remotePlayer.rigidbody.position, lastNetPos_player, lerpRun );
				}
				else{
					remotePlayer.rigidbody.position = Vector3.Lerp( remotePlayer.rigidbody.position, lastNetPos_player, lerpSlow );
				}
			}
			else{ // car?
				// Until a position has been received, the target is seeded from the car's own
				// state so the car is not pulled toward the origin.
				if( lastNetPos_car == Vector3.zero ){
					lastNetPos_car = car.rigidbody.position;
					lastNetRot_car = car.rigidbody.rotation.eulerAngles;
				}
				// Each packet is applied once. A gap over 5 units warps the car; otherwise
				// position, rotation, velocity and angular velocity lerp by their prediction
				// factors (0.3 by default).
				if( hasCarNetPos == true ){
					if( (car.rigidbody.position - lastNetPos_car).magnitude > 5 ){
						Debug.Log("warp car");
						car.rigidbody.position = lastNetPos_car;
					}
					else{
						car.rigidbody.position = Vector3.Lerp( car.rigidbody.position, lastNetPos_car, carPosPrediction );
					}
					car.rigidbody.rotation = Quaternion.Lerp( car.rigidbody.rotation, Quaternion.Euler(lastNetRot_car), carRotPrediction );
					car.rigidbody.velocity = Vector3.Lerp( car.rigidbody.velocity, lastNetVel_car, carVelPrediction );
					car.rigidbody.angularVelocity = Vector3.Lerp( car.rigidbody.angularVelocity, lastNetAngVel_car, carAngVelPrediction );
				
					hasCarNetPos = false;
				}
			}
	}
	#endregion // Position smooth
	#endregion // position/velocity prediction
	
		#region GUI
	/// <summary>
	/// Draws overlays above this player on each GUI pass, only on clients in game. In SL mode, a
	/// small box with the sheets property appears above visible players. Names, chat and icons show
	/// only for the local player's teammates, for spectators, or for everyone in SOC mode. Icons
	/// stack upward 25 pixels each, and the owner also gets a reload bar.
	/// </summary>
	void OnGUI() 
	{
		if( Config.dedicated_server_active ) return;
		if( Game.instance.currentState != Game.instance.state_inGame ) return;
		
		GUI.depth = 100;		
		bool isSOC = Game.instance.gameMode.config.modeNameShort == "SOC";
		bool isTeamPlayer = (myNetPlayer.team == this.team);
		
		if( Game.instance.gameMode.config.modeNameShort == "SL"  )
		{
			// Sheets of team 1 players are never shown: enemies fail the first test and teammates
			// fail the fourth. Sheets are also hidden for hp below 1, for spectators and for
			// players in bushes.
			bool showSheets = (team != 1 || isTeamPlayer)
				&& hp >= 1
				&& spectator == false
				&& (myNetPlayer.team == 1 && team == 1) == false
				&& actor.bushes.Count == 0;

			if( showSheets )
			{
				Vector3 to = Camera.main.WorldToScreenPoint(actor.transform.position + new Vector3(0f,1.5f,0f));
				Rect r;
				r = new Rect( to.x-100, Screen.height-to.y-30, 200, 20 );
				r.width = 16f;
				r.x = to.x-r.width/2f;
				// Teammates' boxes sit 15 pixels higher.
				if( isTeamPlayer ) r.y -= 15f;

				GUI.color = new Color( 0,0,0,0.8f );
				GUI.DrawTexture( r, NetworkGame.instance.allWhiteTex, ScaleMode.StretchToFill, true );
				GUI.color = Color.white;
				GUI.Label( r, getProperty("sheets",0).ToString(), styleQuickChat );
			}
		}
		
		if( myNetPlayer == null ) return;
		if( myNetPlayer.team != this.team && myNetPlayer.spectator == false && isSOC == false ) return;

		Vector3 to2 = Camera.main.WorldToScreenPoint(actor.transform.position + new Vector3(0f,1.5f,0f));
		Rect r2 = new Rect( to2.x-100, Screen.height-to2.y-30f, 200, 20 );

		if( Game.instance.noHUDMode == false 
			&& this.hp > 1 // dead
			&& this.spectator == false ) // participants are not visible on server-client mode )
		{
			// Player name
			_drawPlayerName( r2, profile.username, isSOC );
		}
		
		if( _teamChatMsg != string.Empty )
		{
			chatRect.x = to2.x - chatRect.width/2f;
			chatRect.y = r2.y-25;
			
			float minX = 0;
			float maxX = Screen.width - chatRect.width;
			float minY = 20.0f;
			float maxY = Screen.height - 40;

			bool addNickname = false;
			// The bubble sits above the name. If it had to be clamped into the screen (x between 0
			// and the screen width minus the bubble width, y between 20 and the screen height
			// minus 40), a double-height box also shows the username.
			if( chatRect.x < minX || chatRect.x > maxX || chatRect.y < minY || chatRect.y > maxY )
			{
				addNickname = true;
			}
			
			chatRect.y = Mathf.Clamp( chatRect.y, minY, maxY );
			chatRect.x = Mathf.Clamp( chatRect.x, minX, maxX );
			
			if( addNickname )
			{
				Rect aux = chatRect;
				aux.height *= 2f;
				aux.height -= 5f;
				GUI.color = new Color( 0,0,0,0.8f );
				GUI.DrawTexture( aux, NetworkGame.instance.allWhiteTex, ScaleMode.StretchToFill, true );
				GUI.color = Color.white;
				aux.y += 1;
				GUI.Label( aux, profile.username + "\n" + _teamChatMsg, styleQuickChat );
			}
			else
			{
				GUI.color = new Color( 0,0,0,0.8f );
				GUI.DrawTexture( chatRect, NetworkGame.instance.allWhiteTex, ScaleMode.StretchToFill, true );
				GUI.color = Color.white;
				chatRect.y += 1;
				GUI.Label( chatRect, _teamChatMsg, styleQuickChat );
			}
			// The message expires 5 s after setTeamChatMsg.
			float elapsed = Time.realtimeSinceStartup - _teamChatMsgTime;
			if( elapsed >= 5f ){
				_teamChatMsg = string.Empty;
			}
		}
		
		if( hasBomb == true )
		{
			r2.width = tex_bombCarrier.width;
			r2.height = tex_bombCarrier.height;
			r2.y -= 25f;
			r2.x = to2.x - r2.width/2f;
			// bomb
			GUI.DrawTexture( r2, tex_bombCarrier, ScaleMode.StretchToFill, true );
		}
		
		if( Game.instance.gameMode.config.modeNameShort == "VIP" )
		{
			// The property defaults to 0, so a missing key shows no marker, and values above 0.5
			// count as set. The VIP marker reuses the bomb texture's size.
			float isVIP = getProperty("isVIP", 0);
			if( isVIP > 0.5f ){
				r2.width = tex_bombCarrier.width;
				r2.height = tex_bombCarrier.height;
				r2.y -= 25f;
				r2.x = to2.x - r2.width/2f;
				GUI.DrawTexture( r2, tex_vip, ScaleMode.StretchToFill, true );
			}
		}
		
		if( icon != null ){
			r2.width = icon.width;
			r2.height = icon.height;
			r2.y -= 25f;
			r2.x = to2.x - r2.width/2f;
			GUI.DrawTexture( r2, icon, ScaleMode.StretchToFill, true );
		}
		
		if( Game.instance.gameMode.config.modeNameShort == "GaT"  )
		{
			float hasThiefTarget = getProperty("hasThiefTarget", 0);
			if( hasThiefTarget > 0.5f ){
				r2.width = tex_bombCarrier.width;
				r2.height = tex_bombCarrier.height;
				r2.y -= 25f;
				r2.x = to2.x - r2.width/2f;
				GUI.DrawTexture( r2, tex_stoleTarget, ScaleMode.StretchToFill, true );
			}
		}
		
		// The bar fraction is the time since the last reload divided by reloadTime.
		if( localPlayer != null && isReloading() )
		{
			float timeDelta = Time.realtimeSinceStartup - localPlayer.lastReloadTime.val;
			_drawReloadBar( to2, timeDelta/weapon.settings.reloadTime.val );
		}
	}
	
	/// <summary>
	/// Only the owner tracks reloads. Returns true while less than the weapon's reloadTime has
	/// passed since the last reload started.
	/// </summary>
	public bool isReloading()
	{
		if( localPlayer == null ) return false;
		
		// aux reload state
		if( this.weapon == null ) return false;
		float timeDelta = Time.realtimeSinceStartup - localPlayer.lastReloadTime.val;
		return timeDelta < this.weapon.settings.reloadTime.val;
	}
	
	/// <summary>
	/// The background bar is 5% of the screen width and 6 px tall, drawn 35 px above the point. The
	/// foreground is scaled by reloadPerc and skipped when narrower than 2 px. Example: on a 1920
	/// px screen the bar is 96 px wide, and 50% draws 48 px.
	/// </summary>
	void _drawReloadBar( Vector2 screenPos, float reloadPerc )
	{
		GUI.skin = Game.instance.guiSkin;

		Rect r = new Rect(screenPos.x,  Screen.height-screenPos.y, Screen.width*0.05f, 6);
		r.x -= r.width/2;
		r.y -= 35;
		
		GUI.Label( r, "label", "Timed Action BG" );
		
		float actual = reloadPerc;
		r.width = r.width * actual;
		if( r.width > 2 )
			GUI.Label( r, "label", "Timed Action FG" );
	}
	
	/// <summary>
	/// Draws the name eight times in black at one-pixel offsets to form an outline, then once in
	/// color. The color is white in soccer; otherwise green above 99% of maxHP, orange above 33%
	/// and red below that. Example with maxHP 100: hp 100 is green, 50 is orange and 30 is red.
	/// GUI.color is restored to white afterwards.
	/// </summary>
	void _drawPlayerName( Rect r, string text, bool isSoccer )
	{
		GUI.Label( new Rect(r.x+1, r.y+0, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+-1, r.y+0, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+0, r.y-1, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+0, r.y+1, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+1, r.y-1, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+-1, r.y-1, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+1, r.y+1, r.width, r.height), text, styleNameBlack );
		GUI.Label( new Rect(r.x+-1, r.y+1, r.width, r.height), text, styleNameBlack );
		
		if( isSoccer )
			GUI.color = new Color32( 255, 255, 255, 255 );
		else if( hp > maxHP/100f*99f )
			GUI.color = new Color32( 43, 190, 3, 255 );
		else if( hp > maxHP/100f*33f )
			GUI.color = new Color32( 255, 132, 0, 255 );
		else 
			GUI.color = new Color32( 246, 1, 1, 255 );
		
		GUI.Label( r, text, styleName );
		GUI.color = Color.white;
	}
	
	#endregion // GUI
	#endregion // Game
	
	#region List utils
	
	/// <summary>
	/// A linear scan of players that returns the first match or null. The overloads differ only in
	/// what they compare.
	/// </summary>
	public static NetPlayer findNetPlayer( NetworkView netview ){
		for( int i=0; i<players.Count; i++ ){
			if( players[i].networkView == netview ){
				return players[i];
			}
		}
		return null;
	}
	
	public static NetPlayer findNetPlayer( NetworkPlayer player )
	{
		for( int i=0; i<players.Count; i++ ){
			if( players[i].networkView.owner == player ){
				return players[i];
			}
		}
		return null;
	}
	
	public static NetPlayer findNetPlayer( NetworkViewID netviewID )
	{
		for( int i=0; i<players.Count; i++ ){
			if( players[i].networkView.viewID == netviewID ){
				return players[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches on the profile's uid string.
	/// </summary>
	public static NetPlayer findNetPlayerByUID( string uid )
	{
		for( int i=0; i<players.Count; i++ ){
			if( players[i].profile.uid == uid ){
				return players[i];
			}
		}
		return null;
	}
	#endregion // List utils
	
	#region static stok methods
	/// <summary>
	/// Returns a random nonzero int, since zero means no stok yet to OnEnable and _sendProfileInfo.
	/// Unity's int Range excludes its upper bound.
	/// </summary>
	public static int generateStok()
	{
		int seed = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
		if( seed == 0 ) seed = 1;
		return seed;
	}
	#endregion // static stok methods
	
	#region Inventory

	/// <summary>
	/// Clears the in-hand mesh first, so an empty weapon slot shows nothing, then sets the current
	/// weapon's mesh. The owner's spotlight is turned off when the weapon has no flashlight.
	/// </summary>
	private void _setWeaponMesh()
	{
		// fix: set weapon mesh
		SkinnedMeshRenderer mesh = _findObjectInHand();
		if( mesh != null ){
			mesh.castShadows = false;
			mesh.sharedMesh = null;
			if( weapon != null ) mesh.sharedMesh = weapon.settings.mesh;
		}
		
		if( weapon != null && weapon.settings.hasFlashlight == false && localPlayer != null )
			localPlayer.spotlightEnabled = false;
	} 
	
	/// <summary>
	/// An empty prefab name is ignored. Otherwise a weapon is built from the resource, given
	/// nBullets and shown in hand, and on clients it then takes precedence in the weapon property.
	/// </summary>
	public void setCurrentWeapon( string prefabName, int nBullets )
	{
		if( prefabName == string.Empty ) return;
		
		currentWeapon = new Weapon( PlayerWeapon.loadFromResources( prefabName ) );
		
		currentWeapon.bulletsLeft.val = nBullets;
		_setWeaponMesh();
	}
	
	/// <summary>
	/// Also refreshes the in-hand mesh for the new slot.
	/// </summary>
	public void setCurrentWeaponIndex( int index )
	{
		weaponIndex = index;
		_setWeaponMesh();
	} 
	#endregion // Inventory
	#region Game Logic

	[HeaderAttribute("___Team info___")]
	public SafeInt _team = new SafeInt(0);
	public SafeInt nRespawns = new SafeInt(0);
	/// <summary>
	/// Packets per second, as measured by countPackets.
	/// </summary>
	public int syncRate = 0;
	int syncCount = 0;
	private SafeInt _classIndex = new SafeInt(0);
	private SafeInt _classSkinIndex = new SafeInt(0);



	public bool isLevelLoaded = false;
	/// <summary>
	/// Seconds between the last two received packets. FixedUpdate stops remote movement when this
	/// exceeds 0.2.
	/// </summary>
	public float netDataDelta = 0;
	private double lastNetUpdateTime = 0;
	
	[HideInInspector]
	public Actor actor;
	[HideInInspector]
	public LocalPlayer localPlayer;
	[HideInInspector]
	public RemotePlayer remotePlayer;
	public UserProfile profile;
	[HideInInspector]
	public float realVel = 0;
	/// <summary>
	/// Lerp factors applied per FixedUpdate to the remote car's position, rotation, velocity and
	/// angular velocity.
	/// </summary>
	[RangeAttribute(0,1)]
	public float carPosPrediction = 0.3f;
	[RangeAttribute(0,1)]
	public float carRotPrediction = 0.3f;
	[RangeAttribute(0,1)]
	public float carVelPrediction = 0.3f;
	[RangeAttribute(0,1)]
	public float carAngVelPrediction = 0.3f;
	#endregion // Game Logic
	
	#region Properties/Skills
	[HeaderAttribute("___Properties___")]
	public List<PlayerProperty> properties = new List<PlayerProperty>();
	public Equip equip = new Equip();
	
	/// <summary>
	/// Adds val to an existing property and clamps the sum to min..max, and a missing name throws.
	/// Example: 4 plus 3 clamped to 0..5 gives 5.
	/// </summary>
	public void addToProperty( string name, float val, float min, float max )
	{
		for( int i=0; i<properties.Count; i++ ){
			if( properties[i].name == name ){
				properties[i].val = Mathf.Clamp( properties[i].val + val, min, max );
				return;
			}
		}
		throw new Exception("Property not found: " + name);
	}
	
	/// <summary>
	/// Updates the first property with this name or appends a new one, so it never throws.
	/// </summary>
	public void setProperty( string name, float val )
	{
		for( int i=0; i<properties.Count; i++ ){
			if( properties[i].name == name ){
				properties[i].val = val;
				return;
			}
		}
		PlayerProperty prop = new PlayerProperty();
		prop.name = name;
		prop.val = val;
		properties.Add( prop );
	}
	
	/// <summary>
	/// Throws with the name and username when the property is missing. The two-argument overload
	/// returns a default instead.
	/// </summary>
	public float getProperty( string name )
	{
		for( int i=0; i<properties.Count; i++ ){
			if( properties[i].name == name ){
				return properties[i].val;
			}
		}
		throw new Exception("Property not found: " + name + " - " + profile.username);
	}
	
	public float getProperty( string name, float defaultValue )
	{
		for( int i=0; i<properties.Count; i++ ){
			if( properties[i].name == name ){
				return properties[i].val;
			}
		}
		return defaultValue;
	}
	#endregion // Properties/Skills
	
	/// <summary>
	/// Zero means not assigned yet, as generateStok guarantees a nonzero value.
	/// </summary>
	public int stok = 0;
	public Texture2D icon = null;
	public float score = 0;

	#region Cloak
	/// <summary>
	/// Selects the cloak materials in applyMaterials, which take effect only in SL mode.
	/// </summary>
	public bool useInvisibleMat = false;
	public bool spectator = false;

	
	public List<InteractiveObjectTarget> stolenObjects = new List<InteractiveObjectTarget>();
	
	[HideInInspector]
	public float respawnCountdown = 0;
	#endregion // Cloak
	
	#region Chracter materials
	[HeaderAttribute("___Character materials___")]
	public Material mat_invisibleFX;
	public Material mat_None;
	#endregion // Chracter materials
	

	#region Inventory
	[HeaderAttribute("___Inventory___")]
	public int weaponIndex = 0;
	public InventoryBag backpack;
	public Weapon currentWeapon = null;
	public int magazinesLeftForCurrentWeapon = 0;
	#endregion // Inventory
	
	#region Car
	[HeaderAttribute("___Car___")]
	public Car.Car car = null;
	#endregion // Car
	
	#region Soccer/CTF/WSG
	[HeaderAttribute("___Gameplay___")]
	public Texture2D tex_bombCarrier;
	public Texture2D tex_vip;
	public Texture2D tex_stoleTarget;
	public bool hasBomb;
	#endregion // Soccer/CTF/WSG
	
	#region Prediction
	[HeaderAttribute("___Prediction___")]
	public float lerpRun = 0.1f;
	public float lerpSlow = 0.3f;
	#endregion // Prediction
	
	/// <summary>
	/// The spot where FixedUpdate holds players who are not in play.
	/// </summary>
	Vector3 startPosition = new Vector3(-1000, 0, -1000);
}
}
