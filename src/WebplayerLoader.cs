/*
 * Displays a centered loading percentage while the _main level streams in; once streaming reaches
 * 1, it loads _main, logging and recording the elapsed time on the web player, and disables
 * itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class WebplayerLoader : MonoBehaviour 
{
	public GUISkin guiskin;

	List<string> levels = new List<string>();

	/// <summary>
	/// Prevents LoadLevel from being issued more than once before the component is disabled.
	/// </summary>
	bool loadingMain = false;

	void Start()
	{
		Debug.Log("==== WEBPLAYER LOADER ====");
		levels.Add("_main");
		levels.Add("_empty");
		
		levels.Add("MP02");
		levels.Add("MP03");
		levels.Add("MP04");
		levels.Add("MP08");
		levels.Add("MP09");
		
		levels.Add("SC01");
		levels.Add("SC02");
		
		levels.Add("AR01");
		
		levels.Add("Racing_01");
		
		
		levels.Add("VRMP01");
		levels.Add("VRMP02");
		levels.Add("VRMP03");
		levels.Add("VRMP04");
		levels.Add("VRMP05");
		levels.Add("VRMP06");
		
		levels.Add("MapEditor_empty");
	}

	void Update()
	{
    	// Progress is compared with exactly 1, meaning the level is fully streamed.
    	if(!loadingMain && UnityEngine.Application.GetStreamProgressForLevel("_main") == 1)
		{
			if (Application.isWebPlayer)
			{
				Debug.Log("Time to load _main: " + Time.realtimeSinceStartup);
				RENNOTIA.Analytics.NewEvent("LoadMain", Time.realtimeSinceStartup, Time.realtimeSinceStartup.ToString());
			}

     		loadingMain = true;
     		UnityEngine.Application.LoadLevel("_main");
     		this.enabled = false;
    	}
	}

	void OnGUI() 
	{	
	    GUI.skin = guiskin;
	    // Flexible spaces on both sides of full-screen vertical and horizontal groups center the
	    // label.
	    GUILayout.BeginVertical(GUILayout.MinHeight(Screen.height));
	    GUILayout.FlexibleSpace();
	    GUILayout.BeginHorizontal(GUILayout.MinWidth(Screen.width));
	    GUILayout.FlexibleSpace();
	        
	    float pr = UnityEngine.Application.GetStreamProgressForLevel("_main");
	    
	    // For example, a progress of 0.456 shows as 46%.
	    GUILayout.Label(string.Format("Loading... {0}%", Mathf.RoundToInt(pr * 100)), "H1");
	    
	    
	    GUILayout.FlexibleSpace();
	    GUILayout.EndHorizontal();    
	    GUILayout.FlexibleSpace();
	    GUILayout.EndVertical();
	}
}
