// The start's scene: what the engine's scene file and asset folders would hold, built in plainest form.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RENNOTIA.OGAT;
using RENNOTIA.OGAT.Platforms;
using RENNOTIA.OGATMOD;
using RENNOTIA.Util;
using St = RENNOTIA.OGAT.State;
using UIButton = UnityEngine.UI.Button;
using AnimButton = RENNOTIA.UI.Button;
using ToggleButton = RENNOTIA.UI.ToggleButton;
using NewsCarousel = RENNOTIA.UI.NewsCarousel;
using GameAvatar = RENNOTIA.OGAT.Avatar;

namespace OGATPlayer
{
	/// <summary>
	/// Builds the whole object tree as plain components. placeLevel, hooked onto level loads, adds
	/// each level's contents. The static fields levelSfx and groundItems are set in Build and read
	/// by placeLevel's helpers, so a level must load only after Build has returned.
	/// </summary>
	public static class Scene
	{
		// Game.getFirstMapIndex / getAvailableMaps number the modes in this order; index 4 has no map flag.
		static readonly Type[] modeOrder = {
			typeof(Mode_GaT), typeof(Mode_DE), typeof(Mode_VIP), typeof(Mode_ZR), typeof(Mode_RES),
			typeof(Mode_TDM), typeof(Mode_SOC), typeof(Mode_MC), typeof(Mode_MAP), typeof(Mode_Training),
			typeof(Mode_MB), typeof(Mode_IG), typeof(Mode_RP), typeof(Mode_CTF), typeof(Mode_igCTF),
			typeof(Mode_SL), typeof(Mode_gTDM), typeof(Mode_gCTF), typeof(Mode_sbTDM), typeof(Mode_RAC),
		};

		/// <summary>
		/// Parallel to modeOrder: entry i is the short name of modeOrder[i] (for example, index 9,
		/// Mode_Training, is "TR"). modesBut filters this list, and mapFlags uses the same short
		/// names.
		/// </summary>
		static readonly string[] modeShortNames = {
			"GaT", "DE", "VIP", "ZR", "RES", "TDM", "SOC", "MC", "MAP", "TR",
			"MB", "IG", "RP", "CTF", "igCTF", "SL", "gTDM", "gCTF", "sbTDM", "RAC",
		};

		// MapInfo flags, one map each (level name "<flag>_map1").
		static readonly string[] mapFlags = {
			"GaT", "DE", "VIP", "ZR", "MC", "SOC", "TDM", "gTDM", "MAP", "TR",
			"MB", "IG", "RP", "CTF", "igCTF", "gCTF", "SL", "sbTDM", "RAC",
		};

		/// <summary>
		/// One badge pair per level. Index i holds textures "badge(i+1)" and "badge_small(i+1)", so
		/// index 0 is "badge1" and index 49 is "badge50".
		/// </summary>
		const int numLevels = 50;

