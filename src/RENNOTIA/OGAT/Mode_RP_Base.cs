/*
 * Runs a role-play game mode over Unity's legacy networking, where the server owns time of day,
 * car positions, player needs and inventories, and clients mirror them. Clients send requests such
 * as entering a car or moving an item between slots; S_handleMsg checks each one against the
 * server's state and answers with string messages that C_handleMsg applies on each receiving peer.
 * Coroutines resend the time every 10 seconds and the positions of cars nobody is driving. Update
 * advances the clock and drives a once-per-second cycle that raises hunger and thirst, while the
 * GUI methods draw the need icons and a clock from that shared state.
 */
using System;
using System.Collections;
using RENNOTIA;
using RENNOTIA.OGAT.Car;
using RENNOTIA.OGATMOD;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// Game mode whose shared state is the clock in _seconds, per-player properties held on
	/// NetPlayer, and car occupancy held on each Car; both message handlers read and change these.
	/// </summary>
	public class Mode_RP_Base : GameMode
	{
		[HeaderAttribute("___RP Base___")]
		public float _seconds;
		/// <summary>
		/// Game seconds added per real second, so the default 10 makes a full day last 8640 real
		/// seconds (2.4 hours).
		/// </summary>
		public float _timeScaling = 10f;
		public bool showDayTime = true;
		public int numActiveSpawners = 3;
		public DayNightCycle dayNightCycle ;
		public Transform prefab_npc_sync;
		public Transform prefab_npc;
		public Transform prefab_dropped_backpack;
		/// <summary>
		/// The cached clock strings and the values they were built from let _drawTime format text
		/// only when the hour or minute changes, not on every repaint.
		/// </summary>
		private string lastHourStr = string.Empty;
		private string lastMinStr = string.Empty;
		private int lastHour = -1;
		private int lastMin = -1;
		/// <summary>
		/// Ground item prefabs loaded lazily by _findGroundPrefabByName; null means not loaded yet.
		/// </summary>
		private ObjectInfo[] _allGroundPrefab;
		public bool hasHungryAndThirst ;
		/// <summary>
		/// Amounts added to hunger and thirst on each fast cycle, about once per second, before
		/// clamping to 0..100.
		/// </summary>
		public float hungerStep = 1f;
		public float thirstStep = 1.2f;
		public Texture2D tex_hunger_on;
		public Texture2D tex_hunger_off;
		public Texture2D tex_thirst_on;
		public Texture2D tex_thirst_off;
		
		/// <summary>
		/// Accumulates frame time until it passes one second, then triggers _onFastCycle.
		/// </summary>
		private float counterFastCycle;
		
			
		public Mode_RP_Base()
		{

		}
		
		private void OnEnable()
		{
			// A server instance logs an error here and calls Debug.Break, which pauses play in the
			// editor.
			if ( Network.isServer )
			{
				Debug.LogError( "DEDICATED MODE NOT ACTIVE" );
				Debug.Break();
			}
			
			// Forces the ground prefab list to reload the next time a prefab is looked up.
			_allGroundPrefab = null;
			
			#region Car update
			StartCoroutine( syncIdleCars() );
			#endregion
		}
		
		private void OnDisable()
		{
			// Also stops syncIdleCars, which would otherwise loop forever.
			StopAllCoroutines();
		}
		
		/// <summary>
		/// Resends the positions of cars that have no driver, waiting one second after each car and
		/// one more after each full pass. The car list is captured once when the coroutine starts,
		/// so cars created later are not included.
		/// </summary>
		private IEnumerator syncIdleCars()
		{
			Debug.LogWarning( "SYNC CARS" );
			WaitForSeconds pause = new WaitForSeconds( 1f );
			Car.Car[] cars = FindObjectsOfType<Car.Car>();
			Debug.Log( "Found cars: " + cars.Length );
			
			while ( true )
			{
				foreach ( Car.Car car in cars )
				{
					Debug.Log( "SYNC CARS" );
					if ( car.playerInside != null )
						continue;

					_sendCarPos( car, null );
					yield return pause;
				}
				yield return pause;
			}
		}

		public override void LoadConfig()
		{
			config = new ModeConfig();
			config.modeType = Category.WIP;
			config.requirePremium = true;
			config.requireStandalone = true;
			config.requireDedicated = true;
			config.locked = false;
			config.hasKD = true;
			config.hasTimeLimit = true;
			config.hasAutoJoin = true;
			config.hasMaxLives = true;
			config.hasAutoswap = true;
			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = true;
			config.blueTeamLabel = "Blue";
			config.redTeamLabel = "Red";
		}

		public override void gm_onInit()
		{
		}

		public override void S_onMatchStart()
		{
			base.S_onMatchStart();

			_log("==== Match start ====");
			// 21600 seconds starts the match at 06:00.
			_seconds = 21600f;
			
			Network.Instantiate(prefab_npc_sync, Vector3.zero, Quaternion.identity, 0);
			if ( prefab_npc != null )
				Network.Instantiate( prefab_npc, Vector3.zero, Quaternion.identity, 0 );
			
			_cleanPlayerScore();
			_sendGameMsgToAll( "tod", ((int) _seconds).ToString(), string.Empty, string.Empty );
			// Time of day is pushed once right away above and then every 10 seconds by this
			// coroutine, so clients stay close to the server clock.
			StartCoroutine( S_sendTOD() );

			// Players already present at match start get the same setup as players who join later.
			foreach ( NetPlayer np in NetPlayer.players )
				S_onPlayerJoinMatch( np );
		}
		
		/// <summary>
		/// Gives one player the current position of every car, 0.1 seconds apart, occupied or not.
		/// </summary>
		private IEnumerator syncSpawnedItems( NetPlayer np )
		{
			
			WaitForSeconds pause = new WaitForSeconds( .1f );
			Car.Car[] cars = FindObjectsOfType<Car.Car>();
			Debug.Log( "Found cars: " + cars.Length );
			
			foreach ( Car.Car car in cars )
			{
				_sendCarPos( car, np );
				yield return pause;
			}
		}

		/// <summary>
		/// A new player has no record of who is seated where, so each occupied car is announced to
		/// that player alone with the same EnterCar message the others received.
		/// </summary>
		public override void S_onPlayerConnected( NetPlayer newPlayer )
		{
			Debug.Log( "== S_onPlayerConnected ==" );
			
			#region Update cars
			Car.Car[] cars = FindObjectsOfType<Car.Car>();
			foreach ( Car.Car car in cars )
			{
				if ( car.playerInside != null )
				{
					_sendGameMsgToPlayer( newPlayer, "EnterCar", car.playerInside.profile.uid, car.name, string.Empty );
				}
			}
			#endregion
			
		}

		/// <summary>
		/// Sends the new player the clock, resets their needs to defaults, then sends those values,
		/// in that order, so the client's setProp reflects the reset.
		/// </summary>
		public override void S_onPlayerJoinMatch( NetPlayer newPlayer )
		{
			Debug.Log("== S_onPlayerJoinMatch ==");
			
			_sendGameMsgToPlayer(newPlayer, "tod", ((int) _seconds).ToString(), string.Empty, string.Empty);

			setDefaultProperties( newPlayer );
			S_sendProperties(newPlayer, newPlayer);
			
			// Skipped for the player whose network view belongs to this instance; every other
			// joiner receives car positions.
			if ( !newPlayer.networkView.isMine )
				game.StartCoroutine( syncSpawnedItems( newPlayer ) );
		}

		/// <summary>
		/// A driver who leaves is taken out of the car on every peer, after the car's last position
		/// is sent to all.
		/// </summary>
		public override void S_onPlayerDisconnected( NetPlayer leaver )
		{
			if ( leaver == null )
				return;

			if ( leaver.car != null )
			{
				_sendCarPos(leaver.car, null);
				_sendGameMsgToAll( "ExitCar", leaver.profile.uid, string.Empty, string.Empty );
			}
		}

		/// <summary>
		/// A kill of an enemy adds 100 and a kill of a teammate takes away 100, with the score
		/// floored at zero. For example, a score of 50 after a team kill becomes max(0, -50) = 0.
		/// The victim is then respawned.
		/// </summary>
		public override void S_onPlayerDeath( NetPlayer shooter, NetPlayer victim )
		{
			float k = 100f;

			if ( shooter.team == victim.team )
				k *= -1f;

			shooter.score = Mathf.Max( 0f, shooter.score + k );
			_sendGameMsgToAll( "_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty );

			_respawnPlayer( victim, shooter );
		}

		/// <summary>
		/// Damage dealt counts as score, negated for a teammate, again floored at zero.
		/// </summary>
		public override void S_onShotPlayer( NetPlayer shooter, NetPlayer victim, float damage )
		{
			if ( shooter.team == victim.team )
				damage *= -1f;

			shooter.score = Mathf.Max( 0f, shooter.score + damage );
			_sendGameMsgToAll( "_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty );
		}

		/// <summary>
		/// Same scoring as a shot; returning true lets the stab go ahead.
		/// </summary>
		public override bool S_onStabPlayer( NetPlayer shooter, NetPlayer victim, float damage )
		{
			if ( shooter.team == victim.team )
				damage *= -1f;

			shooter.score = Mathf.Max( 0f, shooter.score + damage );
			_sendGameMsgToAll( "_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty );

			return true;
		}
		
		/// <summary>
		/// Broadcasts the whole-second clock every 10 seconds while in game. A failed send is
		/// swallowed, so the loop keeps running.
		/// </summary>
		private IEnumerator S_sendTOD()
		{
			while ( true )
			{
				if ( game.currentState == game.state_inGame )
				{
					try
					{
						_sendGameMsgToAll( "tod", ((int) _seconds).ToString(), string.Empty, string.Empty );
					}
					catch ( Exception )
					{
					}
				}
					
				yield return new WaitForSeconds( 10f );
			}			
		}

		/// <summary>
		/// A throwable weighs per unit left, as InventoryBag.totalWeight counts it.
		/// </summary>
		private float _weaponWeight( Weapon wpn )
		{
			// For example, a throwable of weight 0.5 with 3 left weighs 1.5.
			if ( wpn.settings.weaponType == PlayerWeapon.WeaponType.THROWABLE )
				return wpn.settings.weight * wpn.bulletsLeft.val;
			return wpn.settings.weight;
		}

		/// <summary>
		/// The owner gets the new equip and bag; everyone gets the weapon now in the owner's hand.
		/// </summary>
		private void _S_inventoryChanged( NetPlayer np )
		{
			S_sendInventory( np );
			// The weapon in hand may have changed because of the equip or unequip, so it is sent
			// even when only the bag changed; an empty id with "0" means nothing in hand.
			Weapon wpn = np.weapon;
			if ( wpn != null )
				_sendGameMsgToAll( "_wpnCur", np.profile.uid, getItemID( wpn.settings.name, true ), wpn.bulletsLeft.val.ToString() );
			else
				_sendGameMsgToAll( "_wpnCur", np.profile.uid, string.Empty, "0" );
		}

		/// <summary>
		/// Returns true and tells the player "BackpackFull" when the item would push the total
		/// weight above maxWeight. Reaching the limit exactly is allowed: a total of 9 with a max
		/// of 10 and an item of 1 gives 10, which is not above 10.
		/// </summary>
		private bool _checkBagFull( NetPlayer np, float newItemWeight )
		{
			float weight = np.backpack.totalWeight + newItemWeight;
			if ( weight > np.backpack.maxWeight )
			{
				_sendGameMsgToPlayer( np, "BackpackFull", string.Empty, string.Empty, string.Empty );
				return true;
			}
			return false;
		}
		public override void S_handleMsg( NetPlayer caller, string msgType, string arg1, string arg2, string arg3 )
		{
			// The base class handles its own message types first; this override then handles the
			// mode's own.
			base.S_handleMsg(caller, msgType, arg1, arg2, arg3);

			// The server only checks that the car exists and is free; seating the player happens
			// in C_handleMsg's EnterCar branch when the broadcast arrives.
			if ( msgType == "EnterCar" )
			{
				GameObject carObject = GameObject.Find( arg1 );
				Car.Car car = carObject != null ? carObject.GetComponent<Car.Car>() : null;
				if ( car == null )
				{
					Debug.LogWarning( "EnterCar: car not found: " + arg1 );
					return;
				}

				// Solo un player puo' sedersi
				if ( car.playerInside != null )
				{
					Debug.LogWarning( "C'e' gia' un player dentro l'auto!" );
					return;
				}


				_sendGameMsgToAll( "EnterCar", caller.profile.uid, arg1, string.Empty );
			}
			else if ( msgType == "ExitCar" )
			{
				Car.Car car = caller.car;
				if ( car == null )
				{
					Debug.LogWarning( "ExitCar: player is not inside a car" );
					return;
				}
				// Exit is broadcast before the car's position, so receivers unseat the player and
				// then place the car where the server has it.
				_sendGameMsgToAll( "ExitCar", caller.profile.uid, string.Empty, string.Empty );
				_sendCarPos(car, null);
			}			
			#region Inventory
			else if ( msgType == "EquipWpn" )
			{
				// arg1: index in the bag's weapons; arg2: prim, sec or g1..g3. The weapon in that
				// slot goes back into the bag.
				int index = int.Parse( arg1 );
				// The weapon leaves the bag before the equip call, so no weight check is needed
				// here.
				Weapon wpn = caller.backpack.weapons[index];
				caller.backpack.weapons.RemoveAt( index );
				// Gadget slots arrive as "g1" to "g3"; "g2" becomes Substring(1) "2", minus 1, the
				// zero-based slot 1.
				if ( arg2 == "prim" )
					caller.equip.setPrimaryWeapon( wpn, caller.backpack );
				else if ( arg2 == "sec" )
					caller.equip.setSecondaryWeapon( wpn, caller.backpack );
				else
					caller.equip.setGadget( int.Parse( arg2.Substring( 1 ) ) - 1, wpn, caller.backpack );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "UnEquipWpn" )
			{
				// Any value other than "prim" selects the secondary slot.
				Weapon wpn = arg1 == "prim" ? caller.equip.weapon_primary : caller.equip.weapon_secondary;
				if ( wpn == null || wpn.settings == null )
					return;
				// The weight check comes before any change, so a full bag leaves the equipment
				// untouched.
				if ( _checkBagFull( caller, _weaponWeight( wpn ) ) )
					return;
				caller.backpack.weapons.Add( wpn );
				if ( arg1 == "prim" )
					caller.equip.setPrimaryWeapon( null, null );
				else
					caller.equip.setSecondaryWeapon( null, null );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "UnEquipGad" )
			{
				// A gadget slot holds a weapon or a consumable; either goes back into the bag.
				int slot = int.Parse( arg1 );
				Weapon wpn = caller.equip.gadget_wpn[slot];
				Consumable cons = caller.equip.gadget_cons[slot];
				// A weapon in the slot is checked first; a slot that holds neither returns without
				// sending an inventory update.
				if ( wpn != null && wpn.settings != null )
				{
					if ( _checkBagFull( caller, _weaponWeight( wpn ) ) )
						return;
					caller.backpack.weapons.Add( wpn );
				}
				else if ( cons != null && cons.settings != null )
				{
					if ( _checkBagFull( caller, cons.settings.weight ) )
						return;
					caller.backpack.consumables.Add( cons );
				}
				else
					return;
				caller.equip.setGadget( slot, null, null );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "UseMagazine" )
			{
				// The magazine goes into the weapon in hand, or else into the first equipped weapon
				// that takes it; the magazine taken out goes back into the bag, as a reload does.
				int index = int.Parse( arg1 );
				Magazine mag = caller.backpack.magazines[index];
				Weapon wpn = caller.weapon;
				// Starts from the weapon in hand and, while it does not take this magazine type,
				// tries equipped weapons at indices 0 to 4, stopping at the first match.
				for ( int i = 0; i < 5 && ( wpn == null || wpn.settings.magazineType != mag.settings ); i++ )
					wpn = caller.getWeaponByIndex( i );
				if ( wpn == null || wpn.settings.magazineType != mag.settings )
				{
					setMatchObjectiveMsg( caller, "No weapon for this magazine", 3f );
					return;
				}
				// The swap keeps the magazine count the same: a weapon with 4 rounds left loaded
				// from a 30-round magazine ends with 30, and the bag gets a magazine of the same
				// type holding 4.
				Magazine oldMag = new Magazine( mag.settings );
				oldMag.numBullets.val = wpn.bulletsLeft.val;
				wpn.bulletsLeft.val = mag.numBullets.val;
				caller.backpack.magazines.RemoveAt( index );
				caller.backpack.magazines.Add( oldMag );
				_sendGameMsgToAll( "showReload", caller.profile.uid, string.Empty, string.Empty );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "UseConsumable" )
			{
				// The consumable's stat changes add to the player's hp and needs.
				int index = int.Parse( arg1 );
				ConsumableType ct = caller.backpack.consumables[index].settings;
				caller.backpack.consumables.RemoveAt( index );
				
				// Hp is clamped to 0..maxHP and broadcast to all, while needs are clamped to
				// 0..100 and sent only to the caller; "wet" is not changed by consumables.
				caller.hp = Mathf.Clamp( caller.hp + ct.hp, 0f, caller.maxHP );
				Server.instance.networkView.RPC( "C_newHP", RPCMode.All, caller.networkView.viewID, caller.hp );
				caller.setProperty( "stamina", Mathf.Clamp( caller.getProperty( "stamina", 0f ) + ct.stamina, 0f, 100f ) );
				caller.setProperty( "stress", Mathf.Clamp( caller.getProperty( "stress", 0f ) + ct.stress, 0f, 100f ) );
				caller.setProperty( "hunger", Mathf.Clamp( caller.getProperty( "hunger", 0f ) + ct.hunger, 0f, 100f ) );
				caller.setProperty( "thirst", Mathf.Clamp( caller.getProperty( "thirst", 0f ) + ct.thirst, 0f, 100f ) );
				caller.setProperty( "heat", Mathf.Clamp( caller.getProperty( "heat", 0f ) + ct.heat, 0f, 100f ) );
				S_sendProperties( caller, caller );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "DropWpn" || msgType == "DropMagazine" || msgType == "DropConsumable" || msgType == "DropResource" )
			{
				// The item leaves the bag in a backpack of its own on the ground at the player's
				// feet, shown to the player at once next to the inventory.
				int index = int.Parse( arg1 );
				InventoryBag dropped = new InventoryBag();
				dropped.name = "Backpack";
				if ( msgType == "DropWpn" )
				{
					dropped.weapons.Add( caller.backpack.weapons[index] );
					caller.backpack.weapons.RemoveAt( index );
				}
				else if ( msgType == "DropMagazine" )
				{
					dropped.magazines.Add( caller.backpack.magazines[index] );
					caller.backpack.magazines.RemoveAt( index );
				}
				else if ( msgType == "DropConsumable" )
				{
					dropped.consumables.Add( caller.backpack.consumables[index] );
					caller.backpack.consumables.RemoveAt( index );
				}
				else
				{
					dropped.resources.Add( caller.backpack.resources[index] );
					caller.backpack.resources.RemoveAt( index );
				}
				
				// Ids are "I" plus a counter that grows with each drop, so a later branch can find
				// the backpack by name with GameObject.Find.
				string backpackID = string.Format( "I{0}", ItemSpawner.progressiveID++ );
				Vector3 pos = caller.actor.transform.position;
				// Position with two decimals plus a yaw from 0 to 359, because the integer
				// Random.Range excludes its upper bound. For example, (12.345, 1, -3.2) with yaw
				// 90 becomes "12.35|1.00|-3.20|90", which backpackDropped splits on '|'.
				string s_pos = string.Format( "{0:0.00}|{1:0.00}|{2:0.00}|{3}", pos.x, pos.y, pos.z, UnityEngine.Random.Range( 0, 360 ) );
				// Every peer spawns the backpack from the serialized bag; only the dropper is then
				// asked to open it.
				_sendGameMsgToAll( "backpackDropped", s_pos, dropped.save(), backpackID );
				_sendGameMsgToPlayer( caller, "ShowBag", backpackID, string.Empty, string.Empty );
				_S_inventoryChanged( caller );
			}
			else if ( msgType == "TakeFromBag" )
			{
				// arg1: w, m or c; arg2: index in that list of the dropped bag; arg3: the bag's
				// name. Every peer (this one too) removes the item from its copy on TookFromBag.
				int index = int.Parse( arg2 );
				GameObject backpack = GameObject.Find( arg3 );
				DroppedBackpack db = backpack != null ? backpack.GetComponent<DroppedBackpack>() : null;
				if ( db == null )
				{
					Debug.LogWarning( "TakeFromBag: backpack not found: " + arg3 );
					return;
				}
				InventoryBag bag = db.bag;
				// A copy of the ground item goes into the caller's bag; resources cannot be taken
				// here and fall to the error branch.
				if ( arg1 == "w" )
				{
					if ( _checkBagFull( caller, _weaponWeight( bag.weapons[index] ) ) )
						return;
					caller.backpack.weapons.Add( new Weapon( bag.weapons[index] ) );
				}
				else if ( arg1 == "m" )
				{
					if ( _checkBagFull( caller, bag.magazines[index].settings.weight ) )
						return;
					caller.backpack.magazines.Add( new Magazine( bag.magazines[index] ) );
				}
				else if ( arg1 == "c" )
				{
					if ( _checkBagFull( caller, bag.consumables[index].settings.weight ) )
						return;
					caller.backpack.consumables.Add( new Consumable( bag.consumables[index] ) );
				}
				else
				{
					Debug.LogError( "[TakeFromBag] Unhandled type: " + arg1 );
					return;
				}
				
				_sendGameMsgToAll( "TookFromBag", arg1, arg2, arg3 );
				// An emptied backpack is gone from the ground.
				if ( bag.weapons.Count + bag.magazines.Count + bag.consumables.Count + bag.resources.Count == 0 )
					_sendGameMsgToAll( "PickedUp", arg3, string.Empty, string.Empty );
				_S_inventoryChanged( caller );
			}
			#endregion
			#region Unknown
			else
			{
				Debug.LogError( "Unhandled msg: " + msgType );
				Debug.Log( "msg type: " + msgType );
				Debug.Log( "arg1: " + arg1 );
				Debug.Log( "arg2: " + arg2 );
				Debug.Log( "arg3: " + arg3 );
			}
			#endregion
		}



		protected override void C_handleMsg( string msgType, string arg1, string arg2, string arg3 )
		{
			base.C_handleMsg( msgType, arg1, arg2, arg3 );

			// Clients take the server's clock; a server keeps its own value.
			if ( msgType == "tod" )
			{
				if ( !Network.isServer )
				{
					_seconds = int.Parse( arg1 );
				}
			}
			#region setMyPos
			else if ( msgType == "_setMyPos" )
			{
				Debug.LogWarning( "Setting my position " + arg1 );
				// Only x and z are sent; the height is fixed at 10.
				Vector3 pos = new Vector3( float.Parse( arg1 ), 10f, float.Parse( arg2 ) );
				NetPlayer.myNetPlayer.actor.transform.position = pos;
			}
			#endregion
			#region spawnGroundItem
			else if ( msgType == "spawnGroundItem" )
			{
				// arg2 is "prefabId" or "prefabId,bullets", with bullets defaulting to 0; arg3 is
				// "x|y|z|yaw" as written for drops.
				string itemID = arg1;
				string[] temp = arg2.Split(',');
				string prefabID = temp[0];
				int bullets = 0;
				if ( temp.Length > 1 )
					bullets = int.Parse( temp[1] );

				Transform prefab = _findGroundPrefabByName(prefabID);
				string[] s_pos = arg3.Split( '|' );
				Vector3 pos = new Vector3( float.Parse( s_pos[0] ), float.Parse( s_pos[1] ), float.Parse( s_pos[2] ) );
				int rot = int.Parse( s_pos[3] );
				
				Transform newObj = ItemSpawner.spawnItem( prefab, itemID, pos, rot );
				
				ObjectInfo item = newObj.GetComponent<ObjectInfo>();
				if ( item != null )
				item.numBullets = bullets;
			}
			#endregion
			#region PickedUp
			else if ( msgType == "PickedUp" )
			{
				// The object is looked up by the name it was spawned with, such as a backpack id.
				GameObject go = GameObject.Find( arg1 );
				Destroy( go );
			}
			#endregion
			
			#region setProp
			else if ( msgType == "setProp" )
			{
				NetPlayer np = NetPlayer.myNetPlayer;

				// Seven values in the order S_sendProperties writes them: hp, stamina, stress,
				// hunger, thirst, heat, wet. For example:
				// "87.5|100.00|0.00|12.00|14.40|0.00|0.00".
				string[] v = arg1.Split( '|' );
				np.hp = float.Parse( v[0] );
				np.setProperty( "stamina", float.Parse( v[1] ) );
				np.setProperty( "stress", float.Parse( v[2] ) );
				np.setProperty( "hunger", float.Parse( v[3] ) );
				np.setProperty( "thirst", float.Parse( v[4] ) );
				np.setProperty( "heat", float.Parse( v[5] ) );
				np.setProperty( "wet", float.Parse( v[6] ) );
			}
			#endregion
			#region EnterCar
			else if ( msgType == "EnterCar" )
			{
				Debug.Log( "UID: " + arg1 );
				Debug.Log( "CaR: " + arg2 );
				
				// Seats the player on this peer: the body and weapon colliders are turned off, the
				// car and player are linked both ways, the car's last synced pose is reset to
				// zero, the spotlight goes off and the car lights come on.
				NetPlayer enterWho 	= NetPlayer.findNetPlayerByUID( arg1 );
				Car.Car captainAmerica = GameObject.Find( arg2 ).GetComponent<Car.Car>();
				
				// A player has either a local or a remote component, so each toggle below picks
				// whichever one is present.
				enterWho.actor.collider.enabled = false;
				if ( enterWho.localPlayer != null )
				{
					enterWho.localPlayer.weaponCollider.enabled = false;
				}
				else
				{
					enterWho.remotePlayer.weaponCollider.enabled = false;
				}
				
				captainAmerica.playerInside = enterWho;
				enterWho.lastNetPos_car = Vector3.zero;
				enterWho.lastNetRot_car = Vector3.zero;

				if ( enterWho.localPlayer != null )
				{
					enterWho.localPlayer.spotlightEnabled = false;
				}
				else
				{
					enterWho.remotePlayer.spotlightEnabled = false;
				}
				
				enterWho.car = captainAmerica;
				captainAmerica.setLightsOn( true );
				
				return;
			}
			#endregion
			#region ExitCar
			else if ( msgType == "ExitCar" )
			{
				// The player is moved to the car's exit anchor before the link is cleared, because
				// the anchor is reached through exCarWho.car, which is nulled last.
				NetPlayer exCarWho	= NetPlayer.findNetPlayerByUID( arg1 );
				
				exCarWho.actor.rigidbody.position = exCarWho.car.playerExitAnchor.position;
				exCarWho.actor.rigidbody.rotation = exCarWho.car.playerExitAnchor.rotation;
				exCarWho.actor.collider.enabled = true;

				if ( exCarWho.localPlayer != null )
				{
					exCarWho.localPlayer.weaponCollider.enabled = true;
				}
				else
				{
					exCarWho.remotePlayer.weaponCollider.enabled = true;

				}
				exCarWho.car.playerInside = null;
				exCarWho.car.setLightsOn( false );
				exCarWho.car = null;
			}
			#endregion			
			#region backpackDropped
			else if ( msgType == "backpackDropped" )
			{
				string s_pos = arg1;
				string s_bag = arg2;
				string backpackID = arg3;
				
				string[] v_pos = s_pos.Split('|');
				Vector3 pos = new Vector3( float.Parse( v_pos[0] ), float.Parse( v_pos[1] ), float.Parse( v_pos[2] ) );
				int rot = int.Parse( v_pos[3] );
				
				// The backpack is spawned under the server's id and then filled from the
				// serialized bag string.
				Transform tt = ItemSpawner.spawnItem( prefab_dropped_backpack, backpackID, pos, rot );
				DroppedBackpack db = tt.GetComponent<DroppedBackpack>();
				
				InventoryBag bag = db.bag;
				bag.load( s_bag );
			}
			#endregion
			#region ShowBag
			else if ( msgType == "ShowBag" )
			{
				GameObject item = GameObject.Find( arg1 );
                DroppedBackpack db = item.GetComponent<DroppedBackpack>();
				
				InventoryUI.instance.showBackpack( db );
			}
			#endregion
			#region CarPos
			else if ( msgType == "CarPos" )
			{
				// arg1 is the car's object name; arg2 holds position then Euler rotation, six
				// values separated by '|', as _sendCarPos writes them.
				GameObject 		carObject 	= GameObject.Find( arg1	);
				Rigidbody		rigid		= carObject.rigidbody;
				string[] 		temp 		= arg2.Split('|');
				Vector3			pos 		= new Vector3( float.Parse(temp[0]), float.Parse(temp[1]), float.Parse(temp[2]) );
				Vector3			rot 		= new Vector3( float.Parse(temp[3]), float.Parse(temp[4]), float.Parse(temp[5]) );
				
				// Moving through the rigidbody lets physics interpolate to the server pose instead
				// of snapping the transform.
				rigid.MoveRotation( Quaternion.Euler( rot ) );
				rigid.MovePosition( pos );
			}
			#endregion
			
			#region BackpackFull
			else if ( msgType == "BackpackFull" )
			{
				setMatchObjectiveMsg( NetPlayer.myNetPlayer, "Backpack is full", 3f );
			}
			#endregion
			#region TookFromBag
			else if ( msgType == "TookFromBag" )
			{
				// Mirrors the server-side take: every peer removes the same index from its copy of
				// the named backpack, keeping the lists aligned.
				int itemIndex 			= int.Parse( arg2 );
				GameObject backpack		= GameObject.Find( arg3 );
				DroppedBackpack db 		= backpack.GetComponent<DroppedBackpack>();
				if ( arg1 == "c" )
				{
					db.bag.consumables.RemoveAt( itemIndex );
				}
				else if ( arg1 == "m" )
				{
					db.bag.magazines.RemoveAt( itemIndex );
				}
				else if ( arg1 == "w" )
				{
					db.bag.weapons.RemoveAt( itemIndex );
				}
				else
				{
					Debug.LogError( "[_takeFromBackpack] Unhandled type: " + arg1 );
				}
			}
			#endregion
			
			#region Starve
			else if ( msgType == "Starve" )
			{
				NetPlayer victim 	= NetPlayer.findNetPlayerByUID( arg1 );
				// Sent by the server to a player losing hp from hunger or thirst.
				victim.pain = 1f;
			}
			#endregion
		}

		/// <summary>
		/// Loads every ObjectInfo under the Resources root on first use, then scans linearly for
		/// the prefab whose item id equals the name; returns null if none matches.
		/// </summary>
		private Transform _findGroundPrefabByName( string name)
		{
			if ( _allGroundPrefab == null )
			{
				_allGroundPrefab = Resources.LoadAll<ObjectInfo>("");
				Debug.Log( "Loading all ground prefabs. Found " + _allGroundPrefab.Length );
			}
			
			for ( int i = 0; i < _allGroundPrefab.Length; i++ )
			{
				if ( getItemID( _allGroundPrefab[i].name, true ) == name )
						return _allGroundPrefab[i].transform;
			}

			return null;
		}

		protected void _drawTime() 
		{
			// Drawing only on Repaint keeps the labels from being laid out again for each input
			// event.
			if ( Event.current.type != EventType.Repaint )
				return ;
			// For example, 45000 seconds gives hour 12 and minute (750 % 60) = 30, drawn as "12:"
			// and "30".
			int hour = (int) (_seconds / 3600f);
			int minute = (int) (_seconds / 60f) % 60;


			// Anchored 80 pixels from the right edge of the main camera's viewport width, at the
			// top of the screen.
			var r = new Rect( Screen.width * Camera.main.rect.width - 80f, 5f, 75f, 26f ); 
			GUI.color = new Color( 1f, 1f, 1f, 0.75f );
			GUI.Label( r, string.Empty, "Time left bg");
			GUI.color = Color.white;


			if ( hour != lastHour )
			{
				lastHourStr = string.Format("{0:00}:", hour);
				lastHour = hour;
			}

			if ( minute != lastMin )
			{
				lastMinStr = string.Format("{0:00}", minute);
				lastMin = minute;
			}
			
			// A black copy offset by 2 pixels is drawn first, then the white text on top, which
			// gives a drop shadow.
			r.x += 2;
			r.y += 2;
			GUI.color = Color.black;
			GUI.Label(r, lastHourStr, "Time left min"); 
			GUI.Label( r, lastMinStr, "Time left secs" ); 
			r.x -= 2;
			r.y -= 2;
			GUI.color = Color.white;
			GUI.Label(r, lastHourStr, "Time left min"); 
			GUI.Label( r, lastMinStr, "Time left secs" ); 
			
		}
		
		private void Update() 
		{
			if ( game.currentState != game.state_inGame )
				return ;
			
			// Subtracting one instead of resetting keeps the leftover fraction, so the cycle
			// averages one call per second even at uneven frame rates.
			counterFastCycle += Time.deltaTime;
			if ( counterFastCycle > 1f )
			{
				counterFastCycle--;
				_onFastCycle();
			}

			// The scene is searched each frame until a DayNightCycle is found; until then the
			// clock does not advance.
			if ( dayNightCycle == null )
				dayNightCycle = FindObjectOfType( typeof( DayNightCycle ) ) as DayNightCycle;

			if ( dayNightCycle != null )
			{
				// Wraps past midnight, then hands the cycle a 0..1 fraction of the day; 21600
				// seconds gives 0.25.
				_seconds += Time.deltaTime * _timeScaling;
				if ( _seconds > 86400f )
					_seconds -= 86400f;

				dayNightCycle.cycle = _seconds / 86400f;
			}
		}

		/// <summary>
		/// Each spawn restores full stamina and clears every need.
		/// </summary>
		protected override void gm_onPlayerSpawn( NetPlayer np )
		{
			setDefaultProperties( np );
		}

		private void _onFastCycle()
		{
			if ( !hasHungryAndThirst )
				return ;

			// On the server, each living non-spectator grows hungrier and thirstier; with default
			// steps, thirst climbs from 0 to 100 in 84 ticks (99.6 after 83, then clamped) and
			// hunger in 100.
			if ( Network.isServer )
			{
				// Server side

				// foreach player
				foreach ( NetPlayer np in NetPlayer.players )
				{
					if ( np.spectator )
						continue ;
					if ( np.hp < 1f )
						continue ;
					
					// update hunger
					float v = Mathf.Clamp( np.getProperty( "hunger" ) + hungerStep, 0f, 100f );
					np.setProperty( "hunger", v );

					// update thirst
					float t = Mathf.Clamp( np.getProperty( "thirst" ) + thirstStep, 0f, 100f );
					np.setProperty( "thirst", t );

					// if starving or dehydrated => -1 hp
					if ( v == 100f || t == 100f )
					{
						np.hp--;
						Server.instance.networkView.RPC( "C_newHP", RPCMode.All, np.networkView.viewID, np.hp );
						_sendGameMsgToPlayer( np, "Starve", np.profile.uid, string.Empty, string.Empty );

						if ( np.hp <= 1f )
							Server.death( np, np );
					}
				}
			}
			else
			{
				// Client side
				NetPlayer np = NetPlayer.myNetPlayer;
				if ( np.spectator )
					return ;


				{
					float v = Mathf.Clamp( np.getProperty( "hunger" ) + hungerStep, 0f, 100f );
					np.setProperty( "hunger", v );
				}

				{
					float v = Mathf.Clamp( np.getProperty( "thirst" ) + thirstStep, 0f, 100f );
					np.setProperty( "thirst", v );
				}
			}
		}

		protected void S_sendProperties( NetPlayer src, NetPlayer dest )
		{
			// Hp with one decimal and the other properties with two, joined by '|' in the order
			// the setProp branch parses them.
			string v = src.hp.ToString( "f1" );
			v += "|" + src.getProperty( "stamina" ).ToString( "f2" );
			v += "|" + src.getProperty( "stress" ).ToString( "f2" );
			v += "|" + src.getProperty( "hunger" ).ToString( "f2" );
			v += "|" + src.getProperty( "thirst" ).ToString( "f2" );
			v += "|" + src.getProperty( "heat" ).ToString( "f2" );
			v += "|" + src.getProperty( "wet" ).ToString( "f2" );
			
			_sendGameMsgToPlayer( dest, "setProp", v, string.Empty, string.Empty );
		}

		private void _sendCarPos( Car.Car car, NetPlayer np )
		{
			// The car is named by its object name, with position and Euler rotation to two
			// decimals; a null player sends to everyone.
			Vector3	pos 		= car.transform.position;
			Vector3 rot 		= car.transform.eulerAngles;
			string msgParam 	= string.Format("{0:0.00}|{1:0.00}|{2:0.00}|{3:0.00}|{4:0.00}|{5:0.00}",
			                                    pos.x, pos.y, pos.z, rot.x, rot.y, rot.z);
						
			if ( np != null )
			{
				_sendGameMsgToPlayer( np, "CarPos", car.name, msgParam, string.Empty );
			}
			else
			{
				_sendGameMsgToAll( "CarPos", car.name, msgParam, string.Empty );
			}
		}

		protected override void gm_GUI()
		{
			NetPlayer np = NetPlayer.myNetPlayer;
			if ( hasHungryAndThirst && np != null )
			{
				// Draw hunger/thirst icon
				Rect r = new Rect( 5f, 200f, 46f, 46f );
				// Centres the two 46-pixel icons and the 5-pixel gaps around them vertically; at a
				// screen height of 600 the hunger icon sits at y 249 and thirst at 300.
				r.y = ( Screen.height - ( r.height + 5f ) * 2f ) / 2f;
				// The ratio is the part still satisfied, so a need of 0 fills the icon and 100
				// empties it.
				_drawPropertyIcon( r, tex_hunger_on, tex_hunger_off, 1f - np.getProperty( "hunger" ) / 100f ); 
				
				r.y += r.height + 5f;
				_drawPropertyIcon( r, tex_thirst_on, tex_thirst_off, 1f - np.getProperty( "thirst" ) / 100f ); 
			}
		}

		private void _drawPropertyIcon( Rect r, Texture2D tex_on, Texture2D tex_off, float ratio )
		{
			if ( !Event.current.type.Equals( EventType.Repaint ) )
				return ;

			// Draws the empty texture whole, then the full texture over only its bottom fraction.
			// The source rect takes the matching bottom part of the texture, so a ratio of 0.25 on
			// a 46-pixel icon draws 11.5 pixels, starting 34.5 pixels down.
			Graphics.DrawTexture( r, tex_off );
			Rect r2 = new Rect( 0, 0, 1f, ratio );
			r.y += r.height * ( 1f - ratio );
			r.height *= ratio;
			Graphics.DrawTexture( r, tex_on, r2, 0, 0, 0, 0 );
		}

		/// <summary>
		/// Hp is left as it is; only the needs and stamina are reset.
		/// </summary>
		private void setDefaultProperties( NetPlayer np )
		{
			np.setProperty( "stamina", 100f );
			np.setProperty( "stress", 0f );
			np.setProperty( "hunger", 0f );
			np.setProperty( "thirst", 0f );
			np.setProperty( "heat", 0f );
			np.setProperty( "wet", 0f );
		}
	}
}
