using UnityEngine;

public class GeoUtils : MonoBehaviour {
	private string country1 = "IT";
	private string country2 = "GB";
	// LAT1, LON1, LAT2, LON2 in DECIMAL GRADES

	public static float distanceBetweenCoords(float lat1, float lon1, float lat2, float lon2) {
		// from degrees to radians
		lat1 = lat1 / 57.2958f;
		lat2 = lat2 / 57.2958f;
		lon1 = lon1 / 57.2958f;
		lon2 = lon2 / 57.2958f;
		
		float a;
		// Returns only the cosine of the central angle, not a distance; 1 means the same point.
		a = ( Mathf.Sin(lat1) * Mathf.Sin(lat2) ) + ( Mathf.Cos(lat1) * Mathf.Cos(lat2) * Mathf.Cos(lon2 - lon1) ); 
		return a;
	}
	
	void OnGUI() {
		country1 = GUILayout.TextField(country1);
		country2 = GUILayout.TextField(country2);
		GUILayout.Label("Distance: "+ RENNOTIA.OGAT.CountryCodes.distance( country1, country2));
	}
	
	//Returns the distance between two locations in kilometers
	static public float distance(float lat1, float lon1, float lat2, float lon2) {
		float theta = lon1 - lon2;
		float dist = Mathf.Sin(deg2rad(lat1)) * Mathf.Sin(deg2rad(lat2)) + Mathf.Cos(deg2rad(lat1))
			* Mathf.Cos(deg2rad(lat2)) * Mathf.Cos(deg2rad(theta));
		// Float rounding can push the cosine just past 1 for equal points, and Acos would then
		// give NaN.
		dist = Mathf.Acos(Mathf.Clamp(dist, -1f, 1f));
		dist = rad2deg(dist);
		// Degrees to nautical miles (60 per degree), then to statute miles by 1.1515.
		dist = dist * 60 * 1.1515f;		
		// Miles to kilometres; one degree of arc gives about 111 km.
		dist *= 1.609344f;
		return dist;
	}
	
	/// <summary>Converts degress to radians</summary>
	static float deg2rad(float deg) {
		return (deg * Mathf.PI / 180.0f);
	}
	
	/// <summary>Converts radians to degress</summary>
	static float rad2deg(float rad) {
		return (rad / Mathf.PI * 180.0f);
	}
}
