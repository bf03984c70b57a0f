/*
 * Darkens the image edges around center, and desaturate selects shader pass 1 instead of 0.
 */
using UnityEngine;
 
[ExecuteInEditMode]
[AddComponentMenu("Colorful/Fast Vignette")]
public class CC_FastVignette : CC_Base {
	public bool desaturate = false;	
	
	public Vector2 center = new Vector2(.5f, .5f);
	[Range(-100.0f, 100.0f)]
	public float sharpness  = 10.0f;
	[Range(0.0f, 100.0f)]
	public float darkness = 30.0f;
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		// Sharpness is scaled by 0.01 and darkness by 0.02, so the defaults 10 and 30 become 0.1
		// and 0.6.
		material.SetVector("_Data", new Vector4(center.x, center.y, sharpness * .01f, darkness * .02f));
		Graphics.Blit (source, destination, material, desaturate ? 1 : 0);
	}
}
