using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using RENNOTIA;
using RENNOTIA.OGAT;
using RENNOTIA.OGAT.Platforms;
using RENNOTIA.Shaders;
using RENNOTIA.UI;
using RENNOTIA.UniPatcher;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using UIButton = UnityEngine.UI.Button;

namespace OGAT.Tests
{
	public class ComponentTests
	{
		// ---- helpers ----

		// signs a new identity in through the Login screen (as SignInTests does) and waits for the first screen after it
		static Game signIn(Services svc, string name)
		{
			// The Login screen is usable only once the sign-in form's "Log in" button has been
			// drawn, so the wait covers both the state and that control.
			Game game = World.start(svc);
			Assert.True(World.runUntil(() => World.state() == "Login" && GUIHost.Has("Log in")));
			// The control names are the ones the sign-in form gives its fields; the email is built
			// from the name, so a different name signs in a different user.
			GUIHost.Type("zdx_email", name + "@example.test");
			GUIHost.Type("zdx_nickname", name);
			GUIHost.Click("Log in");
			// After the form signs in, the game still shows its own Register button, which must be
			// clicked before the state leaves Login.
			Assert.True(World.click("Register"));
			Assert.True(World.runUntil(() => World.state() != "Login"));
			return game;
		}

		// a pointer on a uGUI element of the scene: comes over it and clicks
		static void press(GameObject go)
		{
			// Enter comes before Click, so hover handlers run first; the ten frames let whatever
			// the click started play out.
			UIHost.Enter(go);
			UIHost.Click(go);
			Engine.RunFrames(10);
		}

		// from the news page: the single player button, the lobby's "Start match!", until the local player is spawned
		static NetPlayer playMatch(Services svc, string name)
		{
			Game game = signIn(svc, name);
			// After useState("news"), five frames let the news page's uGUI objects appear, so
			// GameObject.Find can reach the single player button.
			game.useState("news");
			Engine.RunFrames(5);
			press(GameObject.Find("btn_singlePlayer"));
			Assert.True(World.click("Start match!"));
			// The local player counts as spawned once the state is InGame and myNetPlayer exists
			// with more than 1 hp and at least one respawn.
			Assert.True(World.runUntil(() => World.state() == "InGame" && NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.hp > 1f && NetPlayer.myNetPlayer.nRespawns.val > 0));
			return NetPlayer.myNetPlayer;
		}

		/// <summary>
		/// Every event the services received, as JSON objects read below through their e (name), t
		/// (text) and pid fields.
		/// </summary>
		static List<JsonNode> sink(Services svc)
		{
			List<JsonNode> res = new List<JsonNode>();
			foreach (JsonNode n in JsonNode.Parse(svc.get("/_admin/analytics")).AsArray()) res.Add(n);
			return res;
		}

		static bool sinkHas(Services svc, string e, string t)
		{
			// An event matches only when both name and text are equal; an empty text must match
			// exactly.
			return sink(svc).Exists(n => (string)n["e"] == e && (string)n["t"] == t);
		}

		// runs frames until the services' sink holds the event (asking it every 10 frames)
		static bool runUntilPosted(Services svc, string e, string t, int maxFrames = 1000)
		{
			// With the default 1000 frames, the sink is asked 100 times, 10 frames apart, and once
			// more after the loop.
			for (int i = 0; i < maxFrames; i += 10)
			{
				if (sinkHas(svc, e, t)) return true;
				// The condition is never true, so runUntil simply runs its full 10 frames.
				World.runUntil(() => false, 10);
			}
			return sinkHas(svc, e, t);
		}

		static int queued(string e, string t = null)
		{
			// Counts events still waiting in the local Analytics queue, not yet posted; a null
			// text matches any text.
			return Analytics.instance.events.FindAll(ev => ev.name == e && (t == null || ev.text == t)).Count;
		}

		static List<string> captureLog(LogType type)
		{
			List<string> log = new List<string>();
			// The handler is never removed, so the list keeps filling with every later message of
			// that type.
			Application.logMessageReceived += (msg, stack, lt) => { if (lt == type) log.Add(msg); };
			return log;
		}

		static GameObject uiObject(string name, GameObject parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			// uGUI layout and pointer handling work on a RectTransform, which a plain GameObject
			// does not have.
			go.AddComponent<RectTransform>();
			return go;
		}

		static SubAnimation fade(Image image, float from, float to)
		{
			SubAnimation a = new SubAnimation();
			// A linear curve from 0 to 1 over 0.1 s moves only the image's alpha, from one given
			// value to the other; the colour stays black.
			a.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			a.duration = 0.1f;
			a.useColor = true;
			SubAnimation.ColorAnim c = new SubAnimation.ColorAnim();
			c.image = image;
			c.colorStart = new Color(0f, 0f, 0f, from);
			c.colorEnd = new Color(0f, 0f, 0f, to);
			a.colorAnims = new[] { c };
			return a;
		}

		// a profile as the web API sends it: plays and wins as guard and thief, none in the other modes
		static string profileXml(int playsGuard, int playsThief, int winsGuard, int winsThief)
		{
			// The loops below add 8 more zero counters and, for each of 9 modes, plays and wins
			// for both sides: 9 × 2 × 2 = 36 tags.
			string xml = "<p><t>tok</t><u>bob</u><uid>9</uid><xp>0</xp><npg>" + playsGuard + "</npg><npt>" + playsThief + "</npt><nwg>" + winsGuard + "</nwg><nwt>" + winsThief + "</nwt>";
			foreach (string k in new[] { "nps", "npz", "nws", "nwz", "np_ct", "np_tr", "nw_ct", "nw_tr" }) xml += "<" + k + ">0</" + k + ">";
			foreach (string m in new[] { "tdm", "mb", "soc", "ig", "vip", "ctf", "igctf", "sl", "gtdm" })
				foreach (string k in new[] { "np_", "nw_" })
					foreach (string side in new[] { "_b", "_r" }) xml += "<" + k + m + side + ">0</" + k + m + side + ">";
			return xml + "<clan></clan><rt>0</rt><cc></cc><cd>2026-01-01</cd><at></at><ap>kong</ap><ai>0</ai><email></email><serial></serial></p>";
		}

