/*
 * Holds a single inspector-edited curve and has no behaviour of its own.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	public class SteeringBySpeed : MonoBehaviour {
		
		public AnimationCurve curve;
		
	}
}
