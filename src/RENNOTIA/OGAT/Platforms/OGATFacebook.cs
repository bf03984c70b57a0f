/*
 * Starts the Facebook SDK, logs the player in if needed, and then reads the player's id, email and
 * gender from the Graph API /me endpoint into public fields. The component stays disabled from
 * Start until FB.Init reports completion. Both the fresh-login path and the already-logged-in path
 * end in the same /me request, whose callback parses the JSON with MiniJSON.
 */
using UnityEngine;
using System.Collections.Generic;

using Facebook;

using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT.Platforms
{
    public class OGATFacebook : MonoBehaviour
    {
        public string userID = string.Empty;
        public string mail = string.Empty;
        public string gender = string.Empty;

        //*************************************
        //            UNITY LOOP
        //*************************************
        void Start()
        {
            // Kept disabled until OnInitComplete re-enables it.
            enabled = false;
            FB.Init(OnInitComplete, OnHideUnity);
        }
        
        //*************************************
        //          CALLBACK HANDLERS
        //*************************************
       
        void OnInitComplete()
        {
            Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
            enabled = true;

            //LOGIN HERE
            userID = FB.UserId;
            if (!FB.IsLoggedIn)
            {
                // Requests profile, email and friends permissions; LoginCallback continues the
                // flow.
                FB.Login("public_profile,email,user_friends", LoginCallback);
            }
            else
            {
                Debug.Log("[FB] Calling /me");
                FB.API("/me", HttpMethod.GET, OnMeComplete);
            }
        }

        void OnHideUnity(bool isGameShown)
        {
            Debug.Log("Is game showing? " + isGameShown);
        }

        void OnMeComplete(FBResult result)
        {
            // The error is logged and the parse below is skipped.
            if (result == null || !string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.Text))
            {
                Debug.Log("FB.OnMeComplete err: " + (result != null ? result.Error : "null result"));
                return;
            }
            
            string resultString = result.Text;
            Dictionary<string, object> data = (Dictionary<string, object>)RENNOTIA.Util.MiniJSON.Deserialize(resultString);

            userID = (string)data["id"];
            object mailValue;
            // Email is optional in the response and becomes empty when absent.
            mail = data.TryGetValue("email", out mailValue) ? (string)mailValue : string.Empty;
            gender = (string)data["gender"]; //male | female
        }


        private void LoginCallback(FBResult result)
        {
            // userID is refreshed from the SDK before the result is checked, so it updates on
            // every outcome.
            userID = FB.UserId;

            if (result.Error != null)
            {
                Debug.LogError("FB.LoginCallback - " + result.Error);
            }
            else if (!FB.IsLoggedIn)
            {
                Debug.LogError("FB.LoginCallback - Login cancelled by player.");
            }
            else
            {
                Debug.Log("FB.LoginCallback - Login successful.");

                Debug.Log("[FB] Calling /me");
                FB.API("/me", HttpMethod.GET, OnMeComplete);
            }
        }

    }

}
