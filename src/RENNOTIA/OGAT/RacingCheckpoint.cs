/*
 * Invisible trigger in a chain of lap checkpoints for the local player's car. Entering it counts
 * only when the previous checkpoint holds the passed flag, which then moves to this one, so
 * checkpoints must be hit in chain order. The checkpoint marked isFirst sends each lap time to the
 * server.
 */
using UnityEngine;
using RENNOTIA.OGAT.Car;

namespace RENNOTIA.OGAT
{
    public class RacingCheckpoint : MonoBehaviour
    {
        public RacingCheckpoint previousCheckpoint;
        public bool passed = false;
        public float passedTime = 0;
        public float lapTime = 0;
        public bool isFirst = false;
        public int numLaps = 0;

        int _actorLayer;

        void OnEnable()
        {
            _actorLayer = LayerMask.NameToLayer("actors");
            // Hides the trigger's mesh so the checkpoint volume is invisible in play.
            GetComponent<Renderer>().enabled = false;
        }

        void CheckPoint(RENNOTIA.OGAT.Car.Car car)
        {

            // Requires previousCheckpoint to be assigned. The passed flag moves forward one link,
            // so with A (first), B, C, only a car arriving at A after C counts.
            if (previousCheckpoint.passed)
            {
                passed = true;
                previousCheckpoint.passed = false;
                // lapTime is the time since this checkpoint last fired; on its first firing
                // passedTime is 0, so it equals the time since startup.
                lapTime = Time.realtimeSinceStartup - passedTime;
                passedTime = Time.realtimeSinceStartup;
                numLaps++;

                if (isFirst)
                {
                    Server.sendGameMsgToServer(car.playerInside, "LapTime", lapTime.ToString(), string.Empty, string.Empty);
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if( other.gameObject.layer == _actorLayer)
            {
                if (other.CompareTag("Player"))
                {
                    return;
                }

                if (other.GetComponent<Actor>() != null)
                {
                    //only checks other's actor because this is an AI racing script, will have to mod if we want human racers to be checked too
                    return;
                }

                // Expects the collider two levels below the Car root.
                RENNOTIA.OGAT.Car.Car car = other.transform.parent.parent.GetComponent<RENNOTIA.OGAT.Car.Car>();
                
                if (car != null)
                {
                    // Only the local player's car counts, and a checkpoint already holding the
                    // flag ignores re-entry.
                    if (car.playerInside == NetPlayer.myNetPlayer && !passed)
                    {
                        CheckPoint(car);
                    }
                }
            }
        }
    }

}
