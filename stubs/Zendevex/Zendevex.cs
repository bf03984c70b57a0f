// Stand-in for the ZENDEVEX sign-in SDK: a plain IMGUI sign-in form; the user is the email, kept in PlayerPrefs.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace ZENDEVEX
{
	public class Zendevex
	{
		const string PrefEmail = "zdx_email";
		const string PrefNickname = "zdx_nickname";

		static readonly Zendevex s_Instance = new Zendevex();

		public static Zendevex I { get { return s_Instance; } }

		string _email = "";
		string _nickname = "";
		int _drawnFrame = -1;

		Zendevex()
		{
		}

		public class User
		{
			static User s_Current = new User();

			public string Nickname { get; private set; }
			public string Email { get; private set; }
			public string SessionToken { get; private set; }
			public string Pid { get; private set; }

			internal User()
			{
				Nickname = "";
				Email = "";
				SessionToken = "";
				Pid = "";
			}

			/// <summary>The signed-in user; a user with empty fields when nobody is signed in.</summary>
			public static User Current { get { return s_Current; } }

			public static bool LoggedIn()
			{
				return s_Current.Pid != "";
			}

			internal static User _signIn(string email, string nickname)
			{
				email = email.Trim();
				nickname = (nickname ?? "").Trim();
				if (nickname == "") nickname = email.Split('@')[0];
				User u = new User();
				u.Email = email;
				u.Nickname = nickname;
				u.Pid = _pid(email);
				u.SessionToken = RandomNumberGenerator.GetHexString(32, true);
				s_Current = u;
				PlayerPrefs.SetString(PrefEmail, email);
				PlayerPrefs.SetString(PrefNickname, nickname);
				return u;
			}

			internal static void _signOut()
			{
				s_Current = new User();
			}

			static string _pid(string email)
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()));
				return "zdx_" + Convert.ToHexStringLower(hash).Substring(0, 16);
			}
		}

		public void Initialize(string appId, bool debug)
		{
			_email = "";
			_nickname = "";
			_drawnFrame = -1;
			User._signOut();
		}

		/// <summary>Signs in the user kept from last time; with none kept, answers (null, null): the login was dismissed.</summary>
		public void AutoLogin(Action<User, Exception> callback)
		{
			string email = PlayerPrefs.GetString(PrefEmail, "");
			if (email.Trim() == "")
			{
				User._signOut();
				callback(null, null);
				return;
			}
			User user = User._signIn(email, PlayerPrefs.GetString(PrefNickname, ""));
			callback(user, null);
		}

		/// <summary>Draws the sign-in form (call from OnGUI each frame); "Log in" with an email signs in and calls back with null.</summary>
		public void LoginRegister(Action<Exception> callback)
		{
			if (User.LoggedIn()) return;
			_drawnFrame = Time.frameCount;

			GUILayout.BeginVertical();
			GUILayout.Label("Sign in");
			GUILayout.Label("Email");
			GUI.SetNextControlName("zdx_email");
			_email = GUILayout.TextField(_email);
			GUILayout.Label("Nickname");
			GUI.SetNextControlName("zdx_nickname");
			_nickname = GUILayout.TextField(_nickname);
			bool pressed = GUILayout.Button("Log in");
			GUILayout.EndVertical();

			if (pressed && _email.Trim() != "")
			{
				User._signIn(_email, _nickname);
				_email = "";
				_nickname = "";
				callback(null);
			}
		}

		/// <summary>There is no profile screen: calls back at once.</summary>
		public void Profile(Action<Exception> callback)
		{
			callback(null);
		}

		public void Logout(Action<Exception> callback)
		{
			PlayerPrefs.DeleteKey(PrefEmail);
			PlayerPrefs.DeleteKey(PrefNickname);
			User._signOut();
			callback(null);
		}

		/// <summary>True while the sign-in form is drawn this frame.</summary>
		public bool IsShowingGui()
		{
			return !User.LoggedIn() && _drawnFrame == Time.frameCount;
		}
	}
}
