/*
 * Deactivates this object at start unless the ShowGrass preference, defaulting to 1, equals 1.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class TerrainEnabler : MonoBehaviour 
	{
	    void Start ()
	    {
	        gameObject.SetActive((PlayerPrefs.GetInt("ShowGrass", 1) == 1));
	    }
	}
}