		/// <summary>
		/// Builds the scene and its assets and wakes it as the engine does when the scene loads (Awake and
		/// OnEnable now; Start in the first frame). Call Engine.Reset() first when building again in one process.
		/// Dedicated mode is switched on by settings.ini in Application.dataPath (Config.loadIniSettings).
		/// </summary>
		public static Game Build()
		{
			// Hooked first, so every level loaded after Build gets the objects placeLevel makes.
			Application.levelLoaded += placeLevel;

			GameObject root = new GameObject("Game");
			// The root stays inactive while the tree is built. Awake and OnEnable of everything
			// added below are held back until the root is switched on at the end, after all fields
			// have been set.
			root.SetActive(false);

			// ---- assets ----
			GUISkin skin = new GUISkin();
			skin.name = "GameSkin";

			GameObject versionInfo = Engine.NewPrefab("VersionInfo");
			RENNOTIA.UniPatcher.VersionInfo version = versionInfo.AddComponent<RENNOTIA.UniPatcher.VersionInfo>();
			version.revisionNumber = 710;
			version.micro = 0;

			GameObject sfxSettings = Engine.NewPrefab("AudioSFXSettings");
			// The single AudioSFXSettings instance is shared by the camera filter, the
			// AudioManager, the soccer ball, the player bodies and, through levelSfx, the level's
			// usable objects and bomb.
			AudioSFXSettings audioSFX = sfxSettings.AddComponent<AudioSFXSettings>();

			Resources.Register("EULA", new TextAsset("End User License Agreement\n\nThis is a placeholder text: the real agreement is not part of this repository."));

			// ---- the Game object ----
			UserProfile userProfile = root.AddComponent<UserProfile>();
			NetworkGame netGame = root.AddComponent<NetworkGame>();
			Game game = root.AddComponent<Game>();
			GlobalChat globalChat = root.AddComponent<GlobalChat>();
			Chat chat = root.AddComponent<Chat>();
			root.AddComponent<NATConnectionTest>();
			root.AddComponent<CustomMaps>();
			root.AddComponent<ClassStatistics>();
			root.AddComponent<ServerRestarter>();
			root.AddComponent<ServerStats>();
			Watermark watermark = root.AddComponent<Watermark>();

			// art runs after the components are added, so every public texture field still left
			// unset on them gets a named texture.
			art(netGame);
			art(watermark);
			art(globalChat);
			netGame.versionInfoPrefab = version;
			netGame.allWhiteTex = tex("white");
			watermark.versionInfoPrefab = version;
			globalChat.matchChat = chat;
			globalChat._userProfile = userProfile;

			game.guiSkin = skin;
			game.tex_white = tex("white");
			game.tex_black = tex("black");
			// Both arrays hold numLevels entries, filled pairwise in the loop below.
			game.levelBadges = new Texture2D[numLevels];
			game.levelBadges_small = new Texture2D[numLevels];
			for (int i = 0; i < numLevels; i++)
			{
				game.levelBadges[i] = tex("badge" + (i + 1));
				game.levelBadges_small[i] = tex("badge_small" + (i + 1));
			}
			game.levelsProgression = new LevelsProgression();
			game.avatars = new GameAvatar[6];
			for (int i = 0; i < game.avatars.Length; i++)
			{
				GameAvatar a = new GameAvatar();
				a.img = tex("avatar" + i);
				// Six avatars. Indices 0 to 3 need no account, while 4 and 5 require
				// "OGAT_supporter".
				a.accountRequired = i < 4 ? string.Empty : "OGAT_supporter";
				game.avatars[i] = a;
			}
			game.countdown = new SafeFloat(0f);
			game.match = new Match();
			game.newsData = new NewsData();
			game._globalChat = globalChat;
			game.showDedicatedGUI = true;

			// ---- engine-side objects ----
			GameObject eventSystem = child(root, "EventSystem");
			eventSystem.AddComponent<EventSystem>();

			GameObject cam = child(root, "PlayerCamera");
			// The MainCamera tag makes this the camera that Camera.main returns.
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>().renderingPath = RenderingPath.DeferredLighting;
			cam.AddComponent<AudioListener>();
			// the sound mix's overall gain, loaded from the saved volume when the filter comes alive
			cam.AddComponent<SFXAudioFilter>().audioSFXSettings = audioSFX;
			PlayerCamera playerCamera = cam.AddComponent<PlayerCamera>();
			// Two camera presets keyed by mode short name: "GaT" with rotx 60 and distance 20, and
			// "MAP" with rotx 90 and distance 30.
			playerCamera.settings = new CamSettings[] { camSettings("GaT", 60f, 20f), camSettings("MAP", 90f, 30f) };
			// the main camera's image effects
			RENNOTIA.Shaders.PostProc postProc = cam.AddComponent<RENNOTIA.Shaders.PostProc>();
			// Shaders are looked up by name for the post-processing and vignette effects.
			postProc.shader = Shader.Find("Hidden/PostProc");
			postProc.currentSettings = new RENNOTIA.Shaders.PostProc.PPSettings();
			cam.AddComponent<CC_FastVignette>().shader = Shader.Find("Hidden/CC_FastVignette");

			GameObject killerCam = child(root, "KillerCamera");
			// The killer camera starts disabled and renders into a 256x256 texture with a 16-bit
			// depth buffer. That same texture is given to RespawnUI as killerPhoto further down.
			KillerCamera killerCamera = killerCam.AddComponent<KillerCamera>();
			killerCamera.cam = killerCam.AddComponent<Camera>();
			killerCamera.cam.enabled = false;
			killerCamera.cam.targetTexture = new RenderTexture(256, 256, 16);

			GameObject audio = child(root, "AudioManager");
			AudioManager audioManager = audio.AddComponent<AudioManager>();
			audioManager.audioSettings = audioSFX;
			// The UI click and invalid-action sounds are clips named "click" and "invalidAction".
			audioManager.sfx_click = clip("click");
			audioManager.sfx_invalidAction = clip("invalidAction");

			// the clock heard in a match's last ten seconds
			GameObject clockSound = child(root, "EndOfMatchClockSound");
			clockSound.AddComponent<AudioSource>().clip = clip("clock");
			clockSound.AddComponent<EndOfMatchClockSound>();

			// The pointer mask covers both floor layers and ObjInfo. ground items are placed on
			// ObjInfo so the pointer can land on them, and the local player body gets the same
			// mask.
			int floorMask = LayerMask.GetMask("floor", "floor2", "ObjInfo");
			GameObject input = child(root, "PlayerInput");
			PlayerInput playerInput = input.AddComponent<PlayerInput>();
			playerInput.pointerLayerMask = floorMask;
			// Two pointer meshes as children of the input object. They are only transforms here.
			playerInput.pointerMesh = child(input, "pointer").transform;
			playerInput.pointerMesh2 = child(input, "pointer2").transform;

			ragdollTemplate(child(root, "RagdollTemplate"));

			// sign-in: IntegrationHandler switches the ZENDEVEX object on
			GameObject platforms = child(root, "Platforms");
			GameObject zendevex = child(platforms, "ZENDEVEX");
			zendevex.SetActive(false);
			ZendeVexIntegration zendeVex = zendevex.AddComponent<ZendeVexIntegration>();
			// The handler is given the inactive ZENDEVEX object. Steamworks and OGATFacebook sit
			// beside it on the Platforms object and are handed to the Login state below.
			IntegrationHandler integration = platforms.AddComponent<IntegrationHandler>();
			integration.zendevex = zendevex;
			Steamworks steamworks = platforms.AddComponent<Steamworks>();
			OGATFacebook facebook = platforms.AddComponent<OGATFacebook>();
			child(platforms, "KongregateAPI").AddComponent<KongregateAPI>();

			// ---- uGUI pages ----
			GameObject canvas = child(root, "Canvas");
			canvas.AddComponent<RectTransform>();
			GameObject pageBG = uiObject(canvas, "page_bg");
			// The page background carries a PageBGSizer. Login and EULA both receive its
			// transform.
			pageBG.AddComponent<PageBGSizer>();
			GameObject screenBG = uiObject(canvas, "panel_screenBG");
			GameObject menuBG = uiObject(canvas, "panel_menuBG");
			GameObject classBG = uiObject(canvas, "panel_classSelectionBG");
			Image classBGImage = classBG.AddComponent<Image>();
			// The class selection background starts hidden. Its Image is handed to ClassSelection
			// as panel_screenBackground.
			classBG.SetActive(false);

			GameObject header = uiObject(canvas, "panel_header");
			// Each header button is a ToggleButton with plain animations, built by headerButton.
			// btn_lobby is only a transform.
			MenuHeader menuHeader = header.AddComponent<MenuHeader>();
			menuHeader.game = game;
			menuHeader.btn_home = headerButton(header, "btn_home");
			menuHeader.btn_serverList = headerButton(header, "btn_serverList");
			menuHeader.btn_profile = headerButton(header, "btn_profile");
			menuHeader.btn_clan = headerButton(header, "btn_clan");
			menuHeader.btn_friends = headerButton(header, "btn_friends");
			menuHeader.btn_messages = headerButton(header, "btn_messages");
			menuHeader.btn_settings = headerButton(header, "btn_settings");
			menuHeader.btn_stats = headerButton(header, "btn_stats");
			menuHeader.btn_fullscreen = headerButton(header, "btn_fullscreen");
			menuHeader.btn_quit = headerButton(header, "btn_quit");
			menuHeader.btn_lobby = uiObject(header, "btn_lobby").transform;
			// Only these five buttons route their toggle through OnHeaderBtnClicked. Fullscreen
			// and quit get their own listeners below, and clan, friends and messages get none
			// here.
			foreach (ToggleButton b in new ToggleButton[] { menuHeader.btn_home, menuHeader.btn_serverList, menuHeader.btn_profile, menuHeader.btn_settings, menuHeader.btn_stats })
			{
				// Each delegate is passed the button of its own iteration, through this copy.
				ToggleButton btn = b;
				btn.OnToggled.AddListener(delegate { menuHeader.OnHeaderBtnClicked(btn); });
			}
			// Only the fullscreen button can be toggled back off. Its listener passes the button
			// so the handler can read its state.
			menuHeader.btn_fullscreen.canToggleOff = true;
			menuHeader.btn_fullscreen.OnToggled.AddListener(delegate { menuHeader.OnFullscreenBtnClicked(menuHeader.btn_fullscreen); });
			menuHeader.btn_quit.OnToggled.AddListener(menuHeader.OnQuitBtnClicked);
			GameObject username = uiObject(header, "txt_username");
			menuHeader.txt_username = username.AddComponent<Text>();
			GameObject badge = uiObject(header, "img_badge");
			menuHeader.img_badge = badge.AddComponent<Image>();
			menuHeader.tex_premium = sprite("premium");
			menuHeader.tex_developer = sprite("developer");
			// The header starts hidden. Several states receive its transform as panel_header to
			// show or hide it.
			header.SetActive(false);

			// ---- screen states ----
			GameObject states = child(root, "States");
			// Each state is an inactive child of States with game set and empty textures filled by
			// art. Setting the root active later does not wake them, because their own objects
			// stay inactive.
			game.state_hwCheck = state<St.HWCheck>(states, "HWCheck", game);
			game.state_logo = state<St.Logo>(states, "Logo", game);
			game.state_login = state<St.Login>(states, "Login", game);
			game.state_register = state<St.Register>(states, "Register", game);
			game.state_news = state<St.News>(states, "News", game);
			game.state_serverList = state<St.ServerList>(states, "ServerList", game);
			game.state_createServer = state<St.CreateServer>(states, "CreateServer", game);
			game.state_lobby = state<St.Lobby>(states, "Lobby", game);
			game.state_loadMap = state<St.LoadingMap>(states, "LoadingMap", game);
			game.state_inGame = state<St.InGame>(states, "InGame", game);
			game.state_results = state<St.Results>(states, "Results", game);
			game.state_connectToServer = state<St.ConnectToServer>(states, "ConnectToServer", game);
			game.state_credits = state<St.Credits>(states, "Credits", game);
			game.state_instructions = state<St.Instructions>(states, "Instructions", game);
			game.state_settings = state<St.Settings>(states, "Settings", game);
			game.state_activationReminder = state<St.ActivationReminder>(states, "ActivationReminder", game);
			game.state_masterServerSelection = state<St.MasterServerSelection>(states, "MasterServerSelection", game);
			game.state_stats = state<St.Stats>(states, "Stats", game);
			game.state_profile = state<St.Profile>(states, "Profile", game);
			game.state_serialKey = state<St.SerialKey>(states, "SerialKey", game);
			game.state_serialKeyOK = state<St.SerialKeyOK>(states, "SerialKeyOK", game);
			game.state_eula = state<St.EULA>(states, "EULA", game);
			game.state_avatarSelection = state<St.AvatarSelection>(states, "AvatarSelection", game);
			game.menuHeader = menuHeader;

			// Login gets the page background and every sign-in component built above.
			St.Login login = game.state_login;
			login.page_bg = pageBG.transform;
			login._netGame = netGame;
			login._watermark = watermark;
			login._userProfile = userProfile;
			login.steamworks = steamworks;
			login.facebook = facebook;
			login.zendeVex = zendeVex;

			game.state_register._netGame = netGame;
			game.state_register._userProfile = userProfile;
			game.state_createServer._netGame = netGame;
			game.state_eula.page_bg = pageBG.transform;
			game.state_results.panel_header = header.transform;
			game.state_settings.pInput = playerInput;
			game.state_instructions._userProfile = userProfile;
			game.state_instructions.panel_header = header.transform;
			game.state_serverList._globalChat = globalChat;
			game.state_serverList.versionInfoPrefab = version;
			game.state_serverList.panel_header = header.transform;
			game.state_stats.tex_white = tex("white");
			game.state_stats.tex_grey = tex("grey");
			game.state_avatarSelection.tex_locked = tex("locked");
			game.state_avatarSelection.tex_black = tex("black");
			game.state_lobby._globalChat = globalChat;
			game.state_lobby.tex_premium = tex("premium");
			game.state_lobby.tex_developer = tex("developer");
			game.state_lobby.tex_lock = tex("lock");
			game.state_lobby.tex_randomMap = tex("randomMap");

			// in-game HUD lives on the InGame state object
			GameObject inGameGO = game.state_inGame.gameObject;
			ClassSelection classSelection = inGameGO.AddComponent<ClassSelection>();
			classSelection.panel_screenBackground = classBGImage;
			// ClassSelection starts disabled. The same instance is shared by InGame, the lobby and
			// Mode_MAP.
			classSelection.enabled = false;
			art(classSelection);
			inGameGO.AddComponent<MatchObjectiveUI>();
			// RespawnUI and InventoryUI check the state themselves and close on a level load: they sit on the Game object, which stays active
			RespawnUI respawnUI = root.AddComponent<RespawnUI>();
			respawnUI.enabled = false;
			respawnUI.killerPhoto = killerCamera.cam.targetTexture;
			art(respawnUI);
			inGameGO.AddComponent<KillerUI>().enabled = false;
			// InventoryUI is limited to the RP and sbTDM modes.
			root.AddComponent<InventoryUI>().enabledGamemodes = new string[] { "RP", "sbTDM" };
			inGameGO.AddComponent<EquipPanel>();
			art(inGameGO.AddComponent<MapUI>());
			St.InGame inGame = game.state_inGame;
			inGame._watermark = watermark;
			inGame.allWhiteTex = tex("white");
			inGame.classSelection = classSelection;
			inGame.panel_screenBG = screenBG.transform;
			inGame.panel_menuBG = menuBG.transform;
			inGame.panel_header = header.transform;
			inGame.menuHeader = menuHeader;
			game.state_lobby.classSelection = classSelection;

			// the news page and the buttons a page would hold
			GameObject pageNews = uiObject(canvas, "page_news");
			// The news page starts hidden. News receives its transform and its buttons.
			pageNews.SetActive(false);
			St.News news = game.state_news;
			news.steam = steamworks;
			news.page_news = pageNews.transform;
			news.panel_header = header.transform;
			// The single-player button is a RENNOTIA Button with an onClicked event. The others
			// are uGUI Buttons with an Image and onClick. The printout lists both kinds by object
			// name.
			news.btn_singlePlayer = animButton(pageNews, "btn_singlePlayer", news.StartSinglePlayer);
			// Three of these buttons switch state through useState with the names "serialKey",
			// "credits" and "eula". The rest call News methods.
			news.btn_enterSerial = button(pageNews, "btn_enterSerial", delegate { game.useState("serialKey"); }).transform;
			button(pageNews, "btn_facebook", news.OpenFacebookPage);
			button(pageNews, "btn_forums", news.OpenForums);
			button(pageNews, "btn_wiki", news.OpenWiki);
			button(pageNews, "btn_credits", delegate { game.useState("credits"); });
			button(pageNews, "btn_eula", delegate { game.useState("eula"); });
			newsCarousel(pageNews);

			// ---- game modes ----
			GameObject modes = child(root, "Modes");
			// Each mode is an inactive child named after its type, and modes are appended to
			// gameModes in modeOrder order. The fixed indexes used below (1 DE, 2 VIP, 6 SOC, 8
			// MAP, 12 RP, 13 CTF, 14 igCTF, 17 gCTF, 18 sbTDM, 19 RAC) are these modeOrder
			// positions.
			for (int i = 0; i < modeOrder.Length; i++)
			{
				GameObject m = child(modes, modeOrder[i].Name);
				m.SetActive(false);
				GameMode gm = (GameMode)m.AddComponent(modeOrder[i]);
				gm.game = game;
				art(gm);
				// Grenades of every mode collide with the Default and actors layers.
				gm.grenadeLayerMask = LayerMask.GetMask("Default", "actors");
				game.gameModes.Add(gm);
			}

			// ---- maps ----
			GameObject maps = child(root, "Maps");
			// One map per flag, named "<flag>_map1", plus a second, premium-only "GaT_map2". With
			// 19 flags, 20 MapInfos are added.
			foreach (string flag in mapFlags)
				game.mapList.Add(map(maps, flag, 1, false));
			game.mapList.Add(map(maps, "GaT", 2, true));

			// ---- weapons, magazines, consumables, resources (Resources.LoadAll finds them by item id) ----
			MagazineType mag1 = magazine("WPN_1_MAG", "Rifle magazine", 30);
			MagazineType mag2 = magazine("WPN_2_MAG", "Pistol magazine", 12);
			// Rifle: damage 25, 0.1 s between shots, auto repeat, 30-round magazine. Pistol: 20
			// damage at 0.3 s with a 12-round magazine. Knife: 50 damage at 0.5 s with no
			// magazine.
			PlayerWeapon rifle = weapon("WPN_1 Rifle", PlayerWeapon.WeaponType.RIFLE, PlayerWeapon.EquipSlot.PRIMARY_WPN, mag1, 25f, 0.1f, true);
			PlayerWeapon pistol = weapon("WPN_2 Pistol", PlayerWeapon.WeaponType.GUN, PlayerWeapon.EquipSlot.SECONDARY_WPN, mag2, 20f, 0.3f, false);
			PlayerWeapon knife = weapon("WPN_3 Knife", PlayerWeapon.WeaponType.KNIFE, PlayerWeapon.EquipSlot.PRIMARY_WPN, null, 50f, 0.5f, false);
			knife.showOutOfBulletsMsg = false;
			ConsumableType medkit = consumable("CONS_1 Medkit", "Medkit", 50);
			resource("RES_1 Wood", "Wood");
			// The pool that ItemSpawner draws from in RP levels: the two guns and their two
			// magazines, each registered under GroundItems/.
			groundItems = new Transform[] { groundItem("WPN_1 Rifle", rifle, null), groundItem("WPN_2 Pistol", pistol, null),
				groundItem("WPN_1_MAG", null, mag1), groundItem("WPN_2_MAG", null, mag2) };

			// ---- classes ----
			GameObject guardModel = characterModel("Model_Guard");
			GameObject thiefModel = characterModel("Model_Thief");
			// The guard is offered in every mode except MAP, IG and igCTF, which is 17 of the 20.
			// It has two skins, the second requiring "OGAT_supporter". VIP is limited to the VIP
			// mode and carries no consumable.
			PlayerClass guard = playerClass("Guard", modesBut("MAP", "IG", "igCTF"), string.Empty, rifle, pistol, medkit,
				classModel("Guard", guardModel, string.Empty), classModel("Guard elite", guardModel, "OGAT_supporter"));
			PlayerClass vip = playerClass("VIP", new string[] { "VIP" }, string.Empty, pistol, knife, null,
				classModel("VIP", guardModel, string.Empty));
			PlayerClass thief = playerClass("Thief", modesBut("MAP", "IG", "igCTF", "gTDM", "gCTF"), string.Empty, knife, pistol, medkit,
				classModel("Thief", thiefModel, string.Empty));
			// Only the thief class has walkableWindow set.
			thief.walkableWindow = true;
			// The first team lists. playerKit rebuilds them from entries 0 and 1, and modeClasses
			// then extends them and reads entry 2 (the sniper). The three steps must run in this
			// order.
			game.prefab_blueClasses = new PlayerClass[] { guard, vip };
			game.prefab_redClasses = new PlayerClass[] { thief };
			playerKit(game, guard, rifle, pistol, knife, guardModel, thiefModel);
			modeClasses(game, guard, pistol, medkit, mag1, guardModel, thiefModel);
			((Mode_VIP)game.gameModes[2]).vip_class = vip;
			((Mode_MAP)game.gameModes[8])._classSelectionUI = classSelection;
			// The map editor mode gets its six layers as children of its own object.
			mapLayers((Mode_MAP)game.gameModes[8]);
			// The lap-time panel starts hidden. Its Image becomes Mode_RAC's panel_lapTimes, and
			// lapTimesBoard fills it with texts.
			GameObject lapTimes = uiObject(canvas, "panel_lapTimes");
			lapTimes.SetActive(false);
			((Mode_RAC)game.gameModes[19]).panel_lapTimes = lapTimes.AddComponent<Image>();
			lapTimesBoard(lapTimes);

			// what the modes' inspectors hold: the dropped bomb, the carried flags, the soccer options
			levelSfx = audioSFX;
			// The dropped bomb has one material on its renderer, a trigger sphere, and a
			// BombDropped with normal and outline materials.
			GameObject droppedBomb = Engine.NewPrefab("DroppedBomb");
			droppedBomb.AddComponent<MeshRenderer>().materials = new Material[] { new Material((Shader)null) };
			droppedBomb.AddComponent<SphereCollider>().isTrigger = true;
			BombDropped bombDropped = droppedBomb.AddComponent<BombDropped>();
			bombDropped.mat_normal = new Material((Shader)null);
			bombDropped.mat_outline = new Material((Shader)null);
			bombDropped.tex_bombIcon = tex("bombIcon");
			((Mode_DE)game.gameModes[1]).droppedBombPrefab = droppedBomb.transform;
			// Indexes 13, 14 and 17 are CTF, igCTF and gCTF. Each pass creates its own pair of
			// carried-flag prefabs.
			foreach (int i in new int[] { 13, 14, 17 })
			{
				((Mode_CTF)game.gameModes[i]).carriedBlueFlagPrefab = Engine.NewPrefab("CarriedBlueFlag").transform;
				((Mode_CTF)game.gameModes[i]).carriedRedFlagPrefab = Engine.NewPrefab("CarriedRedFlag").transform;
			}
			// Index 6 is SOC, the soccer mode, which gets the two options "knives" and
			// "WorldCupDeco".
			game.gameModes[6].options.Add(option("knives", "Knives"));
			game.gameModes[6].options.Add(option("WorldCupDeco", "World Cup decorations"));

			// ---- network prefabs (registered by name so Network.Instantiate finds them on the other peers) ----
			GameObject netPlayerGO = Engine.NewPrefab("NetPlayer");
			NetworkView npView = netPlayerGO.AddComponent<NetworkView>();
			NetPlayer netPlayer = netPlayerGO.AddComponent<NetPlayer>();
			npView.observed = netPlayer;
			art(netPlayer);
			netPlayer.icon = null;
			// This matches the capsule center that playerBody gives both bodies: 1 m up, for a
			// body standing on its feet.
			netPlayer.colliderCenterOrig = new Vector3(0f, 1f, 0f);
			netPlayer.bulletHitEnvironmentPrefab = Engine.NewPrefab("BulletHitEnvironment").AddComponent<ParticleSystem>();
			netPlayer.bulletHitPlayerPrefab = Engine.NewPrefab("BulletHitPlayer").AddComponent<ParticleSystem>();
			netPlayerGO.AddComponent<GranadeManager>();
			netPlayer.localPlayerPrefab = playerBody("LocalPlayer", true, audioSFX, floorMask).transform;
			netPlayer.remotePlayerPrefab = playerBody("RemotePlayer", false, audioSFX, floorMask).transform;
			// The prefab is registered by name so Network.Instantiate can find it on each peer.
			Resources.Register("NetPlayer", netPlayerGO);
			game.netPlayerPrefab = netPlayer;

			GameObject serverGO = Engine.NewPrefab("Server");
			NetworkView srvView = serverGO.AddComponent<NetworkView>();
			// The server prefab's NetworkView does no state synchronization.
			srvView.stateSynchronization = NetworkStateSynchronization.Off;
			game.serverPrefab = serverGO.AddComponent<Server>();
			Resources.Register("Server", serverGO);

			GameObject npcSyncGO = Engine.NewPrefab("NPCSync");
			NetworkView npcView = npcSyncGO.AddComponent<NetworkView>();
			// NPCSync is observed by its own NetworkView and handed to RP and RAC below.
			npcView.observed = npcSyncGO.AddComponent<NPCSync>();
			Resources.Register("NPCSync", npcSyncGO);
			((Mode_RP_Base)game.gameModes[12]).prefab_npc_sync = npcSyncGO.transform;
			((Mode_RP_Base)game.gameModes[19]).prefab_npc_sync = npcSyncGO.transform;
			// what a dropped item lies in on the ground in the role-play modes
			GameObject backpackGO = Engine.NewPrefab("DroppedBackpack");
			backpackGO.AddComponent<DroppedBackpack>();
			// the role-play mode's zombie: it wanders, and chases who comes near
			GameObject zombieGO = Engine.NewPrefab("Zombie");
			NetworkView zombieView = zombieGO.AddComponent<NetworkView>();
			zombieView.stateSynchronization = NetworkStateSynchronization.Off;
			// Drag 5 slows the zombie quickly. Its trigger sphere of radius 25 is its sight.
			Rigidbody zombieBody = zombieGO.AddComponent<Rigidbody>();
			zombieBody.drag = 5f;
			SphereCollider zombieSight = zombieGO.AddComponent<SphereCollider>();
			zombieSight.isTrigger = true;
			zombieSight.radius = 25f;
			zombieGO.AddComponent<NPCZombie>();
			Resources.Register("Zombie", zombieGO);
			((Mode_RP_Base)game.gameModes[12]).prefab_npc = zombieGO.transform;
			// Indexes 12, 18 and 19 are RP, sbTDM and RAC. Each gets the backpack prefab and the
			// NPC sync prefab.
			foreach (int i in new int[] { 12, 18, 19 })
			{
				((Mode_RP_Base)game.gameModes[i]).prefab_dropped_backpack = backpackGO.transform;
				((Mode_RP_Base)game.gameModes[i]).prefab_npc_sync = npcSyncGO.transform;
			}

			// The soccer ball is tagged "Ball" and has a 0.3 radius sphere, a rigidbody and a
			// trail. Its NetworkView observes the SoccerBall component.
			GameObject ballGO = Engine.NewPrefab("SoccerBall");
			ballGO.tag = "Ball";
			NetworkView ballView = ballGO.AddComponent<NetworkView>();
			ballGO.AddComponent<Rigidbody>();
			ballGO.AddComponent<SphereCollider>().radius = 0.3f;
			ballGO.AddComponent<TrailRenderer>();
			SoccerBall ball = ballGO.AddComponent<SoccerBall>();
			ball.audioSfxSettings = audioSFX;
			ballView.observed = ball;
			Resources.Register("SoccerBall", ballGO);
			((Mode_SOC)game.gameModes[6]).prefab_soccerBall = ball;

			// the scene comes in: Awake and OnEnable of every active script
			root.SetActive(true);
			return game;
		}

