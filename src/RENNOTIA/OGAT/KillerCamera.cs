/*
 * Takes one snapshot from the killer's viewpoint. After shotDelay the camera is parented to the
 * killer's actor at zero offset and renders once under ambientCol lighting, then the ambient light
 * and parent are restored. Nothing happens on a dedicated server.
 */
using UnityEngine;
using System.Collections;

namespace RENNOTIA.OGAT {
	public class KillerCamera : MonoBehaviour
	{
		public Camera cam;
		
		public float shotDelay = 0.2f;
		public Color ambientCol = new Color(0.2f, 0.25f, 0.35f, 1f);
		
		public void doKillerPhoto(NetPlayer killer) {
			if(Config.dedicated_server_active) return;
			StartCoroutine(_doPhoto(killer));
		}
		
		private IEnumerator _doPhoto(NetPlayer killer) {
			yield return new WaitForSeconds(shotDelay);
			Transform oldParent = transform.parent;
			transform.parent = killer.actor.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			
			Color oldAmbient = RenderSettings.ambientLight;
			RenderSettings.ambientLight = ambientCol;
			
			// The camera is enabled only around the manual Render call, so it draws a single
			// frame.
			cam.enabled = true;
			cam.Render();
			cam.enabled = false;
			
			RenderSettings.ambientLight = oldAmbient;
			transform.parent = oldParent;
		}
	}
}
