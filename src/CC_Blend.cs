/*
 * Blends a texture over the camera image using the shader pass chosen by mode; with no texture or
 * zero amount the image passes through unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Blend")]
public class CC_Blend : CC_Base {
	public Texture texture;
	public int mode = 0;
	[Range(0.0f, 1.0f)]
	public float amount = 1.0f;		
		
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		if (texture == null || amount == 0.0f) {
			Graphics.Blit (source, destination);
			return;
		}
		
		material.SetTexture("_OverlayTex", texture);		
		material.SetFloat("_Amount", amount);		
		Graphics.Blit (source, destination, material, mode);
	}
}