		/// <summary>
		/// A loaded level holds only what a match's own code looks up to run: the spawn points of both teams,
		/// the thief objective that Mode_GaT picks at match start, the floor the pointer aims at, and the
		/// objectives of the level's mode.
		/// </summary>
		static void placeLevel(string levelName)
		{
			// The level named "_empty" gets nothing.
			if (levelName == "_empty") return;
			// Four spawns per team with indices 0 to 3 at x -20, -16, -12 and -8. Guards are at z
			// -20 and thieves at z 20.
			for (int i = 0; i < 4; i++)
			{
				spawnPoint(SpawnPoint.PlayerType.GUARD, i, new Vector3(-20f + 4f * i, 0f, -20f));
				spawnPoint(SpawnPoint.PlayerType.THIEF, i, new Vector3(-20f + 4f * i, 0f, 20f));
			}
			// The objective is configured while inactive, so its InteractiveObjectTarget wakes
			// with action, param1 and icon already set.
			GameObject target = new GameObject("Objective");
			target.SetActive(false);
			InteractiveObjectTarget iot = target.AddComponent<InteractiveObjectTarget>();
			iot.action = InteractiveObjectTarget.Action.THIEF_OBJECTIVE;
			iot.param1 = "Golden statue";
			iot.icon = tex("objective");
			target.SetActive(true);

			// the ground the pointer aims at, and the registry of the level's usable objects
			GameObject floor = new GameObject("Floor");
			// The floor layer is in PlayerInput's pointer mask, the tyres' raycast mask, the item
			// spawner's mask and KeepOnFloor's mask.
			floor.layer = LayerMask.NameToLayer("floor");
			BoxCollider floorBox = floor.AddComponent<BoxCollider>();
			// The box is 200 by 1 by 200 with center y -0.5, so its top face is at y 0 and it
			// spans x and z from -100 to 100.
			floorBox.size = new Vector3(200f, 1f, 200f);
			floorBox.center = new Vector3(0f, -0.5f, 0f);
			new GameObject("InteractiveObjectManager").AddComponent<InteractiveObjectManager>();
			playerProps(levelName);

			// the objectives of the level's mode (blue spawns at z -20, red at z 20)
			string flag = levelName.Contains("_map") ? levelName.Substring(0, levelName.LastIndexOf("_map")) : levelName;
			switch (flag)
			{
				case "GaT":
					// the objective is stolen by using it; thieves escape at their own side
					target.SetActive(false);
					trigger(target, new Vector3(3f, 2f, 3f), new Vector3(-14f, 0f, 12f));
					InteractiveObject use = target.AddComponent<InteractiveObject>();
					use.objName = iot.param1;
					use.id = "obj_golden_statue";
					use.usableBy = InteractiveObject.UsableBy.THIEF;
					use.targets = new InteractiveObjectTarget[] { iot };
					use.audioSFXSettings = levelSfx;
					target.SetActive(true);
					// The thieves' exit lies at z 26, beyond their own spawns at z 20.
					trigger(new GameObject("ThiefExitPoint"), new Vector3(6f, 4f, 2f), new Vector3(-14f, 0f, 26f)).AddComponent<ThiefExitPoint>();
					break;
				case "DE":
					// Bomb site "A" is at z 10 on the thieves' side. The area stays inactive until
					// its Bomb is wired.
					GameObject area = trigger(new GameObject("BombArea A"), new Vector3(6f, 4f, 6f), new Vector3(0f, 0f, 10f));
					area.SetActive(false);
					BombArea bombArea = area.AddComponent<BombArea>();
					bombArea.UID = "A";
					GameObject bombGO = child(area, "Bomb");
					// The bomb was made after the area moved, so it is put back onto the area with
					// a zero local position.
					bombGO.transform.localPosition = Vector3.zero;
					bombGO.AddComponent<MeshRenderer>().materials = new Material[] { new Material((Shader)null), new Material((Shader)null) };
					Bomb bomb = bombGO.AddComponent<Bomb>();
					bomb.audioSfxSettings = levelSfx;
					bomb.timerOff = new Material((Shader)null);
					bomb.timerOn = new Material((Shader)null);
					bomb.ledLight = child(bombGO, "led").AddComponent<Light>();
					bomb.explosionFX = child(bombGO, "explosion").transform;
					// The explosion effect starts hidden.
					bomb.explosionFX.gameObject.SetActive(false);
					bombArea.bomb = bomb;
					area.SetActive(true);
					break;
				case "VIP":
					// The VIP's exit is at z -30, beyond the blue spawns at z -20.
					trigger(new GameObject("VIPExitPoint"), new Vector3(6f, 4f, 2f), new Vector3(0f, 0f, -30f)).AddComponent<VIPExitPoint>();
					break;
				case "ZR":
					// The zombie objective "Z1" stands at z 10 and is configured while inactive.
					// It has full, broken and empty model children.
					GameObject brain = trigger(new GameObject("ZombieObjective"), new Vector3(4f, 2f, 4f), new Vector3(0f, 0f, 10f));
					brain.SetActive(false);
					ZombieObjective zObj = brain.AddComponent<ZombieObjective>();
					zObj.UID = "Z1";
					zObj.objectName = "Big Brain";
					zObj.audioSettings = levelSfx;
					zObj.sfx_brainEat = brain.AddComponent<AudioSource>();
					// the dome: what a zombie's stab hits
					GameObject dome = child(brain, "model_full");
					dome.tag = "ZombieObjective";
					dome.transform.localPosition = new Vector3(0f, 1f, 0f);
					// The dome's box is 1.5 by 2 by 1.5 and is raised 1 m, so it spans y 0 to 2 on
					// the objective.
					dome.AddComponent<BoxCollider>().size = new Vector3(1.5f, 2f, 1.5f);
					zObj.model_full = dome.transform;
					zObj.model_broken = child(brain, "model_broken").transform;
					zObj.model_empty = child(brain, "model_empty").transform;
					brain.SetActive(true);
					break;
				case "CTF":
				case "igCTF":
				case "gCTF":
					// Flags stand at z -10 for blue and z 10 for red. Bases are at z -30 and z 30,
					// each owned by its team.
					ctfFlag(CTF_Flag.Team.BLUE, "blue", new Vector3(0f, 0f, -10f));
					ctfFlag(CTF_Flag.Team.RED, "red", new Vector3(0f, 0f, 10f));
					trigger(new GameObject("CTF_Base blue"), new Vector3(6f, 4f, 2f), new Vector3(0f, 0f, -30f)).AddComponent<CTF_Base>().owner_team = CTF_Base.Team.BLUE;
					trigger(new GameObject("CTF_Base red"), new Vector3(6f, 4f, 2f), new Vector3(0f, 0f, 30f)).AddComponent<CTF_Base>().owner_team = CTF_Base.Team.RED;
					break;
				case "SOC":
					// Three named empty objects at the world origin, for the soccer mode to find
					// by name.
					new GameObject("BallSpawnPoint");
					new GameObject("center collider blue");
					new GameObject("center collider red");
					// the red goal at the red side: a ball in it is a blue goal
					trigger(new GameObject("Goal red"), new Vector3(12f, 40f, 2f), new Vector3(0f, 0f, 30f)).AddComponent<GoalTrigger>().goalID = "red";
					// Goals are 12 wide and 40 high, one at each end.
					trigger(new GameObject("Goal blue"), new Vector3(12f, 40f, 2f), new Vector3(0f, 0f, -30f)).AddComponent<GoalTrigger>().goalID = "blue";
					break;
				case "RP":
					// The RP item spawner is at (-14, 0, -28), behind the blue spawns.
					itemSpawner(new Vector3(-14f, 0f, -28f));
					break;
				// Eight SlenderSheet triggers with UIDs 1 to 8, at x -14 to 14 in steps of 4 along
				// z 0.
				case "SL":
					// eight notes along the middle of the map
					for (int i = 0; i < 8; i++)
						trigger(new GameObject("SlenderSheet " + (i + 1)), new Vector3(2f, 2f, 2f), new Vector3(-14f + 4f * i, 0f, 0f)).AddComponent<SlenderSheet>().UID = i + 1;
					break;
				case "RAC":
					// Race levels get the grid of cars and the checkpoint loop.
					raceTrack();
					break;
			}
		}

