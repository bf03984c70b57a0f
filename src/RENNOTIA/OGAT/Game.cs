/*
 * Acts as the game's central Unity controller: a singleton MonoBehaviour that switches between
 * screen-state components, hosts or joins legacy Unity networking sessions, and advertises hosted
 * games to the master server. useState keeps one state object active and notifies the old and new
 * ones with OnExitState and OnEnterState messages. Awake and OnEnable load settings and pick the
 * first state. Start restores saved match options and, on a dedicated server, begins hosting. A
 * 2-second coroutine re-registers with the master server whenever needMasterServerRegistration is
 * raised. Match settings travel as a small XML string built by serializeMatchInfo and read by
 * deserializeMatchInfo, while newsHandler downloads network endpoints, country, server time and
 * the news highlight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System;
using System.Xml;

using System.Text;
using RENNOTIA;
using RENNOTIA.OGAT;
using RENNOTIA.OGAT.State;
using RENNOTIA.OGATMOD;
using RENNOTIA.UPnP;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT{

public class Game : MonoBehaviour {

	/// <summary>
	/// Assigned in both Awake and OnEnable, so it points at the most recently enabled Game; other
	/// code in this file, such as serializeMatchInfo and chooseRandomGameMode, reads options
	/// through it.
	/// </summary>
	public static Game instance = null;
	
	[Header("States")]
	public MonoBehaviour currentState;
	public State.HWCheck state_hwCheck;
	public State.Login state_login;
	public State.Register state_register;
	public State.News state_news;
	public State.ServerList state_serverList;
	public State.CreateServer state_createServer;
	public State.Lobby state_lobby;
	public State.LoadingMap state_loadMap;
	public State.InGame state_inGame;
	public State.Results state_results;
	public State.ConnectToServer state_connectToServer;
	public State.Credits state_credits;
	public State.Instructions state_instructions;
	public State.Settings state_settings;
	public State.ActivationReminder state_activationReminder;
	public State.MasterServerSelection state_masterServerSelection;
	public State.Stats state_stats;
	public State.Profile state_profile;
	public State.SerialKey state_serialKey;
	public State.SerialKeyOK state_serialKeyOK;
	public State.EULA state_eula;
	public State.AvatarSelection state_avatarSelection;
	public State.Logo state_logo;
	
	[Header("Config")]
	public GUISkin guiSkin;
	public Texture2D[] levelBadges;
	public Texture2D[] levelBadges_small;
	public PlayerClass[] prefab_blueClasses;
	public PlayerClass[] prefab_redClasses;
	/// <summary>
	/// match.selectedMapIndex indexes this list; -1 means no map is selected (see currentMap), and
	/// a negative index paired with match.customMapUID stands for a custom map in the master server
	/// data.
	/// </summary>
	public List<MapInfo> mapList = new List<MapInfo>();
	/// <summary>
	/// Indexed by match.selectedGameModeIndex; getFirstMapIndex and getAvailableMaps tie each index
	/// to a MapInfo mode flag, so the order of this list must match those switches.
	/// </summary>
	public List<GameMode> gameModes = new List<GameMode>();
	public LevelsProgression levelsProgression;
	public Avatar[] avatars;
	public NetPlayer netPlayerPrefab;
	public Server serverPrefab;
	public GlobalChat _globalChat;
	[HideInInspector]
	public Texture2D tex_white;
	public Texture2D tex_black;
	public SafeFloat countdown;
	
	public Match match;
	[Header("Misc")]
	public string serverNameTxt = string.Empty;
	/// <summary>
	/// Dirty flag: _masterServerSender checks it every 2 seconds while hosting, calls
	/// _updateMasterServer and clears it, so several changes within one interval produce one
	/// registration.
	/// </summary>
	public bool needMasterServerRegistration;
	public bool needActivation;
	public NewsData newsData;

	/// <summary>
	/// Raised by newsHandler once the server list, country and time correction have been parsed,
	/// before the news highlight is read.
	/// </summary>
	public bool haveMasterServerInfo;
	
	/// <summary>
	/// Filled from the news response or, on a dedicated server, from Config.dedicated_country; sent
	/// as the second field of the master server host data.
	/// </summary>
	public string myCountry = string.Empty;

	// options
	public bool useVOIP;

	/// <summary>
	/// Reads gameModes with no bounds check, so an index outside the list throws;
	/// deserializeMatchInfo validates the index before assigning it.
	/// </summary>
	public GameMode gameMode
	{
		get{
			return gameModes[match.selectedGameModeIndex];
		}
	}
	
	/// <summary>
	/// -1 yields null; any other value indexes mapList directly, so callers such as
	/// serializeMatchInfo must handle the null case.
	/// </summary>
	public MapInfo currentMap{
		get{
			if(match.selectedMapIndex == -1)
				return null;
			return mapList[match.selectedMapIndex];
		}
	}
	
	public string connectedServerName = "NoName";
	
	/// <summary>
	/// Reset to Config.autoQuitTime each time a non-training server is started in Server_start.
	/// </summary>
	public SafeFloat autoQuitCountdown = new SafeFloat(Config.autoQuitTime.val);
	public List<NetSettings> netSettings = new List<NetSettings>();
	/// <summary>
	/// True when the news response lists anything other than exactly one server entry, so the
	/// player must choose between endpoints.
	/// </summary>
	public bool needNetSettingChoice;
	public bool showThiefObjectiveArrow = true;
	public bool noHUDMode;
	public bool useChatBeep = true;
	
	/// <summary>
	/// Read and cleared by OnDisconnectedFromServer to choose between the kicked and
	/// lost-connection messages.
	/// </summary>
	public bool kicked;
	public bool showDedicatedGUI;
	[Header("UI")]
	public MenuHeader menuHeader;

	/// <summary>
	/// Set by Server_start; a training server is initialized with no client slots and no NAT, and
	/// _updateMasterServer skips registering it.
	/// </summary>
	public bool isTrainingServer;
	
	/// <summary>
	/// Calls gm_onDestroy on the old mode and deactivates it, activates the new one, and resets the
	/// main camera viewport to full screen on non-dedicated instances. gm_onInit runs on gameMode,
	/// which follows match.selectedGameModeIndex rather than newMode, so callers set that index
	/// first. It then broadcasts match info and flags a master server re-registration. With equal
	/// indices, as Server_start passes (0, 0), the mode is destroyed and re-initialized in place.
	/// </summary>
	public void gameModeChange(int oldMode, int newMode){
		gameModes[oldMode].gm_onDestroy();
		gameModes[oldMode].gameObject.SetActive(false);
		gameModes[newMode].gameObject.SetActive(true);
		if(!Config.dedicated_server_active){
			Camera.main.rect = new Rect(0, 0, 1, 1);
		}
		gameMode.gm_onInit();
		
		Server.do_sendMatchInfo();
		needMasterServerRegistration = true;
	}

	/// <summary>
	/// Runs before OnEnable and Start. A client restores its saved server name and opens the
	/// hardware check; a dedicated server skips straight to news. MasterServer.dedicatedServer
	/// mirrors the config flag, and the ini file is not read in the web player.
	/// </summary>
	private void Awake()
	{
		Debug.Log ("[Game.awake]");
		instance = this;

		// Initial rate only; Update overrides it every frame to 15 in game and 5 elsewhere.
		Network.sendRate = 15;

		if (Application.isWebPlayer == false)
		{
			Config.loadIniSettings();
		}
		MasterServer.dedicatedServer = Config.dedicated_server_active;
		if (Config.dedicated_server_active == false)
		{
			serverNameTxt = PlayerPrefs.GetString("serverName", string.Empty);
			useState("HWCheck");
		}
		else
		{
			useState("news");
		}

		SetCulture();
	}

	private void LoadGameModes()
	{
		//Send game instance to mode to be loaded
		foreach (var gm in gameModes)
		{
			gm.game = this;
			gm.LoadConfig();
		}
	}

	/// <summary>
	/// Clones the thread culture and forces '.' as the decimal separator, so float formatting and
	/// parsing on this thread give "1.5" instead of "1,5" under comma-decimal cultures.
	/// </summary>
	void SetCulture()
	{
		System.Globalization.CultureInfo customCulture = (System.Globalization.CultureInfo) System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
		customCulture.NumberFormat.NumberDecimalSeparator = ".";
		System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
	}

	/// <summary>
	/// Maps a case-sensitive name to a state field; note "HWCheck" and "InGame" differ in casing
	/// from the rest. An unknown name logs an error and leaves currentState unchanged, so the
	/// same-state check below returns without notifying anything. Re-entering the current state
	/// also returns early.
	/// </summary>
	public void useState(string stateName)
	{
		MonoBehaviour previousState = currentState;
		if (stateName == "HWCheck")
		{
			currentState = state_hwCheck;
		}else if (stateName == "login")
		{
			currentState = state_login;
		}else if (stateName == "logo")
		{
			currentState = state_logo;
		}
		else if (stateName == "register")
		{
			currentState = state_register;
		}
		else if (stateName == "news")
		{
			currentState = state_news;
		}
		else if (stateName == "serverList")
		{
			// Tests the type rather than the instance and returns before any message is sent, so
			// re-requesting the server list or map loading is a no-op.
			if (currentState is State.ServerList) { return; }
			currentState = state_serverList;
		}
		else if (stateName == "createServer")
		{
			currentState = state_createServer;
		}
		else if (stateName == "lobby")
		{
			currentState = state_lobby;
		}
		else if (stateName == "loadMap")
		{
			if (currentState is LoadingMap) { return; }
			currentState = state_loadMap;
		}
		else if (stateName == "InGame")
		{
			currentState = state_inGame;
		}
		else if (stateName == "results")
		{
			currentState = state_results;
		}
		else if (stateName == "connect")
		{
			currentState = state_connectToServer;
		}
		else if (stateName == "credits")
		{
			currentState = state_credits;
		}
		else if (stateName == "instructions")
		{
			currentState = state_instructions;
		}
		else if (stateName == "settings")
		{
			currentState = state_settings;
		}
		else if (stateName == "activationReminder")
		{
			currentState = state_activationReminder;
		}
		else if (stateName == "masterServerSelection")
		{
			currentState = state_masterServerSelection;
		}
		else if (stateName == "stats")
		{
			currentState = state_stats;
		}
		else if (stateName == "profile")
		{
			currentState = state_profile;
		}
		else if (stateName == "serialKey")
		{
			currentState = state_serialKey;
		}
		else if (stateName == "serialKeyOK")
		{
			currentState = state_serialKeyOK;
		}
		else if (stateName == "eula")
		{
			currentState = state_eula;
		}
		else if (stateName == "avatarSelection")
		{
			currentState = state_avatarSelection;
		}
		else
		{
			Debug.LogError("Unknown state: " + stateName);
		}

		//Only proceed if this is not the same state
		if (previousState == currentState) { return; }

		if (previousState != null)
		{
			// SendMessage with RequireReceiver logs an error when no component on the object
			// handles the message. Unity does not deliver messages to inactive objects, so the
			// exit message is sent before deactivation and the enter message after activation.
			if (previousState.enabled == false) { Debug.LogError("state is not enabled: " + previousState.name); }
			// The leaving state receives the requested state's name.
			previousState.gameObject.SendMessage("OnExitState", stateName, SendMessageOptions.RequireReceiver);
			previousState.gameObject.SetActive(false);
		}


			
		if (currentState != null)
		{
			currentState.gameObject.SetActive(true);
			string prevName = string.Empty;
			if (previousState != null) { prevName = previousState.name; }
			// The entering state receives the previous state's GameObject name, or an empty string
			// on the first transition from Awake.
			currentState.gameObject.SendMessage("OnEnterState", prevName, SendMessageOptions.RequireReceiver);
		}
			
		// Runs after every real transition, so menuHeader must be assigned in the inspector.
		menuHeader.UpdateButtonState();
	}

	/// <summary>
	/// Re-asserts the singleton and starts the polling coroutines. It reloads the ini settings
	/// outside the web player. A dedicated server turns vsync off, caps at 60 fps, and optionally
	/// opens Config.serverPort through UPnP, while a client uses vsync. LoadGameModes runs last,
	/// after the config has been loaded.
	/// </summary>
	private void OnEnable()
	{
		instance = this;
		
		StartCoroutine(checkForErrors());
		StartCoroutine(_masterServerSender());

		MasterServer.updateRate = 5;

		if (Application.isWebPlayer == false)
		{
			Config.loadIniSettings();
		}

		if (Config.dedicated_server_active)
		{
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;

			if (Config.dedicated_useUPNP)
			{
				UPnPTool upnp = new UPnPTool();
				upnp.OpenFirewallPort(Config.serverPort);
			}
		}
		else
		{
			QualitySettings.vSyncCount = 1;
		}

		LoadGameModes();
	}

	/// <summary>
	/// A coroutine Start: newsHandler runs in parallel. Saved PlayerPrefs options store 1 for true.
	/// Locked teams, friendly fire and double damage default to off; auto team swap, spectator
	/// auto-join, the thief arrow and chat beep default to on.
	/// </summary>
	System.Collections.IEnumerator Start(){
		StartCoroutine(newsHandler());
			
		// retrieve saved user opt
		match.opt_lockedTeams = PlayerPrefs.GetInt("opt_lockedTeams", 0) == 1;
		match.opt_friendlyFire = PlayerPrefs.GetInt("opt_friendlyFire", 0) == 1;
		match.opt_doubleDamage = PlayerPrefs.GetInt("opt_doubleDamage", 0) == 1;
		match.opt_autoTeamSwap = PlayerPrefs.GetInt("opt_autoTeamSwap", 1) == 1;
		match.opt_spectateAutoJoin = PlayerPrefs.GetInt("opt_spectateAutoJoin", 1) == 1;
		showThiefObjectiveArrow = PlayerPrefs.GetInt("opt_showThiefArrow", 1) == 1;
		useChatBeep = PlayerPrefs.GetInt("opt_chatBeep", 1) == 1;
		
		if(Config.dedicated_server_active){
			// run prepare dedicated.
			yield return new WaitForSeconds(5);
			// A dedicated server starts hosting 5 seconds after Start, then overrides saved
			// options with its config. Registration is only flagged here; it happens on the next
			// 2-second poll, so the master server sees the random-map and mode settings assigned
			// below.
			Server_start(Config.dedicated_name, Config.dedicated_password, false);
			match.useRandomMap = true;
			match.useRandomGamemode = Config.dedicated_useRandomGamemode;
			match.opt_friendlyFire = false;
			match.opt_lockedTeams = true;
			match.opt_autoTeamSwap = Config.dedicated_teamAutoSwap;
			match.opt_spectateAutoJoin = Config.dedicated_useAutoJoin;
		}

		Analytics.NewEvent("Version", 0, NetworkGame.instance.versionInfoPrefab.revisionNumber + "." + NetworkGame.instance.versionInfoPrefab.micro);
		SendOS();
	}

	/// <summary>
	/// Strips bitness and service-pack text so analytics groups OS strings. For example, "Windows 7
	/// Service Pack 1 (6.1.7601) 64bit" becomes "Windows 7  (6.1.7601) ", with the leftover spaces
	/// kept.
	/// </summary>
	void SendOS()
	{
		string os = SystemInfo.operatingSystem;
		os = os.Replace("64bit", string.Empty);
		os = os.Replace("Service Pack 1", string.Empty);
		os = os.Replace("Service Pack 2", string.Empty);
		os = os.Replace("Service Pack 3", string.Empty);
		Analytics.NewEvent("OS", 0, os);
	}

	/// <summary>
	/// Unity callback after Network.InitializeServer succeeds. It zeroes the win counters and
	/// network-instantiates the Server object in group 0. A listen server also calls
	/// OnConnectedToServer itself, because Unity raises that callback only on clients, which gives
	/// the host its own NetPlayer.
	/// </summary>
	void OnServerInitialized(){
		match.nWin_blue.val = 0;
		match.nWin_red.val = 0;
		Network.Instantiate(serverPrefab, Vector3.zero, Quaternion.identity, 0);
		if(Config.dedicated_server_active == false)
		{
			OnConnectedToServer();
		}
	}

	/// <summary>
	/// Host list and registration success are expected and ignored; every other master server event
	/// is logged as a warning.
	/// </summary>
	void OnMasterServerEvent(MasterServerEvent ev) {
		switch (ev)
		{
			case MasterServerEvent.HostListReceived:
				break;

			case MasterServerEvent.RegistrationSucceeded:
				break;
			default:
				Debug.LogWarning( "[MASTER SERVER EVENT] " + ev );
				break;
		}
	}

	/// <summary>
	/// Switches to news before quitServer, whose own switch to news then returns early through the
	/// same-state check.
	/// </summary>
	void OnFailedToConnectToMasterServer(NetworkConnectionError info)
	{
		Debug.LogError(string.Format("Could not connect to master server {0}:{1}. {2}",
				MasterServer.ipAddress, MasterServer.port, info));

		NetworkGame.instance.showError("Error: Could not connect to master server\n" + info);
		useState("news");
		quitServer();
	}

	/// <summary>
	/// Resets the win counters and network-instantiates the local NetPlayer so it is replicated to
	/// the other peers.
	/// </summary>
	void OnConnectedToServer()
	{
		Debug.Log("[GS] Connected to server");
		match.nWin_blue.val = 0;
		match.nWin_red.val = 0;

		// spawn local instance of net player
		Debug.Log("[GS] Creating local NetPlayer");
		Network.Instantiate(netPlayerPrefab, Vector3.zero, Quaternion.identity, 0);
	}

	/// <summary>
	/// A dedicated server ignores disconnects. A host only destroys its Server object. A client
	/// reports a lost connection, removes players, bots and the Server object, and loads the
	/// "_empty" scene. Both then leave the lobby, game or results screen for the server list with a
	/// kicked or lost-connection message.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		Debug.Log("[GS] Disconnected from server " + info.ToString());

		if (Config.dedicated_server_active)
		{
			return;
		}
		if (Network.isServer)
		{
			Debug.Log("[GS] Local server connection disconnected. " + info.ToString());
			DestroyObject(Server.instance.gameObject);
		}
		else
		{
			if (info == NetworkDisconnection.LostConnection)
			{
				Debug.LogWarning("[GS] Lost connection to the server. " + info.ToString());
				NetworkGame.instance.showError("Error: " + info.ToString());
			}
			else
			{
				Debug.Log("[GS] Successfully disconnected from the server. " + info.ToString());
			}
			destroyAllNetPlayers();
			if (Server.instance != null) { DestroyObject(Server.instance.gameObject); }
			Application.LoadLevel("_empty");
		}
		
		Debug.Log("current state: " + currentState);
		if ((currentState == state_lobby || currentState == state_inGame || currentState == state_results))
		{
			if(kicked){
				kicked = false;
				Debug.Log ("Kicked from game!");
				NetworkGame.instance.showError("You've been kicked from the game");
			}else{
				NetworkGame.instance.showError("Lost server connection.");
			}
			useState("serverList");
		}
	}

	/// <summary>
	/// F8 toggles noHUDMode; the send rate is reapplied every frame, 15 while in game and 5 in
	/// menus.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F8))
		{
			noHUDMode = !noHUDMode;
		}

		if (currentState == state_inGame)
		{
			Network.sendRate = 15;
		}
		else
		{
			Network.sendRate = 5;
		}
	}

	/// <summary>
	/// Drawn only on a dedicated server with showDedicatedGUI set. The white texture tinted 0.2
	/// grey gives a dark full-screen background behind the endpoint labels.
	/// </summary>
	void OnGUI()
	{
		if (Config.dedicated_server_active == false || showDedicatedGUI == false) { return; }
		Rect blackScreenRect = new Rect(0, 0, Screen.width, Screen.height);
		GUI.color = new Color(0.2f, 0.2f, 0.2f, 1);
		GUI.DrawTexture(blackScreenRect, tex_white, ScaleMode.StretchToFill);
		GUI.color = Color.white;
		GUILayout.Label("Master server: " + MasterServer.ipAddress + ":" + MasterServer.port);
		GUILayout.Label("Nat facilitator: " + Network.natFacilitatorIP + ":" + Network.natFacilitatorPort);
		GUILayout.Label("Proxy ip: " + Network.proxyIP);
		GUILayout.Label("Connection tester: " + Network.connectionTesterIP);
		GUILayout.Label("Chat server: " + _globalChat.ip + ":" + _globalChat.port);
		drawDedicatedInfo();
	}

	/// <summary>
	/// UPS is 1/deltaTime, so a 0.0167 s frame shows about 60. Physics UPS comes from
	/// fixedDeltaTime, so 0.02 gives 50. Each player row pads ping to three digits and sync rate to
	/// two, followed by one indented line per stolen object.
	/// </summary>
	void drawDedicatedInfo()
	{
		GUILayout.Space(20);
		
		GUILayout.Label("Min match players: " + Config.dedicated_min_match_players);
		
		GUILayout.Label("Country: " + Config.dedicated_country);
		GUILayout.Label("Password: " + Config.dedicated_password);
		GUILayout.Label("Name: " + Config.dedicated_name);
		GUILayout.Label("Max players: " + Config.dedicated_maxPlayers);
		GUILayout.Label("Server port: " + Config.serverPort);
		GUILayout.Space(20);
		GUILayout.Label("<b>Is server: " + Network.isServer + " - Is client: " + Network.isClient + "</b>");
		GUILayout.Label("<b>Network sendrate: " + Network.sendRate.ToString("0.0") + "</b>");
		GUILayout.Space(20);
		GUILayout.Label("UPS: " + (1f / Time.deltaTime));
		GUILayout.Label("Physics UPS: " + (1f / Time.fixedDeltaTime));
		GUILayout.Space(20);
		GUILayout.Label("<b>Game state: " + currentState.ToString() + "</b>");
		GUILayout.Label("<b>Loaded level: " + Application.loadedLevelName + "</b>");
		GUILayout.Label("<b>Game mode: " + gameMode.config.modeName + "</b>");
		GUILayout.Label("<b>Round: " + match.nRound.ToString() + "</b>");
		GUILayout.Label("<b>Countdown: " + countdown.val.ToString("0.0") + "</b>");
		GUILayout.Space(20);
		GUILayout.Label("<b>Connected players</b>");
		foreach(var p in NetPlayer.players)
		{
			GUILayout.Label(string.Format("{0:000}ms - syncRate:{1:00} - {2} - Team: {3} - Level loaded: {4} - HP:{5} - Err:{6}", p.ping, p.syncRate, p.profile.username, p.team, p.isLevelLoaded.ToString(), p.hp, p.nErrors));
			foreach (var tgt in p.stolenObjects)
			{
				GUILayout.Label(string.Format("\t stolen: {0}",tgt.param1));
			}
		}
	}
	

	/// <summary>
	/// Builds the pipe-separated host description only while hosting a non-training game. Its
	/// fields are: D/H for dedicated or hosted, country, max connections, NAT test result as an
	/// int, mode short name or Rnd, map name or map:UID or RND, G/L for in game or lobby, Dedicated
	/// or the host username, account type or empty, W/S for web or standalone, S/A for whether the
	/// mode needs standalone, and P or empty for premium-only. An example is
	/// "H|&lt;country&gt;|8|&lt;nat&gt;|Rnd|RND|L|&lt;user&gt;||S|A|".
	/// </summary>
	private void _updateMasterServer()
	{
		if (!Network.isServer) { return; }
		if (isTrainingServer) { return; }
		
		string hostGameData = Config.dedicated_server_active ? "D" : "H";

		hostGameData += "|" + myCountry;
		hostGameData += "|" + match.maxNumConnections.val;
		hostGameData += "|" + (int)GetComponent<NATConnectionTest>().connectionTestResult;
		if (match.useRandomGamemode)
		{
			hostGameData += "|Rnd";
		}
		else
		{
			hostGameData += "|" + gameModes[match.selectedGameModeIndex].config.modeNameShort;
		}

		if (match.useRandomMap)
		{
			hostGameData += "|RND";
		}
		else
		{
			// A negative map index means a custom map, advertised as "map:" plus its UID.
			hostGameData += "|" + (match.selectedMapIndex < 0 ? "map:" + match.customMapUID : mapList[match.selectedMapIndex].levelName);
		}

		if (currentState == state_inGame)
		{
			hostGameData += "|G";
		}
		else
		{
			hostGameData += "|L";
		}

		if (Config.dedicated_server_active)
		{
			hostGameData += "|Dedicated";
		}
		else
		{
			hostGameData += "|" + NetworkGame.instance._userProfile.username;
		}

		if (!Config.dedicated_server_active && NetworkGame.instance._userProfile != null
		    && NetworkGame.instance._userProfile.accountType != "")
		{
			hostGameData += "|" + NetworkGame.instance._userProfile.accountType;
		}
		else
		{
			hostGameData += "|";
		}

		hostGameData += Application.isWebPlayer ? "|W" : "|S";
		hostGameData += gameMode.config.requireStandalone ? "|S" : "|A";
		hostGameData += Config.dedicated_premiumOnly ? "|P" : "|";

		// serverNameTxt becomes the advertised game name, and the description above becomes the
		// comment.
		MasterServer.RegisterHost("OGAT_710", serverNameTxt, hostGameData);
	}

	/// <summary>
	/// A dedicated server first takes its master server endpoint, NAT facilitator IP (the same
	/// host), country and player cap from Config. A training server gets zero client slots and no
	/// NAT and is never flagged for registration. Other servers use the NAT decision from
	/// NATConnectionTest and reset the auto-quit timer. Both then enter the lobby and force a mode
	/// init; training selects mode 9 and its first map, and dedicated takes its mode from config,
	/// generates a new server token and adds an AudioListener.
	/// </summary>
	public void Server_start(string serverName, string serverPwd, bool isTraining)
	{
		if (Config.dedicated_server_active)
		{
			myCountry = Config.dedicated_country;
			MasterServer.ipAddress = Config.dedicated_masterServerIP;
			MasterServer.port = Config.dedicated_masterServerPort;
			Network.natFacilitatorIP = MasterServer.ipAddress;
			match.maxNumConnections.val = Config.dedicated_maxPlayers;
		}

		Debug.Log("MasterServer " + MasterServer.ipAddress + ":" + MasterServer.port);
		Debug.Log("Nat facilitator " + Network.natFacilitatorIP + ":" + Network.natFacilitatorPort);
		serverNameTxt = serverName;
		connectedServerName = serverName;

		Network.incomingPassword = serverPwd;

		
		isTrainingServer = isTraining;
		if(isTrainingServer)
		{
			Network.InitializeServer(0, Config.serverPort, false);
		}
		else
		{
			var useNat = GetComponent<NATConnectionTest>().useNat;
			Network.InitializeServer(match.maxNumConnections.val, Config.serverPort, useNat);
			needMasterServerRegistration = true;
			
			autoQuitCountdown.val = Config.autoQuitTime.val;
		}
		
		useState("lobby");
		gameModeChange(0, 0); // force GameMode init
		if(isTrainingServer)
		{
			match.selectedGameModeIndex = 9;
			match.selectedMapIndex = getFirstMapIndex();
		}

		if (Config.dedicated_server_active)
		{
			match.selectedGameModeIndex = Config.dedicated_mode;
			Server.instance.stok = NetPlayer.generateStok();
			gameObject.AddComponent<AudioListener>();
		}
	}

	/// <summary>
	/// Returns the first mapList index whose flag matches the selected mode. For example, with mode
	/// 9 and mode_TR set on maps 2 and 5, it returns 2. An index with no case logs an error for
	/// each map scanned, and 0 is returned when nothing matches.
	/// </summary>
	public int getFirstMapIndex()
	{
		for (int i=0 ; i < mapList.Count ; ++i)
		{
			MapInfo mapInfo = mapList[i];
			switch (match.selectedGameModeIndex){
			case 0: if (mapInfo.mode_GaT) return i; break;
			case 1: if (mapInfo.mode_DE) return i; break;
			case 2: if (mapInfo.mode_VIP) return i; break;
			case 3: if (mapInfo.mode_ZR) return i; break;

			case 5:	if (mapInfo.mode_TDM) return i; break;
			case 6:	if (mapInfo.mode_SOC) return i; break;
			case 7:	if (mapInfo.mode_MC) return i; break;
			case 8:	if (mapInfo.mode_MAP) return i; break;
			case 9:	if (mapInfo.mode_TR) return i; break;
			case 10:	if (mapInfo.mode_MB) return i; break;
			case 11:	if (mapInfo.mode_IG) return i; break;
			case 12:	if (mapInfo.mode_RP) return i; break;
			case 13:	if (mapInfo.mode_CTF) return i; break;
			case 14: if (mapInfo.mode_igCTF) return i; break;
			case 15:	if (mapInfo.mode_SL) return i; break;
			case 16:	if (mapInfo.mode_gTDM) return i; break;
			case 17:	if (mapInfo.mode_gCTF) return i; break;
			case 18:	if (mapInfo.mode_sbTDM) return i; break;
			case 19:	if (mapInfo.mode_RAC) return i; break;
			default: Debug.LogError("Unhandled mode index: "+match.selectedGameModeIndex); break;
			}
			
		}
		return 0;
	}

	/// <summary>
	/// Iterates a snapshot array and skips entries that compare equal to null, which in Unity
	/// includes already-destroyed objects. It then clears the static list and destroys every Bot
	/// found in the scene.
	/// </summary>
	public void destroyAllNetPlayers()
	{
		NetPlayer[] players = NetPlayer.players.ToArray();

		// kill all netplayers
		foreach(var player in players)
		{
			if (player == null) { continue; }
			DestroyObject(player.gameObject);
		}
		NetPlayer.players.Clear();

		Bot[] bots = FindObjectsOfType(typeof(Bot)) as Bot[];
		foreach(var bot in bots)
		{
			DestroyObject(bot.gameObject);
		}
	}

	/// <summary>
	/// Unregisters from the master server and disconnects, then returns to news, clears players and
	/// bots, and loads the "_empty" scene.
	/// </summary>
	public void quitServer()
	{
		MasterServer.UnregisterHost();
		Debug.Log("[State.quitServer] Network disconnect");
		Network.Disconnect();
		
		useState("news");
		destroyAllNetPlayers();
		Application.LoadLevel("_empty");
	}
	
	/// <summary>
	/// Same teardown as quitServer but without unregistering the host, and it returns to the server
	/// list instead of news.
	/// </summary>
	public void leaveServer()
	{
		Debug.Log("[State.leaveServer] Network disconnect");
		Network.Disconnect();
		
		useState("serverList");
		destroyAllNetPlayers();
		Application.LoadLevel("_empty");
	}

	IEnumerator checkForErrors(){
		while(true){
			if(Network.isServer){
				
			}
			yield return new WaitForSeconds(5);
		}
	}

	/// <summary>
	/// The flag is consumed only while hosting, so a flag raised as a client stays pending until
	/// this instance becomes a server.
	/// </summary>
	IEnumerator _masterServerSender()
	{
		while (true)
		{
			if (Network.isServer)
			{
				if (needMasterServerRegistration)
				{
					_updateMasterServer();
					needMasterServerRegistration = false;
				}
			}
			
			yield return new WaitForSeconds(2);
		}
	}

	
	/// <summary>
	/// The value goes in as a text node, so XmlDocument escapes characters such as '&lt;' and
	/// '&amp;' when InnerXml is produced.
	/// </summary>
	private void xmlAppend(XmlDocument doc, XmlElement parent, string name, string val)
	{
		XmlElement elem = doc.CreateElement(name);
		elem.AppendChild(doc.CreateTextNode(val));
		parent.AppendChild(elem);
	}
	
	/// <summary>
	/// Booleans become "1" or "0". Every value is tab-terminated, so the joined string ends with a
	/// tab and splitting it yields an extra empty last token.
	/// </summary>
	private void _appendParam(StringBuilder sb, bool param)
	{
		_appendParam(sb, param ? "1" : "0");
	}
	
	private void _appendParam(StringBuilder sb, int param)
	{
		_appendParam(sb, param.ToString());
	}
	
	private void _appendParam(StringBuilder sb, string param)
	{
		sb.Append(param);
		sb.Append('\t');
	}

	/// <summary>
	/// Produces &lt;mi&gt; with an optional hostUID, a settings element and an opt element.
	/// Settings holds 16 tab-terminated tokens: 0 map, 1 mode index, 2 and 3 blue and red wins, 4
	/// locked teams, 5 friendly fire, 6 double damage, 7 max connections, 8 and 9 "-", 10 random
	/// map, 11 random mode, 12 auto team swap, 13 "-", 14 spectator auto-join, 15 max respawns.
	/// deserializeMatchInfo reads the same positions, so both must change together.
	/// </summary>
	public string serializeMatchInfo()
	{
		XmlDocument doc = new XmlDocument();
		
		XmlElement matchInfoRoot = doc.CreateElement("mi");
		doc.AppendChild(matchInfoRoot);
		
		if(NetPlayer.myNetPlayer!= null){
			xmlAppend(doc, matchInfoRoot, "hostUID", NetPlayer.myNetPlayer.profile.uid);
		}
		
		StringBuilder settingsSB = new StringBuilder();
		// A non-empty custom map UID takes precedence over mapList; with neither set, token 0 is
		// an empty string.
		if(match.customMapUID.Length != 0)
			_appendParam(settingsSB, "map:"+match.customMapUID);
		else
			_appendParam(settingsSB, currentMap != null ? currentMap.levelName : string.Empty);
		_appendParam(settingsSB, match.selectedGameModeIndex);
		_appendParam(settingsSB, match.nWin_blue.val);
		_appendParam(settingsSB, match.nWin_red.val);
		_appendParam(settingsSB, match.opt_lockedTeams);
		_appendParam(settingsSB, match.opt_friendlyFire);
		_appendParam(settingsSB, match.opt_doubleDamage);
		_appendParam(settingsSB, match.maxNumConnections.val);
		_appendParam(settingsSB, "-");//deprecated opt_fastGame;
		_appendParam(settingsSB, "-");//deprecated opt_nightTime);
		_appendParam(settingsSB, match.useRandomMap);
		_appendParam(settingsSB, match.useRandomGamemode);
		_appendParam(settingsSB, match.opt_autoTeamSwap);
		_appendParam(settingsSB, "-");//deprecated opt_autoBalanceTeams);
		_appendParam(settingsSB, match.opt_spectateAutoJoin);
		_appendParam(settingsSB, match.maxRespawns.val);
		
		xmlAppend(doc, matchInfoRoot, "settings", settingsSB.ToString());
		
		XmlElement optRoot = doc.CreateElement("opt");
		matchInfoRoot.AppendChild(optRoot);
		
		// One child per option of the current game mode, named by option id, with "1" or "0" as
		// text.
		foreach(var opt in instance.gameMode.options)
		{
			xmlAppend(doc, optRoot, opt.id, opt.value ? "1" : "0");
		}
		
		// An oversized result is only logged; it is still returned unchanged.
		if(doc.InnerXml.Length > 4000)
		{
			Debug.LogError("Serialized Match info size: "+doc.InnerXml.Length);
		}
		Debug.LogWarning("Serialized Match info: " + doc.InnerXml);
		return doc.InnerXml;
	}
	
    /// <summary>
    /// Any failure, such as malformed XML, a missing node, fewer than 16 tokens, a non-integer
    /// token or an out-of-range mode index, is caught and logged. Fields assigned before the
    /// failure stay changed. Tokens 8, 9 and 13 are skipped.
    /// </summary>
    public void deserializeMatchInfo(string xmlData)
	{
		Debug.LogWarning("Deserialize Match info: \n" + xmlData);
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlData);
			
			// hostUID is optional; when absent, match.adminUID keeps its previous value.
			if(doc.SelectSingleNode("/mi/hostUID") != null)
				match.adminUID = doc.SelectSingleNode("/mi/hostUID").InnerText;
			
			XmlNode settingsNode = doc.SelectSingleNode("/mi/settings");
			var tokens = settingsNode.InnerText.Split('\t');
			var mapName = tokens[0];
			int modeIndex = Int32.Parse(tokens[1]);
			if(modeIndex < 0 || modeIndex >= gameModes.Count)
				throw new ArgumentOutOfRangeException("settings", "Game mode index out of range: " + modeIndex);
			match.selectedGameModeIndex = modeIndex;
			match.nWin_blue.val = Int32.Parse(tokens[2]);
			match.nWin_red.val = Int32.Parse(tokens[3]);
			match.opt_lockedTeams = (tokens[4] == "1");
			match.opt_friendlyFire = (tokens[5] == "1");
			match.opt_doubleDamage = (tokens[6] == "1");
			match.maxNumConnections.val = Int32.Parse(tokens[7]);
			match.useRandomMap = (tokens[10] == "1");
			match.useRandomGamemode = (tokens[11] == "1");
			match.opt_autoTeamSwap = (tokens[12] == "1");
			match.opt_spectateAutoJoin = (tokens[14] == "1");
			match.maxRespawns.val = Int32.Parse(tokens[15]);
			
			// The map token is applied only when the random map is off. A "map:" prefix is cut off
			// (4 characters) to get the custom UID; any other value is looked up in mapList by
			// level name.
			if(match.useRandomMap == false)
			{
				if(mapName.StartsWith("map:"))
				{
					match.customMapUID = mapName.Substring(4);
				}
				else
				{
					setCurrentMapByID(mapName);
				}
			}
			
			// Options are matched by element name against the mode just selected through token 1.
			// Unknown names are ignored, and options not present keep their current values.
			XmlNode optRoot = doc.SelectSingleNode("/mi/opt");
			foreach(XmlNode option in optRoot.ChildNodes)
			{
				for(int i=0 ; i<instance.gameMode.options.Count ; ++i)
				{
					if(instance.gameMode.options[i].id == option.Name)
					{
						instance.gameMode.options[i].value = (option.InnerText == "1");
						break;
					}
				}
			}
		}catch(Exception ex){
			Debug.LogError(ex.ToString());
			Debug.LogError(ex.StackTrace);
			Debug.LogWarning("Match info size: "+xmlData.Length);
			Debug.LogWarning("Deserialize Match info: \n" + xmlData);
		}
	}
	
	/// <summary>
	/// Selects the first map whose level name matches; an unknown name is logged and leaves
	/// selectedMapIndex as it was.
	/// </summary>
	public void setCurrentMapByID(string levelName)
	{
		for (int i=0 ; i < mapList.Count ; ++i)
		{
			MapInfo mapInfo = mapList[i];
			
			if(mapInfo.levelName == levelName)
			{
				match.selectedMapIndex = i;
				return;
			}
		}
		Debug.LogError("Error: levelName not found in mapList. "+levelName);
	}
	
	/// <summary>
	/// Downloads the news XML, applies the first listed network endpoint, records the country, and
	/// corrects the clock by the request duration. It then reads the highlight texts and downloads
	/// up to three images one after another, skipping empty URLs.
	/// </summary>
	IEnumerator newsHandler(){
		float startTime = Time.realtimeSinceStartup;
		WWW newsWWW = new WWW("https://gamenews.example/api/news");
		yield return newsWWW;
		
		float elapsed = (Time.realtimeSinceStartup-startTime);
		if(newsWWW.error != null){
			Debug.LogError("Err: "+newsWWW.error);
		}else{
			
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(newsWWW.text);
			
			XmlNodeList masterServers = doc.SelectNodes("/i/server");
			
			// Each /i/server needs an id attribute plus cs (chat), ms (master server) and fac (NAT
			// facilitator) children, each with ip and p attributes; a missing node or non-numeric
			// port throws out of the coroutine.
			foreach(XmlNode servNode in masterServers){
				NetSettings ns = new NetSettings();
				
				ns.name = servNode.Attributes["id"].InnerText;
				
				XmlNode chatNode = servNode.SelectSingleNode("cs");
				ns.chat_ip = chatNode.Attributes["ip"].InnerText;
				ns.chat_port = Int32.Parse(chatNode.Attributes["p"].InnerText);
				
				XmlNode msNode = servNode.SelectSingleNode("ms");
				ns.masterServer_ip = msNode.Attributes["ip"].InnerText;
				ns.masterServer_port = Int32.Parse(msNode.Attributes["p"].InnerText);
				
				XmlNode facNode = servNode.SelectSingleNode("fac");;
				ns.natFacilitator_ip = facNode.Attributes["ip"].InnerText;
				ns.natFacilitator_port = Int32.Parse(facNode.Attributes["p"].InnerText);
				
				netSettings.Add(ns);
			}
			// The first entry is applied right away; when more than one is listed,
			// needNetSettingChoice lets the player pick another.
			netSettings[0].UseSettings();
			needNetSettingChoice = (netSettings.Count != 1);
			
			XmlNode countryNode = doc.SelectSingleNode("/i/cn");
			if(countryNode != null){
				myCountry = countryNode.InnerText;
				// record CountryCode
				Analytics.NewEvent("Country", 0, myCountry);
			}
			
			// Server time arrives as "year|month|day|hour|min|sec", and the download time is added
			// to it. For example, 10:00:00 with 1.25 s elapsed becomes 10:00:01.250. If local UTC
			// then reads 10:00:00.250, Config.correctionTime is +1 s.
			XmlNode tmNode = doc.SelectSingleNode("/i/tm");
			if(tmNode != null){
				string[] tokens = tmNode.InnerText.Split('|');
				int year = Int32.Parse(tokens[0]);
				int month = Int32.Parse(tokens[1]);
				int day = Int32.Parse(tokens[2]);
				int hour = Int32.Parse(tokens[3]);
				int min = Int32.Parse(tokens[4]);
				int sec = Int32.Parse(tokens[5]);
				
				System.DateTime realDate = new System.DateTime(year, month, day, hour, min, sec);
				// The millisecond part is (int)(elapsed*1000)%1000, so 1.25 s gives 1250 % 1000 =
				// 250.
				realDate = realDate.Add(new TimeSpan(0,0,0,(int)(elapsed), ((int)(elapsed*1000))%1000));	
				
				Config.correctionTime = (realDate-System.DateTime.UtcNow);
			}
			
			haveMasterServerInfo = true;

			newsData.newsHilightTitle = doc.SelectSingleNode("/i/highlight/title").InnerText;
			
			newsData.newsHilightImgURL = doc.SelectSingleNode("/i/highlight/imgURL").InnerText;

			newsData.newsHilightText = doc.SelectSingleNode("/i/highlight/desc").InnerText;

			newsData.newsHilightURL = doc.SelectSingleNode("/i/highlight/linkURL").InnerText;

			if(newsData.newsHilightImgURL != string.Empty){
				WWW newsImgWWW = new WWW(newsData.newsHilightImgURL);
				yield return newsImgWWW;
				newsData.newsHilightImg = newsImgWWW.texture;
			}
			
			newsData.URLLeft = doc.SelectSingleNode("/i/highlight/linkLeft").InnerText;


				string imgNewsLeftURL = doc.SelectSingleNode("/i/highlight/imgLeft").InnerText;
				string imgNewsCenterURL = doc.SelectSingleNode("/i/highlight/imgCenter").InnerText;
				
				
				if(imgNewsLeftURL != string.Empty){
					WWW newsImgWWW = new WWW(imgNewsLeftURL);
					yield return newsImgWWW;
					newsData.imgNewsLeft = newsImgWWW.texture;
				}
				if(imgNewsCenterURL != string.Empty){
					WWW newsImgWWW = new WWW(imgNewsCenterURL);
					yield return newsImgWWW;
					newsData.imgNewsCenter = newsImgWWW.texture;
				}
				
				
		}
	}
	
	/// <summary>
	/// Resets the index to 0, then draws uniformly from gameModes until a mode is accepted. Locked
	/// modes, dedicated-only modes, and premium modes for a non-premium player are rejected. A
	/// player counts as premium when accountType is non-empty, and as premium when there is no
	/// local NetPlayer.
	/// </summary>
	public void chooseRandomGameMode(){
		Debug.Log("[chooseRandomGameMode]");
		match.selectedGameModeIndex = 0;
		
		bool isPremium = true;
		if(NetPlayer.myNetPlayer != null)
			isPremium = (NetPlayer.myNetPlayer.profile.accountType.Length != 0);
		
		while (true)
		{
			int rIdx = UnityEngine.Random.Range(0, instance.gameModes.Count);
			GameMode mode = instance.gameModes[rIdx];
			
			if(mode.config.locked)
				continue;
			
			if(mode.config.requirePremium && !isPremium)
				continue;
			
			if(mode.config.requireDedicated)
				continue;
			
			Debug.Log("[chooseRandomGameMode] new mode: "+mode.config.modeNameShort);
			
			match.selectedGameModeIndex = rIdx;
			
			break;
		}
	}
	
	/// <summary>
	/// Makes up to 100 draws from getAvailableMaps, translating each to its mapList index by level
	/// name. A draw is rejected if it repeats the current map while alternatives exist, is locked,
	/// or is premium-only for a non-premium local player. The first accepted map is selected and
	/// sent to the server through Server.do_useMap; if all draws fail, the selection is left
	/// unchanged.
	/// </summary>
	public void chooseRandomMap(){
		int oldMapIdx = match.selectedMapIndex;
		Debug.Log("[chooseRandomMap] Scelgo la mappa random. Current: "+oldMapIdx);
		
		for (int a = 0 ; a < 100 ; ++a)
		{
			int iRnd = UnityEngine.Random.Range(0, getAvailableMaps().Count);
			int rMapIdx = getMapIndex(getAvailableMaps()[iRnd].levelName);
			Debug.Log("[chooseRandomMap] selected map index: "+rMapIdx);
			
			//If it's not the only valid map, and the new selection is the same, try again
			if (getAvailableMaps().Count > 1 && rMapIdx == oldMapIdx)
			{
				continue;
			}
			
			if(mapList[rMapIdx].locked)
				continue;

			if(NetPlayer.myNetPlayer != null && mapList[rMapIdx].premiumOnly && NetPlayer.myNetPlayer.profile.accountType.Length == 0)
				continue;

			match.selectedMapIndex = rMapIdx;
			Server.do_useMap(currentMap.levelName);
			break;
		}
	}
	
	/// <summary>
	/// Returns an empty list when the game mode is random. Otherwise it returns unlocked maps whose
	/// flag matches the selected mode; for mode 5, only maps with mode_TDM. An index without a case
	/// logs an error, and that map is still added, because the default branch breaks instead of
	/// continuing.
	/// </summary>
	public List<MapInfo> getAvailableMaps()
	{
		List<MapInfo> validMaps = new List<MapInfo>();
		
		if (match.useRandomGamemode) { return validMaps; }
		
		for (int i = 0 ; i < mapList.Count ; ++i)
		{
			MapInfo mapInfo = mapList[i];
			
			if(mapInfo.locked)
				continue;
			
			switch (match.selectedGameModeIndex){
			case 0:	if (!mapInfo.mode_GaT) continue; break;
			case 1:	if (!mapInfo.mode_DE) continue; break;
			case 2:	if (!mapInfo.mode_VIP) continue; break;
			case 3:	if (!mapInfo.mode_ZR) continue; break;
			case 5:	if (!mapInfo.mode_TDM) continue; break;
			case 6:	if (!mapInfo.mode_SOC) continue; break;
			case 7:	if (!mapInfo.mode_MC) continue; break;
			case 8:	if (!mapInfo.mode_MAP) continue; break;
			case 9:	if (!mapInfo.mode_TR) continue; break;
			case 10:	if (!mapInfo.mode_MB) continue; break;
			case 11:	if (!mapInfo.mode_IG) continue; break;
			case 12:	if (!mapInfo.mode_RP) continue; break;
			case 13:	if (!mapInfo.mode_CTF) continue; break;
			case 14:	if (!mapInfo.mode_igCTF) continue; break;
			case 15:	if (!mapInfo.mode_SL) continue; break;
			case 16:	if (!mapInfo.mode_gTDM) continue; break;
			case 17:	if (!mapInfo.mode_gCTF) continue; break;
			case 18:	if (!mapInfo.mode_sbTDM) continue; break;
			case 19:	if (!mapInfo.mode_RAC) continue; break;
			default: Debug.LogError("Unhandled mode index: "+match.selectedGameModeIndex); break;
			}
			
			validMaps.Add(mapInfo);
		}
		
		return validMaps;
	}
	
	/// <summary>
	/// Returns the first index with a matching level name. An unknown name is logged and resolves
	/// to 0, the first map in mapList.
	/// </summary>
	public int getMapIndex(string levelName){
		for (int i=0 ; i<mapList.Count ; ++i)
		{
			MapInfo mapInfo = mapList[i];
			if (mapInfo.levelName == levelName) { return i; }
		}
		Debug.LogError("Can't fint levelName: '"+levelName+"'");
		return 0;
	}
}
}