		// ---- Analytics ----

		[Fact]
		public void AnalyticsPostsItsQueueToTheSinkEveryFewSecondsUnderOnePlayerId()
		{
			using (Services svc = new Services())
			{
				World.start(svc);
				// A fresh start posts a Version event carrying the game's version text and a
				// StartSess event with empty text.
				Assert.True(runUntilPosted(svc, "Version", "710.0"));
				Assert.True(sinkHas(svc, "StartSess", ""));
				// The player id reaches PlayerPrefs only after some frames; until then the default
				// "-1" is read back.
				Assert.True(World.runUntil(() => PlayerPrefs.GetString("analyticsPID", "-1") != "-1", 500));
				string pid = (string)sink(svc)[0]["pid"];
				Assert.Equal(pid, PlayerPrefs.GetString("analyticsPID", "-1"));

				Analytics.NewEvent("btn", 0f, "TestButton");
				// The time the event was queued, so the check below can bound how long it waited
				// before being posted.
				float queuedAt = Time.time;
				Assert.Equal(1, queued("btn", "TestButton"));
				Assert.True(runUntilPosted(svc, "btn", "TestButton"));
				Assert.InRange(Time.time - queuedAt, 0.02f, 3.5f);
				// Posting removes the event from the local queue.
				Assert.Equal(0, queued("btn", "TestButton"));
				Assert.All(sink(svc), n => Assert.Equal(pid, (string)n["pid"]));
			}
		}

		[Fact]
		public void FirstTimeOnlyEventsAreQueuedOnceEvenInALaterStart()
		{
			World.start();
			Analytics.NewEvent("NewPlayerStats", 1f, "2_News", true);
			Analytics.NewEvent("NewPlayerStats", 1f, "2_News", true);
			Analytics.NewEvent("NewPlayerStats", 2f, "2_News", true);
			Analytics.NewEvent("btn", 0f, "OpenWiki");
			Analytics.NewEvent("btn", 0f, "OpenWiki");
			Assert.Equal(2, queued("NewPlayerStats", "2_News"));
			Assert.Equal(2, queued("btn", "OpenWiki"));

			// Starting again with the first start's Application.dataPath carries over what that
			// start recorded. 2_News is therefore not queued again, while 5_LoadMap, never seen
			// before, is queued once.
			World.start(dataDir: Application.dataPath);
			Analytics.NewEvent("NewPlayerStats", 1f, "2_News", true);
			Analytics.NewEvent("NewPlayerStats", 1f, "5_LoadMap", true);
			Assert.Equal(0, queued("NewPlayerStats", "2_News"));
			Assert.Equal(1, queued("NewPlayerStats", "5_LoadMap"));
		}

		[Fact]
		public void ErrorsReachTheQueueFromTheLogCallbackAtMost100ARunWithTheirCaller()
		{
			World.start();
			// Two frames let Analytics hook the log callback before any message is logged.
			Engine.RunFrames(2);
			Analytics a = Analytics.instance;
			// Errors counted before this test began still use up part of the cap of 100.
			int before = a.nErrors;
			// Clearing the queue leaves nErrors as it was, which is why the queued count below is
			// 100 minus before.
			a.events.Clear();
			Debug.Log("plain line");
			Debug.LogWarning("a warning");
			Assert.Empty(a.events);

			// For example, with before = 3, nErrors ends at 153 and 97 Err events are queued; the
			// plain log and the warning above queued nothing.
			for (int i = 0; i < 150; i++) Debug.LogError("boom " + i);
			Assert.Equal(before + 150, a.nErrors);
			List<Analytics.EventData> errs = a.events.FindAll(ev => ev.name == "Err");
			Assert.Equal(100 - before, errs.Count);
			// the engine's own frame (Debug:LogError) is dropped, the caller's comes first
			Assert.StartsWith("[Err] boom 0\nOGAT.Tests.ComponentTests:ErrorsReachTheQueue", errs[0].text);
		}

		// ---- AssetCache and its test panel ----

		const string testerUrl = "file://C:/Users/devuser/Desktop/Projects/_OGAT_/OGAT_unity/scenes.unity3d";

		static T asset<T>(T o, string name) where T : UnityEngine.Object
		{
			// Bundle assets are looked up by name, so each one is named before it is registered.
			o.name = name;
			return o;
		}

		static AudioSource testerPanel()
		{
			// The panel's audio buttons are checked through this AudioSource, which sits on the
			// panel's own object.
			GameObject go = new GameObject("Tester");
			AudioSource src = go.AddComponent<AudioSource>();
			go.AddComponent<Tester>();
			Engine.RunFrames(2);
			return src;
		}

