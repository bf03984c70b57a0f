/*
 * Holds a rigidbody on the ground each physics step while its netPlayer has no car. A downward ray
 * from 50 units above finds the nearest floor, and the body eases toward that floor plus
 * floorOffset. Any hit on the "Slowdown" layer sets the actor's bushSlowdown flag.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class KeepOnFloor : MonoBehaviour {
	
		public float floorOffset;
		private Ray _floorRay = new Ray(Vector3.zero, new Vector3(0, -1, 0));
		public float _floorY;
		public LayerMask floorLayerMask;
		private int slowdownLayer = -1;
		public NetPlayer netPlayer;
		
		void OnEnable() {
			slowdownLayer = LayerMask.NameToLayer("Slowdown");
		}
		
		void Start() {
			Actor a = GetComponent<Actor>();
			if(a != null) netPlayer = a.netPlayer;
		}
	
		void FixedUpdate () {
			if(netPlayer != null && netPlayer.car != null) return;
			
			_placeOnFloor(true);
		}
		
		/// <summary>
		/// Casts 100 units down from 50 above the body, so floor up to 50 units below is found.
		/// avgTerrainHeight holds the smallest hit distance so far. If there are only slowdown hits
		/// or no hits, _floorY keeps its previous value.
		/// </summary>
		private void _computeFloorHeight() {
			Vector3 floorPos = this.rigidbody.position;
			floorPos.y += 50;
			_floorRay.origin = floorPos;
			float avgTerrainHeight = float.PositiveInfinity;
			
			netPlayer.actor.bushSlowdown = false;
			
			RaycastHit[] hits = Physics.RaycastAll(_floorRay, 100f, floorLayerMask);
			for(int i=0; i<hits.Length; i++) {
				
				if(hits[i].collider.gameObject.layer == slowdownLayer) {
					netPlayer.actor.bushSlowdown = true;
				} else {
					
					if(hits[i].distance < avgTerrainHeight) {
						avgTerrainHeight = hits[i].distance;
						_floorY = hits[i].point.y;
					}
					
				}
				
				
			}
		}
			
		private void _placeOnFloor(bool smooth) {
			_computeFloorHeight();
			Vector3 pos = this.rigidbody.position;
			if(smooth) {
				// Moves a quarter of the remaining gap each step, e.g. y 2 toward a target of 0
				// becomes 1.5.
				pos.y = Mathf.Lerp(pos.y, _floorY + floorOffset, 0.25f);
			} else {
				pos.y = _floorY + floorOffset;
			}
			this.rigidbody.position = pos;
		}
	
	}
}
