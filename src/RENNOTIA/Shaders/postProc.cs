/*
 * An image effect that runs for every rendered frame, also in edit mode: it copies saturation,
 * tint and the black and white input levels from currentSettings into the material, then blits
 * source to destination through it.
 */
using UnityEngine;

namespace RENNOTIA.Shaders{
	[ExecuteInEditMode]
	[AddComponentMenu("Image Effects/Studio/PostProc")]
	public class PostProc: CC_Base
	{
		[System.Serializable]
		public class PPSettings
		{
			public float in_black = 0;
			public float saturation = 1.0f;
			public Color tint = Color.white;
			public float in_white = 1.0f;
		}

		public enum Mode
		{
			GUARD,THIEF,ZOMBIE
		}
		public PPSettings currentSettings;

		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			material.SetFloat("_Saturation",currentSettings.saturation);
			material.SetColor("_Tint",currentSettings.tint);
			material.SetFloat("in_black",currentSettings.in_black);
			material.SetFloat("in_white",currentSettings.in_white);
			Graphics.Blit (source, destination, material);
		}
	}
}