		[Fact]
		public void TesterPanelLoadsTheBundlesAssetsByNameOnceTheCacheIsReady()
		{
			Engine.Reset();
			AudioClip song = asset(new AudioClip(), "SongA");
			// the bundle also holds a prefab of the texture's name, loaded before it
			AssetBundle.Register(testerUrl, song, Engine.NewPrefab("Image_001"), asset(new Texture2D(4, 4), "Image_001"),
				asset(new TextAsset("{\"level\":3}"), "My JSON Data"), asset(new TextAsset("files"), "manifest"));
			// Before the cache is filled, the panel reports not ready and its Load texture button
			// is disabled.
			AudioSource src = testerPanel();
			Assert.True(GUIHost.Has("Is ready: False"));
			Assert.DoesNotContain(GUIHost.Controls, c => c.Text == "Load texture" && c.Enabled);

			Assert.True(GUIHost.Click("Add Bundles to cache"));
			// Downloading and caching take several frames; 200 is the budget.
			Assert.True(World.runUntil(() => GUIHost.Has("Is ready: True"), 200));
			Assert.True(World.click("Load JSON data"));
			Assert.True(World.click("Load texture"));
			Assert.True(World.click("Play audio 1"));
			Engine.RunFrames(2);
			Assert.True(GUIHost.Has("{\"level\":3}"));
			// An image shows as a control whose text is "[img]" plus the texture's name: the
			// texture, not the same-named prefab, is what the button loads.
			Assert.True(GUIHost.Has("[img]Image_001"));
			Assert.Same(song, src.clip);
			Assert.True(src.isPlaying);

			// clearing the download cache leaves the pooled objects loadable; the manifest was never pooled
			Assert.True(World.click("Clear cache"));
			Engine.RunFrames(2);
			// Assert.Throws<Exception> requires exactly that type, so the lookup throws a plain
			// Exception, not a subclass.
			Assert.Same(song, AssetCache.LoadAsset("SongA"));
			Exception e = Assert.Throws<Exception>(() => AssetCache.LoadAsset("manifest"));
			Assert.Contains("was not found in the cache", e.Message);
		}

		[Fact]
		public void TesterPanelThrowsOnAnAssetOfAnotherTypeAndStaysNotReadyWhenTheDownloadFails()
		{
			Engine.Reset();
			// Captured before the panel starts, so the coroutine's exception message is not
			// missed.
			List<string> exceptions = captureLog(LogType.Exception);
			testerPanel();
			// nothing is registered for the URL: the download fails, the coroutine throws, the cache stays not ready
			Assert.True(GUIHost.Click("Add Bundles to cache"));
			Assert.True(World.runUntil(() => exceptions.Exists(m => m.Contains("WWW download had an error")), 500));
			// Two more frames so the panel has redrawn after the failure.
			Engine.RunFrames(2);
			Assert.True(GUIHost.Has("Is ready: False"));

			Engine.Reset();
			exceptions = captureLog(LogType.Exception);
			// A TextAsset under the song's name: the cache still becomes ready, but playing it as
			// audio fails with InvalidCastException and nothing plays.
			AssetBundle.Register(testerUrl, asset(new TextAsset("not a song"), "SongA"));
			AudioSource src = testerPanel();
			Assert.True(GUIHost.Click("Add Bundles to cache"));
			Assert.True(World.runUntil(() => GUIHost.Has("Is ready: True"), 200));
			Assert.True(World.click("Play audio 1"));
			Engine.RunFrames(2);
			Assert.Contains(exceptions, m => m.StartsWith("InvalidCastException"));
			Assert.False(src.isPlaying);
		}

		// ---- UI widgets ----

		[Fact]
		public void NewsCarouselShowsTheFeedAdvancesByItselfAndOpensTheLinks()
		{
			using (Services svc = new Services())
			{
				Game game = signIn(svc, "nora");
				game.useState("news");
				NewsCarousel nc = UnityEngine.Object.FindObjectOfType<NewsCarousel>();
				// Slot 2's image being active shows that all three news slots were filled from the
				// feed.
				Assert.True(World.runUntil(() => nc.newsDownloaded && nc.news_img[2].gameObject.activeSelf));
				Assert.Equal("Welcome", nc.news_title[0].text);
				Assert.Equal("World chat", nc.news_title[2].text);

				// every 7 s the next news slides in, one carousel width (600) further
				Assert.True(World.runUntil(() => nc.panel_news[0].anchoredPosition.x == -600f, 500));
				// After one slide, the second news sits where the first one was.
				Assert.Equal(0f, nc.panel_news[1].anchoredPosition.x);
				Assert.True(World.runUntil(() => nc.panel_news[0].anchoredPosition.x == -1200f, 500));

				// a news without a link hides its "read more"; the first one's opens its link
				Application.externalCalls.Clear();
				press(GameObject.Find("btn_news1"));
				Assert.False(nc.news_readMore[1].gameObject.activeSelf);
				press(GameObject.Find("btn_news0"));
				Assert.True(nc.news_readMore[0].gameObject.activeSelf);
				press(GameObject.Find("btn_readMore0"));
				press(GameObject.Find("btn_banner"));
				// Application.externalCalls records each OpenURL as "OpenURL " plus the address,
				// one for the read more button and one for the banner.
				Assert.Contains("OpenURL http://www.studio.example/community", Application.externalCalls);
				Assert.Contains("OpenURL http://www.studio.example", Application.externalCalls);
				// Both presses must also reach the services as btn events.
				Assert.True(runUntilPosted(svc, "btn", "ReadMore"));
				Assert.True(runUntilPosted(svc, "btn", "OpenBanner"));
			}
		}

