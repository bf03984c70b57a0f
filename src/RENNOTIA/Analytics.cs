/*
 * Buffers named analytics events in memory and uploads them in batches as JSON to a fixed host.
 * Static NewEvent calls create a single persistent instance on demand and append to its events
 * list. EventSender drains that list every 3 seconds, PlayTimeSender queues session time every 10
 * minutes, and OnApplicationQuit queues a last PlayTime and drains once more. Each upload sends
 * the player id stored in PlayerPrefs under analyticsPID and replaces it with the server's
 * response text on success. Errors, asserts and exceptions written to the Unity log also become
 * Err events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RENNOTIA.Util;

namespace RENNOTIA
{
	public class Analytics : MonoBehaviour
	{
		private const string hostURL = "http://analytics.example";
		
		[System.Serializable]
		public class EventData
		{
			public string name = string.Empty;
			public string text = string.Empty;
			public float value = 0.0f;
		}

		public static Analytics instance = null;
		public string gameUID = "0";
		public List<EventData> events = new List<EventData>();
		public bool debugMsgInLog = false;
		/// <summary>
		/// Start of the current play-time interval in real seconds; SendPlayTime reads and resets
		/// it so intervals do not overlap.
		/// </summary>
		float startTime;

		/// <summary>
		/// Counts every error-level log, including those past the cap of 100 that addErrorLine no
		/// longer reports.
		/// </summary>
		public int nErrors;
		
		void OnEnable()
		{
			instance = this;

			// Add the event-handler:
			Application.RegisterLogCallback(_handleLog);
			startTime = Time.realtimeSinceStartup;
			StartCoroutine(PlayTimeSender());
			StartCoroutine(EventSender());
			NewEvent("StartSess");
			DontDestroyOnLoad(this);
		}

		void Start()
		{
			// Restarts the play-time clock, so the first interval is measured from Start rather
			// than OnEnable.
			startTime = Time.realtimeSinceStartup;
		}

		private IEnumerator OnApplicationQuit()
		{
			Debug.Log("Application quit");
			SendPlayTime();
			
			List<object> array = new List<object>();
			foreach (EventData ev in events)
			{
				Dictionary<string,object> dict = new Dictionary<string, object>();
				dict["e"] = ev.name;
				dict["v"] = ev.value;
				dict["t"] = ev.text;
				array.Add(dict);
			}
			// Cleared right after copying, so events queued while the request is pending go into
			// the next batch.
			events.Clear();				
			
			string json = MiniJSON.Serialize(array);
			
			WWWForm postData = new WWWForm();
			postData.AddField("pid", PlayerPrefs.GetString("analyticsPID", "-1"));
			postData.AddField("game", gameUID);
			postData.AddField("json", json);
			
			using(WWW www = new WWW(hostURL, postData))
			{
				yield return www;			
				if(www.error != null)
				{
					Debug.LogError("[Analytics] Err: " + www.error);
				}	
				else
				{
					PlayerPrefs.SetString("analyticsPID", www.text);
				}
			}
		}	

		void SendPlayTime()
		{
			float sess = Time.realtimeSinceStartup - startTime;
			startTime = Time.realtimeSinceStartup;

			// Example: 900 seconds since the last call gives 0.25 hours as the event value.
			sess /= 3600f; // To hours
			NewEvent("PlayTime", sess);
		}

		IEnumerator PlayTimeSender()
		{
			WaitForSeconds pause = new WaitForSeconds(600); // 10 mins
			while (true)
			{
				yield return pause;
				SendPlayTime();
			}
		}
		
		private IEnumerator EventSender()
		{
			WaitForSeconds pause = new WaitForSeconds(3);
			while (true)
			{
				yield return pause;
				
				if (events.Count == 0)
					continue;
				
				// Create json:
			
				List<object> array = new List<object>();
				foreach (EventData ev in events)
				{
					Dictionary<string,object> dict = new Dictionary<string, object>();
					dict["e"] = ev.name;
					dict["v"] = ev.value;
					dict["t"] = ev.text;
					array.Add(dict);
				}
				events.Clear();				

				string json = MiniJSON.Serialize(array);
				
				WWWForm postData = new WWWForm();
				postData.AddField("pid", PlayerPrefs.GetString("analyticsPID", "-1"));
				postData.AddField("game", gameUID);
				postData.AddField("json", json);
				
				using(WWW www = new WWW(hostURL, postData))
				{
					yield return www;			
					if(www.error != null)
					{
						Debug.LogError("[Analytics] Err: " + www.error);
						Debug.LogError("[Analytics] Last url: "+hostURL);
					}	
					else
					{
						PlayerPrefs.SetString("analyticsPID", www.text);
					}
				}
			}
		}

		
		static void createIfNecessary()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("Analytics");
				// AddComponent runs OnEnable at once, which already assigns instance, registers
				// the log handler and queues a StartSess event.
				instance = go.AddComponent<Analytics>();	
			}
		}


		// utility usage funcs:
		public static void NewEvent(string eventName, float eventValue=0f, string eventText="")
		{
			NewEvent(eventName, eventValue, eventText, false);
		}
		
		public static void NewEvent(string eventName, float eventValue, string eventText, bool firstTimeOnly)
		{
			createIfNecessary();

			if (firstTimeOnly)
			{
				// The key joins name, value to two decimals and text, e.g. "Analytics:
				// Level:3.00:" for name Level, value 3 and empty text; it is kept in PlayerPrefs,
				// so the event is skipped in later runs too.
				string prefKey = "Analytics: " + eventName + ":" + eventValue.ToString("f2") + ":" + eventText;
								
				if (PlayerPrefs.GetInt(prefKey) == 1)
					return; // Event already sent
				
				PlayerPrefs.SetInt(prefKey, 1);
			}
			
			if (instance.debugMsgInLog)
				Debug.Log("[Analytics] "+eventName+" "+eventValue+" "+eventText);

			var ev = new EventData();
			ev.name = eventName;
			ev.value = eventValue;
			ev.text = eventText;
			instance.events.Add(ev);			
		}
		
		void _handleLog(string logString, string stackTrace, LogType logType)
		{
			string caller = string.Empty;
			// Split yields at least one element; a missing second frame throws inside the try and
			// leaves caller empty.
			string[] stack = stackTrace.Split('\n');

			try
			{
				string full = stack[1];
				Debug.LogWarning("Caller: "+full);
				caller = full.Split(':')[0];
			} catch (System.Exception){}

			switch (logType)
			{
			case LogType.Log:
				break;

			case LogType.Warning:
				break;

			case LogType.Error:
				addErrorLine("[Err] " + logString, stack);
				break;

			case LogType.Assert:
				addErrorLine("[Assert] " + logString, stack);
				break;

			case LogType.Exception:
				addErrorLine("[Ex] " + logString, stack);
				break;
			}
		}

		void addErrorLine(string msg, string[] stack)
		{
			nErrors++;

			if(nErrors > 100)
				return;

			string stackStr = string.Empty;

			// Drops the first frame when it is the Debug.LogWarning or Debug.LogError call itself,
			// then adds up to two following frames, so a LogError report names its caller and the
			// caller's caller.
			if(stack[0] != "UnityEngine.Debug:LogWarning(Object)" && stack[0] != "UnityEngine.Debug:LogError(Object)")
				stackStr += stack[0] + "\n";

			if(stack.Length > 1)
				stackStr += stack[1] + "\n";

			if(stack.Length > 2)
				stackStr += stack[2] + "\n";

			Analytics.NewEvent("Err", 0, msg + "\n" + stackStr);
		}
	}
}
