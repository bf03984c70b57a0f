/*
 * Plots the last 1024 values passed to append as a green line with a value label. The line is
 * drawn in screen space with immediate-mode GL over a dark backing rect. rend uses GUI calls, so
 * it belongs in an OnGUI pass.
 */
using UnityEngine;

using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
internal class Graph {
	  /// <summary>
	  /// Shared by all graphs and built on the first rend from an inline shader with alpha blending
	  /// and no depth writes or culling. It is hidden and never saved.
	  /// </summary>
	  static Material lineMaterial = null;
	  static void CreateLineMaterial() {
	    if (!lineMaterial) {
			Debug.Log("Creo line mat");
	      lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {" +
	        "SubShader { Pass {" +
	        "     Blend SrcAlpha OneMinusSrcAlpha" +
	        "     ZWrite Off Cull Off Fog { Mode Off }" +
	        "     BindChannels {" +
	        "      Bind \"vertex\", vertex Bind \"color\", color }" +
	        "} } }" );
	      lineMaterial.hideFlags = HideFlags.HideAndDontSave;
	      lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
	    }
	  }
		
		
	public float minVal = 0f;
	public float maxVal;
	public bool autoMinMax = true;
	public Rect rect = new Rect(0,0,400,100);

	RingBuffer<float> buffer = new RingBuffer<float>(1024);
		
	public string label = "Value";
	public Graph(string label) {
		this.label = label;
	}
		
	public void rend(Texture2D allWhite) {

		GUI.color = new Color(0,0,0,0.8f);
		GUI.DrawTexture(rect, allWhite, ScaleMode.StretchToFill, true);
			
		CreateLineMaterial();
        GL.PushMatrix();
		lineMaterial.SetPass(0);
		GL.LoadOrtho();

		float lastVal = 0;

		// GL ortho runs from 0 to 1 with y up, while rect is in GUI pixels with y down, so this is
		// the rect's bottom edge in GL units.
		float startY = (Screen.height-rect.height - rect.y)/Screen.height;
		GL.Begin(GL.LINES);
		GL.Color(Color.green);

		float minV = float.PositiveInfinity;
		float maxV = float.NegativeInfinity;
		
		int ringSize = buffer.data.Length;
		float lastX = float.PositiveInfinity;
		float lastY = float.PositiveInfinity;
		for(int i=0; i<ringSize; i++) {
			// Starts at writePos and wraps, visiting all ring slots in order.
			int d = (buffer.writePos + i)%ringSize;
			
			// Spreads 1024 samples across rect.width pixels, then divides by the screen width.
			// With a width of 400, sample 512 lands 200 px right of rect.x.
			float x = (i / (ringSize / rect.width) + rect.x) / Screen.width;
			// Maps minVal to the rect's bottom and maxVal to its top.
			float y = (((buffer.data[d] - minVal) / (maxVal - minVal))*rect.height);
			
			
			y = y/Screen.height;
			y += startY;

			
			minV = Mathf.Min(minV, buffer.data[d]);
			maxV = Mathf.Max(maxV, buffer.data[d]);
			
			// The first sample only sets the start point, and each later sample adds a segment
			// from the previous point.
			if(lastX != float.PositiveInfinity) {
				GL.Vertex3(lastX,lastY, 0);
				GL.Vertex3(x,y, 0);
			}
			
			lastX = x;
			lastY = y;
			lastVal = buffer.data[d];
		}
		
		if(autoMinMax) {
			// Limits move 10 percent per draw toward the min and max seen in this pass, so the
			// scale follows the data without jumping.
			minVal = Mathf.Lerp(minVal, minV, 0.1f);
			maxVal = Mathf.Lerp(maxVal, maxV, 0.1f);
		}
			
			GL.Color(Color.white);
			GL.End();
			GL.PopMatrix();
			
			GUI.color = Color.white;
			// Shows the last value visited in the loop.
			GUI.Label(new Rect(rect.x, rect.y, 200, 25), label+": "+lastVal.ToString("f2"));
		}

		public void append(float val) {
			buffer.push(val);
		}
}
}