		[Fact]
		public void TooltipFollowsThePointerWhileAnElementWithATooltipIsHovered()
		{
			Engine.Reset();
			GameObject canvas = uiObject("Canvas");
			GameObject tipGO = uiObject("Tooltip", canvas);
			// The tooltip fades its own Image; the text's alpha is checked separately below.
			Image bg = tipGO.AddComponent<Image>();
			Tooltip tip = tipGO.AddComponent<Tooltip>();
			tip.text = uiObject("text", tipGO).AddComponent<Text>();
			tip.fadeIn = fade(bg, 0f, 1f);
			tip.fadeOut = fade(bg, 1f, 0f);
			GameObject btn = uiObject("btn_serverList", canvas);
			btn.AddComponent<TooltipInfo>().tooltip = "Server list";
			btn.GetComponent<TooltipInfo>().tooltipSize = new Vector2(120f, 30f);
			GameObject plain = uiObject("btn_plain", canvas);
			plain.AddComponent<TooltipInfo>();
			Engine.RunFrames(10);
			// With nothing hovered, the tooltip stays fully transparent.
			Assert.Equal(0f, bg.color.a);

			// near the right edge the tooltip is pushed back inside the screen (1280 wide)
			Input.SetMousePosition(new Vector3(1250f, 300f, 0f));
			UIHost.Enter(btn);
			Engine.RunFrames(10);
			Assert.Equal("Server list", tip.text.text);
			Assert.Equal(new Vector2(120f, 30f), tipGO.GetComponent<RectTransform>().sizeDelta);
			// 1160 is 1280 minus the 120 width, so the tooltip's right edge meets the screen's; y
			// lands 15 below the pointer's 300.
			Assert.Equal(new Vector3(1160f, 285f, 0f), tipGO.transform.position);
			Assert.Equal(1f, bg.color.a);
			Assert.Equal(1f, tip.text.color.a);

			UIHost.Exit(btn);
			Engine.RunFrames(10);
			Assert.Equal(0f, bg.color.a);
			Assert.Equal(0f, tip.text.color.a);

			// an element with no tooltip text shows nothing; one switched off while hovered hides it
			UIHost.Enter(plain);
			Engine.RunFrames(10);
			Assert.Equal(0f, bg.color.a);
			UIHost.Enter(btn);
			Engine.RunFrames(10);
			btn.SetActive(false);
			Engine.RunFrames(10);
			Assert.Equal(0f, bg.color.a);
		}

		[Fact]
		public void InfoPanelButtonsReachItsHandlers()
		{
			Engine.Reset();
			List<string> log = captureLog(LogType.Log);
			GameObject panel = uiObject("InfoPanel");
			InfoPanel info = panel.AddComponent<InfoPanel>();
			GameObject close = uiObject("btn_close", panel);
			// The handlers are wired the way a scene would wire them, through each Button's
			// onClick.
			close.AddComponent<UIButton>().onClick.AddListener(info.OnCloseClicked);
			GameObject never = uiObject("btn_dontShowAgain", panel);
			never.AddComponent<UIButton>().onClick.AddListener(info.OnDontShowAgainClicked);
			Engine.RunFrames(2);
			UIHost.Click(never);
			UIHost.Click(close);
			// The log lines follow the click order, one line per handler call.
			Assert.Equal(new[] { "Don't show again", "Close" }, log.ToArray());
		}

		// ---- image effects ----

		[Fact]
		public void TheMainCamerasImageEffectsBlitEachFrameWithTheirSettings()
		{
			World.start();
			Engine.RunFrames(2);
			Camera cam = Camera.main;
			PostProc pp = cam.GetComponent<PostProc>();
			CC_FastVignette vignette = cam.GetComponent<CC_FastVignette>();
			// With the vignette off, only PostProc blits: one blit a frame, and lastBlitMaterial
			// is PostProc's material.
			vignette.enabled = false;
			pp.currentSettings.saturation = 0.25f;
			pp.currentSettings.tint = Color.red;
			pp.currentSettings.in_black = 0.1f;
			int blits = Graphics.blitCount;
			Engine.RunFrame();
			Assert.Equal(blits + 1, Graphics.blitCount);
			Material m = Graphics.lastBlitMaterial;
			Assert.Equal(0.25f, m.GetFloat("_Saturation"));
			Assert.Equal(Color.red, m.GetColor("_Tint"));
			Assert.Equal(0.1f, m.GetFloat("in_black"));
			// in_white was never set and reads its default of 1.
			Assert.Equal(1f, m.GetFloat("in_white"));

			// both effects, in their order on the camera: the vignette's settings scaled for its shader
			vignette.enabled = true;
			vignette.sharpness = 20f;
			vignette.darkness = 40f;
			blits = Graphics.blitCount;
			Engine.RunFrame();
			// With both effects on there are two blits a frame; the vignette's comes last, so
			// lastBlitMaterial is now its material.
			Assert.Equal(blits + 2, Graphics.blitCount);
			Vector4 data = Graphics.lastBlitMaterial.GetVector("_Data");
			// The numbers agree with 20 / 100 = 0.2 for sharpness and 40 / 50 = 0.8 for darkness
			// in z and w, with 0.5 in x and y.
			Assert.Equal(new[] { 0.5f, 0.5f, 0.2f, 0.8f }, new[] { data.x, data.y, data.z, data.w }, (x, y) => Math.Abs(x - y) < 1e-5f);
		}

