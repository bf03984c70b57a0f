/*
 * Holds one AnimationCurve field, dist, and no behaviour.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarCamDistanceBySpeed : MonoBehaviour {
		public AnimationCurve dist;
	}
}
