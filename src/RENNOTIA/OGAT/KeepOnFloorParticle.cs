/*
 * Snaps the object's height to the floor below plus floorOffset every frame, or only once when
 * onShotOnly is set. The ray starts 1 unit above the object and reaches 100 units, and finding no
 * floor deactivates the whole GameObject.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class KeepOnFloorParticle : MonoBehaviour {
	
		public float floorOffset;
		private Ray _floorRay = new Ray(Vector3.zero, new Vector3(0, -1, 0));
		private RaycastHit _floorRaycastHit;
		[HideInInspector] public float _floorY;
		public LayerMask floorLayerMask;
		
		public bool onShotOnly = false;
	
		void Update () {
			_placeOnFloor(false);
			// Disabling after the first placement turns onShotOnly into a one-time snap.
			if(onShotOnly) enabled = false;
		}
		
		private void _computeFloorHeight() {
			Vector3 floorPos = transform.position;
			floorPos.y ++;
			_floorRay.origin = floorPos;
			if ( Physics.Raycast( _floorRay, out _floorRaycastHit, 100.0f, floorLayerMask ) ) {
				_floorY = _floorRaycastHit.point.y;
				
			} else {
				Debug.Log( "Non ho trovato floor" );
				this.gameObject.SetActive( false );
			}
		}
			
		private void _placeOnFloor(bool smooth) {
			_computeFloorHeight();
			Vector3 pos = transform.position;
			if(smooth) {
				pos.y = Mathf.Lerp(pos.y, _floorY + floorOffset, 0.25f);
			} else {
				pos.y = _floorY + floorOffset;
			}
			transform.position = pos;
		}
	
	}
}
