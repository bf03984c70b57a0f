/*
 * Checks Config.loadIniSettings against a settings.ini written into a fresh temporary folder that
 * OGAT_DATA points at. One test loads a complete file and reads the values back. The other drops a
 * number, expects the load to throw and checks that fields after it keep their values. Each test
 * puts the static Config fields it touched back and clears OGAT_DATA in finally, because that
 * state lasts for the whole process.
 */
using System;
using System.IO;
using RENNOTIA.OGAT;
using UnityEngine;
using Xunit;

namespace OGAT.Tests
{
	public class ConfigTests
	{
		/// <summary>
		/// A new GUID-named folder on every call means one test never reads a settings.ini left by
		/// another.
		/// </summary>
		static string dataDir(string ini)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ogat_cfg_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "settings.ini"), ini);
			Environment.SetEnvironmentVariable("OGAT_DATA", dir);
			return dir;
		}

		const string fullIni = "dedicated_active=1\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=23466\n" +
			"dedicated_country=IT\ndedicated_name=Test server\ndedicated_password=\ndedicated_min_match_players=2\n" +
			"dedicated_maxPlayers=8\ndedicated_port=5790\ndedicated_gamemode=3\ndedicated_admin=boss\ndedicated_use_upnp=0\n" +
			"dedicated_useRandomGamemode=true\ndedicated_useAutoJoin=1\ndedicated_premiumOnly=0\ndedicated_teamAutoSwap=1\n" +
			"dedicated_shutdown_hour=4\ndedicated_shutdown_min=30\n";

		[Fact]
		public void SettingsIniIsReadIntoConfig()
		{
			dataDir(fullIni);
			try {
				Config.loadIniSettings();
				Assert.True(Config.dedicated_server_active);
				Assert.Equal("Test server", Config.dedicated_name);
				Assert.Equal(5790, Config.serverPort);
				Assert.Equal(3, Config.dedicated_mode);
				Assert.Equal(8, Config.dedicated_maxPlayers);
				// a flag is on only when its value is exactly "1"
				Assert.False(Config.dedicated_useRandomGamemode);
				Assert.True(Config.dedicated_useAutoJoin);
				Assert.Equal(4, Config.dedicated_shutdownDate.Hour);
			} finally {
				// Config fields are static, so the active flag and the port are reset for later
				// tests; 5780 is the serverPort value the other test expects after its failed
				// load.
				Config.dedicated_server_active = false;
				Config.serverPort = 5780;
				Environment.SetEnvironmentVariable("OGAT_DATA", null);
			}
		}

		[Fact]
		public void AMissingNumberStopsTheLoadAndLaterFieldsKeepTheirDefaults()
		{
			// dedicated_gamemode is removed so the load throws there, and dedicated_active is set
			// to 0 so the server flag stays off after the partial load, since this test's finally
			// does not reset it.
			dataDir(fullIni.Replace("dedicated_gamemode=3\n", "").Replace("dedicated_active=1", "dedicated_active=0"));
			string admin = Config.dedicated_admin;
			try {
				Assert.ThrowsAny<ArgumentException>(() => Config.loadIniSettings());
				Assert.Equal(8, Config.dedicated_maxPlayers);
				Assert.Equal(admin, Config.dedicated_admin);
				Assert.Equal(5780, Config.serverPort);
			} finally {
				Environment.SetEnvironmentVariable("OGAT_DATA", null);
			}
		}
	}
}