		/// <summary>
		/// Both fields are set by Build before any level loads and are read by the level helpers.
		/// </summary>
		static AudioSFXSettings levelSfx;
		static Transform[] groundItems;

		// what lies on the ground in the role-play level: a weapon or a magazine (Mode_RP_Base finds the prefab by its item id)
		static Transform groundItem(string name, PlayerWeapon weapon, MagazineType magazine)
		{
			// A ground item is a prefab on the ObjInfo layer with a flat 1 by 0.3 by 1 box.
			// Exactly one of weapon and magazine is given by Build's callers.
			GameObject go = Engine.NewPrefab(name);
			go.layer = LayerMask.NameToLayer("ObjInfo");
			go.AddComponent<BoxCollider>().size = new Vector3(1f, 0.3f, 1f);
			ObjectInfo oi = go.AddComponent<ObjectInfo>();
			oi.weaponType = weapon;
			oi.magazineType = magazine;
			Resources.Register("GroundItems/" + name, go);
			return go.transform;
		}

		// the server scatters three to five ground items around pos, within 4 units
		static void itemSpawner(Vector3 pos)
		{
			// The spawner object is scaled to 8 by 1 by 8 around its position, and items are
			// placed on the floor layer.
			GameObject go = new GameObject("ItemSpawner");
			go.transform.position = pos;
			go.transform.localScale = new Vector3(8f, 1f, 8f);
			ItemSpawner spawner = go.AddComponent<ItemSpawner>();
			// The pool set by Build. It is still null if a level loads before Build reaches that
			// line.
			spawner.itemsPool = groundItems;
			spawner.minItemsToSpawn = 3;
			spawner.maxItemsToSpawn = 6;
			spawner.placeOnFloorLayers = LayerMask.GetMask("floor");
		}

		// a trigger box on go, placed at pos
		static GameObject trigger(GameObject go, Vector3 size, Vector3 pos = default(Vector3))
		{
			// Positions the object, then adds a box trigger of the given size centered on it.
			// Without pos, it stays at the origin.
			go.transform.position = pos;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			return go;
		}

