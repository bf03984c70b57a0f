/*
 * Signs a new identity up through the login form, then starts again on the same data folder and
 * checks the session carries over without the Login screen.
 */
using RENNOTIA.OGAT;
using UnityEngine;
using Xunit;

namespace OGAT.Tests
{
	public class SignInTests
	{
		[Fact]
		public void NewIdentityChoosesAUsernameAndTheSameEmailLogsStraightInNextStart()
		{
			using (Services svc = new Services())
			{
				World.start(svc);
				Assert.True(World.runUntil(() => World.state() == "Login" && GUIHost.Has("Log in")));
				GUIHost.Type("zdx_email", "carol@example.test");
				GUIHost.Type("zdx_nickname", "carol");
				GUIHost.Click("Log in");
				Assert.True(World.click("Register"));
				Assert.True(World.runUntil(() => World.state() != "Login"));
				Assert.Equal("Instructions", World.state());
				UserProfile me = NetworkGame.instance._userProfile;
				Assert.Equal("carol", me.username);
				Assert.NotEqual("", me.session_token);
				string data = Application.dataPath;

				// Passing the first start's data folder keeps its PlayerPrefs, so this start
				// should leave HWCheck, Logo and Login behind as carol.
				World.start(svc, dataDir: data);
				Assert.True(World.runUntil(() => World.state() != null && World.state() != "HWCheck" && World.state() != "Logo" && World.state() != "Login"));
				Assert.Equal("carol", NetworkGame.instance._userProfile.username);
			}
		}
	}
}
