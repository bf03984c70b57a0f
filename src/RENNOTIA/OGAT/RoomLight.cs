/*
 * Marker component with no behaviour of its own.
 */
using UnityEngine;


namespace RENNOTIA.OGAT
{
	public class RoomLight : MonoBehaviour 
	{
	}
}