		[Fact]
		public void ColorfulEffectsPassTheFrameThroughWhenOffAndNeedAShader()
		{
			Engine.Reset();
			GameObject go = new GameObject("cam");
			go.AddComponent<Camera>();
			Texture overlay = new Texture2D(8, 8);

			CC_BleachBypass bleach = go.AddComponent<CC_BleachBypass>();
			bleach.shader = Shader.Find("Hidden/CC_BleachBypass");
			// With an amount of 0 the effect skips its pass, so no material is blitted at all.
			bleach.amount = 0f;
			Engine.RunFrames(2);
			Assert.Null(Graphics.lastBlitMaterial);
			bleach.amount = 0.5f;
			Engine.RunFrame();
			Assert.Equal(0.5f, Graphics.lastBlitMaterial.GetFloat("_Amount"));
			UnityEngine.Object.Destroy(bleach);

			CC_Blend blend = go.AddComponent<CC_Blend>();
			blend.shader = Shader.Find("Hidden/CC_Blend");
			Engine.RunFrames(2);
			// Null again even though the bleach pass blitted earlier: this relies on
			// lastBlitMaterial being empty after a frame with no blit, and the blend has no
			// texture yet.
			Assert.Null(Graphics.lastBlitMaterial);
			blend.texture = overlay;
			blend.amount = 0.3f;
			Engine.RunFrame();
			Assert.Same(overlay, Graphics.lastBlitMaterial.GetTexture("_OverlayTex"));
			Assert.Equal(0.3f, Graphics.lastBlitMaterial.GetFloat("_Amount"));
			UnityEngine.Object.Destroy(blend);

			// the displacement is given in pixels and reaches the shader in screen units
			CC_DoubleVision dv = go.AddComponent<CC_DoubleVision>();
			dv.shader = Shader.Find("Hidden/CC_DoubleVision");
			dv.displace = new Vector2(64f, 36f);
			Engine.RunFrames(2);
			// 64 / 1280 and 36 / 720 are both 0.05, the displacement divided by the screen's width
			// and height.
			Assert.Equal(new Vector4(0.05f, 0.05f, 0f, 0f), Graphics.lastBlitMaterial.GetVector("_Displace"));
			UnityEngine.Object.Destroy(dv);

			// without a shader an effect switches itself off and blits nothing
			Engine.RunFrame();
			CC_BleachBypass noShader = go.AddComponent<CC_BleachBypass>();
			int blits = Graphics.blitCount;
			Engine.RunFrames(2);
			Assert.False(noShader.enabled);
			Assert.Equal(blits, Graphics.blitCount);
		}

		// ---- in the match ----

		[Fact]
		public void RagdollFallsWhenThePlayerDiesAndIsPutAwayOnRespawn()
		{
			using (Services svc = new Services())
			{
				NetPlayer me = playMatch(svc, "rag");
				// The ragdoll sits in the local player's hierarchy and starts inactive while the
				// player is alive.
				RagdollSetup ragdoll = me.GetComponentInChildren<RagdollSetup>();
				Assert.False(ragdoll.ragdollActive);

				Server.suicide(me);
				Engine.RunFrames(3);
				Assert.True(ragdoll.ragdollActive);
				// Going limp removes the Animator and hands the body to physics: the head is no
				// longer kinematic, it moves upward, and the colliders are on.
				Assert.Null(ragdoll.GetComponent<Animator>());
				Rigidbody head = ragdoll.myRigidbodies.Find(rb => rb.name == "Head");
				Assert.False(head.isKinematic);
				Assert.True(head.velocity.y > 0f);
				Assert.True(ragdoll.myColliders[0].enabled);

				// about 5 s later the body stiffens and freezes
				Engine.RunFrames(260);
				Assert.False(ragdoll.enabled);
				Assert.True(head.isKinematic);
				Assert.False(ragdoll.myColliders[0].enabled);

				// hp above 1 means the player has respawned; by then every body part is kinematic
				// again.
				Assert.True(World.runUntil(() => me.hp > 1f, 1000));
				Assert.False(ragdoll.ragdollActive);
				Assert.True(ragdoll.myRigidbodies.TrueForAll(rb => rb.isKinematic));
			}
		}

		[Fact]
		public void KillerUIDrawsTheKillLineOverAnUncolouredShadowForFiveSeconds()
		{
			using (Services svc = new Services())
			{
				playMatch(svc, "kat");
				// what the server's C_death does for the killer
				UnityEngine.Object.FindObjectOfType<KillerUI>().showMessage("bob");
				Engine.RunFrames(2);
				List<GUIHost.Control> lines = GUIHost.Controls.FindAll(c => c.Text == "You killed bob");
				// Text is the line with rich-text tags removed, and Raw is the line as drawn. The
				// shadow comes first, without colour, then the line with the name coloured.
				Assert.Equal(2, lines.Count);
				Assert.Equal("You killed bob", lines[0].Raw);
				Assert.Equal("You killed <color=#d57801>bob</color>", lines[1].Raw);
				// 250 frames run past the five seconds, after which the line is gone.
				Engine.RunFrames(250);
				Assert.False(GUIHost.Has("You killed bob"));
			}
		}

		[Fact]
		public void KeepOnFloorHoldsThePlayerOnTheFloorBelowAndNoticesBushes()
		{
			using (Services svc = new Services())
			{
				NetPlayer me = playMatch(svc, "flo");
				// The floor box is 1 thick and centred at y 1.5, so its top is at 2, where the
				// body must settle within 0.01.
				Rigidbody body = me.actor.rigidbody;
				Vector3 p = body.position;
				GameObject floor = new GameObject("floor");
				floor.layer = LayerMask.NameToLayer("floor");
				floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
				floor.transform.position = new Vector3(p.x, 1.5f, p.z);
				Engine.RunFrames(60);
				Assert.InRange(body.position.y, 1.99f, 2.01f);
				Assert.False(me.actor.bushSlowdown);

				GameObject bush = new GameObject("bush");
				bush.layer = LayerMask.NameToLayer("Slowdown");
				bush.AddComponent<BoxCollider>().size = new Vector3(4f, 6f, 4f);
				// The bush box, 6 high and centred on the player, overlaps the body; the floor
				// still holds it at 2.
				bush.transform.position = new Vector3(p.x, 2f, p.z);
				Engine.RunFrames(2);
				Assert.True(me.actor.bushSlowdown);
				Assert.InRange(body.position.y, 1.99f, 2.01f);
			}
		}

		[Fact]
		public void LookAtPlayerTurnsToTheLocalPlayerAtAFixedPitch()
		{
			using (Services svc = new Services())
			{
				NetPlayer me = playMatch(svc, "lok");
				GameObject sign = new GameObject("sign");
				// Ten units along +x from the player.
				sign.transform.position = me.actor.transform.position + new Vector3(10f, 0f, 0f);
				sign.AddComponent<LookAtPlayer>();
				Engine.RunFrames(2);
				Vector3 eu = sign.transform.localEulerAngles;
				// Yaw 270 faces back along -x toward the player; a pitch of 355 is -5 degrees.
				// Both are compared to two decimals.
				Assert.Equal(355f, eu.x, 2);
				Assert.Equal(270f, eu.y, 2);
			}
		}

