/*
 * Each frame, moves the light to this object's position plus the offset and clears its rotation.
 */
using UnityEngine;

public class FlareLightOffset : MonoBehaviour
{
	public Transform lightTrans;

	public Vector3 offset = Vector3.zero;

	private void Update()
	{
		this.lightTrans.position = base.transform.position + this.offset;
		this.lightTrans.rotation = Quaternion.identity;
	}
}
