using System;
using System.Linq;
using RENNOTIA.OGAT;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace OGAT.Tests
{
	/// <summary>What a player does in a match, run from the start: sign in, single player, "Start match!", then keys and mouse.</summary>
	public class PlayerTests
	{
		readonly ITestOutputHelper _out;
		public PlayerTests(ITestOutputHelper o) { _out = o; }

		static NetPlayer me { get { return NetPlayer.myNetPlayer; } }

		/// <summary>Signs a new identity in (sign-in form, username, tutorial): ends on the News page.</summary>
		static void signIn(Services svc, string name)
		{
			World.start(svc);
			Assert.True(World.runUntil(() => World.state() == "Login" && GUIHost.Has("Log in")));
			GUIHost.Type("zdx_email", name + "@example.test");
			GUIHost.Type("zdx_nickname", name);
			GUIHost.Click("Log in");
			Assert.True(World.click("Register"));
			toNews();
		}

		/// <summary>From the sign-in on: through the tutorial (or its reminder) to the News page.</summary>
		static void toNews()
		{
			Assert.True(World.runUntil(() => World.state() != null && World.state() != "HWCheck" && World.state() != "Logo" && World.state() != "Login"));
			for (int i = 0; i < 20 && World.state() != "News"; i++)
			{
				if (World.state() == "Instructions") World.click(GUIHost.Has("Let's start!") ? "Let's start!" : "Next");
				else if (World.state() == "ActivationReminder") World.click("I'll do it later");
				Engine.RunFrames(2);
			}
			Assert.True(World.runUntil(() => World.state() == "News" && GameObject.Find("btn_singlePlayer") != null));
		}

		/// <summary>Single player (the training server) and its lobby's "Start match!": ends in the match, alive.</summary>
		static void singlePlayerMatch(bool asThief = false)
		{
			GameObject sp = GameObject.Find("btn_singlePlayer");
			UIHost.Enter(sp);
			UIHost.Click(sp);
			if (asThief)
			{
				Assert.True(World.click("Switch team"));
				Assert.True(World.runUntil(() => me.team == 1, 100));
			}
			Assert.True(World.click("Start match!", 1000));
			Assert.True(World.runUntil(() => World.state() == "InGame" && me.hp > 1f && me.localPlayer != null, 1000));
		}

		static Vector3 pos { get { return me.actor.transform.position; } }

		/// <summary>Walks with the movement keys (W/A/S/D) until within `within` of the point on the ground.</summary>
		static void walkTo(Vector3 target, float within = 0.5f)
		{
			KeyCode[] keys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D };
			for (int i = 0; i < 3000; i++)
			{
				Vector3 d = target - pos;
				d.y = 0f;
				if (d.magnitude < within) break;
				bool[] held = { d.z > within / 2f, d.z < -within / 2f, d.x < -within / 2f, d.x > within / 2f };
				for (int k = 0; k < 4; k++) Input.SetHeld(keys[k], held[k]);
				Engine.RunFrame();
			}
			foreach (KeyCode k in keys) Input.SetHeld(k, false);
			Engine.RunFrames(25);
			Vector3 left = target - pos;
			left.y = 0f;
			Assert.True(left.magnitude < within + 0.5f, "walked to " + pos + " not " + target);
		}

		/// <summary>Keeps the mouse pointer over a point of the ground (the camera follows the player) while the
		/// player turns to it.</summary>
		static void aimAt(Vector3 target)
		{
			for (int i = 0; i < 40; i++)
			{
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(target));
				Engine.RunFrame();
			}
		}

		static string screen { get { return GUIHost.Screen(); } }

		/// <summary>The clip some voice of the scene last played.</summary>
		static bool heard(string clipName)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.lastOneShot != null && a.lastOneShot.name == clipName);
		}

		static void click(KeyCode key, int frames = 5)
		{
			Input.Press(key);
			Engine.RunFrames(frames);
		}

		[Fact]
		public void MovesWithTheBoundKeysAndStopsWhenLetGo()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();
				Vector3 start = pos;
				Input.SetHeld(KeyCode.W, true);
				Engine.RunFrames(50);
				Input.SetHeld(KeyCode.W, false);
				Engine.RunFrames(50);
				Vector3 forward = pos - start;
				// a second of the forward key, then standing still: the guard class runs at up to 5 units a second
				Assert.InRange(forward.z, 2f, 5.5f);
				Assert.InRange(forward.x, -0.01f, 0.01f);
				Engine.RunFrames(20);
				Assert.Equal(start.z + forward.z, pos.z, 2);

				// the right key, then forward and right together: a diagonal at one key's strength
				start = pos;
				Input.SetHeld(KeyCode.D, true);
				Engine.RunFrames(50);
				Assert.InRange(pos.x - start.x, 1.5f, 5.5f);
				Assert.Equal(start.z, pos.z, 2);
				Input.SetHeld(KeyCode.W, true);
				Engine.RunFrames(5);
				Assert.Equal(1f, me.actor.movDir.magnitude, 3);
				Assert.Equal(me.actor.movDir.x, me.actor.movDir.z, 3);
				start = pos;
				Engine.RunFrames(50);
				Assert.True(pos.x > start.x + 1f && pos.z > start.z + 1f, "diagonal " + start + " -> " + pos);
				Input.SetHeld(KeyCode.W, false);
				Input.SetHeld(KeyCode.D, false);
				Engine.RunFrames(30);

				// a dead player's keys move nothing
				Server.suicide(me);
				Engine.RunFrames(5);
				start = pos;
				Input.SetHeld(KeyCode.S, true);
				Engine.RunFrames(30);
				Input.SetHeld(KeyCode.S, false);
				Assert.Equal(start, pos);
			}
		}

		[Fact]
		public void ShootsBreaksACrateRunsOutOfBulletsAndTogglesTheFlashlight()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();
				Assert.Equal("Rifle (30)", me.weapon.ToString());

				// the right button switches the flashlight (and tells the server)
				bool lightOn = me.localPlayer.spotlightEnabled;
				click(KeyCode.Mouse1);
				Assert.NotEqual(lightOn, me.localPlayer.spotlightEnabled);
				Assert.Equal(!lightOn, me.localPlayer.pointlight.enabled);
				Assert.True(heard("light_click"));
				// F is the role-play modes' flashlight key only
				click(KeyCode.F);
				Assert.NotEqual(lightOn, me.localPlayer.spotlightEnabled);

				// one click of the rifle: a shot into the distance, its trail shown a moment
				walkTo(new Vector3(32f, 0f, -20f));
				aimAt(new Vector3(32f, 0f, -14f));
				Input.PressMouse(0);
				Engine.RunFrame();
				Assert.Equal(29, me.weapon.bulletsLeft.val);
				Assert.True(me.localPlayer.bulletTrail.enabled);
				Engine.RunFrames(10);
				Assert.False(me.localPlayer.bulletTrail.enabled);
				Assert.Contains("[label] 29", screen);

				// held down, the rifle fires ten a second; two hits break the crate (60 HP, 25 a shot doubled by
				// the lobby's double damage)
				BreakableObject crate = UnityEngine.Object.FindObjectOfType<BreakableObject>();
				aimAt(new Vector3(36f, 0f, -20f));
				Input.SetMouseHeld(0, true);
				Assert.True(World.runUntil(() => crate.isBroken, 100));
				Input.SetMouseHeld(0, false);
				Engine.RunFrames(5);
				Assert.Equal(27, me.weapon.bulletsLeft.val);
				Assert.Equal(-40, crate.HP);
				Assert.False(crate.obj_full.gameObject.activeSelf);
				Assert.True(heard("crate_break"));

				// the pistol (key 2) fires once a click; emptied, it says so and clicks dry
				click(KeyCode.Alpha2);
				Assert.Equal("Pistol (12)", me.weapon.ToString());
				Assert.Equal(1, me.weaponIndex);
				aimAt(new Vector3(32f, 0f, -14f));
				for (int i = 0; i < 12; i++) click(KeyCode.Mouse0, 20);
				Assert.Equal(0, me.weapon.bulletsLeft.val);
				Assert.Contains("Press [R] to reload", screen);
				Assert.False(heard("nobullets"));
				click(KeyCode.Mouse0);
				Assert.True(heard("nobullets"));
				// the rifle still has its own; the wheel steps through the weapon bar (down: the next one)
				click(KeyCode.Alpha1);
				Assert.Equal(27, me.weapon.bulletsLeft.val);
				Input.SetAxis("Mouse ScrollWheel", -0.1f);
				Engine.RunFrame();
				Input.SetAxis("Mouse ScrollWheel", 0f);
				Engine.RunFrame();
				Assert.Equal(1, me.weaponIndex);
			}
		}

		[Fact]
		public void RReloadsFromTheSparesOfTheSpawnUntilTheyAreUsedUp()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();
				// the HUD: bullets in the magazine, then the spare magazines (three for the rifle, three for the pistol);
				// with a full magazine R does nothing
				Func<int, int, string> hud = (bullets, spares) => "[label] " + bullets + "\n[label] " + spares + "\n";
				click(KeyCode.R, 50);
				Assert.Contains(hud(30, 3), screen);
				click(KeyCode.Alpha2);
				Assert.Contains(hud(12, 3), screen);
				click(KeyCode.Alpha1);
				aimAt(pos + new Vector3(0f, 0f, 6f));
				for (int spares = 3; spares >= 0; spares--)
				{
					Input.SetMouseHeld(0, true);
					Assert.True(World.runUntil(() => me.weapon.bulletsLeft.val == 0, 500));
					Input.SetMouseHeld(0, false);
					Engine.RunFrames(5);
					Assert.Contains(spares > 0 ? "Press [R] to reload" : "Out of bullets", screen);
					// R swaps in a full spare; after the last one it does nothing
					click(KeyCode.R, 50);
					Assert.Contains(spares > 0 ? hud(30, spares - 1) : hud(0, 0), screen);
				}
			}
		}

		/// <summary>Starts again with the same data folder: the same identity logs straight in.</summary>
		static void restart()
		{
			string data = Application.dataPath;
			World.start(svcOf, dataDir: data);
			toNews();
		}
		static Services svcOf;

		/// <summary>Throws a grenade (key 4) two units ahead and stays to be caught in its blast.</summary>
		static void blowUpOwnGrenade()
		{
			click(KeyCode.Alpha4);
			Assert.Equal(3, me.weaponIndex);
			aimAt(pos + new Vector3(0f, 0f, 2f));
			click(KeyCode.Mouse0);
			Assert.True(World.runUntil(() => me.hp <= 1f, 300));
		}

		[Fact]
		public void AGrenadeKillsTheThrowerWhoRespawnsAfterTheCountdownWithTheClassHeMayTake()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();
				Assert.Equal("Grenade (3)", me.getWeaponByIndex(3).ToString());
				click(KeyCode.Alpha4);
				Assert.Equal("Grenade", me.weapon.settings.name_en);
				aimAt(pos + new Vector3(0f, 0f, 2f));
				Vector3 thrownFrom = pos;
				click(KeyCode.Mouse0);
				Assert.Equal(2, me.weapon.bulletsLeft.val);
				Granade grenade = UnityEngine.Object.FindObjectOfType<Granade>();
				Assert.NotNull(grenade);
				// it rolls away along the aim until its fuse burns down, then its blast catches the thrower
				Engine.RunFrames(50);
				Assert.True(grenade.transform.position.z > thrownFrom.z + 1f);
				Assert.True(me.hp > 1f);
				Assert.True(World.runUntil(() => me.hp <= 1f, 200));
				Assert.Equal(1, me.deaths);

				// the respawn screen: who killed, the countdown, the class key, the killer's photo with the name
				Engine.RunFrames(20);
				Assert.Contains("Killed by alice / Respawn in 10", screen);
				Assert.Contains("Press [C] to change class", screen);
				Engine.RunFrames(100);
				Assert.Contains("Respawn in 8", screen);
				// dead, keys do not respawn before the countdown is over
				click(KeyCode.Space);
				Assert.True(me.hp <= 1f);

				// C: the classes of this mode the account may take; a paying account's class shows locked, a
				// developer's and another mode's are not shown
				click(KeyCode.C);
				Assert.Contains("Choose your class - Guards and Thieves", screen);
				Assert.True(GUIHost.Has("Guard"));
				Assert.True(GUIHost.Has("Sniper"));
				Assert.False(GUIHost.Has("Developer"));
				Assert.False(GUIHost.Has("VIP"));
				Assert.Contains("[button disabled] >", screen);
				Assert.True(World.click("Sniper"));
				Engine.RunFrames(2);
				Assert.Equal(0, Game.instance.state_inGame.classSelection.selectedClassIndex);
				Assert.True(World.click("OK"));
				Engine.RunFrames(2);
				Assert.False(Game.instance.state_inGame.classSelection.enabled);

				// the countdown over, the player is back at a guard spawn with full health and grenades
				Assert.True(World.runUntil(() => me.hp > 1f, 600));
				Assert.Equal(100f, me.hp);
				Assert.Equal(0, me.getClassIndex());
				Assert.Equal("Grenade (3)", me.getWeaponByIndex(3).ToString());
				Assert.Equal(-20f, pos.z, 1);
				Assert.False(UnityEngine.Object.FindObjectOfType<RespawnUI>().enabled);
			}
		}

		[Fact]
		public void ASupportersAccountTakesThePayingClassAndItsSkinsAtTheNextRespawn()
		{
			using (Services svc = new Services())
			{
				svcOf = svc;
				signIn(svc, "carol");
				svc.post("/_admin/setAccountType", "u", "carol", "at", "OGAT_supporter");
				restart();
				Assert.Equal("OGAT_supporter", NetworkGame.instance._userProfile.accountType);
				singlePlayerMatch();
				blowUpOwnGrenade();
				Engine.RunFrames(20);
				click(KeyCode.C);
				// the guard's second skin is the supporters'
				Assert.Contains("Skin: Guard", screen);
				Assert.True(World.click(">"));
				Engine.RunFrames(2);
				Assert.Contains("Skin: Guard elite", screen);
				Assert.True(World.click("Sniper"));
				Engine.RunFrames(2);
				Assert.Equal(2, Game.instance.state_inGame.classSelection.selectedClassIndex);
				Assert.Contains("Codename: Sniper", screen);
				Assert.Contains("Health points: 80", screen);
				Assert.False(GUIHost.Has("Developer"));
				Assert.True(World.click("OK"));
				Assert.True(World.runUntil(() => me.hp > 1f, 600));
				Assert.Equal(2, me.getClassIndex());
				Assert.Equal(80f, me.hp);
				Assert.Null(me.getWeaponByIndex(3));
			}
		}

		[Fact]
		public void SwitchesLightsAndDoorsAndHidesInABush()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();
				Light lamp = GameObject.Find("RoomLight").GetComponent<Light>();
				GameObject door = GameObject.Find("Door");

				// standing under the lamp while it is off: not in the light
				walkTo(new Vector3(30f, 0f, -20f));
				Assert.Equal(0, me.actor.inLight);

				// the light switch: its prompt names the action key, E switches the lamp on
				walkTo(new Vector3(24f, 0f, -26f));
				Assert.Contains("Press [E] to use the light", screen);
				click(KeyCode.E);
				Assert.True(lamp.enabled);
				Assert.True(heard("switch_light"));
				walkTo(new Vector3(30f, 0f, -20f));
				Assert.Equal(1, me.actor.inLight);
				Assert.DoesNotContain("to use the light", screen);
				// out of its range, out of its light
				walkTo(new Vector3(30f, 0f, -30f));
				Assert.Equal(0, me.actor.inLight);

				// the door switch opens the door (it is gone) and closes it again
				walkTo(new Vector3(24f, 0f, -12f));
				click(KeyCode.E);
				Assert.False(door.activeSelf);
				click(KeyCode.E);
				Assert.True(door.activeSelf);

				// in the bush: its rustle, and half the pace of open ground
				Vector3 start = pos;
				Input.SetHeld(KeyCode.D, true);
				Engine.RunFrames(50);
				Input.SetHeld(KeyCode.D, false);
				float openGround = pos.x - start.x;
				walkTo(new Vector3(29f, 0f, -4f));
				Assert.Single(me.actor.bushes);
				Assert.True(me.actor.bushSlowdown);
				Assert.True(heard("bush_enter"));
				start = pos;
				Input.SetHeld(KeyCode.D, true);
				Engine.RunFrames(50);
				Input.SetHeld(KeyCode.D, false);
				Assert.True(pos.x - start.x < openGround * 0.75f, "bush " + (pos.x - start.x) + " open " + openGround);
				walkTo(new Vector3(30f, 0f, 4f));
				Assert.Empty(me.actor.bushes);
				Assert.True(heard("bush_exit"));
			}
		}

		[Fact]
		public void PlacesAMineQuickChatsAndShowsTheScoreboardAndTheMap()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch();

				// the mine (key 5): placed where the player stands, its id comes from the server
				click(KeyCode.Alpha5);
				Assert.Equal("Mine", me.weapon.settings.name_en);
				aimAt(pos + new Vector3(0f, 0f, 3f));
				click(KeyCode.Mouse0);
				NetIDSetter mine = UnityEngine.Object.FindObjectOfType<NetIDSetter>();
				Assert.NotNull(mine);
				Assert.Equal(mine.transform.GetInstanceID().ToString(), mine.netID);
				Assert.Equal(pos.x, mine.transform.position.x, 1);
				Assert.Equal(0, me.weapon.bulletsLeft.val);

				// the quick chat wheel (middle button held): the pointer above the centre picks "Move!", the
				// release sends it to the team, shown over the player's name
				Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f + 120f, 0f));
				Input.SetMouseHeld(2, true);
				Engine.RunFrames(3);
				Assert.Contains("Follow me!", screen);
				Input.SetMouseHeld(2, false);
				Engine.RunFrames(3);
				Assert.DoesNotContain("Follow me!", screen);
				Assert.Contains("[label] Move!", screen);
				Engine.RunFrames(300);
				Assert.DoesNotContain("Move!", screen);

				// the scoreboard while Tab is held
				Assert.DoesNotContain("Friendly Fire:", screen);
				Input.SetHeld(KeyCode.Tab, true);
				Engine.RunFrames(2);
				Assert.Contains("Friendly Fire:", screen);
				Assert.Contains("Mode:", screen);
				Input.SetHeld(KeyCode.Tab, false);
				Engine.RunFrames(2);
				Assert.DoesNotContain("Friendly Fire:", screen);

				// the map key (M) shows the level's overview and hides it again
				MapUI map = Game.instance.state_inGame.GetComponent<MapUI>();
				click(KeyCode.M);
				Assert.True(map.showUI);
				Assert.Equal(Screen.height - 100, map.size);
				click(KeyCode.M);
				Assert.False(map.showUI);
			}
		}

		[Fact]
		public void AThiefStabsACrateToPieces()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				singlePlayerMatch(true);
				Assert.Equal("Knife", me.weapon.ToString());

				// a stab at the air: the swing, nothing hit
				BreakableObject crate = UnityEngine.Object.FindObjectOfType<BreakableObject>();
				walkTo(new Vector3(34.6f, 0f, -20f), 0.3f);
				aimAt(new Vector3(32f, 0f, -20f));
				click(KeyCode.Mouse0);
				Assert.Equal(60, crate.HP);
				// at the crate within reach: one stab (50, doubled) breaks it
				aimAt(new Vector3(36f, 0f, -20f));
				click(KeyCode.Mouse0, 30);
				Assert.True(crate.isBroken);
				Assert.Equal(-40, crate.HP);
			}
		}

		[Fact]
		public void AThiefClimbsThroughTheWindowSlowlyAGuardWalksOn()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "alice");
				string data = Application.dataPath;
				singlePlayerMatch();
				float open = eastward(-16f);
				Assert.InRange(eastward(-12f), open * 0.9f, open * 1.1f);

				// a second start as a thief: the window takes most of the pace
				World.start(svc, dataDir: data);
				toNews();
				singlePlayerMatch(true);
				Assert.Equal("Thief", me.playerClass.className);
				open = eastward(-16f);
				float window = eastward(-12f);
				Assert.True(window < open * 0.6f, "window " + window + " open " + open);
			}
		}

		/// <summary>From x 40 on that line, two seconds of the right key: the way made east (the window's box
		/// spans x 42.5 to 45.5 at z -13 to -11).</summary>
		static float eastward(float z)
		{
			walkTo(new Vector3(40f, 0f, z));
			Vector3 start = pos;
			Input.SetHeld(KeyCode.D, true);
			Engine.RunFrames(100);
			Input.SetHeld(KeyCode.D, false);
			return pos.x - start.x;
		}

		static string dedicatedIni(Services svc, int mode)
		{
			int hour = (DateTime.UtcNow.Hour + 3) % 24;
			return "dedicated_active=1\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=" + svc.master + "\n" +
				"dedicated_country=IT\ndedicated_name=RP server\ndedicated_password=\ndedicated_min_match_players=1\n" +
				"dedicated_maxPlayers=8\ndedicated_port=" + Services.freePort() + "\ndedicated_gamemode=" + mode + "\ndedicated_admin=boss\ndedicated_use_upnp=0\n" +
				"dedicated_useRandomGamemode=0\ndedicated_useAutoJoin=1\ndedicated_premiumOnly=0\ndedicated_teamAutoSwap=0\n" +
				"dedicated_shutdown_hour=" + hour + "\ndedicated_shutdown_min=0\n";
		}

		/// <summary>A typed command of the peer, then the peer's and this world's frames until the condition holds.</summary>
		static void act(Peer peer, string command, Func<bool> done)
		{
			Assert.True(peer.send(command), command);
			Assert.True(peer.waitUntil(done, 20), command + "\n" + peer.lastScreen);
		}

		[Fact]
		public void RolePlayOnTheDedicatedServerClockZombieInventoryAndCar()
		{
			using (Services svc = new Services())
			{
				// this world is the role-play dedicated server; bob plays in a process of his own
				World.start(svc, dedicatedIni(svc, 12));
				using (Peer bob = new Peer(svc))
				{
					NetworkTests.findHost(bob, "bob", "RP server");
					bob.send("click {Server list item}");
					Assert.True(bob.waitUntil(() => bob.state == "InGame" && bob.lastScreen.Contains("Rifle"), 60), bob.lastScreen);
					Mode_RP_Base mode = (Mode_RP_Base)Game.instance.gameMode;
					NetPlayer b = NetPlayer.players.Find(p => p.profile.username == "bob");
					InventoryBag bag = b.backpack;
					Equip eq = b.equip;

					// the day clock: the match starts at 6:00 and the day runs ten times faster than real time
					Assert.Contains("[label] 06:", bob.lastScreen);
					DayNightCycle sun = UnityEngine.Object.FindObjectOfType<DayNightCycle>();
					float before = mode._seconds;
					Engine.RunFrames(50);
					Assert.Equal(before + 10f, mode._seconds, 1);
					Assert.Equal(mode._seconds / 86400f, sun.cycle, 4);
					Assert.True(sun.light.enabled);
					Assert.False(sun.moon_light.enabled);

					// the zombie: one at the match start, its id from the server (on bob's side too); it has bob in
					// sight (a chase starts once it faces him) and wanders, a new way every five seconds
					NPCZombie zombie = UnityEngine.Object.FindObjectOfType<NPCZombie>();
					Assert.Equal(1, zombie.myID);
					Assert.Contains(zombie, NPCSync.instance.npcList);
					Assert.True(bob.waitUntil(() => bob.output.Contains("Ricevo ID dal server: 1"), 10));
					Assert.Contains(b, zombie._nearPlayers);
					Vector3 start = zombie.transform.position;
					Engine.RunFrames(350);
					Assert.True(Vector3.Distance(start, zombie.transform.position) > 1f);

					// the inventory (I): the class's equipment, an empty bag
					act(bob, "press I", () => bob.lastScreen.Contains("[label] PRIMARY"));
					Assert.Contains("[label] Rifle (30)", bob.lastScreen);
					Assert.Contains("0.0 / 10 kg", bob.lastScreen);

					// the primary into the bag and back
					act(bob, "click MOVE TO BAG", () => eq.weapon_primary == null && bag.weapons.Count == 1 && bob.lastScreen.Contains("1.0 / 10 kg"));
					Assert.Contains("[button] EQUIP", bob.lastScreen);
					act(bob, "click EQUIP", () => eq.weapon_primary != null && bag.weapons.Count == 0);
					Assert.Equal("Rifle (30)", eq.weapon_primary.ToString());

					// everything into the bag: two weapons, the medkit and both gadget weapons (the grenades weigh each)
					for (int i = 1; i <= 5; i++)
					{
						int n = i;
						act(bob, "click MOVE TO BAG", () => bag.weapons.Count + bag.consumables.Count == n);
					}
					Assert.Equal(new[] { "Grenade (3)", "Mine", "Pistol (12)", "Rifle (30)" }, bag.weapons.Select(w => w.ToString()).ToArray());
					Assert.Equal("Medkit", bag.consumables[0].ToString());
					Assert.True(bob.waitFor("4.6 / 10 kg", 10));
					Assert.Null(eq.gadget_cons[0]);
					Assert.Null(eq.gadget_wpn[1]);

					// a gadget weapon into gadget slot 1 (E1), a secondary into its slot
					act(bob, "click E1", () => eq.gadget_wpn[0] != null);
					Assert.Equal("Grenade (3)", eq.gadget_wpn[0].ToString());
					act(bob, "click EQUIP", () => eq.weapon_secondary != null);
					Assert.Equal("Pistol (12)", eq.weapon_secondary.ToString());

					// a bag that cannot take the weight: the server says so and keeps the weapon equipped
					bag.maxWeight = 2.5f;
					act(bob, "click MOVE TO BAG", () => bob.lastScreen.Contains("Backpack is full"));
					Assert.NotNull(eq.weapon_secondary);
					Assert.Equal(2, bag.weapons.Count);
					bag.maxWeight = 10f;

					// the medkit heals
					b.hp = 30f;
					Server.instance.networkView.RPC("C_newHP", RPCMode.All, b.networkView.viewID, b.hp);
					act(bob, "click USE", () => bag.consumables.Count == 0 && bob.lastScreen.Contains("[label] 80"));
					Assert.Equal(80f, b.hp);

					// dropped, the mine lies in a backpack at bob's feet, shown to him; taken back, the empty backpack goes
					act(bob, "click DROP", () => bag.weapons.Count == 1 && bob.lastScreen.Contains("[button] TAKE"));
					DroppedBackpack dropped = UnityEngine.Object.FindObjectOfType<DroppedBackpack>();
					Assert.Equal("Mine", dropped.bag.weapons[0].ToString());
					Assert.True(Vector3.Distance(dropped.transform.position, b.actor.transform.position) < 1f);
					act(bob, "click TAKE", () => bag.weapons.Count == 2 && dropped == null);
					Assert.True(bob.waitUntil(() => !bob.lastScreen.Contains("[button] TAKE"), 10));

					// a magazine used: it goes into the rifle in hand, the rifle's own back into the bag
					act(bob, "click EQUIP", () => eq.weapon_primary != null && bag.weapons.Count == 1);
					act(bob, "click E3", () => eq.gadget_wpn[2] != null && bag.weapons.Count == 0);
					eq.weapon_primary.bulletsLeft.val = 5;
					Magazine full = new Magazine(MagazineType.loadFromResources("M1"));
					full.numBullets.val = 30;
					bag.magazines.Add(full);
					mode.S_sendInventory(b);
					Assert.True(bob.waitFor("Rifle magazine (30)", 10));
					act(bob, "click USE", () => eq.weapon_primary.bulletsLeft.val == 30 && bob.lastScreen.Contains("Rifle magazine (5)"));
					Assert.Equal(5, bag.magazines[0].numBullets.val);

					// the magazine, a consumable and a resource dropped, each in a backpack of its own
					act(bob, "click DROP", () => bag.magazines.Count == 0);
					bag.consumables.Add(new Consumable(ConsumableType.loadFromResources("C1")));
					bag.resources.Add(new Resource(ResourceType.loadFromResources("R1")));
					mode.S_sendInventory(b);
					Assert.True(bob.waitFor("Wood", 10));
					act(bob, "click DROP", () => bag.consumables.Count == 0);
					act(bob, "click DROP", () => bag.resources.Count == 0);
					DroppedBackpack[] all = UnityEngine.Object.FindObjectsOfType<DroppedBackpack>();
					Assert.Equal(3, all.Length);
					Assert.Contains(all, d => d.bag.magazines.Count == 1 && d.bag.magazines[0].numBullets.val == 5);
					Assert.Contains(all, d => d.bag.consumables.Count == 1);
					Assert.Contains(all, d => d.bag.resources.Count == 1 && d.bag.resources[0].ToString() == "Wood");

					// the car parked over the spawns: E gets bob in, W drives it on, E gets him out beside it
					act(bob, "press I", () => !bob.lastScreen.Contains("[label] PRIMARY"));
					RENNOTIA.OGAT.Car.Car car = GameObject.Find("Car1").GetComponent<RENNOTIA.OGAT.Car.Car>();
					Assert.Contains("Press [E] to enter", bob.lastScreen);
					act(bob, "press E", () => car.playerInside == b && b.car == car);
					Assert.False(b.actor.collider.enabled);
					Assert.True(car.lights[0].enabled);
					Vector3 parked = car.transform.position;
					act(bob, "hold W", () => car.transform.position.z > parked.z + 3f);
					Assert.Equal(parked.x, car.transform.position.x, 1);
					Assert.True(Vector3.Distance(b.actor.transform.position, car.playerEnterAnchor.position) < 0.5f);
					act(bob, "release W", () => true);
					Assert.True(bob.waitUntil(() => { bob.send("press E"); return car.playerInside == null; }, 20));
					Assert.Null(b.car);
					Assert.True(b.actor.collider.enabled);
					Assert.False(car.lights[0].enabled);
					Assert.True(bob.waitUntil(() => Vector3.Distance(b.actor.transform.position, car.playerExitAnchor.position) < 1f, 10));
				}
			}
		}

		[Fact]
		public void RolePlayItemsOnTheGroundLieAtTheSamePlacesForEveryPlayer()
		{
			using (Services svc = new Services())
			using (Peer server = new Peer(svc, dedicatedIni(svc, 12), dedicated: true))
			using (Peer bob = new Peer(svc))
			{
				// bob is there when the role-play match starts; alice, in this world, comes in later and joins it
				NetworkTests.findHost(bob, "bob", "RP server");
				bob.send("click {Server list item}");
				Assert.True(bob.waitUntil(() => bob.state == "InGame" && bob.lastScreen.Contains("Rifle"), 60), bob.lastScreen);
				signIn(svc, "alice");
				GameObject sl = GameObject.Find("btn_serverList");
				UIHost.Enter(sl);
				UIHost.Click(sl);
				Assert.True(World.click("{Server list item}"));
				Assert.True(World.click("Join match"));
				Assert.True(World.click("OK"));
				Assert.True(World.runUntil(() => me.hp > 1f && me.localPlayer != null));
				NetPlayer b = NetPlayer.players.Find(p => p.profile.username == "bob");
				walkTo(b.actor.transform.position + new Vector3(-4f, 0f, 2f));

				// each item alice sees: pointing at it shows its name and full bullets, and bob sees the same there
				ObjectInfo[] items = GameObject.Find("_GROUND ITEMS_").GetComponentsInChildren<ObjectInfo>();
				Assert.InRange(items.Length, 3, 5);
				string[] names = { "Rifle (30)", "Pistol (12)", "Rifle magazine (30)", "Pistol magazine (12)" };
				foreach (ObjectInfo item in items)
				{
					aimAt(item.transform.position);
					// (items may lie one over another: every name shown there)
					string[] shown = names.Where(n => screen.Contains("[label] " + n)).ToArray();
					Assert.NotEmpty(shown);
					// bob's camera follows him as alice's follows her
					Vector3 m = Camera.main.WorldToScreenPoint(item.transform.position - b.actor.transform.position + pos);
					act(bob, "mouse " + (int)m.x + " " + (int)m.y, () => shown.All(n => bob.lastScreen.Contains("[label] " + n)));
				}
			}
		}

		[Fact]
		public void ASpectatorJoinsTheMatchIsShotDownAndSeesHisKiller()
		{
			using (Services svc = new Services())
			{
				// alice hosts a game from the server list and starts the match alone
				signIn(svc, "alice");
				ServerTests.hostGame("Alice room");
				Assert.True(World.click("Start match!", 1000));
				Assert.True(World.runUntil(() => World.state() == "InGame" && me.hp > 1f, 1000));

				using (Peer bob = new Peer(svc))
				{
					// bob comes in during the match: he watches, and may join
					NetworkTests.findHost(bob, "bob", "Alice room");
					bob.send("click {Server list item}");
					Assert.True(bob.waitUntil(() => bob.state == "InGame" && bob.lastScreen.Contains("Spectator mode"), 60), bob.lastScreen);
					NetPlayer b = NetPlayer.players.Find(p => p.profile.username == "bob");
					Assert.True(b.spectator);
					Assert.Contains("Join match", bob.lastScreen);
					// joining: the smaller team, its classes to choose from, the spawn at OK
					act(bob, "click Join match", () => !b.spectator && bob.lastScreen.Contains("Choose your class"));
					Assert.Equal(1, b.team);
					Assert.Contains("[button] Thief", bob.lastScreen);
					act(bob, "click OK", () => b.hp > 1f);
					Assert.Equal(20f, b.actor.transform.position.z, 1);

					// alice walks up to bob and shoots him, a shot at a time
					walkTo(b.actor.transform.position + new Vector3(0f, 0f, -8f));
					Assert.True(bob.waitUntil(() =>
					{
						aimAt(b.actor.transform.position);
						click(KeyCode.Mouse0, 20);
						return b.hp <= 1f;
					}, 30));
					Engine.RunFrames(5);
					Assert.Contains("You killed bob", screen);
					Assert.Equal(1, me.kills);
					// bob: his killer's name, his photo, the countdown
					Assert.True(bob.waitFor("Killed by alice / Respawn in", 20), bob.lastScreen);
					Assert.Contains("[label] alice", bob.lastScreen);

					// the scoreboard: alice 1/0, bob 0/1 and dead
					Input.SetHeld(KeyCode.Tab, true);
					Engine.RunFrames(2);
					string board = screen;
					Input.SetHeld(KeyCode.Tab, false);
					Assert.Contains("[label] alice\n[label] Guard\n[label] 200\n[label] 1/0", board);
					Assert.Contains("[label disabled] D\n[label disabled] bob\n[label disabled] Thief\n[label disabled] 0\n[label disabled] 0/1", board);
				}
			}
		}

		[Fact]
		public void TheMapEditorsSaveHoldsWhatWasPlacedOnEveryLayerAndLoadsItBack()
		{
			World.start();
			Engine.RunFrames(2);
			// the map editor's mode holds the layers
			Game.instance.match.selectedGameModeIndex = 8;
			Engine.RunFrames(2);
			string[] names = { "FLOOR", "LAYOUT", "MISC", "GAMEPLAY", "NATURE", "FURNITURE" };
			MapLayer[] layers = names.Select(n => GameObject.Find("Layer " + n).GetComponent<MapLayer>()).ToArray();
			// a tile on each layer, as the editor places them (the layers after the floor keep their rotation)
			for (int i = 0; i < layers.Length; i++)
			{
				layers[i].updateFloorTile(10 + i, 20, (short)(i == 0 ? 0 : 90), 0, (short)(i % 2));
				layers[i].combine(10 + i, 20);
			}
			CustomMaps.instance.saveMap("map42", "My map", "1");
			foreach (string n in names)
				Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.dataPath, "maps", "map42", n.ToLowerInvariant())), n);

			// emptied and loaded from the files: each layer holds its tile again, and only it
			foreach (MapLayer l in layers) l.clear();
			Assert.Equal(-1, layers[1].getTile(11, 20).prefabIndex);
			foreach (MapLayer l in layers) l.loadFromFile("map42");
			for (int i = 0; i < layers.Length; i++)
			{
				MapLayer.TileInfo t = layers[i].getTile(10 + i, 20);
				Assert.Equal(i % 2, t.prefabIndex);
				Assert.Equal(i == 0 ? 0 : 90, t.rotY);
				Assert.NotNull(t.tile);
				Assert.Equal(new Vector3(10 + i, 0f, 20f), t.tile.localPosition);
				Assert.Equal(-1, layers[i].getTile(10 + (i + 1) % 6, 20).prefabIndex);
			}
		}
	}
}
