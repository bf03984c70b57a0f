// Stand-in for the Facebook SDK for the engine: nobody is signed in (Login answers as a user who declined) unless the host signs in a test identity.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public class FBResult
	{
		public string Text { get; private set; }
		public string Error { get; private set; }

		internal FBResult(string text, string error)
		{
			Text = text;
			Error = error;
		}
	}

	public static class FB
	{
		static string s_Id = "";
		static string s_Email = "";
		static string s_Gender = "";

		public static bool IsLoggedIn { get { return s_Id != ""; } }

		/// <summary>The signed-in user's id; empty when nobody is signed in.</summary>
		public static string UserId { get { return s_Id; } }

		/// <summary>Host/test only: signs this identity in (what /me answers); a null id signs out.</summary>
		public static void SignInTestUser(string id, string email, string gender)
		{
			s_Id = id ?? "";
			s_Email = email ?? "";
			s_Gender = gender ?? "";
		}

		/// <summary>Ready at once: calls onInitComplete before returning.</summary>
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>Signed in: success. Otherwise answers as a user who declined (no error, cancelled, still logged out).</summary>
		public static void Login(string scope, FacebookDelegate callback)
		{
			string text;
			if (IsLoggedIn)
				text = JsonSerializer.Serialize(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", s_Id } });
			else
				text = JsonSerializer.Serialize(new Dictionary<string, object> { { "is_logged_in", false }, { "cancelled", true } });
			if (callback != null) callback(new FBResult(text, null));
		}

		/// <summary>Answers "/me" (GET) for the signed-in identity with its id, email and gender; anything else with an error.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate callback)
		{
			FBResult result;
			if (!IsLoggedIn)
				result = new FBResult("", "Not logged in");
			else if (method != HttpMethod.GET || query == null || !(query == "/me" || query.StartsWith("/me?")))
				result = new FBResult("", "Unsupported request: " + method + " " + query);
			else
				result = new FBResult(JsonSerializer.Serialize(new Dictionary<string, string> { { "id", s_Id }, { "email", s_Email }, { "gender", s_Gender } }), null);
			if (callback != null) callback(result);
		}
	}
}
