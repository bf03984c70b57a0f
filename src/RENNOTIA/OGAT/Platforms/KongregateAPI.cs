using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace RENNOTIA.OGAT.Platforms
{
    public class KongregateAPI : MonoBehaviour
    {
        public bool isKongregate = false; //Are we on Kongregate? (don't assume just b/c KongregateAPI here)
        public static KongregateAPI instance = null;

        void OnEnable()
        {
            instance = this;
        }

        
        /// <summary>
        /// Called by name from the page script registered in Start; the argument is
        /// "userId|username|gameAuthToken".
        /// </summary>
        IEnumerator OnKongregateAPILoaded(string userInfoString)
        {
            Debug.LogWarning("==== Kong API LOADED! ====");
            // Split the user info where each value is delimited by a pipe.
            string[] tokens = userInfoString.Split(new char[] { '|' });

            // Map each field from the string into a variable.
            int kong_userId = System.Convert.ToInt32(tokens[0]);
            UserProfile prof = NetworkGame.instance.GetComponent<UserProfile>();
            prof.username = tokens[1];
            string gameAuthToken = tokens[2];

            // An id of 0 or the name "Guest" means no signed-in Kongregate user, so the name is
            // cleared and no server login is sent.
            if (kong_userId == 0 || prof.username == "Guest")
            {
                prof.username = string.Empty;
                yield break;
            }

            isKongregate = true;

            //Send a server-request to login / register account with KongregateUserId & KongUserName
            WWWForm form = new WWWForm();
            form.AddField("ku", prof.username) ;
			form.AddField("kui", kong_userId);
            form.AddField("gat", gameAuthToken);

			
            WWW www = new WWW("https://game-api.example/api/login", form);
			
			yield return www;
			
 
			// The server answers the literal "err" on failure; anything else is parsed as the
			// profile XML.
			if (www.error != null || www.text == "err")
			{
                Debug.LogError("Error in kongregate auto-login");
				//movin'on...
			}
			else
			{	
                prof.loadFromWebAppXML(www.text);
                SendVictoryRatio(prof);
			}
        }

        public void SendVictoryRatio(UserProfile prof)
        {
            // Ratios are sent only after at least 5 games, which keeps nPlays above zero for the
            // overall ratio.
            if (prof.nPlays < 5)
            {
                Debug.Log("aspetto. troppe poche giocate:" + prof.nPlays);
                return;
            }

            Debug.Log("sending stats");

            Application.ExternalCall("kongregate.stats.submit", "Rating", prof.rating);
            // Stats are whole percentages, for example 3 wins in 8 plays gives 38.
            Application.ExternalCall("kongregate.stats.submit", "VictoryRatio", Mathf.RoundToInt((float)prof.nWins / (float)prof.nPlays * 100));
            // The per-side play counts are not checked, so a side with no games yet divides by
            // zero.
            Application.ExternalCall("kongregate.stats.submit", "GuardVictoryRatio", Mathf.RoundToInt((float)prof.nWins_guard / (float)prof.nPlays_guard * 100));
            Application.ExternalCall("kongregate.stats.submit", "ThiefVictoryRatio", Mathf.RoundToInt((float)prof.nWins_thief / (float)prof.nPlays_thief * 100));
        }


        public void ShowInviteFriends()
        {
            Debug.Log("Kongregate show invite friends");
            Application.ExternalEval("kongregate.services.showInvitationBox({ content: \"Come try out this awesome game!\" });");
        }


        IEnumerator Start()
        {
            // Only perform this logic if we're running as a web player.
            if (!Application.isWebPlayer)
            {
                this.enabled = false;
                yield break;
            }
            // Initialises only if the page defines kongregateUnitySupport, so other hosts skip it
            // silently.
            Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined') { kongregateUnitySupport.initAPI('" + gameObject.name + "', 'OnKongregateAPILoaded');};");
        }

        // This function parses the query parameters from the Application.srcValue field.
        public static Dictionary<string, string> GetQueryParams()
        {
            string aURL = Application.srcValue; // cache off the current value of Application.srcValue
            // Without '?', or with '?' as the last character, there are no parameters and an empty
            // dictionary is returned.
            if ((aURL == string.Empty) || (aURL == null) || (aURL.IndexOf("?") == -1) || (aURL.IndexOf("?") == aURL.Length - 1))
            {
                return new Dictionary<string, string>();
            }

            aURL = aURL.Substring(aURL.IndexOf("?") + 1);
            return ParseQueryString(aURL);
        }

        // Takes a URL Query String and returns a dictionary of all the query parameters.
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            string[] paramTokens = query.Split(new char[] { '&' });

            for (int i = 0; i < paramTokens.Length; i++)
            {
                // Each token needs an '='; a duplicate key makes Add throw.
                string[] keyValueTokens = paramTokens[i].Split(new char[] { '=' });
                string key = WWW.UnEscapeURL(keyValueTokens[0]);
                string value = WWW.UnEscapeURL(keyValueTokens[1]);
                queryParams.Add(key, value);
            }
            return queryParams;
        }

        // Takes a dictionary of URL query parameters and returns a URL Query String.
        public static string QueryString(Dictionary<string, string> urlParams)
        {
            string qString = string.Empty;
            bool first = true;
            foreach (var kvPair in urlParams)
            {
                // The result starts with '?' and is empty for an empty dictionary.
                qString += (first ? "?" : "&") + WWW.EscapeURL(kvPair.Key) + "=" + WWW.EscapeURL(kvPair.Value);
                first = false;
            }
            return qString;
        }

        // Strips the querystring from the url and returns just the host page
        public static string GetFilename()
        {
            string aURL = Application.srcValue; // cache off the current value of Application.srcValue
            if (aURL.IndexOf("?") >= 0)
            {
                return aURL.Substring(0, aURL.IndexOf("?"));
            }
            return aURL;
        }

        // Gets just the protocol and domain name from the src url.
        public static string GetDomain()
        {
            if (Application.isEditor)
            {
                return "http://localhost:8080";
            }
            string aURL = Application.absoluteURL;
            string protocol = aURL.Substring(0, aURL.IndexOf("://") + 3);
            aURL = aURL.Substring(aURL.IndexOf("://") + 3);
            string domain = aURL.Substring(0, aURL.IndexOf("/"));
            return protocol + domain;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F6))
            {
                ShowInviteFriends();
            }
        }
    }
}
