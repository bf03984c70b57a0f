/*
 * Overlays a shifted copy of the camera image, mixed in by amount.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Double Vision")]
public class CC_DoubleVision : CC_Base {
	public Vector2 displace = new Vector2(.7f, 0);
	[Range(0.0f, 1.0f)]
	public float amount = 1.0f;			
		
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		if(amount == 0.0f) {
			Graphics.Blit (source, destination);
			return;
		}
			
		// Displace is given in pixels and divided by screen size into UV units; for example, 0.7
		// on a 1400-wide screen gives 0.0005.
		material.SetVector("_Displace", new Vector2(displace.x / Screen.width, displace.y / Screen.height));
		material.SetFloat("_Amount", amount);
		Graphics.Blit (source, destination, material);			
	}
}
