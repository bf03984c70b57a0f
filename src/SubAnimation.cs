/*
 * A reusable tween for a RectTransform. Start or Instant arms it, and each Update call advances a
 * normalised time by deltaTime/duration, maps it through curve, and blends a position offset, a
 * scale and image colours between their start and end values. The owner must call Init once and
 * then Update every frame.
 */
using UnityEngine;

[System.Serializable]
public class SubAnimation
{
	[SerializeField][HideInInspector]
	private RectTransform rt;
	public bool active = false;

	public AnimationCurve curve;

	public float duration = 1.0f;

	// Pos
	[Header("Position")]
	public bool usePos = false;
	public Vector2 posStart = Vector2.zero;
	public Vector2 posEnd = Vector2.zero;

	[SerializeField][HideInInspector]
	private Vector2 origPos = Vector2.zero;

	// Scale
	[Header("Scale")]
	public bool useScale = false;
	public RectTransform scaleTarget;
	public Vector2 scaleStart = Vector2.one;
	public Vector2 scaleEnd = Vector2.one;

	[Header("Color")]
	public bool useColor = false;
	
	public ColorAnim[] colorAnims;
	[System.Serializable]
	public class ColorAnim
	{
		public UnityEngine.UI.Image image;
		public Color colorStart;
		public Color colorEnd;
	}


	/// <summary>
	/// A value of -1 means idle, and Update returns at once.
	/// </summary>
	float normTime = -1.0f;

	public void Init(RectTransform rt)
	{
		this.rt = rt;
		origPos = rt.anchoredPosition;
	}

	public void Start()
	{
		normTime = 0.0f;
		active = true;
	}

	public void Instant()
	{
		// From 0.999, the next Update jumps past 1 and applies the curve value there; the Update
		// after that finishes the animation.
		normTime = 0.999f;
		active = true;
	}


	public void Update()
	{
		if(normTime < 0.0f)
			return;


		if(normTime > 1.0f)
		{
			// The pose was applied on the previous call, so this call only marks the animation
			// finished; active drops one frame after the last change.
			normTime = -1.0f;
			active = false;
			return;
		}



		normTime += Time.deltaTime / duration;

		float val = curve.Evaluate(normTime);

		if(usePos)
		{
			Vector2 posS;

			// Position is an offset added to the position captured in Init. For example, posStart
			// (0,0), posEnd (0,20) and val 0.5 give origPos plus (0,10).
			posS.x = (posEnd.x - posStart.x) * val + posStart.x;
			posS.y = (posEnd.y - posStart.y) * val + posStart.y;
			
			rt.anchoredPosition = posS + origPos;
		}	
		
		// Scale is applied to scaleTarget rather than rt, and z is forced to 1.
		if(useScale)
		{
			Vector3 scaleS;

			scaleS.x = (scaleEnd.x - scaleStart.x) * val + scaleStart.x;
			scaleS.y = (scaleEnd.y - scaleStart.y) * val + scaleStart.y; 				
			scaleS.z = 1.0f;
			
			scaleTarget.localScale = scaleS;
		}

		if(useColor)
		{
			for(int i =0;i < colorAnims.Length;i++)
			{
				ColorAnim a = colorAnims[i];

				// Entries with a null image are skipped.
				if(a.image == null)
					continue;

				a.image.color = Color.Lerp(a.colorStart,a.colorEnd,val);
			}
		}
	}


}
