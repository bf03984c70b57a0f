/*
 * Renders a camera into a render texture and shows it as the main texture of the target's
 * material.
 */
using UnityEngine;

public class TextureFromCamera : MonoBehaviour {
	
	public Camera cam;
	public Transform target;
	
	public RenderTexture renderTexture;
	public Vector2 textureSize = new Vector2(512,512);
	public int depth = 16;
	/// <summary>
	/// Fills unset references with the main camera and this transform; Awake calls it too, so
	/// components added at runtime get the same defaults.
	/// </summary>
	void Reset () {
		if (!cam) {
			cam = Camera.main;
		}
		if (!target) {
			target = transform;
		}
	}
	void Awake () {
		Reset ();
	}
	void Start () {
		if (!renderTexture) {
			renderTexture = new RenderTexture((int)textureSize.x,(int)textureSize.y,depth);
			renderTexture.name = "TextureFromCamera_"+cam.name;
			renderTexture.Create();
		}
		
		cam.targetTexture = renderTexture;
		target.renderer.material.mainTexture = renderTexture;
	}
	
	void OnDisable () {
		renderTexture.DiscardContents();
		renderTexture.Release();
	}
}