		// the race: a car for each player slot on the grid over the blue spawns and on east of them, and a closed
		// chain of checkpoints north of it, the start line first. Cars here drive only straight on, so a lap
		// goes out through the middle to the turn and back over the start line in reverse.
		static void raceTrack()
		{
			// Eight cars at x -20 to 8, 4 units apart. car() gives each driver trigger a width of
			// 16, which would reach over the neighbouring cars, so here each is cut to 3.
			for (int i = 0; i < 8; i++)
				car("Car" + (i + 1), new Vector3(-20f + 4f * i, 0.5f, -20f)).transform.Find("DriverTrigger").GetComponent<BoxCollider>().size = new Vector3(3f, 4f, 6f);
			// Checkpoints lie at z -16 (start), -6 (middle) and 4 (turn). The cars stand at z -20,
			// behind the start.
			RacingCheckpoint start = checkpoint("Checkpoint start", -16f);
			RacingCheckpoint middle = checkpoint("Checkpoint middle", -6f);
			RacingCheckpoint turn = checkpoint("Checkpoint turn", 4f);
			// The previousCheckpoint links close the loop: start follows turn, middle follows
			// start, and turn follows middle.
			start.isFirst = true;
			start.previousCheckpoint = turn;
			middle.previousCheckpoint = start;
			turn.previousCheckpoint = middle;
			// armed: the cars stand behind the start line, so the middle counts first
			start.passed = true;
		}

		// a checkpoint across every lane of the grid
		static RacingCheckpoint checkpoint(string name, float z)
		{
			// Each checkpoint is 34 wide, centered at x -6, so it spans x -23 to 11 and covers the
			// cars from x -21 to 9.
			GameObject go = trigger(new GameObject(name), new Vector3(34f, 4f, 1f), new Vector3(-6f, 0f, z));
			go.AddComponent<MeshRenderer>();
			return go.AddComponent<RacingCheckpoint>();
		}

		// the race's lap board: the last lap and a line for each player a server can hold
		static void lapTimesBoard(GameObject panel)
		{
			// Twelve time lines, named "text_time 1" to "text_time 12".
			LapTimes board = panel.AddComponent<LapTimes>();
			board.text_lastLap = uiObject(panel, "text_lastLap").AddComponent<Text>();
			board.text_time = new Text[12];
			for (int i = 0; i < board.text_time.Length; i++)
				board.text_time[i] = uiObject(panel, "text_time " + (i + 1)).AddComponent<Text>();
		}

		static void ctfFlag(CTF_Flag.Team team, string uid, Vector3 pos)
		{
			// A flag is a 2 by 2 by 2 trigger. Its icon texture is named "flag_blue" or "flag_red"
			// after the uid.
			GameObject go = trigger(new GameObject("CTF_Flag " + uid), new Vector3(2f, 2f, 2f), pos);
			CTF_Flag flag = go.AddComponent<CTF_Flag>();
			flag.owner_team = team;
			flag.UID = uid;
			flag.icon2D = tex("flag_" + uid);
		}

		static GameMode.Option option(string id, string name)
		{
			GameMode.Option o = new GameMode.Option();
			o.id = id;
			o.name = name;
			return o;
		}

		static void spawnPoint(SpawnPoint.PlayerType type, int index, Vector3 pos)
		{
			// The name includes the enum value and index, for example "SpawnPoint GUARD 0". Every
			// point starts free.
			GameObject go = new GameObject("SpawnPoint " + type + " " + index);
			go.transform.position = pos;
			SpawnPoint sp = go.AddComponent<SpawnPoint>();
			sp.playerType = type;
			sp.index = index;
			sp.free = true;
		}

		// ---- what a player carries and meets in a match ----

		// the guard's gadgets (grenades, a placeable mine) and the classes only some accounts may take
		static void playerKit(Game game, PlayerClass guard, PlayerWeapon rifle, PlayerWeapon pistol, PlayerWeapon knife, GameObject guardModel, GameObject thiefModel)
		{
			// a grenade: thrown, it rolls on for its fuse time, then hurts whoever is within its blast
			GameObject grenadeGO = Engine.NewPrefab("Grenade");
			// The grenade's NetworkView observes the Granade component, which has a 0.1 radius
			// sphere and a rigidbody.
			NetworkView grenadeView = grenadeGO.AddComponent<NetworkView>();
			grenadeGO.AddComponent<Rigidbody>();
			grenadeGO.AddComponent<SphereCollider>().radius = 0.1f;
			grenadeGO.AddComponent<MeshRenderer>();
			Granade granade = grenadeGO.AddComponent<Granade>();
			grenadeView.observed = granade;
			granade.maxTime = 2f;
			granade.force_throw = new Vector3(0f, 0f, 2f);
			granade.areaDamage = 100f;
			// The vertical area-damage curve is flat at 0.
			granade.areaDmgYAnim = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
			granade.lightCurve = linear();
			granade.trailCurveAnim = linear();
			TrailRenderer trail = Engine.NewPrefab("GrenadeTrail").AddComponent<TrailRenderer>();
			trail.material = new Material((Shader)null);
			granade.trailPrefab = trail.transform;
			// The blast sphere has radius 4 and starts disabled. The Granade is given its
			// transform as areaDmgTrigger.
			SphereCollider blast = child(grenadeGO, "areaDamage").AddComponent<SphereCollider>();
			blast.isTrigger = true;
			blast.radius = 4f;
			blast.enabled = false;
			granade.areaDmgTrigger = blast.transform;
			Resources.Register("Grenade", grenadeGO);
			// Three grenades per magazine, damage 150 and 1 s between throws, in the gadget slot.
			PlayerWeapon grenade = weapon("WPN_4 Grenade", PlayerWeapon.WeaponType.THROWABLE, PlayerWeapon.EquipSlot.GADGET, magazine("WPN_4_MAG", "Grenades", 3), 150f, 1f, false);
			// Damage falls linearly to 0 at 6 units.
			grenade.damageByDistance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(6f, 0f));
			grenade.instanceObj = grenadeGO.transform;
			grenade.weight = 0.5f;

			// a mine: placed where the player stands, it gets its network id from the server
			GameObject mineGO = Engine.NewPrefab("Mine");
			// The mine's NetworkView does no state synchronization. NetIDSetter sits beside it,
			// and the prefab is registered as "Mine".
			mineGO.AddComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
			mineGO.AddComponent<NetIDSetter>();
			Resources.Register("Mine", mineGO);
			PlayerWeapon mine = weapon("WPN_5 Mine", PlayerWeapon.WeaponType.PLACEABLE, PlayerWeapon.EquipSlot.GADGET, null, 0f, 0.5f, false);
			mine.instanceObj = mineGO.transform;
			mine.showOutOfBulletsMsg = false;

			// Only the blue guard gets grenades and mines here. modeClasses copies them onto the
			// red guard.
			guard.gadget2_wpn = grenade;
			guard.gadget3_wpn = mine;

			// classes for paying accounts (shown locked to others) and one for developers (not shown to others)
			PlayerClass sniper = playerClass("Sniper", modesBut("MAP", "IG", "igCTF"), "OGAT_supporter", rifle, pistol, null,
				classModel("Sniper", guardModel, string.Empty));
			PlayerClass developer = playerClass("Developer", modesBut("MAP", "IG", "igCTF"), "dev", rifle, pistol, null,
				classModel("Developer", guardModel, string.Empty));
			PlayerClass ninja = playerClass("Ninja", modesBut("MAP", "IG", "igCTF", "gTDM", "gCTF"), "OGAT_supporter", knife, pistol, null,
				classModel("Ninja", thiefModel, string.Empty));
			// The sniper has 80 max HP. modeClasses copies this value to the red sniper.
			sniper.max_hp = new SafeFloat(80f);
			// This reuses entries 0 and 1 set in Build (guard and VIP) and puts the sniper at
			// index 2, where modeClasses looks for it.
			game.prefab_blueClasses = new PlayerClass[] { game.prefab_blueClasses[0], game.prefab_blueClasses[1], sniper, developer };
			game.prefab_redClasses = new PlayerClass[] { game.prefab_redClasses[0], ninja };
		}

		// every mode's short name but these
		static string[] modesBut(params string[] left)
		{
			// Keeps modeShortNames order and drops the names given. modesBut("MAP", "IG", "igCTF")
			// gives 17 names.
			return Array.FindAll(modeShortNames, m => Array.IndexOf(left, m) < 0);
		}

		// the classes of the modes named after them: the map editor's builder (the build tool, index 0, and a
		// pistol to play with, index 1), the guard and sniper of the red team (gTDM, gCTF), the instagib rifle that kills at a hit
		// (a negative damage) in IG and igCTF
		static void modeClasses(Game game, PlayerClass guard, PlayerWeapon pistol, ConsumableType medkit, MagazineType mag, GameObject guardModel, GameObject thiefModel)
		{
			// The build tool and railgun are registered under Weapons/ like the others. The
			// railgun uses the magazine passed in, which is the rifle's.
			PlayerWeapon buildTool = weapon("WPN_6 Build tool", PlayerWeapon.WeaponType.BUILDTOOLS, PlayerWeapon.EquipSlot.PRIMARY_WPN, null, 0f, 0.2f, false);
			buildTool.showOutOfBulletsMsg = false;
			PlayerWeapon railgun = weapon("WPN_7 Instagib rifle", PlayerWeapon.WeaponType.RIFLE, PlayerWeapon.EquipSlot.PRIMARY_WPN, mag, -1f, 1f, false);
			PlayerClass builder = playerClass("Builder", new string[] { "MAP" }, string.Empty, buildTool, pistol, null,
				classModel("Builder", guardModel, string.Empty));
			string[] guardsOnly = { "gTDM", "gCTF" };
			// The red guard shares the blue guard's primary weapon and skins, and is offered only
			// in gTDM and gCTF.
			PlayerClass redGuard = playerClass("Guard", guardsOnly, string.Empty, guard.weapon_primary, pistol, medkit, guard.skins);
			redGuard.gadget2_wpn = guard.gadget2_wpn;
			redGuard.gadget3_wpn = guard.gadget3_wpn;
			// Index 2 is the sniper added by playerKit, which therefore must run first.
			PlayerClass sniper = game.prefab_blueClasses[2];
			PlayerClass redSniper = playerClass("Sniper", guardsOnly, sniper.requiredAccount, sniper.weapon_primary, pistol, null, sniper.skins);
			redSniper.max_hp = new SafeFloat(sniper.max_hp.val);
			string[] instagib = { "IG", "igCTF" };
			PlayerClass blueIG = playerClass("Instagib guard", instagib, string.Empty, railgun, pistol, null,
				classModel("Instagib guard", guardModel, string.Empty));
			PlayerClass redIG = playerClass("Instagib thief", instagib, string.Empty, railgun, pistol, null,
				classModel("Instagib thief", thiefModel, string.Empty));
			// The final blue list is guard, VIP, sniper, developer, builder, instagib guard.
			List<PlayerClass> blue = new List<PlayerClass>(game.prefab_blueClasses);
			blue.AddRange(new PlayerClass[] { builder, blueIG });
			game.prefab_blueClasses = blue.ToArray();
			List<PlayerClass> red = new List<PlayerClass>(game.prefab_redClasses);
			// the same index on both teams (ClassSelection keeps its index when the team changes)
			red.AddRange(new PlayerClass[] { redGuard, redSniper, builder, redIG });
			// The final red list is thief, ninja, red guard, red sniper, builder, instagib thief.
			// Builder sits at index 4 and the instagib class at index 5 on both lists.
			game.prefab_redClasses = red.ToArray();
		}

