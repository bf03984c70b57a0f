using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	/// <summary>
	/// Resets a car whose wheels have not all touched the ground for over ten seconds, but only
	/// while a player is inside.
	/// </summary>
	public class CarRespawner : MonoBehaviour
	{
		private Car car;

		public float elapsed = 0f;

		private void OnEnable()
		{
			car = GetComponent<Car>();
		}

		private void Update()
		{
			if (car.playerInside == null) return;

			// Controllo se l'auto è per aria (anche una sola ruota), se lo è incremento il tempo altrimenti lo azzero
			if (car.FL_tyre.touchingGround == false ||
				car.FR_tyre.touchingGround == false ||
				car.RL_tyre.touchingGround == false ||
				car.RR_tyre.touchingGround == false)
			{
				elapsed += Time.deltaTime;
			}
			else
			{
				elapsed = Mathf.Max(0, Time.deltaTime);
			}

			// elapsed is a public field, so it can also be read or changed from outside this
			// component.
			if (elapsed > 10)
			{
				Debug.Log("Devo ripristinare l'auto!");

				// Resetta la posizione
				var pos = car.rb.position;
				// The car is lifted 3 units so the reset does not leave it inside the ground.
				pos.y += 3;
				car.rb.MovePosition(pos);

				// Resetta la rotazione, pero' tengo la Y
				var rot = transform.localEulerAngles;
				rot.x = 0;
				rot.z = 0;
				transform.eulerAngles = rot;

				// Disabilito il controllo del tempo
				elapsed = 0;
			}
		}
	}
}