		// ---- small components, each on its own object as its scene holds it ----

		[Fact]
		public void WatermarkShowsTheVersionLineUntilTheHUDIsHidden()
		{
			Game game = World.start();
			string line = "Of Guards And Thieves (beta r710.0)       www.game.example";
			Assert.True(World.runUntil(() => World.state() == "Login"));
			Engine.RunFrames(2);
			Assert.Equal(5, GUIHost.Controls.FindAll(c => c.Text == line).Count);
			game.noHUDMode = true;
			Engine.RunFrames(2);
			Assert.False(GUIHost.Has(line));
		}

		[Fact]
		public void PageBackgroundTakesTheWindowHeight()
		{
			World.start();
			RectTransform bg = GameObject.Find("page_bg").GetComponent<RectTransform>();
			// Set to a height other than the window's 720, so the change can be seen; the width is
			// kept as set.
			bg.sizeDelta = new Vector2(900f, 100f);
			Engine.RunFrames(2);
			Assert.Equal(new Vector2(900f, 720f), bg.sizeDelta);
		}

		[Fact]
		public void BrokenJointDetachesTheCarPart()
		{
			Engine.Reset();
			GameObject car = new GameObject("car");
			car.transform.position = new Vector3(5f, 0f, 5f);
			GameObject door = new GameObject("door");
			door.transform.parent = car.transform;
			door.transform.localPosition = new Vector3(1f, 0f, 0f);
			door.AddComponent<BreakableCarPart>();
			Engine.RunFrame();
			// the physics engine's message when the joint's break force is passed
			door.SendMessage("OnJointBreak", 1500f);
			Assert.Null(door.transform.parent);
			// The door keeps its world position: the car's (5, 0, 5) plus its local (1, 0, 0)
			// gives (6, 0, 5), now without a parent.
			Assert.True(Vector3.Distance(new Vector3(6f, 0f, 5f), door.transform.position) < 1e-4f);
		}

		[Fact]
		public void FlareLightKeepsItsWorldOffsetWhateverTheCarDoes()
		{
			Engine.Reset();
			GameObject car = new GameObject("car");
			GameObject light = new GameObject("flareLight");
			light.transform.parent = car.transform;
			FlareLightOffset f = car.AddComponent<FlareLightOffset>();
			f.lightTrans = light.transform;
			f.offset = new Vector3(0f, 3f, 0f);
			car.transform.position = new Vector3(10f, 0f, 2f);
			car.transform.eulerAngles = new Vector3(0f, 90f, 20f);
			Engine.RunFrames(2);
			// The car's (10, 0, 2) plus the offset (0, 3, 0) gives (10, 3, 2) whatever the car's
			// rotation, and the light's rotation stays identity.
			Assert.True(Vector3.Distance(new Vector3(10f, 3f, 2f), light.transform.position) < 1e-4f);
			Assert.True(Quaternion.Angle(Quaternion.identity, light.transform.rotation) < 0.01f);
		}

		[Fact]
		public void TextureFromCameraRendersTheMainCameraIntoItsObjectsMaterial()
		{
			Engine.Reset();
			GameObject camGO = new GameObject("MapCamera");
			camGO.tag = "MainCamera";
			Camera cam = camGO.AddComponent<Camera>();
			GameObject screen = new GameObject("screen");
			screen.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			// The camera is found through its MainCamera tag, so tfc.cam must be the one made
			// here.
			TextureFromCamera tfc = screen.AddComponent<TextureFromCamera>();
			Engine.RunFrames(2);
			Assert.Same(cam, tfc.cam);
			Assert.Equal("TextureFromCamera_MapCamera", tfc.renderTexture.name);
			Assert.Equal(512, tfc.renderTexture.width);
			Assert.Same(tfc.renderTexture, cam.targetTexture);
			Assert.Same(tfc.renderTexture, screen.GetComponent<Renderer>().material.mainTexture);
		}

		[Fact]
		public void DrawArrowLeavesTheGizmoColourItWasGiven()
		{
			Engine.Reset();
			Gizmos.color = Color.white;
			// Without a colour argument, the previous Gizmos.color is left as it was.
			DrawArrow.ForGizmo(Vector3.zero, Vector3.forward);
			Assert.Equal(Color.white, Gizmos.color);
			// A colour passed to ForGizmo stays set afterwards, and ForDebug leaves Gizmos.color
			// alone, so red remains.
			DrawArrow.ForGizmo(Vector3.zero, new Vector3(2f, 0f, 1f), Color.red);
			DrawArrow.ForDebug(Vector3.zero, Vector3.right, Color.green);
			Assert.Equal(Color.red, Gizmos.color);
		}

		[Fact]
		public void GeoUtilsPanelShowsTheDistanceBetweenTheTypedCountries()
		{
			Engine.Reset();
			new GameObject("GeoUtils").AddComponent<GeoUtils>();
			Engine.RunFrames(2);
			Assert.True(GUIHost.Has("Distance: " + CountryCodes.distance("IT", "GB")));
			// Control "1" is the panel's second country field, which starts as GB.
			GUIHost.Type("1", "FR");
			Engine.RunFrames(2);
			float d = CountryCodes.distance("IT", "FR");
			Assert.True(GUIHost.Has("Distance: " + d));
			// The distance is only bounded, not fixed; the same point twice gives exactly 0.
			Assert.InRange(d, 500f, 1500f);
			Assert.Equal(0f, GeoUtils.distance(45.1f, 7.7f, 45.1f, 7.7f));
		}

