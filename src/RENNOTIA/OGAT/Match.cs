/*
 * Holds a match's settings, timings and player roster, and turns the roster into an XML results
 * report. Players are keyed by uid, and the report reads live state from Game and NetPlayer for
 * anyone still connected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
[System.Serializable]
public class Match {
	[Header("Maps and Mode")]
	public string customMapUID = string.Empty;
	public string customMapTitle = string.Empty;
	public bool blueTeamWin = false;
	public int nRound = 0;

	public int selectedMapIndex = 0;
	int _selectedGameModeIndex = 0;
	public int selectedGameModeIndex {
		get { return _selectedGameModeIndex; }
		set {
			// Game is notified only on a real change, with the old and new index; assigning the
			// current value does nothing.
			if(_selectedGameModeIndex == value)
				return;

			int oldValue = _selectedGameModeIndex;
			_selectedGameModeIndex = value;

			if(Game.instance != null)
				Game.instance.gameModeChange(oldValue, _selectedGameModeIndex);
		}
	}
	public bool opt_lockedTeams = false;
	public bool opt_autoTeamSwap = false;
	public bool opt_spectateAutoJoin = false;
	public bool useRandomMap = false;
	public bool useRandomGamemode = false;


	public List<MatchPlayer> players = new List<MatchPlayer>();
	public SafeInt maxNumConnections = new SafeInt(7);

	public string adminUID = string.Empty;

	[Header("Times")]
	public SafeFloat matchLength = new SafeFloat(300);
	public SafeFloat respawnTime_blue = new SafeFloat(10F);
	public SafeFloat respawnTime_red = new SafeFloat(10F);

	public SafeFloat spawnKillProtectionTime_blue = new SafeFloat(3F);
	public SafeFloat spawnKillProtectionTime_red = new SafeFloat(5F);

	public SafeInt nWin_red = new SafeInt(-1);
	public SafeInt nWin_blue = new SafeInt(-1);

	[Header("Admin options")]
	public bool opt_friendlyFire = true;
	public bool opt_doubleDamage = true;
	public SafeInt maxRespawns = new SafeInt(2);

	public void addPlayer(MatchPlayer mp) {
		// A player already listed under the same uid is replaced in place, keeping their position;
		// otherwise the new entry is appended.
		for(int i = 0; i < players.Count; i++) {
			MatchPlayer p = players[i];

			// already on the list, replace with the new.
			if(p.uid == mp.uid) {
				players[i] = mp;
				return;
			}
		}

		players.Add(mp);
	}

	public string getResultsXML() {
		// Builds a root r holding h (the sender: fixed values on a dedicated server, else the
		// local profile's uid and session token), then mode, m and one p per roster entry;
		// InnerXml returns the markup with no XML declaration.
		XmlDocument doc = new XmlDocument();

		XmlElement results = doc.CreateElement("r");
		doc.AppendChild(results);

		XmlElement matchHash = doc.CreateElement("h");
		if(Config.dedicated_server_active)
		{
			matchHash.SetAttribute("uid", "dedicated");
			matchHash.SetAttribute("st", "guest");
		}
		else
		{
			matchHash.SetAttribute("uid", NetPlayer.myNetPlayer.profile.uid);
			matchHash.SetAttribute("st", NetPlayer.myNetPlayer.profile.session_token);
		}
		results.AppendChild(matchHash);

		XmlElement mode = doc.CreateElement("mode");
		mode.SetAttribute("name", Game.instance.gameMode.config.modeNameShort);
		results.AppendChild(mode);

		XmlElement meta = doc.CreateElement("m");
		meta.SetAttribute("srvName", Game.instance.serverNameTxt);
		results.AppendChild(meta);

		foreach(MatchPlayer p in players) {

			NetPlayer np = NetPlayer.findNetPlayerByUID(p.uid);

			// A connected player reports the classes they played as cl children, plus their team
			// and their score truncated to an int.
			if(np != null) {
				
				XmlElement plyr = doc.CreateElement("p");
				plyr.SetAttribute("uid", np.profile.uid);
				plyr.SetAttribute("pst", np.profile.public_session_token);

				for(int cl = 0; cl < p.classes.Count; cl++) {
					XmlElement classPly = doc.CreateElement("cl");
					classPly.SetAttribute("i", p.classes[cl].ToString());
					plyr.AppendChild(classPly);
				}

				// sc is 1 for the winning side, team 0 when blueTeamWin is set and team 1
				// otherwise; any other team value gets 0.
				if(blueTeamWin)
					plyr.SetAttribute("sc", np.team == 0 ? "1" : "0");				
				else
					plyr.SetAttribute("sc", np.team == 1 ? "1" : "0");

				plyr.SetAttribute("t", np.team.ToString());
				plyr.SetAttribute("psc", ((int)(np.score)).ToString());

				results.AppendChild(plyr);
			}
			else {
				// A player no longer found is marked as a leaver with score 0 and no classes,
				// using the token and team stored in the roster.
				XmlElement plyr = doc.CreateElement("p");
				plyr.SetAttribute("uid", p.uid);
				plyr.SetAttribute("pst", p.public_session_token);
				plyr.SetAttribute("sc", "0");
				plyr.SetAttribute("leaver", "1");
				plyr.SetAttribute("t", p.team.ToString());

				results.AppendChild(plyr);
			}
		}
		
		return doc.InnerXml;
	}

	public MatchPlayer getPlayerByUID(string uid) {
		// Linear search by uid; returns the first match, or null when none is found.
		for(int i = 0; i < players.Count; i++) {
			MatchPlayer player = players[i];

			if(player.uid == uid)
				return player;
		}

		return null;
	}

}
}
