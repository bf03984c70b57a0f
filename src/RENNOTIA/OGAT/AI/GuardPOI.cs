/*
 * Marker component; PatrolBehaviour collects every instance in the scene as a patrol destination.
 */
using UnityEngine;


namespace RENNOTIA.OGAT.AI
{
	public class GuardPOI : MonoBehaviour 
	{
	}
}