		[Fact]
		public void TutorialMessageShowsWhileThePlayerIsInsideTheTriggerBox()
		{
			Engine.Reset();
			GameObject drawerGO = new GameObject("TutorialMessages");
			TutorialMessageDrawer drawer = drawerGO.AddComponent<TutorialMessageDrawer>();
			GameObject box = new GameObject("trigger");
			box.transform.position = new Vector3(10f, 0f, 0f);
			BoxCollider bc = box.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(4f, 4f, 4f);
			TutorialMessageTrigger trigger = box.AddComponent<TutorialMessageTrigger>();
			trigger.messageDrawer = drawer;
			trigger.message = "Press E to open doors";
			GameObject crate = new GameObject("crate");
			crate.AddComponent<Rigidbody>();
			// The crate has a body and a collider but no Player tag, so moving it into the box
			// must not show the message.
			crate.AddComponent<SphereCollider>();
			GameObject player = new GameObject("player");
			player.tag = "Player";
			player.AddComponent<Rigidbody>();
			player.AddComponent<SphereCollider>();
			Engine.RunFrames(2);
			Assert.False(drawerGO.activeSelf);

			crate.transform.position = new Vector3(10f, 0f, 0f);
			Engine.RunFrames(2);
			Assert.False(drawerGO.activeSelf);
			// x 11 lies inside the 4-wide box around x 10 (8 to 12); x -10 lies far outside it.
			player.transform.position = new Vector3(11f, 0f, 0f);
			Engine.RunFrames(2);
			Assert.True(GUIHost.Has("Press E to open doors"));
			player.transform.position = new Vector3(-10f, 0f, 0f);
			Engine.RunFrames(2);
			Assert.False(drawerGO.activeSelf);
			Assert.False(GUIHost.Has("Press E to open doors"));
		}

		[Fact]
		public void GraphPlotsItsSamplesAndLabelsTheNewest()
		{
			Engine.Reset();
			GraphHost host = new GameObject("graph").AddComponent<GraphHost>();
			for (int i = 1; i <= 10; i++) host.append(i);
			Engine.RunFrames(1);
			// The label is the graph's name and its newest sample with two decimals.
			Assert.True(GUIHost.Has("ping: 10.00"));
			// the scale eases a tenth of the way to the samples' range each frame
			Assert.Equal(1f, host.field("maxVal"), 3);
			Engine.RunFrames(1);
			Assert.Equal(1.9f, host.field("maxVal"), 3);
		}

		// a debug overlay drawing the game's Graph (internal to the game assembly) from its OnGUI
		public class GraphHost : MonoBehaviour
		{
			/// <summary>
			/// Graph is not visible to the test assembly, so it is reached by reflection, with the
			/// type looked up once per class.
			/// </summary>
			static readonly Type type = typeof(Game).Assembly.GetType("RENNOTIA.OGAT.Graph");
			/// <summary>
			/// Each host owns its own graph, built with the label "ping".
			/// </summary>
			readonly object graph = Activator.CreateInstance(type, "ping");
			readonly Texture2D white = new Texture2D(1, 1);

			public void append(float v) { type.GetMethod("append").Invoke(graph, new object[] { v }); }
			public float field(string name) { return (float)type.GetField(name).GetValue(graph); }
			/// <summary>
			/// rend draws with a 1 × 1 white texture and is called only from OnGUI, where IMGUI
			/// calls belong.
			/// </summary>
			void OnGUI() { type.GetMethod("rend").Invoke(graph, new object[] { white }); }
		}

		[Fact]
		public void KeepOrientationHoldsItsWorldRotationUnderATurningParent()
		{
			Engine.Reset();
			GameObject car = new GameObject("car");
			GameObject shadow = new GameObject("shadow");
			shadow.transform.parent = car.transform;
			shadow.AddComponent<KeepOrientation>().worldSpaceRotation = new Vector3(90f, 0f, 0f);
			car.transform.eulerAngles = new Vector3(0f, 135f, 0f);
			Engine.RunFrames(2);
			// Despite the parent's 135° yaw, the world rotation stays (90, 0, 0).
			Assert.True(Quaternion.Angle(Quaternion.Euler(90f, 0f, 0f), shadow.transform.rotation) < 0.01f);
		}

		[Fact]
		public void TerrainGrassFollowsTheShowGrassSetting()
		{
			Engine.Reset();
			GameObject grass = new GameObject("Grass");
			grass.AddComponent<TerrainEnabler>();
			Engine.RunFrames(2);
			Assert.True(grass.activeSelf);

			Engine.Reset();
			// Set after the reset, so the new TerrainEnabler reads 0 and switches its object off.
			PlayerPrefs.SetInt("ShowGrass", 0);
			grass = new GameObject("Grass");
			grass.AddComponent<TerrainEnabler>();
			Engine.RunFrames(2);
			Assert.False(grass.activeSelf);
		}

		[Fact]
		public void AnimationTestPanelDrivesTheThreeAnimatorsAlike()
		{
			Engine.Reset();
			GameObject panel = new GameObject("TestAnimazioni");
			TestAnimazioni t = panel.AddComponent<TestAnimazioni>();
			t.anim1 = new GameObject("guard").AddComponent<Animator>();
			t.anim2 = new GameObject("guardKnife").AddComponent<Animator>();
			t.anim3 = new GameObject("zombie").AddComponent<Animator>();
			Engine.RunFrames(2);
			// Static is a setting that stays on and Dead a trigger; all three animators get both,
			// each with layer 1 at weight 1.
			Assert.True(World.click("Static character"));
			Assert.True(GUIHost.Click("Trigger death"));
			Engine.RunFrame();
			foreach (Animator a in new[] { t.anim1, t.anim2, t.anim3 })
			{
				Assert.True(a.GetBool("Dead"));
				Assert.True(a.GetBool("Static"));
				Assert.Equal(1f, a.GetLayerWeight(1));
			}
			// Only the knife guard sets UsingKnife, and only the zombie sets IsZombie.
			Assert.False(t.anim1.GetBool("UsingKnife"));
			Assert.True(t.anim2.GetBool("UsingKnife"));
			Assert.True(t.anim3.GetBool("IsZombie"));
			// a button holds for the one frame it was clicked in
			Engine.RunFrame();
			Assert.False(t.anim1.GetBool("Dead"));
			Assert.True(t.anim1.GetBool("Static"));
		}