		// the map editor's six tile layers, each saved in a stream of its own: the mode's own objects (its fields
		// hold them), so they are there while the mode is on, whatever level is loaded
		static void mapLayers(Mode_MAP mode)
		{
			// A layer's position in this array is its id and its slot in the six fields set below.
			string[] layers = { "FLOOR", "LAYOUT", "MISC", "GAMEPLAY", "NATURE", "FURNITURE" };
			MapLayer[] made = new MapLayer[layers.Length];
			for (int i = 0; i < layers.Length; i++)
			{
				GameObject go = child(mode.gameObject, "Layer " + layers[i]);
				// a tile stands at its grid indices under its layer, and grid (50, 50) is the world's origin
				go.transform.position = new Vector3(-50f, 0f, -50f);
				MapLayer layer = go.AddComponent<MapLayer>();
				layer.id = i;
				// The stream name is the lower-case layer name, for example "floor".
				layer.saveStreamName = layers[i].ToLowerInvariant();
				// Every layer except FLOOR (id 0) saves tile rotation.
				layer.saveRotY = i != 0;
				MapLayer.Tileset tileset = new MapLayer.Tileset();
				// "FLOOR" becomes "Floor", and its icon texture is "tileset_Floor".
				tileset.name = layers[i].Substring(0, 1) + layers[i].Substring(1).ToLowerInvariant();
				tileset.icon = tex("tileset_" + tileset.name);
				// Each layer has a single tileset of two static tiles, for example "FLOOR tile 0"
				// and "FLOOR tile 1".
				tileset.prefab_list = new Transform[] { tile(layers[i] + " tile 0"), tile(layers[i] + " tile 1") };
				layer.tilesets = new MapLayer.Tileset[] { tileset };
				made[i] = layer;
			}
			mode._layerFloor = made[0];
			mode._layerLayout = made[1];
			mode._layerMisc = made[2];
			mode._layerGameplay = made[3];
			mode._layerNature = made[4];
			mode._layerFurniture = made[5];
		}

