/*
 * Colours, positions and switches the sun light on this object and a separate moon light, all from
 * one cycle value in 0..1 read through inspector curves. It runs in edit mode too, so changes to
 * the curves or the cycle show in the editor.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	[ExecuteInEditMode]
	public class DayNightCycle : MonoBehaviour {

		[Range(0,1)]
		public float    cycle;

		public float cycleOffset;
		public AnimationCurve sun_strength;

		public Light moon_light;

		[Header("___Debug___")]
		public float debug_hour;
		public float cycle_pos;

		[Header("___Moon light___")]
		public AnimationCurve moon_intensity;

		[Header("___Ambient light___")]
		public AnimationCurve amb_r;
		public AnimationCurve amb_g;
		public AnimationCurve amb_b;

		[Header("___Sun light___")]
		public AnimationCurve sun_r;
		public AnimationCurve sun_g;
		public AnimationCurve sun_b;

		[Header("___NON TOCCARE___")]
		public AnimationCurve sun_animX;
		public AnimationCurve sun_animY;

		public Color current_ambient = Color.black;
		public Color current_sun = Color.black;

		void Update()
		{
			// The offset wraps once: a cycle of 0.8 plus an offset of 0.3 gives 0.1.
			cycle_pos = cycle + cycleOffset;

			if (cycle_pos > 1)
				cycle_pos--;

			current_ambient.r = amb_r.Evaluate(cycle_pos);
			current_ambient.g = amb_g.Evaluate(cycle_pos);
			current_ambient.b = amb_b.Evaluate(cycle_pos);

			RenderSettings.ambientLight = current_ambient;


			current_sun.r = sun_r.Evaluate(cycle_pos);
			current_sun.g = sun_g.Evaluate(cycle_pos);
			current_sun.b = sun_b.Evaluate(cycle_pos);

			light.color = current_sun;

			float power = sun_strength.Evaluate(cycle_pos);
			light.intensity = Mathf.Clamp01(power);

			          power = moon_intensity.Evaluate(cycle_pos);
			moon_light.intensity = Mathf.Clamp01(power);


			Vector3 sun_pos = Vector3.zero;
			
			// The path curves are scaled to a radius of 10 around the parent's origin, and the
			// light then turns to face the world origin.
			sun_pos.x = sun_animX.Evaluate(cycle_pos) * 10f;
			sun_pos.y = sun_animY.Evaluate(cycle_pos) * 10f;

			// Inverto le due luci, quando una e' sopra, l'altra e' sotto 
			light.enabled = sun_pos.y >= 0;
			// At a height of exactly 0, both lights are on.
			moon_light.enabled = sun_pos.y <= 0;

			transform.localPosition = sun_pos;
			transform.LookAt(Vector3.zero);
			// Minutes of the day from the un-offset cycle: cycle_pos 0.6 with offset 0.1 gives 720
			// minutes, hour 12. A negative result wraps by one day.
			int t = (int)(1440.0f*(this.cycle_pos-cycleOffset));
			if(t<0)
				t+=1440;
			this.debug_hour = t/60;
		}
	}
}
