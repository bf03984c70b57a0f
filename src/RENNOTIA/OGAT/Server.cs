/*
 * Carries every networked match action over one shared NetworkView. Each static entry point does
 * the work directly when called on the server; on a client it sends an S_ RPC, and the server's
 * handler looks the NetPlayer up by view ID and runs the same private _S_ method. Server results
 * go back out as C_ RPCs that set NetPlayer, Match and Game state on each peer. Update drives the
 * match: _S_update greets new NetPlayers and starts the match once every joined player has loaded
 * the level, while the clock, respawn timers and the results timer lead to endMatch and back to
 * the lobby. _knownPlayers, _joinedPlayers, _levelLoaded and _matchEnded carry this progress
 * between frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RENNOTIA.OGATMOD;

namespace RENNOTIA.OGAT {
	/// <summary>
	/// The match server: a component on Game.serverPrefab (with a NetworkView), network-instantiated
	/// by the host in Game.OnServerInitialized, so one copy lives on every peer. The statics route
	/// game messages, chat, damage and player settings between the clients and the server; the
	/// server side also runs the match: level loading, start, clock, respawns, end and results.
	/// </summary>
	public class Server : MonoBehaviour {
		
		/// <summary>
		/// Set in Awake and cleared in OnDestroy only while it still points at this object. The
		/// static entry points that send RPCs return, or log, when it is null.
		/// </summary>
		public static Server instance = null;
		
		/// <summary>
		/// The token the server hands each new remote NetPlayer in _S_update through C_stok. On a
		/// client, C_stok overwrites it with the value received.
		/// </summary>
		public int stok = 0;
		/// <summary>
		/// Counted up once per ended match, in _S_endMatch.
		/// </summary>
		public int numMatches = 0;
		public float startTime = 0f;
		/// <summary>
		/// The async operation of the level load started by C_loadLevel. It is null until a load
		/// begins, so readers must check it.
		/// </summary>
		public AsyncOperation loadingProgress = null;
		
		// server side bookkeeping
		List<NetPlayer> _knownPlayers = new List<NetPlayer>();	// NetPlayers already given stok and match info
		List<NetPlayer> _joinedPlayers = new List<NetPlayer>();	// NetPlayers whose profile has arrived
		/// <summary>
		/// Whether this peer's own level load has finished. _allLevelsLoaded returns false until it
		/// has, so the server never starts a match before its own level is in.
		/// </summary>
		bool _levelLoaded = false;
		/// <summary>
		/// Lets _S_endMatch run once per match even when a timeout and an emptied team both call
		/// endMatch. It is cleared again in _S_startMatch.
		/// </summary>
		bool _matchEnded = false;
		/// <summary>
		/// Stops _S_update from launching startDedicatedMatch again on every lobby frame while one
		/// start is under way. It is cleared at match start.
		/// </summary>
		bool _dedicatedStarting = false;
		/// <summary>
		/// Starts far in the past, so the first sendSync call always passes the one-second
		/// throttle.
		/// </summary>
		float _lastSyncTime = -1000f;
		
		/// <summary>
		/// Re-entry guard for setClassIndex. It is static because the nested call comes back
		/// through NetPlayer, not through this instance.
		/// </summary>
		static bool _settingClass = false;
		
		Game game {
			get { return Game.instance; }
		}
		
		void Awake() {
			instance = this;
			// Survives level loads, because C_loadLevel swaps scenes while match RPCs keep
			// arriving on this object.
			DontDestroyOnLoad(this);
			startTime = Time.realtimeSinceStartup;
			Debug.Log("[SRV] Server object spawned");
		}
		
		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}
		
		#region Helpers
		/// <summary>
		/// Turns null into NetworkViewID.unassigned, so an RPC can carry "no player", as _S_death
		/// does for a death without a killer.
		/// </summary>
		static NetworkViewID _id(NetPlayer np) {
			if (np == null) {
				return NetworkViewID.unassigned;
			}
			return np.networkView.viewID;
		}
		
		/// <summary>
		/// Turns null into an empty string; string arguments pass through it before they go into
		/// RPCs or handlers.
		/// </summary>
		static string _s(string str) {
			return str == null ? string.Empty : str;
		}
		
		static MatchPlayer _newMatchPlayer(NetPlayer np) {
			MatchPlayer mp = new MatchPlayer();
			mp.uid = np.profile.uid;
			mp.username = np.profile.username;
			mp.public_session_token = np.profile.public_session_token;
			mp.team = np.team;
			return mp;
		}
		
		/// <summary>
		/// Team 0 maps to spawn type 0 and every other team to type 1. For example, team 1 gives 1,
		/// and team -1 also gives 1.
		/// </summary>
		static SpawnPoint.PlayerType _playerType(NetPlayer np) {
			return (SpawnPoint.PlayerType)(np.team == 0 ? 0 : 1);
		}
		
		/// <summary>
		/// A match on a custom map (non-empty customMapUID) loads the empty editor level instead of
		/// the map's own scene.
		/// </summary>
		string _levelName() {
			if (game.match.customMapUID.Length > 0) {
				return "MapEditor_empty";
			}
			return game.currentMap.levelName;
		}
		
		/// <summary>
		/// True from map loading through the results screen. A player who joins in any of these
		/// states becomes a spectator instead of being put on a team.
		/// </summary>
		bool _isMatchRunning() {
			return game.currentState == game.state_loadMap
				|| game.currentState == game.state_inGame
				|| game.currentState == game.state_results;
		}
		#endregion
		
		#region Game messages
		public static void sendGameMsgToServer(NetPlayer caller, string msgType, string arg1) {
			sendGameMsgToServer(caller, msgType, arg1, string.Empty, string.Empty);
		}
		
		/// <summary>
		/// On the server the mode handler runs at once with the NetPlayer it was given. On a client
		/// the caller travels as its view ID, and the server resolves it back in S_gameMsg.
		/// </summary>
		public static void sendGameMsgToServer(NetPlayer caller, string msgType, string arg1, string arg2, string arg3) {
			if (Network.isServer) {
				// the server dispatches at once, with the caller it was given
				try {
					// Exceptions from the mode's handler are logged here rather than thrown back
					// into the caller.
					Game.instance.gameMode.S_handleMsgBase(caller, msgType, _s(arg1), _s(arg2), _s(arg3));
				}
				catch (System.Exception e) {
					Debug.LogException(e);
				}
				return;
			}
			// A client that has no Server copy drops the message and logs an error.
			if (instance == null) {
				Debug.LogError("[SRV] No server to send to: " + msgType);
				return;
			}
			instance.networkView.RPC("S_gameMsg", RPCMode.Server, _id(caller), _s(msgType), _s(arg1), _s(arg2), _s(arg3));
		}
		
		[RPC]
		void S_gameMsg(NetworkViewID callerID, string msgType, string arg1, string arg2, string arg3) {
			if (!Network.isServer) {
				return;
			}
			// The lookup result is handed to the mode handler as it is, including null for an
			// unknown view ID.
			NetPlayer caller = NetPlayer.findNetPlayer(callerID);
			game.gameMode.S_handleMsgBase(caller, msgType, arg1, arg2, arg3);
		}
		
		/// <summary>
		/// team: -1 everyone, 0 blue, 1 red. Only the server sends; the server's own handler runs for
		/// every message its player would get, and for all of them when it has no player (dedicated).
		/// </summary>
		public static void sendGameMsgToClients(int team, string msgType, string arg1, string arg2, string arg3) {
			// Only the server broadcasts; on every other peer this is a no-op.
			if (!Network.isServer || instance == null) {
				return;
			}
			foreach (NetPlayer np in NetPlayer.players) {
				// The server's own NetPlayer does not get an RPC; it is served through
				// _handleMsgHere after the loop.
				if (np == null || np.networkView.isMine) {
					continue;
				}
				// With team 0 a red player (team 1) is skipped; with team -1 every player passes.
				if (team != -1 && np.team != team) {
					continue;
				}
				instance.networkView.RPC("C_gameMsg", np.networkView.owner, _s(msgType), _s(arg1), _s(arg2), _s(arg3));
			}
			NetPlayer me = NetPlayer.myNetPlayer;
			if (team == -1 || me == null || me.team == team) {
				instance._handleMsgHere(msgType, arg1, arg2, arg3);
			}
		}
		
		/// <summary>
		/// The player's own machine handles the message directly. Another player's copy is messaged
		/// only when this peer is the server, so a client cannot reach other clients this way.
		/// </summary>
		public static void sendGameMsgToPlayer(NetPlayer np, string msgType, string arg1, string arg2, string arg3) {
			if (instance == null || np == null) {
				return;
			}
			if (np.networkView.isMine) {
				instance._handleMsgHere(msgType, arg1, arg2, arg3);
			}
			else if (Network.isServer) {
				instance.networkView.RPC("C_gameMsg", np.networkView.owner, _s(msgType), _s(arg1), _s(arg2), _s(arg3));
			}
		}
		
		/// <summary>
		/// Nulls become empty strings and handler exceptions are logged, so one failing message
		/// does not break callers that loop, such as _S_sendGroundItems.
		/// </summary>
		void _handleMsgHere(string msgType, string arg1, string arg2, string arg3) {
			try {
				game.gameMode.C_handleMsg_base(_s(msgType), _s(arg1), _s(arg2), _s(arg3));
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
		}
		
		[RPC]
		void C_gameMsg(string msgType, string arg1, string arg2, string arg3) {
			game.gameMode.C_handleMsg_base(msgType, arg1, arg2, arg3);
		}
		#endregion
		
		#region Match info, map, data
		/// <summary>
		/// With no dest the XML goes to every other peer. With a dest it goes to that player only,
		/// and nowhere when dest is the server's own player, whose Game already holds this info.
		/// </summary>
		public static void do_sendMatchInfo(NetPlayer dest = null) {
			if (!Network.isServer || instance == null) {
				return;
			}
			string xml = Game.instance.serializeMatchInfo();
			if (dest == null) {
				instance.networkView.RPC("C_matchInfo", RPCMode.Others, xml);
			}
			else if (!dest.networkView.isMine) {
				instance.networkView.RPC("C_matchInfo", dest.networkView.owner, xml);
			}
		}
		
		[RPC]
		void C_matchInfo(string xml) {
			// Only clients take the XML; the server's Game is the source it was serialized from.
			if (Network.isServer) {
				return;
			}
			game.deserializeMatchInfo(xml);
		}
		
		/// <summary>
		/// Switches the current map, flags the master server registration as needed again, and
		/// pushes the new match info to all clients.
		/// </summary>
		public static void do_useMap(string levelName) {
			if (!Network.isServer) {
				return;
			}
			Debug.Log("[SRV] Use map " + levelName);
			Game.instance.setCurrentMapByID(levelName);
			Game.instance.needMasterServerRegistration = true;
			do_sendMatchInfo();
		}
		
		/// <summary>
		/// Routed like do_sendMatchInfo: a null dest broadcasts, and the server's own player is
		/// skipped.
		/// </summary>
		public static void do_sendData(string tag, int offset, byte[] chunk, NetPlayer dest) {
			if (!Network.isServer || instance == null) {
				return;
			}
			if (dest == null) {
				instance.networkView.RPC("C_data", RPCMode.Others, _s(tag), offset, chunk);
			}
			else if (!dest.networkView.isMine) {
				instance.networkView.RPC("C_data", dest.networkView.owner, _s(tag), offset, chunk);
			}
		}
		
		[RPC]
		void C_data(string tag, int offset, byte[] chunk) {
			// Only logs the chunk's tag, size and offset; nothing is stored.
			Debug.Log(string.Format("[SRV] Data '{0}': {1} bytes at {2}", tag, chunk.Length, offset));
		}
		#endregion
		
		#region Players
		[RPC]
		void C_stok(NetworkViewID id, int newStok) {
			stok = newStok;
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				np.stok = newStok;
			}
		}
		
		/// <summary>
		/// The server processes its own profile directly. A client sends its public XML to the
		/// server, keyed by its view ID.
		/// </summary>
		public static void sendMyProfileInfo(NetPlayer np) {
			if (instance == null || np == null) {
				return;
			}
			string xml = np.profile.serializePublicXML();
			if (Network.isServer) {
				instance._S_profile(np, xml);
			}
			else {
				instance.networkView.RPC("S_profile", RPCMode.Server, np.networkView.viewID, xml);
			}
		}
		
		[RPC]
		void S_profile(NetworkViewID id, string xml) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				_S_profile(np, xml);
			}
		}
		
		/// <summary>
		/// Order of steps: the server keeps its own profile and adopts remote ones from the XML,
		/// relays the XML to every other peer, and runs the join step only the first time this
		/// player's profile arrives.
		/// </summary>
		void _S_profile(NetPlayer np, string xml) {
			if (!np.networkView.isMine) {
				np.profile.deserializePublicXML(xml);
			}
			networkView.RPC("C_profile", RPCMode.Others, np.networkView.viewID, xml);
			
			// A profile sent again is only relayed; the player is never joined twice.
			if (!_joinedPlayers.Contains(np)) {
				_S_playerJoined(np);
			}
		}
		
		[RPC]
		void C_profile(NetworkViewID id, string xml) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			// The owner already holds its own profile, so only copies of other players are
			// overwritten.
			if (np == null || np.networkView.isMine) {
				return;
			}
			np.profile.deserializePublicXML(xml);
		}
		
		/// <summary>
		/// A player whose profile has arrived: it gets everyone's state; in the lobby it goes to the
		/// smaller team, during a match it watches as a spectator once it has loaded the level.
		/// </summary>
		void _S_playerJoined(NetPlayer np) {
			// Added first, so a later profile for the same player cannot come back into this path.
			_joinedPlayers.Add(np);
			Debug.Log("[SRV] Player joined: " + np.profile.username);
			
			if (!np.networkView.isMine) {
				_sendPlayersInfo(np);
			}
			
			if (_isMatchRunning()) {
				// A player who joins mid-match becomes a spectator on every peer. Outside the
				// results screen it is also told to load the level; S_levelLoaded later lets it
				// into the match.
				networkView.RPC("C_setSpectator", RPCMode.All, np.networkView.viewID, true);
				if (game.currentState != game.state_results) {
					networkView.RPC("C_loadLevel", np.networkView.owner, _levelName());
				}
			}
			else {
				// Counts the non-spectators on each team, leaving out the joiner; any team other
				// than 0 counts as red, and a tie goes to blue. For example, blue 3 and red 2 send
				// the joiner to red (1), while blue 2 and red 2 send it to blue (0).
				int blue = 0;
				int red = 0;
				foreach (NetPlayer p in NetPlayer.players) {
					if (p == np || p.spectator) {
						continue;
					}
					if (p.team == 0) {
						blue++;
					}
					else {
						red++;
					}
				}
				setTeam(np, blue > red ? 1 : 0);
			}
		}
		
		// the state of every other player, for a newcomer
		void _sendPlayersInfo(NetPlayer dest) {
			// For each other player, sends this one connection the profile (only if it has a uid),
			// team, spectator flag, class and skin, and kills, deaths and level.
			NetworkPlayer owner = dest.networkView.owner;
			foreach (NetPlayer np in NetPlayer.players) {
				if (np == dest) {
					continue;
				}
				NetworkViewID id = np.networkView.viewID;
				if (np.profile.uid != string.Empty) {
					networkView.RPC("C_profile", owner, id, np.profile.serializePublicXML());
				}
				networkView.RPC("C_setTeam", owner, id, np.team);
				networkView.RPC("C_setSpectator", owner, id, np.spectator);
				networkView.RPC("C_setClassIndex", owner, id, np.getClassIndex(), np.getClassSkinIndex());
				networkView.RPC("C_setKDL", owner, id, np.kills, np.deaths, np.profile.level);
			}
		}
		
		// a spectator that loaded the level of the running match enters it
		void _S_enterRunningMatch(NetPlayer np) {
			// Order of steps: the clock, then C_startLevel so the client enters InGame, then the
			// spawn and HP of each player already spawned, then broken objects and ground items,
			// and last the mode's own connect handling.
			NetworkPlayer owner = np.networkView.owner;
			networkView.RPC("C_setCountdown", owner, game.countdown.val);
			networkView.RPC("C_startLevel", owner);
			
			foreach (NetPlayer p in NetPlayer.players) {
				// Players who have not spawned this match (nRespawns 0) and spectators are not
				// sent to the newcomer.
				if (p == np || p.spectator || p.nRespawns.val == 0) {
					continue;
				}
				networkView.RPC("C_spawn", owner, p.networkView.viewID, p.spawnPointIndex.val);
				networkView.RPC("C_newHP", owner, p.networkView.viewID, p.hp);
			}
			foreach (BreakableObject bo in FindObjectsOfType<BreakableObject>()) {
				// HP of 1 or less counts as broken, the same threshold this class uses for a dead
				// player.
				if (bo.HP <= 1) {
					sendGameMsgToPlayer(np, "_brokenObj", bo.UID, string.Empty, string.Empty);
				}
			}
			_S_sendGroundItems(np);
			
			game.gameMode.S_onPlayerConnectedBase(np);
		}
		
		/// <summary>
		/// Runs on the server when a connection drops; non-server peers return at once.
		/// </summary>
		void OnPlayerDisconnected(NetworkPlayer player) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer leaver = NetPlayer.findNetPlayer(player);
			// Example: the last non-spectator of red (team 1) leaves mid-match. teamEmpty stays
			// true with leaverTeam 1, so endMatch(true) gives blue the win.
			bool teamEmpty = false;
			int leaverTeam = 0;
			if (leaver != null) {
				Debug.Log("[SRV] Player left: " + leaver.profile.username);
				if (_joinedPlayers.Contains(leaver) && game.currentState == game.state_inGame) {
					game.gameMode.S_onPlayerDisconnected(leaver);
					
					// a match whose team is left empty ends, the other team wins
					if (!leaver.spectator && game.gameMode.config.quitWhenTeamEmpty) {
						leaverTeam = leaver.team;
						teamEmpty = true;
						foreach (NetPlayer np in NetPlayer.players) {
							if (np != leaver && !np.spectator && np.team == leaverTeam) {
								teamEmpty = false;
							}
						}
					}
				}
				// Dropped from both lists, so the leaver no longer counts for loading checks or
				// the dedicated start threshold.
				_joinedPlayers.Remove(leaver);
				_knownPlayers.Remove(leaver);
			}
			// Clears the leaver's buffered RPCs and destroys its network-instantiated objects
			// before any match end is decided.
			Network.RemoveRPCs(player);
			Network.DestroyPlayerObjects(player);
			
			if (teamEmpty) {
				Debug.Log("[SRV] Team " + leaverTeam + " is empty");
				endMatch(leaverTeam != 0);
			}
		}
		
		/// <summary>
		/// The server broadcasts to every peer, itself included. A client only asks the server,
		/// whose S_setTeam calls back in here and broadcasts.
		/// </summary>
		public static void setTeam(NetPlayer np, int team) {
			if (instance == null || np == null) {
				return;
			}
			if (Network.isServer) {
				instance.networkView.RPC("C_setTeam", RPCMode.All, np.networkView.viewID, team);
			}
			else {
				instance.networkView.RPC("S_setTeam", RPCMode.Server, np.networkView.viewID, team);
			}
		}
		
		[RPC]
		void S_setTeam(NetworkViewID id, int team) {
			if (!Network.isServer) {
				return;
			}
			// Calls setTeam again, this time on the server side, which broadcasts the change.
			setTeam(NetPlayer.findNetPlayer(id), team);
		}
		
		[RPC]
		void C_setTeam(NetworkViewID id, int team) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				np.team = team;
			}
		}
		
		[RPC]
		void C_setSpectator(NetworkViewID id, bool spectator) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			np.spectator = spectator;
			
			// a player joining the running match shows in the clients' match list too
			if (!spectator && !Network.isServer && game.currentState == game.state_inGame
				&& game.match.getPlayerByUID(np.profile.uid) == null) {
				// Only clients add the player here, and only if its uid is not in the list yet, so
				// a repeated RPC adds no duplicate.
				game.match.addPlayer(_newMatchPlayer(np));
			}
		}
		
		/// <summary>
		/// The owner's own copy is set here too (callers like ClassSelection call this directly);
		/// NetPlayer.setClassIndex calls back in, which the flag lets through once.
		/// </summary>
		public static void setClassIndex(NetPlayer np, int classIndex, int skinIndex) {
			// _settingClass blocks the nested call that NetPlayer.setClassIndex makes back into
			// here, so the RPC below goes out once.
			if (instance == null || np == null || _settingClass) {
				return;
			}
			if (np.networkView.isMine) {
				_settingClass = true;
				try {
					// The finally block clears the flag even if setClassIndex throws, so later
					// calls are not blocked.
					np.setClassIndex(classIndex, skinIndex);
				}
				finally {
					_settingClass = false;
				}
			}
			// The server relays the change to every other peer. A client sends it to the server,
			// which applies it and relays it in S_setClassIndex.
			if (Network.isServer) {
				instance.networkView.RPC("C_setClassIndex", RPCMode.Others, np.networkView.viewID, classIndex, skinIndex);
			}
			else {
				instance.networkView.RPC("S_setClassIndex", RPCMode.Server, np.networkView.viewID, classIndex, skinIndex);
			}
		}
		
		[RPC]
		void S_setClassIndex(NetworkViewID id, int classIndex, int skinIndex) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			np.setClassIndex(classIndex, skinIndex);
			networkView.RPC("C_setClassIndex", RPCMode.Others, id, classIndex, skinIndex);
		}
		
		[RPC]
		void C_setClassIndex(NetworkViewID id, int classIndex, int skinIndex) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			// The owner already set its own copy in setClassIndex.
			if (np == null || np.networkView.isMine) {
				return;
			}
			np.setClassIndex(classIndex, skinIndex);
		}
		
		/// <summary>
		/// Counts the non-spectators on a team, from this peer's player list.
		/// </summary>
		public static int countTeammates(int team) {
			int n = 0;
			foreach (NetPlayer np in NetPlayer.players) {
				if (np.team == team && !np.spectator) {
					n++;
				}
			}
			return n;
		}
		
		/// <summary>
		/// Players sorted by win ratio (NetPlayer's order) are dealt to blue and red in turn.
		/// </summary>
		public static void autoBalance() {
			if (!Network.isServer) {
				return;
			}
			// Sorts a copy, so NetPlayer.players keeps its order. The deal alternates: sorted A,
			// B, C, D, E give A blue, B red, C blue, D red, E blue. Spectators are dealt too.
			List<NetPlayer> sorted = new List<NetPlayer>(NetPlayer.players);
			sorted.Sort();
			for (int i = 0; i < sorted.Count; i++) {
				setTeam(sorted[i], i % 2);
			}
		}
		
		/// <summary>
		/// The server cannot kick its own player. The target leaves by itself when C_kick arrives.
		/// </summary>
		public static void kickPlayer(NetPlayer np) {
			if (!Network.isServer || instance == null || np == null || np.networkView.isMine) {
				return;
			}
			Debug.Log("[SRV] Kick " + np.profile.username);
			instance.networkView.RPC("C_kick", np.networkView.owner);
		}
		
		[RPC]
		void C_kick() {
			Debug.Log("[SRV] Kicked by the server");
			game.kicked = true;
			Network.Disconnect();
		}
		
		/// <summary>
		/// Pings are refreshed at most once a second, however many NetPlayers call in.
		/// </summary>
		public static void sendSync() {
			if (!Network.isServer || instance == null) {
				return;
			}
			// For example, calls at 10.0 s, 10.4 s and 11.0 s: the first and the third send, and
			// the middle one returns.
			if (Time.realtimeSinceStartup - instance._lastSyncTime < 1f) {
				return;
			}
			instance._lastSyncTime = Time.realtimeSinceStartup;
			foreach (NetPlayer np in NetPlayer.players) {
				// The server's own player shows a ping of 0. Each ping is sent to all clients,
				// including the player it belongs to.
				np.ping = np.networkView.isMine ? 0 : Network.GetAveragePing(np.networkView.owner);
				instance.networkView.RPC("C_ping", RPCMode.Others, np.networkView.viewID, np.ping);
			}
		}
		
		[RPC]
		void C_ping(NetworkViewID id, int ping) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				np.ping = ping;
			}
		}
		
		/// <summary>
		/// Sends the match info first, then every player's kills, deaths and level to all clients.
		/// </summary>
		public void broadcastPlayerKillsDeathsLevel() {
			if (!Network.isServer) {
				return;
			}
			do_sendMatchInfo();
			foreach (NetPlayer np in NetPlayer.players) {
				networkView.RPC("C_setKDL", RPCMode.Others, np.networkView.viewID, np.kills, np.deaths, np.profile.level);
			}
		}
		
		[RPC]
		void C_setKDL(NetworkViewID id, int kills, int deaths, int level) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			np.kills = kills;
			np.deaths = deaths;
			np.profile.level = level;
		}
		#endregion
		
		#region Chat
		public static void sendChatMsg(NetPlayer np, string text, bool teamOnly) {
			if (instance == null || np == null) {
				return;
			}
			if (Network.isServer) {
				instance._S_chatMsg(np, _s(text), teamOnly);
			}
			else {
				instance.networkView.RPC("S_chatMsg", RPCMode.Server, np.networkView.viewID, _s(text), teamOnly);
			}
		}
		
		[RPC]
		void S_chatMsg(NetworkViewID id, string text, bool teamOnly) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				_S_chatMsg(np, text, teamOnly);
			}
		}
		
		void _S_chatMsg(NetPlayer np, string text, bool teamOnly) {
			// Text that starts with "/" is a command for the mode and never appears in the chat.
			if (text.StartsWith("/")) {
				game.gameMode.S_onChatCmd_base(np, text);
				return;
			}
			// The mode sees the message before any player receives it.
			game.gameMode.S_onChatMsg(np, text);
			Debug.Log(string.Format("[SRV] Chat {0}: {1}", np.profile.username, text));
			
			// A team-only line reaches the speaker's team, the speaker included. The server's own
			// player is served by a direct call instead of an RPC.
			foreach (NetPlayer p in NetPlayer.players) {
				if (teamOnly && p.team != np.team) {
					continue;
				}
				if (p.networkView.isMine) {
					C_chatMsg(np.networkView.viewID, text, teamOnly);
				}
				else {
					networkView.RPC("C_chatMsg", p.networkView.owner, np.networkView.viewID, text, teamOnly);
				}
			}
		}
		
		[RPC]
		void C_chatMsg(NetworkViewID id, string text, bool teamOnly) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			// The Chat component is looked up on the Game object; without one, no line is added.
			Chat chat = game.GetComponent<Chat>();
			if (chat != null) {
				chat.addLine(np.team, np.profile.username, text, teamOnly);
			}
			// During a match, a team line is also handed to the speaker's NetPlayer through
			// setTeamChatMsg.
			if (teamOnly && game.currentState == game.state_inGame) {
				np.setTeamChatMsg(text, false);
			}
		}
		
		/// <summary>
		/// A system line in the match chat of the red and/or the blue team.
		/// </summary>
		public void sendSystemChatMsg(string msg, bool toRed, bool toBlue) {
			if (!Network.isServer) {
				return;
			}
			Debug.Log("[SRV] System chat: " + msg);
			foreach (NetPlayer np in NetPlayer.players) {
				// Players on team -1, or on a team whose flag is off, get nothing. For example,
				// toRed alone reaches team 1 only.
				if (!((np.team == 1 && toRed) || (np.team == 0 && toBlue))) {
					continue;
				}
				if (np.networkView.isMine) {
					C_sysMsg(msg);
				}
				else {
					networkView.RPC("C_sysMsg", np.networkView.owner, _s(msg));
				}
			}
		}
		
		[RPC]
		void C_sysMsg(string msg) {
			Chat chat = game.GetComponent<Chat>();
			if (chat != null) {
				// Team -1 with an empty name makes Chat.addLine show this as a system line.
				chat.addLine(-1, string.Empty, msg, false);
			}
		}
		#endregion
		
		#region World objects
		/// <summary>
		/// Sent straight to every other peer, without any server-side handling. Receivers find the
		/// object by its id and call use(false).
		/// </summary>
		public static void useObject(NetPlayer np, InteractiveObject obj) {
			if (instance == null || obj == null) {
				return;
			}
			// userID may be unassigned when np is null; C_useObject never reads it.
			instance.networkView.RPC("C_useObject", RPCMode.Others, _id(np), obj.id);
		}
		
		[RPC]
		void C_useObject(NetworkViewID userID, string objID) {
			InteractiveObjectManager iom = FindObjectOfType<InteractiveObjectManager>();
			if (iom == null) {
				return;
			}
			InteractiveObject obj = iom.find(objID);
			if (obj != null) {
				obj.use(false);
			}
		}
		
		public static void setLightOn(NetPlayer np, bool on) {
			if (instance == null || np == null) {
				return;
			}
			instance.networkView.RPC("C_setLightOn", RPCMode.Others, np.networkView.viewID, on);
		}
		
		[RPC]
		void C_setLightOn(NetworkViewID id, bool on) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			// Only a remote copy of the player has a spotlight to toggle.
			if (np != null && np.remotePlayer != null) {
				np.remotePlayer.spotlightEnabled = on;
			}
		}
		
		/// <summary>
		/// Tells the other peers to play the local player's empty-gun sound.
		/// </summary>
		public static void noBulletsSnd() {
			if (instance == null || NetPlayer.myNetPlayer == null) {
				return;
			}
			instance.networkView.RPC("C_noBulletsSnd", RPCMode.Others, NetPlayer.myNetPlayer.networkView.viewID);
		}
		
		[RPC]
		void C_noBulletsSnd(NetworkViewID id) {
			// A dedicated server skips sounds and effects, here and in the other C_ effect
			// handlers.
			if (Config.dedicated_server_active) {
				return;
			}
			NetPlayer np = NetPlayer.findNetPlayer(id);
			ActorSFX sfx = np != null ? np.GetComponentInChildren<ActorSFX>() : null;
			if (sfx != null) {
				sfx.playNoBullets(false);
			}
		}
		#endregion
		
		#region Shots, stabs, deaths
		/// <summary>
		/// A hit reported by a client spends one bullet of the shooter's weapon on the server, then
		/// goes through _S_shotPlayer. A hit made on the server spends no bullet here.
		/// </summary>
		public static void shotPlayer(NetPlayer shooter, NetPlayer victim, Vector3 hitPos) {
			if (instance == null || shooter == null || victim == null) {
				return;
			}
			if (Network.isServer) {
				instance._S_shotPlayer(shooter, victim, hitPos);
			}
			else {
				instance.networkView.RPC("S_shotPlayer", RPCMode.Server, shooter.networkView.viewID, victim.networkView.viewID, hitPos);
			}
		}
		
		[RPC]
		void S_shotPlayer(NetworkViewID shooterID, NetworkViewID victimID, Vector3 hitPos) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			NetPlayer victim = NetPlayer.findNetPlayer(victimID);
			if (shooter == null || victim == null) {
				return;
			}
			_spendBullet(shooter);
			_S_shotPlayer(shooter, victim, hitPos);
		}
		
		void _S_shotPlayer(NetPlayer shooter, NetPlayer victim, Vector3 hitPos) {
			// a dead player takes no more shots (the bomb sets hp 1 and shoots players with themselves)
			if (victim.spectator || (victim.hp <= 1f && shooter != victim)) {
				return;
			}
			MatchPlayer mpShooter = game.match.getPlayerByUID(shooter.profile.uid);
			MatchPlayer mpVictim = game.match.getPlayerByUID(victim.profile.uid);
			// A shot counts as on target only against the other team; a hit on a teammate counts
			// only as a shot.
			if (mpShooter != null) {
				mpShooter.stat_nShots++;
				if (shooter.team != victim.team) {
					mpShooter.stat_nShotsOnTarget++;
				}
			}
			
			// Goes to every peer; C_shotPlayer skips it on the shooter's own machine.
			networkView.RPC("C_shotPlayer", RPCMode.All, shooter.networkView.viewID, victim.networkView.viewID, hitPos);
			
			// The damage is computed, recorded in both players' stats and passed to the mode
			// before it is applied, so any death comes last.
			float damage = _computeDamage(shooter, victim);
			if (mpShooter != null) {
				mpShooter.stat_damageCaused += damage;
			}
			if (mpVictim != null) {
				mpVictim.stat_damageTaken += damage;
			}
			game.gameMode.S_onShotPlayer(shooter, victim, damage);
			_applyDamage(shooter, victim, damage);
		}
		
		[RPC]
		void C_shotPlayer(NetworkViewID shooterID, NetworkViewID victimID, Vector3 hitPos) {
			if (Config.dedicated_server_active) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			NetPlayer victim = NetPlayer.findNetPlayer(victimID);
			// the shooter has shown it already
			if (shooter == null || victim == null || shooter.networkView.isMine) {
				return;
			}
			shooter.showPlayerShot(shooter, victim, hitPos);
		}
		
		public static void stabPlayer(NetPlayer shooter, NetPlayer victim, Vector3 hitPos) {
			if (instance == null || shooter == null || victim == null) {
				return;
			}
			if (Network.isServer) {
				instance._S_stabPlayer(shooter, victim, hitPos);
			}
			else {
				instance.networkView.RPC("S_stabPlayer", RPCMode.Server, shooter.networkView.viewID, victim.networkView.viewID, hitPos);
			}
		}
		
		[RPC]
		void S_stabPlayer(NetworkViewID shooterID, NetworkViewID victimID, Vector3 hitPos) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			NetPlayer victim = NetPlayer.findNetPlayer(victimID);
			if (shooter != null && victim != null) {
				_S_stabPlayer(shooter, victim, hitPos);
			}
		}
		
		void _S_stabPlayer(NetPlayer shooter, NetPlayer victim, Vector3 hitPos) {
			if (victim.spectator || (victim.hp <= 1f && shooter != victim)) {
				return;
			}
			networkView.RPC("C_stabPlayer", RPCMode.All, shooter.networkView.viewID, victim.networkView.viewID, hitPos);
			
			float damage = _computeDamage(shooter, victim);
			// The mode can veto a stab. When S_onStabPlayer returns false, no stats or damage
			// apply, although the stab effect has already been broadcast.
			if (!game.gameMode.S_onStabPlayer(shooter, victim, damage)) {
				return;
			}
			MatchPlayer mpShooter = game.match.getPlayerByUID(shooter.profile.uid);
			MatchPlayer mpVictim = game.match.getPlayerByUID(victim.profile.uid);
			if (mpShooter != null) {
				mpShooter.stat_damageCaused += damage;
			}
			if (mpVictim != null) {
				mpVictim.stat_damageTaken += damage;
			}
			_applyDamage(shooter, victim, damage);
		}
		
		[RPC]
		void C_stabPlayer(NetworkViewID shooterID, NetworkViewID victimID, Vector3 hitPos) {
			if (Config.dedicated_server_active) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			NetPlayer victim = NetPlayer.findNetPlayer(victimID);
			if (shooter == null || victim == null) {
				return;
			}
			// A shooter holding the zombie weapon shows the zombie attack instead of the knife
			// stab.
			if (_isZombie(shooter)) {
				shooter.showZombieAtk(shooter, victim, hitPos);
			}
			else {
				shooter.showPlayerStab(shooter, victim, hitPos);
			}
		}
		
		public static void shotEnv(NetPlayer shooter, Vector3 hitPos) {
			if (instance == null || shooter == null) {
				return;
			}
			if (Network.isServer) {
				instance._S_shotEnv(shooter, hitPos);
			}
			else {
				instance.networkView.RPC("S_shotEnv", RPCMode.Server, shooter.networkView.viewID, hitPos);
			}
		}
		
		[RPC]
		void S_shotEnv(NetworkViewID shooterID, Vector3 hitPos) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			if (shooter != null) {
				_spendBullet(shooter);
				_S_shotEnv(shooter, hitPos);
			}
		}
		
		/// <summary>
		/// Counts a shot, never one on target, and broadcasts the impact effect before notifying
		/// the mode.
		/// </summary>
		void _S_shotEnv(NetPlayer shooter, Vector3 hitPos) {
			MatchPlayer mp = game.match.getPlayerByUID(shooter.profile.uid);
			if (mp != null) {
				mp.stat_nShots++;
			}
			networkView.RPC("C_shotEnv", RPCMode.All, shooter.networkView.viewID, hitPos);
			game.gameMode.S_onShotEnv(shooter);
		}
		
		[RPC]
		void C_shotEnv(NetworkViewID shooterID, Vector3 hitPos) {
			if (Config.dedicated_server_active) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			if (shooter != null && !shooter.networkView.isMine) {
				shooter.showEnvShot(hitPos);
			}
		}
		
		public static void stabEnv(NetPlayer shooter, Vector3 dir) {
			if (instance == null || shooter == null) {
				return;
			}
			if (Network.isServer) {
				instance._S_stabEnv(shooter, dir);
			}
			else {
				instance.networkView.RPC("S_stabEnv", RPCMode.Server, shooter.networkView.viewID, dir);
			}
		}
		
		[RPC]
		void S_stabEnv(NetworkViewID shooterID, Vector3 dir) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			if (shooter != null) {
				_S_stabEnv(shooter, dir);
			}
		}
		
		/// <summary>
		/// No stats are kept for a stab into the environment.
		/// </summary>
		void _S_stabEnv(NetPlayer shooter, Vector3 dir) {
			networkView.RPC("C_stabEnv", RPCMode.All, shooter.networkView.viewID, dir);
			game.gameMode.S_onStabEnv(shooter);
		}
		
		[RPC]
		void C_stabEnv(NetworkViewID shooterID, Vector3 dir) {
			if (Config.dedicated_server_active) {
				return;
			}
			NetPlayer shooter = NetPlayer.findNetPlayer(shooterID);
			if (shooter == null) {
				return;
			}
			if (_isZombie(shooter)) {
				shooter.showZombieAtk(shooter, null, dir);
			}
			else {
				shooter.showPlayerStab(shooter, null, dir);
			}
		}
		
		static bool _isZombie(NetPlayer np) {
			Weapon weapon = np.weapon;
			return weapon != null && weapon.settings != null && weapon.settings.weaponType == PlayerWeapon.WeaponType.ZOMBIE;
		}
		
		// the server keeps count of the bullets of the clients' weapons (their reloads swap magazines here)
		void _spendBullet(NetPlayer shooter) {
			// Only the server's copy of a remote shooter's weapon is counted down. For example, 5
			// bullets left become 4.
			if (!shooter.networkView.isMine && shooter.weapon != null) {
				shooter.weapon.bulletsLeft.val--;
			}
		}
		
		/// <summary>
		/// Weapon damage by distance, doubled with the double damage option; a negative weapon damage
		/// is fatal; without friendly fire a teammate takes nothing.
		/// </summary>
		float _computeDamage(NetPlayer shooter, NetPlayer victim) {
			Weapon weapon = shooter.weapon;
			if (weapon == null || weapon.settings == null) {
				return 0f;
			}
			float damage;
			// A negative weapon damage deals exactly the victim's current HP, with no distance or
			// doubling applied.
			if (weapon.settings.damage.val < 0f) {
				damage = victim.hp;
			}
			else {
				float distance = Vector3.Distance(shooter.actor.transform.position, victim.actor.transform.position);
				damage = shooter.getWeaponDamage(distance);
				if (game.match.opt_doubleDamage) {
					damage *= 2f;
				}
			}
			// For example, a weapon giving 30 at this distance deals 60 with double damage, and 0
			// to a teammate when friendly fire is off. A player hurting itself is exempt from this
			// rule.
			if (!game.match.opt_friendlyFire && shooter != victim && shooter.team == victim.team) {
				damage = 0f;
			}
			return damage;
		}
		
		void _applyDamage(NetPlayer shooter, NetPlayer victim, float damage) {
			// The result is clamped to the range 0 to maxHP. For example, hp 20 and damage 30 give
			// 0, which then counts as a death.
			victim.hp = Mathf.Clamp(victim.hp - damage, 0f, victim.maxHP);
			networkView.RPC("C_newHP", RPCMode.All, victim.networkView.viewID, victim.hp);
			// HP of 1 or less is dead. The guards in _S_shotPlayer and _S_stabPlayer use the same
			// threshold, so a dead player takes no further hits from others.
			if (victim.hp <= 1f) {
				death(shooter, victim);
			}
		}
		
		[RPC]
		void C_newHP(NetworkViewID id, float hp) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np != null) {
				np.setNewHP(hp);
			}
		}
		
		/// <summary>
		/// Killer and victim are the same player, so _S_death adds a death but no kill.
		/// </summary>
		public static void suicide(NetPlayer np) {
			if (!Network.isServer || instance == null || np == null) {
				return;
			}
			np.hp = 0f;
			instance.networkView.RPC("C_newHP", RPCMode.All, np.networkView.viewID, np.hp);
			death(np, np);
		}
		
		/// <summary>
		/// Server only: clients (GameMode's _carHit runs everywhere) change nothing.
		/// </summary>
		public static void death(NetPlayer killer, NetPlayer victim) {
			if (!Network.isServer || instance == null || victim == null) {
				return;
			}
			instance._S_death(killer, victim);
		}
		
		void _S_death(NetPlayer killer, NetPlayer victim) {
			Debug.Log(string.Format("[SRV] {0} killed {1}", killer != null ? killer.profile.username : "-", victim.profile.username));
			Match match = game.match;
			
			// A death always counts. A kill counts only for another player, so a suicide or a
			// death without a killer adds none.
			victim.deaths++;
			MatchPlayer mpVictim = match.getPlayerByUID(victim.profile.uid);
			if (mpVictim != null) {
				mpVictim.stat_deaths++;
			}
			if (killer != null && killer != victim) {
				killer.kills++;
				MatchPlayer mpKiller = match.getPlayerByUID(killer.profile.uid);
				if (mpKiller != null) {
					mpKiller.stat_kills++;
				}
			}
			
			// The mode hook runs after the counters change and before the clients hear of the
			// death.
			game.gameMode.S_onPlayerDeath(killer, victim);
			
			networkView.RPC("C_death", RPCMode.All, _id(killer), victim.networkView.viewID);
			// The server's own copies are already updated, so only the other peers get the new
			// kills, deaths and level.
			networkView.RPC("C_setKDL", RPCMode.Others, victim.networkView.viewID, victim.kills, victim.deaths, victim.profile.level);
			if (killer != null && killer != victim) {
				networkView.RPC("C_setKDL", RPCMode.Others, killer.networkView.viewID, killer.kills, killer.deaths, killer.profile.level);
			}
		}
		
		[RPC]
		void C_death(NetworkViewID killerID, NetworkViewID victimID) {
			NetPlayer killer = NetPlayer.findNetPlayer(killerID);
			NetPlayer victim = NetPlayer.findNetPlayer(victimID);
			if (killer == null || victim == null) {
				return;
			}
			// The kill banner shows on the killer's machine, and the killer photo on the victim's.
			if (killer != victim && killer.networkView.isMine) {
				KillerUI killerUI = FindObjectOfType<KillerUI>();
				if (killerUI != null) {
					killerUI.showMessage(victim.profile.username);
				}
			}
			if (victim.networkView.isMine) {
				KillerCamera killerCamera = FindObjectOfType<KillerCamera>();
				if (killerCamera != null) {
					killerCamera.doKillerPhoto(killer);
				}
			}
		}
		#endregion
		
		#region Spawn
		/// <summary>
		/// A random spawn point of the type that no player of that side holds now (all of them when
		/// every one is held); -1 when the level has none.
		/// </summary>
		public int _getFreeSpawnPointIndex(SpawnPoint.PlayerType playerType) {
			// Each matching point's free flag is worked out again. A point is held when a
			// non-spectator of that side has its index. For example, with points 0, 1 and 2 and a
			// player on 1, the pick falls on 0 or 2; with all three held, it can be any of them.
			List<SpawnPoint> all = new List<SpawnPoint>();
			List<SpawnPoint> free = new List<SpawnPoint>();
			foreach (SpawnPoint sp in FindObjectsOfType<SpawnPoint>()) {
				if (sp.playerType != playerType) {
					continue;
				}
				sp.free = true;
				foreach (NetPlayer np in NetPlayer.players) {
					if (!np.spectator && _playerType(np) == playerType && np.spawnPointIndex.val == sp.index) {
						sp.free = false;
					}
				}
				all.Add(sp);
				if (sp.free) {
					free.Add(sp);
				}
			}
			if (free.Count == 0) {
				free = all;
			}
			if (free.Count == 0) {
				Debug.LogError("[SRV] No spawn point for " + playerType);
				return -1;
			}
			// Random.Range with int bounds excludes the upper one, so every index of free can come
			// up.
			return free[Random.Range(0, free.Count)].index;
		}
		
		/// <summary>
		/// Prefers a point of the requested type with this index. Otherwise it falls back to the
		/// last point of another type with that index, or null.
		/// </summary>
		SpawnPoint _findSpawnPoint(SpawnPoint.PlayerType playerType, int index) {
			SpawnPoint found = null;
			foreach (SpawnPoint sp in FindObjectsOfType<SpawnPoint>()) {
				if (sp.index != index) {
					continue;
				}
				if (sp.playerType == playerType) {
					return sp;
				}
				found = sp;
			}
			return found;
		}
		
		/// <summary>
		/// Runs on every peer, so each one rebuilds the same state: spawn index, respawn count,
		/// class check, full HP, and weapons with full magazines. Only the server hands out spare
		/// magazines.
		/// </summary>
		[RPC]
		void C_spawn(NetworkViewID id, int spawnIndex) {
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			np.spawnPointIndex.val = spawnIndex;
			np.nRespawns.val++;
			np.respawnCountdown = 0f;
			// Runs before the weapons and the model are built, so both follow the class if it
			// changed.
			_offeredClass(np);
			np.hp = np.maxHP;
			np.createWeaponArray();
			np.loadCharacterModel();
			for (int w = 0; w < 5; w++) if (np.getWeaponByIndex(w) != null) np.getWeaponByIndex(w).fullMagazine();
			// Role-play modes keep their own inventory and get no spare magazines here.
			if (Network.isServer && !(game.gameMode is Mode_RP_Base)) {
				_S_giveSpareMagazines(np);
			}
			np._setColliderYOffset(false);
			// Hides whichever blood object the local or remote player has.
			Transform blood = np.localPlayer != null ? np.localPlayer.blood : (np.remotePlayer != null ? np.remotePlayer.blood : null);
			if (blood != null) {
				blood.gameObject.SetActive(false);
			}
			
			SpawnPoint sp = _findSpawnPoint(_playerType(np), spawnIndex);
			if (sp == null) {
				Debug.LogError("[SRV] Spawn point not found: " + spawnIndex);
				return;
			}
			np.setSpawnPos(sp.transform.position);
		}
		
		/// <summary>
		/// A class the running mode doesn't offer, or the player's account may not take, gives way to the first
		/// of the team's classes that is both (ClassSelection's rule), the same on every machine.
		/// </summary>
		void _offeredClass(NetPlayer np) {
			string mode = game.gameMode.config.modeNameShort;
			System.Predicate<PlayerClass> offered = pc => System.Array.IndexOf(pc.modes, mode) >= 0 && pc.isValidForAccount(np);
			if (offered(np.playerClass)) {
				return;
			}
			PlayerClass[] classes = np.team == 0 ? game.prefab_blueClasses : game.prefab_redClasses;
			// FindIndex gives the class's position in the team's array, which is used as the class
			// index with skin 0. If no class qualifies, the current one stays.
			int n = System.Array.FindIndex(classes, offered);
			if (n >= 0) {
				np.setClassIndex(n, 0);
			}
		}
		
		/// <summary>
		/// The full spare magazines a match spawn puts in the backpack for each weapon of the class that
		/// takes one (role play keeps its own bags; throwables are used up, not reloaded).
		/// </summary>
		public const int spareMagazines = 3;
		
		void _S_giveSpareMagazines(NetPlayer np) {
			// The backpack's magazines are cleared first, so only these spares remain. For
			// example, two weapons with a magazine type give 6 magazines.
			np.backpack.magazines.Clear();
			for (int w = 0; w < 5; w++) {
				Weapon wpn = np.getWeaponByIndex(w);
				if (wpn == null || wpn.settings.magazineType == null || wpn.settings.weaponType == PlayerWeapon.WeaponType.THROWABLE) {
					continue;
				}
				for (int i = 0; i < spareMagazines; i++) {
					Magazine mag = new Magazine(wpn.settings.magazineType);
					mag.numBullets.val = wpn.settings.magazineType.maxNumBullets;
					np.backpack.magazines.Add(mag);
				}
			}
			// The mode sends the player its new inventory.
			game.gameMode.S_sendInventory(np);
		}
		#endregion
		
		#region Match lifecycle
		[RPC]
		void C_loadLevel(string levelName) {
			Debug.Log("[SRV] Load level " + levelName);
			game.useState("loadMap");
			// The flags are reset before the coroutine starts, so the previous level never counts
			// as loaded.
			_levelLoaded = false;
			loadingProgress = null;
			StartCoroutine(_loadLevel(levelName));
		}
		
		IEnumerator _loadLevel(string levelName) {
			loadingProgress = Application.LoadLevelAsync(levelName);
			// Waits until the async load finishes.
			yield return loadingProgress;
			
			_levelLoaded = true;
			NetPlayer me = NetPlayer.myNetPlayer;
			if (me != null) {
				me.isLevelLoaded = true;
				// A client reports to the server. The server's own _levelLoaded is what
				// _allLevelsLoaded checks for itself.
				if (!Network.isServer) {
					networkView.RPC("S_levelLoaded", RPCMode.Server, me.networkView.viewID);
				}
			}
			Debug.Log("[SRV] Level loaded: " + levelName);
		}
		
		[RPC]
		void S_levelLoaded(NetworkViewID id) {
			if (!Network.isServer) {
				return;
			}
			NetPlayer np = NetPlayer.findNetPlayer(id);
			if (np == null) {
				return;
			}
			np.isLevelLoaded = true;
			// A late joiner enters only while the match is in game and after its profile has
			// arrived; otherwise the flag only counts toward the next start.
			if (np.spectator && game.currentState == game.state_inGame && _joinedPlayers.Contains(np)) {
				_S_enterRunningMatch(np);
			}
		}
		
		/// <summary>
		/// Example: the server has loaded, joined player A has loaded, and joined spectator B has
		/// not; the result is true, because spectators are not waited for.
		/// </summary>
		bool _allLevelsLoaded() {
			if (!_levelLoaded) {
				return false;
			}
			foreach (NetPlayer np in _joinedPlayers) {
				if (np != null && !np.spectator && !np.isLevelLoaded) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// LoadingMap's "Kick unresponsive players and start match".
		/// </summary>
		public void forceMatchStart() {
			if (!Network.isServer || game.currentState != game.state_loadMap) {
				return;
			}
			foreach (NetPlayer np in NetPlayer.players.ToArray()) {
				// Remote players still loading are kicked. The match then starts without them
				// anyway, since _S_startMatch skips players whose level is not loaded.
				if (!np.isLevelLoaded && !np.networkView.isMine) {
					kickPlayer(np);
				}
			}
			_S_startMatch();
		}
		
		/// <summary>
		/// Order of steps: rebuild the roster, send the clock and InGame state, run the mode's
		/// start hook, spawn the players, then spawn and send the ground items.
		/// </summary>
		void _S_startMatch() {
			Debug.Log("[SRV] Match start");
			Match match = game.match;
			_matchEnded = false;
			_dedicatedStarting = false;
			match.nRound++;
			
			List<NetPlayer> inMatch = new List<NetPlayer>();
			match.players.Clear();
			foreach (NetPlayer np in NetPlayer.players) {
				// Every player's spawn index is reset to -1 first, so no index left from the last
				// match holds a point in _getFreeSpawnPointIndex.
				np.spawnPointIndex.val = -1;
				if (np.spectator || !np.isLevelLoaded) {
					continue;
				}
				inMatch.Add(np);
				MatchPlayer mp = _newMatchPlayer(np);
				mp.addClass(np.getClassIndex());
				match.addPlayer(mp);
			}
			
			game.countdown.val = match.matchLength.val;
			networkView.RPC("C_setCountdown", RPCMode.All, game.countdown.val);
			networkView.RPC("C_startLevel", RPCMode.All);
			
			// An exception in the mode's start hook is logged and the spawns still follow.
			try {
				game.gameMode.S_onMatchStart();
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
			
			foreach (NetPlayer np in inMatch) {
				int spawnIndex = _getFreeSpawnPointIndex(_playerType(np));
				networkView.RPC("C_spawn", RPCMode.All, np.networkView.viewID, spawnIndex);
			}
			
			foreach (ItemSpawner itemSpawner in FindObjectsOfType<ItemSpawner>()) {
				itemSpawner.spawnItems();
			}
			// A null dest sends the items to every remote player whose level is loaded.
			_S_sendGroundItems(null);
		}
		
		/// <summary>
		/// Every item on the ground (ItemSpawner's, under "_GROUND ITEMS_") to one player, or with null to
		/// every other player in the level, as Mode_RP_Base's "spawnGroundItem": item id, "prefabID,bullets",
		/// "x|y|z|rot" (the floor point: the client adds the prefab's own y again).
		/// </summary>
		void _S_sendGroundItems(NetPlayer dest) {
			GameObject root = GameObject.Find("_GROUND ITEMS_");
			if (root == null) {
				return;
			}
			// Loads every ObjectInfo prefab in Resources, to find the one matching each ground
			// item's weapon and magazine type.
			ObjectInfo[] prefabs = Resources.LoadAll<ObjectInfo>("");
			foreach (Transform t in root.transform) {
				ObjectInfo oi = t.GetComponent<ObjectInfo>();
				if (oi == null) {
					continue;
				}
				ObjectInfo prefab = System.Array.Find(prefabs, p => p.weaponType == oi.weaponType && p.magazineType == oi.magazineType);
				if (prefab == null) {
					Debug.LogWarning("[SRV] No ground prefab for " + t.name);
					continue;
				}
				Vector3 pos = t.position;
				string s_item = GameMode.getItemID(prefab.name, true) + "," + oi.numBullets;
				// For example, an item at y 0.75 whose prefab sits at local y 0.5 is sent as 0.25.
				// A rotation of 359.6° rounds to 360 and wraps to 0.
				string s_pos = string.Format("{0:0.00}|{1:0.00}|{2:0.00}|{3}", pos.x, pos.y - prefab.transform.localPosition.y, pos.z, Mathf.RoundToInt(t.eulerAngles.y) % 360);
				foreach (NetPlayer np in NetPlayer.players) {
					// With a dest, only that player gets the items; without one, every remote
					// player with the level loaded does. The server's own player never gets them.
					if (np.networkView.isMine || (dest != null ? np != dest : !np.isLevelLoaded)) {
						continue;
					}
					sendGameMsgToPlayer(np, "spawnGroundItem", t.name, s_item, s_pos);
				}
			}
		}
		
		[RPC]
		void C_setCountdown(float countdown) {
			game.countdown.val = countdown;
		}
		
		[RPC]
		void C_startLevel() {
			Debug.Log("[SRV] Start level");
			if (!Network.isServer) {
				// Clients rebuild their roster from the non-spectators; the server built its own
				// in _S_startMatch.
				game.match.players.Clear();
				foreach (NetPlayer np in NetPlayer.players) {
					if (!np.spectator) {
						game.match.addPlayer(_newMatchPlayer(np));
					}
				}
			}
			game.useState("InGame");
		}
		
		void _S_matchTimeout() {
			bool blueTeamWin;
			bool isFinished;
			// The mode decides both whether the match is over and which side won.
			game.gameMode.S_onMatchTimeout(out blueTeamWin, out isFinished);
			Debug.Log("[SRV] Match timeout, finished: " + isFinished);
			if (isFinished) {
				endMatch(blueTeamWin);
			}
		}
		
		/// <summary>
		/// Once per match: results to everyone (and to the web service), then the results screen.
		/// </summary>
		public static void endMatch(bool blueTeamWin) {
			if (!Network.isServer || instance == null) {
				return;
			}
			instance._S_endMatch(blueTeamWin);
		}
		
		void _S_endMatch(bool blueTeamWin) {
			// Ends only a match that is in game and not already ended.
			if (_matchEnded || game.currentState != game.state_inGame) {
				return;
			}
			_matchEnded = true;
			Debug.Log("[SRV] Match end, blue team win: " + blueTeamWin);
			Match match = game.match;
			match.blueTeamWin = blueTeamWin;
			numMatches++;
			
			ClassStatistics classStatistics = FindObjectOfType<ClassStatistics>();
			if (classStatistics != null) {
				classStatistics.send();
			}
			
			// Each line reads uid|shots|onTarget|kills|deaths|damageCaused|damageTaken, with
			// damage cut to an int; for example, 57.9 becomes 57.
			foreach (MatchPlayer mp in match.players.ToArray()) {
				string info = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}",
											mp.uid,
											mp.stat_nShots,
											mp.stat_nShotsOnTarget,
											mp.stat_kills,
											mp.stat_deaths,
											(int)mp.stat_damageCaused,
											(int)mp.stat_damageTaken);
				sendGameMsgToClients(-1, "pInfo", info, string.Empty, string.Empty);
			}
			broadcastPlayerKillsDeathsLevel();
			
			// The results are posted in the background; a failure is only logged.
			StartCoroutine(_postResults(match.getResultsXML()));
			
			networkView.RPC("C_endMatch", RPCMode.All, blueTeamWin);
		}
		
		IEnumerator _postResults(string resultsXML) {
			WWWForm form = new WWWForm();
			form.AddField("r", resultsXML);
			WWW www = new WWW(Config.URL_matchResults, form);
			yield return www;
			if (www.error != null) {
				Debug.LogError("[SRV] Results not sent: " + www.error);
			}
			else {
				Debug.Log("[SRV] Results sent: " + www.text);
			}
		}
		
		[RPC]
		void C_endMatch(bool blueTeamWin) {
			game.match.blueTeamWin = blueTeamWin;
			// The countdown is set to 0, so the results timer in Update runs from 0 down to
			// -Config.resultsTime.
			game.countdown.val = 0f;
			game.useState("results");
		}
		
		void _S_backToLobby() {
			Debug.Log("[SRV] Back to lobby");
			Match match = game.match;
			// With auto swap on, every player changes sides, and the win counts swap too so they
			// stay with the players.
			if (match.opt_autoTeamSwap && game.gameMode.config.hasAutoswap) {
				foreach (NetPlayer np in NetPlayer.players) {
					setTeam(np, np.team == 0 ? 1 : 0);
				}
				// For example, blue 2 and red 1 become blue 1 and red 2.
				int tmpWinCount = match.nWin_blue.val;
				match.nWin_blue.val = match.nWin_red.val;
				match.nWin_red.val = tmpWinCount;
				do_sendMatchInfo();
			}
			networkView.RPC("C_lobby", RPCMode.All);
		}
		
		[RPC]
		void C_lobby() {
			game.useState("lobby");
		}
		
		/// <summary>
		/// The /start chat command, and the automatic start once enough players are in.
		/// </summary>
		public IEnumerator startDedicatedMatch() {
			// A start already under way, or a state other than the lobby, ends the routine at
			// once.
			if (_dedicatedStarting || game.currentState != game.state_lobby) {
				yield break;
			}
			_dedicatedStarting = true;
			Debug.Log("[SRV] Dedicated match start");
			yield return game.state_lobby._startMatch();
		}
		#endregion
		
		void Update() {
			if (game == null) {
				return;
			}
			
			if (Network.isServer) {
				_S_update();
			}
			
			if (game.currentState == game.state_inGame) {
				if (game.gameMode.config.hasTimeLimit) {
					float before = game.countdown.val;
					game.countdown.val -= Time.deltaTime;
					// The timeout fires once, on the frame the clock crosses zero; for example,
					// 0.01 left minus a 0.02 frame.
					if (Network.isServer && before > 0f && game.countdown.val <= 0f) {
						_S_matchTimeout();
					}
				}
				
				// respawn countdowns: the server tells each player when the wait is over
				if (Network.isServer) {
					// Loops over a copy, and tells each player with _CanRespawn when its wait
					// reaches zero.
					foreach (NetPlayer np in NetPlayer.players.ToArray()) {
						if (np.respawnCountdown <= 0f) {
							continue;
						}
						np.respawnCountdown -= Time.deltaTime;
						if (np.respawnCountdown <= 0f) {
							np.respawnCountdown = 0f;
							sendGameMsgToPlayer(np, "_CanRespawn", string.Empty, string.Empty, string.Empty);
						}
					}
				}
				else if (NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.respawnCountdown > 0f) {
					// Clients count down only their own player's timer, stopping at zero.
					NetPlayer.myNetPlayer.respawnCountdown = Mathf.Max(0f, NetPlayer.myNetPlayer.respawnCountdown - Time.deltaTime);
				}
			}
			else if (game.currentState == game.state_results) {
				game.countdown.val -= Time.deltaTime;
				// For example, with a resultsTime of 10, the lobby returns once the countdown has
				// run from 0 to -10.
				if (Network.isServer && game.countdown.val <= -Config.resultsTime) {
					_S_backToLobby();
				}
			}
		}
		
		void _S_update() {
			// Destroyed NetPlayers compare equal to null in Unity, so this drops them from both
			// lists.
			_knownPlayers.RemoveAll(np => np == null);
			_joinedPlayers.RemoveAll(np => np == null);
			
			// new NetPlayers get the session token and the match settings
			foreach (NetPlayer np in NetPlayer.players) {
				if (np == null || _knownPlayers.Contains(np)) {
					continue;
				}
				_knownPlayers.Add(np);
				if (!np.networkView.isMine) {
					// Each new remote player gets the token and the match info once, tracked
					// through _knownPlayers.
					networkView.RPC("C_stok", np.networkView.owner, np.networkView.viewID, stok);
					do_sendMatchInfo(np);
				}
			}
			
			if (game.currentState == game.state_loadMap) {
				if (_allLevelsLoaded()) {
					_S_startMatch();
				}
			}
			else if (game.currentState == game.state_lobby) {
				// A dedicated server starts a match by itself once enough players have joined.
				if (Config.dedicated_server_active && !_dedicatedStarting
					&& _joinedPlayers.Count >= Config.dedicated_min_match_players) {
					StartCoroutine(startDedicatedMatch());
				}
			}
		}
	}
}
