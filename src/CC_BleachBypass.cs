/*
 * Applies the shader to the camera image with _Amount as strength; at zero the image is copied
 * unchanged and no material is built.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Bleach Bypass")]
public class CC_BleachBypass : CC_Base {
	[Range(0.0f, 1.0f)]
	public float amount = 1.0f;			
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		if (amount == 0.0f) {
			Graphics.Blit (source, destination);
			return;
		}
		material.SetFloat("_Amount", amount);
		Graphics.Blit (source, destination, material);
	}
}