		// the props of every level, east of the blue spawns: a room light and its switch, a door and its
		// switch, a breakable crate, a bush; the role-play levels' sun and moon
		static void playerProps(string levelName)
		{
			// Only levels whose name starts with "RP_" get the day-night cycle and a car.
			if (levelName.StartsWith("RP_"))
			{
				GameObject sun = new GameObject("DayNightCycle");
				// The cycle object is configured while inactive, with the sun light on it and the
				// moon light as a child.
				sun.SetActive(false);
				sun.AddComponent<Light>();
				DayNightCycle cycle = sun.AddComponent<DayNightCycle>();
				cycle.moon_light = child(sun, "moon").AddComponent<Light>();
				// day from 6:00 to 18:00: the sun above the horizon, strong at noon; the moon at night
				AnimationCurve day = new AnimationCurve(new Keyframe(0f, -1f), new Keyframe(0.25f, 0f), new Keyframe(0.5f, 1f), new Keyframe(0.75f, 0f), new Keyframe(1f, -1f));
				AnimationCurve night = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.25f, 0f), new Keyframe(0.5f, -1f), new Keyframe(0.75f, 0f), new Keyframe(1f, 1f));
				// The one day curve drives the sun's strength, its height, and all six ambient and
				// sun colour channels. The night curve drives only the moon.
				cycle.sun_strength = day;
				cycle.sun_animY = day;
				cycle.sun_animX = linear();
				cycle.moon_intensity = night;
				cycle.amb_r = cycle.amb_g = cycle.amb_b = day;
				cycle.sun_r = cycle.sun_g = cycle.sun_b = day;
				sun.SetActive(true);
				car("Car1", new Vector3(-14f, 0.5f, -20f));
			}
			// The lamp stands at (30, 3, -20) with range 6 and starts off. Its switch is 6 units
			// west and south of it at (24, 0, -26).
			GameObject lamp = new GameObject("RoomLight");
			lamp.transform.position = new Vector3(30f, 3f, -20f);
			Light lampLight = lamp.AddComponent<Light>();
			lampLight.range = 6f;
			lampLight.enabled = false;
			lamp.AddComponent<RoomLight>();
			lamp.AddComponent<PointLightCollider>();
			InteractiveObjectTarget lampTarget = lamp.AddComponent<InteractiveObjectTarget>();
			lampTarget.action = InteractiveObjectTarget.Action.LIGHT_ENABLER;
			// The id "switch_light" is also the name of the switch's sound clip.
			usable("LightSwitch", "light", "switch_light", new Vector3(24f, 0f, -26f), lampTarget);

			GameObject door = new GameObject("Door");
			door.transform.position = new Vector3(30f, 1f, -12f);
			door.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
			// The kinematic rigidbody keeps the door in place while it takes part in collisions.
			door.AddComponent<Rigidbody>().isKinematic = true;
			door.AddComponent<AudioSource>();
			DoorSfx doorSfx = door.AddComponent<DoorSfx>();
			doorSfx.doorSoundA = clip("door_a");
			doorSfx.doorSoundB = clip("door_b");
			// The door itself is the switch's target, and the switch stands at (24, 0, -12).
			usable("DoorSwitch", "door", "switch_door", new Vector3(24f, 0f, -12f), door.AddComponent<InteractiveObjectTarget>());

			GameObject crate = new GameObject("Crate");
			GameObject full = child(crate, "crate_full");
			// The full crate is tagged BreakableObject, with a 1 by 2 by 1 box from y 0 to 2. It
			// breaks at 60 HP.
			full.tag = "BreakableObject";
			BoxCollider fullBox = full.AddComponent<BoxCollider>();
			fullBox.size = new Vector3(1f, 2f, 1f);
			fullBox.center = new Vector3(0f, 1f, 0f);
			GameObject broken = child(crate, "crate_broken");
			BreakableObject breakable = crate.AddComponent<BreakableObject>();
			breakable.obj_full = full.transform;
			breakable.obj_broken = broken.transform;
			breakable.startHP = 60;
			breakable.UID = "crate1";
			breakable.breakSound = clip("crate_break");
			// The children were made while the crate was at the origin, so they move with it here.
			crate.transform.position = new Vector3(36f, 0f, -20f);

			GameObject bush = new GameObject("Bush");
			bush.transform.position = new Vector3(30f, 0f, -4f);
			BoxCollider bushBox = bush.AddComponent<BoxCollider>();
			bushBox.size = new Vector3(4f, 2f, 4f);
			bushBox.center = new Vector3(0f, 1f, 0f);
			// The bush is a 4 by 2 by 4 trigger that halves speed (slowdown 0.5), with enter, exit
			// and two footstep sounds.
			bushBox.isTrigger = true;
			BushCollider bushCollider = bush.AddComponent<BushCollider>();
			bushCollider.slowdown = 0.5f;
			bushCollider.sfx_bush_enter = clip("bush_enter");
			bushCollider.sfx_bush_exit = clip("bush_exit");
			bushCollider.sfx_footstep_bush = new AudioClip[] { clip("bush_step1"), clip("bush_step2") };
			windowAndGrass();
		}

		// a window in a wall east of the bush: thieves climb through it slowly, its pane stops guards; and the
		// level's grass, shown or hidden by the "Show grass" setting
		static void windowAndGrass()
		{
			// The window stands at (44, 0, -12). Both of its parts are put back onto it with a
			// zero local position.
			GameObject window = new GameObject("Window");
			window.transform.position = new Vector3(44f, 0f, -12f);
			GameObject climb = child(window, "ThiefSlowdownTrigger");
			climb.transform.localPosition = Vector3.zero;
			BoxCollider climbBox = climb.AddComponent<BoxCollider>();
			climbBox.size = new Vector3(3f, 2f, 2f);
			climbBox.center = new Vector3(0f, 1f, 0f);
			climbBox.isTrigger = true;
			climb.AddComponent<ThiefSlowdownTrigger>();
			// The pane is a solid box 0.2 thick inside the 3 wide thieves' trigger.
			GameObject pane = child(window, "GuardOnlyCollider");
			pane.transform.localPosition = Vector3.zero;
			BoxCollider paneBox = pane.AddComponent<BoxCollider>();
			paneBox.size = new Vector3(0.2f, 2f, 2f);
			paneBox.center = new Vector3(0f, 1f, 0f);
			pane.AddComponent<GuardOnlyCollider>();

			// The Grass object carries only its TerrainEnabler.
			new GameObject("Grass").AddComponent<TerrainEnabler>();
		}

		// a car, its driver's door a box over the blue spawns: it drives straight on (nothing turns it in
		// this world), with no springs to lift it
		static GameObject car(string name, Vector3 pos)
		{
			GameObject go = new GameObject(name);
			// The car stays inactive until every part is set, then is moved into place and
			// switched on.
			go.SetActive(false);
			Rigidbody body = go.AddComponent<Rigidbody>();
			body.mass = 100f;
			// the body's collider two levels below the car, on the actors layer (where RacingCheckpoint looks)
			GameObject hull = child(child(go, "model"), "collider");
			hull.layer = LayerMask.NameToLayer("actors");
			hull.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
			RENNOTIA.OGAT.Car.Car c = go.AddComponent<RENNOTIA.OGAT.Car.Car>();
			// Engine torque and brake force are each 1000, and engine braking is 400 scaled by a
			// linear curve of speed.
			c.settings.maxEngineTorque = 1000f;
			c.settings.maxBrakeForce = 1000f;
			c.settings.engineBrakeForce = 400f;
			c.settings.engineBrakeByVel = linear();
			c.dragBySpeed = go.AddComponent<RENNOTIA.OGAT.Car.DragBySpeed>();
			// Drag rises from 0.5 at rest to 2 at speed 200. Steering falls from 30 at rest to 5
			// at speed 150.
			c.dragBySpeed.curve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(200f, 2f));
			c.steeringBySpeed = go.AddComponent<RENNOTIA.OGAT.Car.SteeringBySpeed>();
			c.steeringBySpeed.curve = new AnimationCurve(new Keyframe(0f, 30f), new Keyframe(150f, 5f));
			c.lights = new Light[] { child(go, "headlight L").AddComponent<Light>(), child(go, "headlight R").AddComponent<Light>() };
			c.playerEnterAnchor = child(go, "enterAnchor").transform;
			c.playerEnterAnchor.localPosition = new Vector3(0f, -0.5f, 0f);
			c.playerExitAnchor = child(go, "exitAnchor").transform;
			c.playerExitAnchor.localPosition = new Vector3(-2f, -0.5f, 0f);
			c.cameraAnchor = child(go, "cameraAnchor").transform;
			RENNOTIA.OGAT.Car.TyreSettings tyreSettings = go.AddComponent<RENNOTIA.OGAT.Car.TyreSettings>();
			// All four tyres share one TyreSettings. Side grip falls from 1 at no slip to 0.2 at
			// 90 degrees.
			tyreSettings.sideGripBySlipAngle = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(90f, 0.2f));
			tyreSettings.gripBySpeed = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(200f, 0.8f));
			tyreSettings.suspSpringForce = 0f;
			// Tyres sit 0.8 to each side and 1.2 forward or back of the car's center.
			c.FL_tyre = tyre(go, c, tyreSettings, "tyre FL", new Vector3(-0.8f, 0f, 1.2f));
			c.FR_tyre = tyre(go, c, tyreSettings, "tyre FR", new Vector3(0.8f, 0f, 1.2f));
			c.RL_tyre = tyre(go, c, tyreSettings, "tyre RL", new Vector3(-0.8f, 0f, -1.2f));
			c.RR_tyre = tyre(go, c, tyreSettings, "tyre RR", new Vector3(0.8f, 0f, -1.2f));
			GameObject door = child(go, "DriverTrigger");
			BoxCollider doorBox = door.AddComponent<BoxCollider>();
			// The driver trigger is 16 by 4 by 6. raceTrack narrows it for the grid.
			doorBox.size = new Vector3(16f, 4f, 6f);
			doorBox.isTrigger = true;
			door.AddComponent<RENNOTIA.OGAT.Car.CarDriverTrigger>().car = c;
			// Every child was made while the car was at the origin, so they all move with it here.
			go.transform.position = pos;
			go.SetActive(true);
			return go;
		}

		static RENNOTIA.OGAT.Car.Tyre tyre(GameObject car, RENNOTIA.OGAT.Car.Car c, RENNOTIA.OGAT.Car.TyreSettings settings, string name, Vector3 localPos)
		{
			GameObject go = child(car, name);
			go.transform.localPosition = localPos;
			RENNOTIA.OGAT.Car.Tyre t = go.AddComponent<RENNOTIA.OGAT.Car.Tyre>();
			t.car = c;
			t.settings = settings;
			t.gfx = child(go, "wheel").transform;
			// Tyres look for the ground on the floor and Tarmac layers.
			t.raycastMask = LayerMask.GetMask("floor", "Tarmac");
			return t;
		}

		// a map editor tile: a mesh that the layer merges with its neighbours
		static Transform tile(string name)
		{
			GameObject go = Engine.NewPrefab(name);
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			// The tile has an empty mesh and is marked static.
			go.AddComponent<TileProperties>().isStatic = true;
			return go.transform;
		}

		// a switch: standing in its box and pressing the action key uses the targets
		static InteractiveObject usable(string name, string objName, string id, Vector3 pos, params InteractiveObjectTarget[] targets)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			// The 2 by 2 by 2 box is raised 1 m so it spans y 0 to 2 above pos.
			trigger(go, new Vector3(2f, 2f, 2f), pos).GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
			InteractiveObject io = go.AddComponent<InteractiveObject>();
			io.objName = objName;
			io.id = id;
			io.targets = targets;
			io.audioSFXSettings = levelSfx;
			// The switch's sound clip is named after its id.
			io.sound = clip(id);
			go.SetActive(true);
			return io;
		}

		// ---- helpers ----

		static GameObject child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			// Setting transform.parent keeps the world position, so a child made after its parent
			// has moved stays at the world origin. Callers that need it on the parent set
			// localPosition afterwards.
			go.transform.parent = parent.transform;
			return go;
		}

		static GameObject uiObject(GameObject parent, string name)
		{
			GameObject go = child(parent, name);
			// UI objects carry a RectTransform alongside their Transform.
			go.AddComponent<RectTransform>();
			return go;
		}

		static Texture2D tex(string name)
		{
			// Every texture is 32 by 32 and carries the given name.
			Texture2D t = new Texture2D(32, 32);
			t.name = name;
			return t;
		}

		// what the inspector holds on a scene object: every Texture field left empty gets a blank texture named
		// after it
		static void art(Component c)
		{
			// GetFields returns only public fields. Static fields and fields already holding a
			// value are skipped, and only Texture2D or Texture fields are filled, each with a
			// texture named after the field.
			foreach (System.Reflection.FieldInfo f in c.GetType().GetFields())
			{
				if (f.IsStatic || f.GetValue(c) != null) continue;
				if (f.FieldType == typeof(Texture2D) || f.FieldType == typeof(Texture)) f.SetValue(c, tex(f.Name));
			}
		}

		static Sprite sprite(string name)
		{
			// A 32 by 32 sprite over a texture of the same name, with its pivot at (0, 0).
			Sprite s = Sprite.Create(tex(name), new Rect(0f, 0f, 32f, 32f), Vector2.zero);
			s.name = name;
			return s;
		}

		static AudioClip clip(string name)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			return c;
		}

		static AnimationCurve linear()
		{
			// A straight line from (0, 0) to (1, 1), used wherever a curve field needs a value.
			return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		}

		static CamSettings camSettings(string mode, float rotx, float dist)
		{
			CamSettings cs = new CamSettings();
			cs.mode = mode;
			cs.rotx = new SafeFloat(rotx);
			cs.dist = new SafeFloat(dist);
			return cs;
		}

		static T state<T>(GameObject parent, string name, Game game) where T : St.StateBase
		{
			// A state is an inactive child of the given parent with game set. art fills its empty
			// textures.
			GameObject go = child(parent, name);
			go.SetActive(false);
			T s = go.AddComponent<T>();
			s.game = game;
			art(s);
			return s;
		}

		static void plainAnim(SubAnimation a)
		{
			// Each button animation gets a linear curve and a duration of 0.1 s.
			a.curve = linear();
			a.duration = 0.1f;
		}

		static ToggleButton headerButton(GameObject parent, string name)
		{
			GameObject go = uiObject(parent, name);
			ToggleButton b = go.AddComponent<ToggleButton>();
			// The toggled image is the button's own Image.
			b.toggledImage = go.AddComponent<Image>();
			plainAnim(b.animHoverIn);
			plainAnim(b.animHoverOut);
			plainAnim(b.animToggleIn);
			plainAnim(b.animToggleOutAlpha);
			return b;
		}

		static UIButton button(GameObject parent, string name, UnityAction onClick)
		{
			GameObject go = uiObject(parent, name);
			go.AddComponent<Image>();
			UIButton b = go.AddComponent<UIButton>();
			// The listener is added to the uGUI Button's onClick.
			b.onClick.AddListener(onClick);
			return b;
		}

		static AnimButton animButton(GameObject parent, string name, UnityAction onClick)
		{
			GameObject go = uiObject(parent, name);
			AnimButton b = go.AddComponent<AnimButton>();
			plainAnim(b.animHoverIn);
			plainAnim(b.animHoverOut);
			plainAnim(b.animClick);
			// RENNOTIA Buttons raise onClicked after their click animation is set.
			b.onClicked.AddListener(onClick);
			return b;
		}

		static void newsCarousel(GameObject pageNews)
		{
			GameObject go = uiObject(pageNews, "NewsCarousel");
			// The carousel is 600 by 300. Its three panels, titles, texts, images and read-more
			// buttons fill fixed slots 0 to 2.
			go.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 300f);
			NewsCarousel nc = go.AddComponent<NewsCarousel>();
			nc.curve = linear();
			for (int i = 0; i < 3; i++)
			{
				GameObject panel = uiObject(go, "news" + i);
				nc.panel_news[i] = panel.GetComponent<RectTransform>();
				nc.news_title[i] = uiObject(panel, "title").AddComponent<Text>();
				nc.news_text[i] = uiObject(panel, "text").AddComponent<Text>();
				nc.news_img[i] = uiObject(panel, "img").AddComponent<Image>();
				nc.news_readMore[i] = button(panel, "btn_readMore" + i, nc.ReadMore).transform;
				nc.linkURL[i] = string.Empty;
			}
			nc.btnBanner = animButton(go, "btn_banner", nc.OnBannerClicked);
			uiObject(nc.btnBanner.gameObject, "img").AddComponent<Image>();
			// Each of the three tab buttons shows its own news item. Selected tabs are white and
			// others grey.
			nc.btn0 = button(go, "btn_news0", delegate { nc.ShowNews(0); });
			nc.btn1 = button(go, "btn_news1", delegate { nc.ShowNews(1); });
			nc.btn2 = button(go, "btn_news2", delegate { nc.ShowNews(2); });
			nc.col_btnSelected = Color.white;
			nc.col_btnNormal = Color.grey;
		}

		static MapInfo map(GameObject parent, string flag, int n, bool premiumOnly)
		{
			// The object and level names agree. flag "DE" with n 1 gives "DE_map1", display name
			// "DE map 1", and textures "DE_map1_icon" and "DE_map1_overview".
			GameObject go = child(parent, flag + "_map" + n);
			MapInfo mi = go.AddComponent<MapInfo>();
			mi.levelName = flag + "_map" + n;
			mi.name_en = flag + " map " + n;
			mi.premiumOnly = premiumOnly;
			mi.mapIcon = tex(mi.levelName + "_icon");
			mi.mapTexture = tex(mi.levelName + "_overview");
			// This sets the public bool field "mode_<flag>", for example "mode_DE". A flag without
			// such a field makes GetField return null and this line throw.
			typeof(MapInfo).GetField("mode_" + flag).SetValue(mi, true);
			return mi;
		}

		static MagazineType magazine(string name, string title, int bullets)
		{
			GameObject go = Engine.NewPrefab(name);
			MagazineType m = go.AddComponent<MagazineType>();
			m.name_en = title;
			m.maxNumBullets = bullets;
			m.icon = tex(name);
			// Registered as "Magazines/<name>", for example "Magazines/WPN_1_MAG".
			Resources.Register("Magazines/" + name, go);
			return m;
		}

		static PlayerWeapon weapon(string name, PlayerWeapon.WeaponType type, PlayerWeapon.EquipSlot slot, MagazineType mag, float damage, float fireTime, bool autoRepeat)
		{
			GameObject go = Engine.NewPrefab(name);
			PlayerWeapon w = go.AddComponent<PlayerWeapon>();
			w.weaponType = type;
			w.equipSlot = slot;
			w.magazineType = mag;
			w.damage = new SafeFloat(damage);
			w.minTimeBetweenShots = new SafeFloat(fireTime);
			w.autoRepeat = autoRepeat;
			// The default damage curve stays at 1 out to 100 units, so damage does not drop with
			// distance unless a caller replaces it, as the grenade does.
			w.damageByDistance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(100f, 1f));
			w.aimErrorCurve = linear();
			// The display name is the text after the first space, so "WPN_7 Instagib rifle" gives
			// "Instagib rifle". A name with no space is used whole.
			w.name_en = name.Substring(name.IndexOf(' ') + 1);
			w.icon = tex(name);
			w.icon_inGame = tex(name + "_inGame");
			Resources.Register("Weapons/" + name, go);
			return w;
		}

		static ConsumableType consumable(string name, string title, int hp)
		{
			GameObject go = Engine.NewPrefab(name);
			ConsumableType c = go.AddComponent<ConsumableType>();
			c.name_en = title;
			// The consumable restores hp, which is 50 for the medkit, and is registered under
			// Consumables/.
			c.hp = hp;
			c.icon = tex(name);
			Resources.Register("Consumables/" + name, go);
			return c;
		}

		static ResourceType resource(string name, string title)
		{
			GameObject go = Engine.NewPrefab(name);
			ResourceType r = go.AddComponent<ResourceType>();
			r.name_en = title;
			r.icon = tex(name);
			// Resource items, such as "RES_1 Wood", are registered under Resources/.
			Resources.Register("Resources/" + name, go);
			return r;
		}

		// a character model: the Animator on its root, the body's skinned mesh and the hand-held object's next to it,
		// and the bones RagdollSetup finds by the template's names
		static GameObject characterModel(string name)
		{
			GameObject go = Engine.NewPrefab(name);
			go.AddComponent<Animator>();
			child(go, "Body").AddComponent<SkinnedMeshRenderer>();
			child(go, "InHandObj").AddComponent<SkinnedMeshRenderer>();
			// The SpineHigh/Head chain matches the bone names of the ragdoll template.
			child(child(go, "SpineHigh"), "Head");
			return go;
		}

		// the ragdoll's bones, far below the map: rigidbodies, and for a jointed bone its collider (switched off here)
		static void ragdollTemplate(GameObject go)
		{
			go.AddComponent<RagdollTemplate>();
			// The template sits at y -1000, far below the floor.
			go.transform.position = new Vector3(0f, -1000f, 0f);
			GameObject spine = child(go, "SpineHigh");
			Rigidbody spineRb = spine.AddComponent<Rigidbody>();
			spineRb.mass = 20f;
			GameObject head = child(spine, "Head");
			head.AddComponent<Rigidbody>().mass = 5f;
			CapsuleCollider headCollider = head.AddComponent<CapsuleCollider>();
			headCollider.radius = 0.15f;
			headCollider.enabled = false;
			// The head has mass 5, with a disabled capsule of radius 0.15, and is jointed to the
			// spine, which has mass 20.
			head.AddComponent<CharacterJoint>().connectedBody = spineRb;
		}

		static ClassModel classModel(string name, GameObject model, string requiredAccount)
		{
			// Each skin has icon textures "<name>_icon" and "<name>_icon_big".
			ClassModel cm = new ClassModel();
			cm.name = name;
			cm.model = model.transform;
			cm.tex_icon = tex(name + "_icon");
			cm.tex_icon_big = tex(name + "_icon_big");
			cm.requiredAccount = requiredAccount;
			return cm;
		}

		static PlayerClass playerClass(string name, string[] modes, string requiredAccount, PlayerWeapon primary, PlayerWeapon secondary, ConsumableType gadget, params ClassModel[] skins)
		{
			// The prefab is named "Class_<name>". Red Guard and Red Sniper share the names of
			// their blue counterparts.
			GameObject go = Engine.NewPrefab("Class_" + name);
			PlayerClass pc = go.AddComponent<PlayerClass>();
			pc.className = name;
			pc.modes = modes;
			pc.requiredAccount = requiredAccount;
			pc.skins = skins;
			pc.weapon_primary = primary;
			pc.weapon_secondary = secondary;
			// The consumable goes into gadget slot 1. Slots 2 and 3 are set separately for the
			// guards.
			pc.gadget1_cons = gadget;
			return pc;
		}

		// the body NetPlayer puts under itself: the local player's or a remote one's
		static GameObject playerBody(string name, bool local, AudioSFXSettings sfxSettings, int floorMask)
		{
			GameObject go = Engine.NewPrefab(name);
			// Both bodies are tagged Player and placed on the actors layer, where RacingCheckpoint
			// and the grenade and Slender masks look.
			go.tag = "Player";
			go.layer = LayerMask.NameToLayer("actors");
			go.AddComponent<Rigidbody>();
			// a standing body: the capsule from the feet up to 2 m (NetPlayer puts it back there at each spawn)
			go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
			go.AddComponent<Actor>();
			// KeepOnFloor also treats the Slowdown layer as floor.
			go.AddComponent<KeepOnFloor>().floorLayerMask = LayerMask.GetMask("floor", "floor2", "Slowdown");
			ActorSFX sfx = go.AddComponent<ActorSFX>();
			sfx.audioSFXSettings = sfxSettings;
			sfx.sfx_nobullets = clip("nobullets");
			sfx.sfx_click = clip("light_click");
			Light spot = child(go, "spotlight").AddComponent<Light>();
			Light point = child(go, "pointlight").AddComponent<Light>();
			Light muzzle = child(go, "muzzleFlash").AddComponent<Light>();
			SphereCollider weaponCollider = child(go, "weaponCollider").AddComponent<SphereCollider>();
			weaponCollider.isTrigger = true;
			LineRenderer trail = child(go, "bulletTrail").AddComponent<LineRenderer>();
			Transform blood = child(go, "blood").transform;
			slenderDamageTrigger(go);
			// Only the local body gets the kick zone, a pointer mask and a LocalPlayer. The remote
			// body is marked isRemote and gets a RemotePlayer. Both are wired to the same kinds of
			// lights, trail, blood and materials.
			if (local)
			{
				// the soccer kick zone in front of the player
				GameObject kick = child(go, "kickTrigger");
				SphereCollider kickZone = kick.AddComponent<SphereCollider>();
				kickZone.isTrigger = true;
				kickZone.radius = 1f;
				kick.AddComponent<SoccerKickTrigger>();
				LocalPlayer lp = go.AddComponent<LocalPlayer>();
				lp.spotlight = spot;
				lp.pointlight = point;
				lp.muzzleFlashLight = muzzle;
				lp.weaponCollider = weaponCollider;
				lp.bulletTrail = trail;
				lp.blood = blood;
				lp.pointerLayerMask = floorMask;
				lp.mat_guard = new Material((Shader)null);
				lp.mat_guard_outline = new Material((Shader)null);
				lp.mat_thief = new Material((Shader)null);
				lp.mat_thief_outline = new Material((Shader)null);
			}
			else
			{
				go.GetComponent<Actor>().isRemote = true;
				RemotePlayer rp = go.AddComponent<RemotePlayer>();
				rp.spotlight = spot;
				rp.pointlight = point;
				rp.muzzleFlashLight = muzzle;
				rp.weaponCollider = weaponCollider;
				rp.bulletTrail = trail;
				rp.blood = blood;
				rp.mat_guard = new Material((Shader)null);
				rp.mat_guard_outline = new Material((Shader)null);
				rp.mat_thief = new Material((Shader)null);
				rp.mat_thief_outline = new Material((Shader)null);
			}
			return go;
		}

		// the Faceless' reach in the Slender mode (SL), a trigger child of the body on the Default layer (the level's
		// triggers look for actors only): his presence hurts a human within 5 m, a human's torch on him as far as
		// the torch ray goes (15 m); the collider switches itself off in the other modes
		static void slenderDamageTrigger(GameObject body)
		{
			// The trigger is a child of the body and is left on the object's default layer.
			GameObject go = child(body, "SlenderDamageTrigger");
			SphereCollider reach = go.AddComponent<SphereCollider>();
			reach.isTrigger = true;
			reach.radius = 15f;
			SlenderDamageTrigger sdt = go.AddComponent<SlenderDamageTrigger>();
			// At 2.5 m the presence factor is 0.5. At 7.5 m the torch factor is 0.5.
			sdt.areaDmgByDistance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(5f, 0f));
			sdt.torchDmgByDistance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(15f, 0f));
			// The damage check looks on the Default and actors layers.
			sdt.layerMask = LayerMask.GetMask("Default", "actors");
			// Two sources are added to the trigger object, the noise and the heartbeat, each with
			// its own clip.
			sdt.noiseSrc = go.AddComponent<AudioSource>();
			sdt.noiseSrc.clip = clip("slender_noise");
			sdt.heartBeatSrc = go.AddComponent<AudioSource>();
			sdt.heartBeatSrc.clip = clip("heartbeat");
		}
	}
}
