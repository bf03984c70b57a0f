/*
 * Simulates one wheel per physics step: a downward raycast finds ground contact and surface, a
 * spring-damper pushes the body along the smoothed ground normal, and side and drive forces act at
 * the wheel. Forces are added only when the car is local, but every copy still computes contact,
 * grip and slip, which the sound and respawn scripts read. Update spins and lowers the wheel mesh
 * from that state. The raycast must run before the suspension step, because the suspension reads
 * the ray length and contact flag it has just set.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	public class Tyre : MonoBehaviour
	{
		public Car car;
		public TyreSettings settings;

		public float torque;
		public float brakeForce;
		public float realTorque;

		public Transform gfx;
		public float gfxRot;
		public float slipAngle;
		public float fwdSlip;
		public float wheelAngVel = 0;
		public float suspSpringForce;
		public ParticleSystem particleDust;

		public bool onTarmac = false;
		public bool touchingGround = true;

		private Vector3 lastPos = Vector3.zero;
		private Vector3 tyreVel = Vector3.zero;
		public Vector3 tyreRelVel = Vector3.zero;

		public float tyreRadius = 0.4f;
		public float tyreOffset = 0.2f;

		/// <summary>
		/// Stays within 0 to 1, because it starts at 1 and only ever moves toward a clamped target;
		/// the skid sound uses 1 - grip.
		/// </summary>
		public float grip = 1;
		public float gripMult = 1;

		/// <summary>
		/// -1000 means no step has run yet; the first suspension step copies the current length, so
		/// damping starts at zero.
		/// </summary>
		public float suspPrevLength = -1000f;
		public float suspCurLength = 0f;

		/**
		 * Riduzione della lunghezza massima dell'ammortizzatore
		 */
		public float suspLenghtReduction = 0f;

		public LayerMask raycastMask;

		private Ray ray;
		private RaycastHit hit;
		public float _rayALength = 0;
		/// <summary>
		/// Stays -1 until OnEnable looks up the layer named Tarmac.
		/// </summary>
		private int layerTarmac = -1;

		private Vector3 _terrainNormal = Vector3.zero;
	
		private void OnEnable()
		{
			layerTarmac = LayerMask.NameToLayer("Tarmac");
		}

		void Start()
		{
			lastPos = transform.position;
		}

		private void FixedUpdate()
		{
			// Se non sono su asfalto e sto andando veloce, puoi frenare più forte
			if (!onTarmac)
			{
				// Off tarmac, 4000 is added above 20 kph and subtracted below -20 kph, so the
				// extra braking follows the direction of travel.
				if (car.kph > 20)
				{
					brakeForce += 4000f;
				}
				else if (car.kph < -20)
				{
					brakeForce -= 4000f;
				}
			}

			// Drive and brake combine into one signed value: torque 3000 with brakeForce 4000
			// pushes with -1000.
			realTorque = torque - brakeForce;

			_updateRaycasts();
			_calcSuspensionForce();

			// real velocity of tyre
			Vector3 pos   = transform.position;
			// This is a displacement per physics step, not per second, so the forces below that
			// use it scale with the step length.
			tyreVel       = pos - lastPos;
			lastPos       = pos;
			tyreRelVel    = transform.InverseTransformDirection(tyreVel);

			// Grounded only. Slip angle is the sideways share of local velocity as an angle: a
			// normalized x of 0.5 gives 30 degrees, and zero velocity gives 0.
			if(touchingGround)
			{
				// slip angle
				slipAngle = Mathf.Asin(tyreRelVel.normalized.x) * Mathf.Rad2Deg;
					
				// wheel's angular velocity
				float vel     = wheelAngVel + 0.0001f * (realTorque);
				// The torque term is added and then removed, so the net effect is clamping the
				// previous spin to zero or above before a 2% decay.
				vel           = Mathf.Max(0, vel - 0.0001f*(realTorque));
				wheelAngVel   = vel * 0.98f;
				// Keeps the spin from being exactly zero.
				if(Mathf.Approximately(wheelAngVel, 0))
					wheelAngVel = 0.0000001f;
					
				// forward wheel lag
				float fwd = Mathf.Lerp(0.6f,0.8f,grip);

				// Free-rolling spin from local forward speed: 2 units per step with radius 0.4
				// gives 5. The spin moves 60% to 80% of the way there, more with higher grip.
				float wheelAngVelHost = tyreRelVel.z / tyreRadius;
				wheelAngVel   = Mathf.Lerp(wheelAngVel, wheelAngVelHost, fwd);
					
				// forward slip
				fwdSlip = (wheelAngVel*tyreRadius - tyreRelVel.z) / Mathf.Abs(tyreRelVel.z);
				fwdSlip = Mathf.Clamp(fwdSlip, -1, 1);
				fwdSlip = 1;

				Vector3 appPoint = transform.position;

				// side friction
				{
					// Pushes against sideways motion in proportion to grip: at grip 0.5 with
					// sideFrictionMaxForce 100000, a sideways motion of 0.01 gives a force of 500.
					float friction  = grip * settings.sideFrictionMaxForce;
					Vector3 sideFriction = tyreRelVel.x * transform.right * -friction;

					// Only the local car adds forces, and forces with a magnitude of 0.01 or less
					// are skipped.
					if(car.isLocal && sideFriction.magnitude > 0.01f)
					{
						car.rb.AddForceAtPosition(sideFriction, appPoint);
					}
				}

				// adjust friction by slip angle
				float gripBySlipAngle = settings.sideGripBySlipAngle.Evaluate( Mathf.Abs(slipAngle) );
				// Target grip is the slip-angle curve times the speed curve, then scaled by
				// gripMult and clamped to 0..1, with a further 25% cut off tarmac.
				gripBySlipAngle *= settings.gripBySpeed.Evaluate( Mathf.Abs(car.kph) );

				// change grip with different environmental situations
				gripBySlipAngle =  Mathf.Clamp01(gripBySlipAngle * gripMult);
				if (!onTarmac)
				{
					gripBySlipAngle *= 0.75f;
				}

				// Il grip lo stabilizzo (Falso rispetto la fisica, ma quando vuoi divertirti non ti frega un...)
				grip = Mathf.Lerp(grip, gripBySlipAngle, 0.9f);

				// forward/reverse
				Vector3 fwdVect = transform.forward;
				// Flattening the forward vector keeps the drive force horizontal while the wheel
				// is pitched on a slope.
				fwdVect.y = 0;
				fwdVect.Normalize();

				// Drive force is the signed torque scaled by grip along that flat forward
				// direction.
				Vector3 forwardFriction = fwdSlip * realTorque * grip * fwdVect;

				if(car.isLocal && forwardFriction.sqrMagnitude > 0.001f)
				{
					car.rb.AddForceAtPosition(forwardFriction, appPoint);
				}
			}


			if (particleDust != null)
			{
				float emission = 0.0f;
				if (touchingGround)
				{
					float speed = car.kph / 100.0f;
					// Dust rises as grip falls below 0.7 and as speed grows: at 50 kph and grip
					// 0.5, emission is 0.2 × 50 = 10. Reverse speed clamps to 0 emission.
					emission = Mathf.Max(0, (0.7f - grip) * Mathf.Lerp(0.0f, 100, speed));
				}

				particleDust.emissionRate = emission;
			}
		}
		
		void Update()
		{
			// Adds the spin each frame as degrees and wraps it into 0..360, so the angle stays
			// bounded.
			gfxRot += wheelAngVel * Mathf.Rad2Deg;
			while(gfxRot > 360) gfxRot -= 360;
			while(gfxRot < 0) gfxRot += 360;
			
			Vector3 angles    = gfx.localEulerAngles;
			angles.x          = gfxRot;
			angles.y          = 0;
			angles.z          = 0;
			gfx.localEulerAngles = angles;

			// Eseguo l'animazione della ruota su Y.
			var pos = gfx.localPosition;
			// Simplifies to -suspCurLength, so the mesh sits lower as the spring extends: a length
			// of 0.3 places it at -0.3.
			pos.y =  -(settings.susp_maxLength) + (settings.susp_maxLength - suspCurLength);
			gfx.localPosition = pos;
		}
		
		void _updateRaycasts()
		{
			// Reaches the fully extended spring plus the wheel radius: with the defaults, 0.5 +
			// 0.4 = 0.9.
			float len         = settings.susp_maxLength + tyreRadius;

			ray.direction     = -transform.up;

			Vector3 totalHitNormal = Vector3.zero;

			touchingGround    = false;
			// The ray starts tyreOffset to the wheel's left.
			ray.origin        = transform.position - transform.right * tyreOffset;
			// On a hit, the spring length eases halfway toward the hit distance minus the radius:
			// a hit at 0.7 with radius 0.4 moves it toward 0.3.
			if(Physics.Raycast(ray, out hit, len, raycastMask))
			{
				// Se non siamo on-air
				_rayALength = Mathf.Lerp(_rayALength, hit.distance - tyreRadius, 0.5f);
				touchingGround = true;
				totalHitNormal += hit.normal;

				// Only the Tarmac layer counts as tarmac; with no hit, onTarmac keeps its last
				// value.
				if(hit.collider.gameObject.layer == layerTarmac)
					onTarmac = true;
				else
					onTarmac     = false;
			}

			if (touchingGround == false)
			{
				// Se siamo on-air, l'ammortizzatore va verso la sua estensione massima.
				_rayALength = Mathf.Lerp(_rayALength, len - tyreRadius, 0.5f);
			}

			// With no hit the sum is zero, and Normalize leaves it zero, so in the air the
			// smoothed normal shrinks 10% per step.
			totalHitNormal.Normalize();

			// Easing 10% per step makes the suspension direction, and its strength, build up over
			// several steps after landing, starting from zero.
			_terrainNormal = Vector3.Lerp(_terrainNormal, totalHitNormal, 0.1f);
		}

		void _calcSuspensionForce()
		{
			suspCurLength   = _rayALength;
			
			// Se non ho mai calcolato la sospensione uso la lunghezza corrente.
			if(suspPrevLength == -1000f)
			{
				suspPrevLength = suspCurLength;
			}
			
			// sospension force
			float X         = Mathf.Max(0, settings.susp_maxLength - suspLenghtReduction) - suspCurLength;
			float V         = suspPrevLength - suspCurLength;
			// With stiffness 0.2, damper 1, rest length 0.5 and an unchanged length of 0.3, susp =
			// 0.2 × 0.2 = 0.04. It is then scaled by this tyre's own suspSpringForce, not the one
			// in settings.
			float susp      = settings.suspStiffness*X + settings.suspDamper*V;
			
			suspPrevLength  = suspCurLength;

			// Calcolo di applicazione della forza
			if(touchingGround)
			{
				// Subtracting the normal times -0.1 puts the force point 0.1 above the wheel along
				// the normal.
				Vector3 appPoint = transform.position - _terrainNormal * -0.1f;

				// Forza di contrasto in base alla normale del terreno.
				Vector3 V3 = _terrainNormal * susp * suspSpringForce;

				if(car.isLocal && V3.magnitude > 0.01f)
				{
					car.rb.AddForceAtPosition(V3, appPoint);
				}
			}
		}
	}
}
