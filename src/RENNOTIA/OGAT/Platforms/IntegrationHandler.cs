using UnityEngine;

using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT.Platforms
{
    public class IntegrationHandler : MonoBehaviour
    {
        public GameObject zendevex;
        void Awake()
        {
            // Switching the object on triggers ZendeVexIntegration.Awake and its auto login.
            zendevex.SetActive(true);

        }

    }
}
