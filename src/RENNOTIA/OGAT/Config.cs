/*
 * Holds fixed game constants and endpoint addresses, static tunables that other code reads
 * globally, and dedicated-server settings loaded from settings.ini in the application data folder.
 * The static fields start with built-in defaults. loadIniSettings overwrites them only when that
 * file exists, so it must run before any code reads the dedicated values.
 */
using System.IO;
using System;
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT{
	public class Config{
		
		//
		// Non Modifiable
		//
		
		public const string gameName = "Of Guards And Thieves";
		public const string serverID = "OGAT_710";
		
		public const string URL_facebook = "https://www.facebook.com/GardafenGames";
		public const string URL_youtube = "http://www.youtube.com/user/GardafenGames";
		public const string URL_community = "http://www.gardafengames.com/community";
		public const string URL_wiki = "http://ogat.gamepedia.com/Of_Guards_and_Thieves_Wiki";
		public const string URL_store_gardafen = "http://www.game-site.example/store";
		public const string URL_store_steam = "http://store.steampowered.com/app/YOUR_APP_ID/";
		
		/// <summary>
		/// Every endpoint below is joined to this prefix at compile time, so changing it moves all
		/// of them; as consts, they are baked into other assemblies until those are rebuilt.
		/// </summary>
		private const string PREFIX = "https://api.game-site.example";
		
		public const string URL_newsOld = PREFIX + "/api/news";
		public const string URL_news = PREFIX + "/api/getNews";
		public const string URL_publicProfile = PREFIX + "/api/profile";
		public const string URL_registerAccount = PREFIX + "/api/register";
		public const string URL_pwdReset = PREFIX + "/resetPwd";
		public const string URL_login = PREFIX + "/api/login";
		public const string URL_matchResults = PREFIX + "/api/mr";
		public const string URL_usernameCheck = PREFIX + "/api/userCheck";
		public const string URL_resendActivation = PREFIX + "/api/resendActivation";
		public const string URL_keyActivation = PREFIX + "/api/activateKey";
		public const string URL_setAvatar = PREFIX + "/api/setAvatar";
		public const string URL_verify = PREFIX + "/api/verify";
		public const string URL_getMaps = PREFIX + "/api/getMaps";
        public const string URL_createMap = PREFIX + "/api/createMap";
        public const string URL_uploadMap = PREFIX + "/api/uploadMap";
		
		public const float maxExtrapolationTime = 0.2f;
		
		public const int maxPlayerPing = 350;
		
		public const int maxServerNameLength = 37;
		public const int maxBattleNameLength = 18;
		
		public const int maxGlobalChatLines = 150;
		
		public const float joinTimeout = 10f;
		
		public const string color_orangeText = "#d57801";
		public const string color_red_team = "#cc3431";
		public const string color_blue_team = "#2663a4";
		
		public const int minScreenWidth = 960;
		public const int minScreenHeight = 640;
		
		public const int resultsTime = 15;
		public const int serverListRefreshTime = 10;
		
		public const int LEVEL_CAP = 30;
		
		public const int appID = 0; // YOUR_APP_ID
		
		public const bool useHeatmap = false;
		
		//
		// Modifiable
		//
		
		public static System.TimeSpan correctionTime;
		
		/// <summary>
		/// Default listening port, replaced from settings.ini only when the dedicated server is
		/// active.
		/// </summary>
		public static int serverPort = 5780;
		
		/// <summary>
		/// 60f*60f gives 3600.
		/// </summary>
		public static SafeFloat autoQuitTime = new SafeFloat(60f*60f);
		
		public static SafeFloat maxPlantTime = new SafeFloat(6f);
		public static SafeFloat maxDiffuseTime = new SafeFloat(10f);
		
		public static SafeFloat explosionTime = new SafeFloat(30f);
		
		public static float mapSize = 100;
		
		public static SafeFloat maxAimError = new SafeFloat(0.3f);
		
		//Parsed from settings.ini
		public static bool dedicated_server_active = false;
		/// <summary>
		/// These defaults stand whenever settings.ini is absent.
		/// </summary>
		public static int dedicated_min_match_players = 2;
		public static string dedicated_masterServerIP = string.Empty;
		public static int dedicated_masterServerPort = -1;
		public static string dedicated_country = string.Empty;
		public static string dedicated_password = string.Empty;
		public static string dedicated_name = "No name";
		public static int dedicated_maxPlayers = 10;
		public static int dedicated_mode = 0;
		public static string dedicated_admin = string.Empty;
		public static bool dedicated_useUPNP = true;
		public static DateTime dedicated_shutdownDate = new DateTime(2015,2,5,19,25,0);
		public static bool dedicated_useRandomGamemode = false;
		public static bool dedicated_useAutoJoin = false;
		public static bool dedicated_premiumOnly = false;
		public static bool dedicated_teamAutoSwap = false;

		/// <summary>
		/// Keys are read one after another, so a non-numeric value makes int.Parse throw and leaves
		/// every later field at its previous value.
		/// </summary>
		public static void loadIniSettings() {
			string path = Application.dataPath + "/settings.ini";
			Debug.Log("Settings: "+path);
			if( File.Exists(path)){
				IniParser parser = new IniParser(path, true);

				// Boolean settings are true only for the exact text "1"; any other text gives
				// false.
				dedicated_server_active = (parser.Get("dedicated_active") == "1");

				dedicated_masterServerIP = parser.Get("dedicated_masterServer_ip");
				dedicated_masterServerPort = int.Parse(parser.Get("dedicated_masterServer_port"));

				dedicated_country = parser.Get("dedicated_country");

				dedicated_name = parser.Get("dedicated_name");
				dedicated_password = parser.Get("dedicated_password");
				dedicated_min_match_players = int.Parse(parser.Get("dedicated_min_match_players"));
				dedicated_maxPlayers = int.Parse(parser.Get("dedicated_maxPlayers"));

				if(dedicated_server_active){
					// Read only for an active dedicated server; otherwise serverPort keeps 5780 or
					// whatever it held before.
					serverPort = int.Parse(parser.Get("dedicated_port"));
				}
				
				dedicated_mode = int.Parse(parser.Get("dedicated_gamemode"));
				dedicated_admin = parser.Get("dedicated_admin");
				dedicated_useUPNP = (parser.Get("dedicated_use_upnp") == "1");
				
				dedicated_useRandomGamemode = (parser.Get("dedicated_useRandomGamemode") == "1");
				dedicated_useAutoJoin = (	parser.Get("dedicated_useAutoJoin") == "1");
				dedicated_premiumOnly = (	parser.Get("dedicated_premiumOnly") == "1");
				dedicated_teamAutoSwap = ( 	parser.Get("dedicated_teamAutoSwap") == "1");
				
				int shutDH = int.Parse(parser.Get("dedicated_shutdown_hour"));
				int shutDM = int.Parse(parser.Get("dedicated_shutdown_min"));
				
				// Builds the shutdown time from today's UTC date with the configured hour and
				// minute; an hour outside 0-23 or a minute outside 0-59 makes the DateTime
				// constructor throw.
				dedicated_shutdownDate = new DateTime(System.DateTime.UtcNow.Year,System.DateTime.UtcNow.Month,System.DateTime.UtcNow.Day,shutDH,shutDM,0);
				
				// A time already past moves to the next day: at 10:00 UTC with hour 4 and minute
				// 30, today's 04:30 is earlier, so shutdown becomes 04:30 tomorrow.
				if(dedicated_shutdownDate < DateTime.UtcNow){
					dedicated_shutdownDate = dedicated_shutdownDate.AddDays(1);
				}
			}
		}
	}
}