		// ---- the patcher screen and the web player's loaders ----

		[Fact]
		public void PatcherScreenHandsStraightToTheMainScene()
		{
			Engine.Reset();
			GameObject patcher = new GameObject("Patcher");
			Updater updater = patcher.AddComponent<Updater>();
			patcher.AddComponent<UpdaterUI>();
			Engine.RunFrame();
			Assert.Equal("_main", Application.loadedLevelName);
			// The comparison uses the engine's == overload, under which a destroyed object equals
			// null, so the Patcher object is gone.
			Assert.True(patcher == null);
			// The patcher hands over without either finishing or failing an update.
			Assert.False(updater.done || updater.hasError);
		}

		[Fact]
		public void WebplayerLoaderLoadsTheMainSceneAndReportsNothingOffTheWebPlayer()
		{
			Engine.Reset();
			WebplayerLoader loader = new GameObject("Loader").AddComponent<WebplayerLoader>();
			// every level is there off the web player: the first Update loads _main, no progress is drawn
			Engine.RunFrame();
			Assert.Equal("_main", Application.loadedLevelName);
			Assert.True(loader == null);
			Assert.False(GUIHost.Has("Loading..."));
			Engine.RunFrames(2);
			Assert.True(Analytics.instance == null);
		}

		[Fact]
		public void StreamedScenesLoaderLoadsTheLevelsBundleOrLogsTheError()
		{
			Engine.Reset();
			List<string> log = captureLog(LogType.Log);
			// The levels bundle is registered under the address the loader downloads from, so the
			// download succeeds.
			AssetBundle.Register("http://cdn.example/OGAT/web/levels3.unity3d", asset(new TextAsset("MP02"), "MP02"));
			new GameObject("Streamed").AddComponent<StreamedScenesLoader>();
			Engine.RunFrames(2);
			// Three log lines: the banner first and the bundle's address last.
			Assert.Equal(3, log.Count);
			Assert.Equal("=== Streamed levels downloaded ===", log[0]);
			Assert.StartsWith("http://cdn.example/OGAT/web/levels3.unity3d", log[2]);

			Engine.Reset();
			// OGAT_SERVICES now points at a port that Services reports as free on this machine, so
			// the download fails.
			Environment.SetEnvironmentVariable("OGAT_SERVICES", "http://127.0.0.1:" + Services.freePort());
			List<string> errors = captureLog(LogType.Error);
			new GameObject("Streamed").AddComponent<StreamedScenesLoader>();
			Assert.True(World.runUntil(() => errors.Count > 0, 500));
			Engine.RunFrames(2);
			// Exactly one error is logged for the failed load.
			Assert.Single(errors);
		}

		[Fact]
		public void KongregatePageReplyLogsThePlayerInAndSkipsTheLoginScreen()
		{
			using (Services svc = new Services())
			{
				World.start(svc);
				KongregateAPI kong = GameObject.Find("KongregateAPI").GetComponent<KongregateAPI>();
				Assert.True(World.runUntil(() => World.state() == "Logo"));
				Assert.False(kong.enabled);
				// the page script's answer to initAPI
				kong.gameObject.SendMessage("OnKongregateAPILoaded", "4242|kongbob|gameauth");
				Assert.True(kong.isKongregate);
				UserProfile me = NetworkGame.instance._userProfile;
				// The page login skips the Login screen: the game reaches News with a session
				// token.
				Assert.True(World.runUntil(() => World.state() == "News" && me.session_token != string.Empty));
				Assert.Equal("kongbob", me.username);
			}
		}

		[Fact]
		public void KongregateGuestStaysOnTheLoginScreenAndFewPlaysSendNoStats()
		{
			using (Services svc = new Services())
			{
				World.start(svc);
				KongregateAPI kong = GameObject.Find("KongregateAPI").GetComponent<KongregateAPI>();
				Assert.True(World.runUntil(() => World.state() == "Logo"));
				// An id of 0 with the name Guest does not sign anyone in, so the game falls back
				// to its own Login screen.
				kong.gameObject.SendMessage("OnKongregateAPILoaded", "0|Guest|");
				Assert.False(kong.isKongregate);
				Assert.Equal(string.Empty, NetworkGame.instance._userProfile.username);
				Assert.True(World.runUntil(() => World.state() == "Login"));

				UserProfile prof = new GameObject("profile").AddComponent<UserProfile>();
				prof.loadFromWebAppXML(profileXml(2, 2, 2, 1));
				Application.externalCalls.Clear();
				// The first profile has 4 plays in all (2 + 2), and nothing is sent.
				kong.SendVictoryRatio(prof);
				Assert.Empty(Application.externalCalls);
				prof.loadFromWebAppXML(profileXml(4, 4, 2, 1));
				kong.SendVictoryRatio(prof);
				// The second profile has 8 plays and 3 wins: 38 agrees with 3 / 8 = 37.5, and 25
				// with 1 thief win in 4 thief plays.
				Assert.Contains("ExternalCall kongregate.stats.submit(VictoryRatio, 38)", Application.externalCalls);
				Assert.Contains("ExternalCall kongregate.stats.submit(ThiefVictoryRatio, 25)", Application.externalCalls);
			}
		}
	}
}
