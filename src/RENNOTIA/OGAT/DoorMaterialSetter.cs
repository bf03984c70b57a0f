/*
 * Logs a deprecation error, pointing at this component, each time it is enabled.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class DoorMaterialSetter : MonoBehaviour {
		
		private void OnEnable()
		{
			Debug.LogError("Deprecated!", this);
		}
	}
}
