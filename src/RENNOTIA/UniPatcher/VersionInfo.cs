using UnityEngine;

namespace RENNOTIA.UniPatcher
{
    /// <summary>
    /// Class that represents the local version of the content files.
    /// </summary>
    public class VersionInfo : MonoBehaviour
    {
        /// <summary>
        /// Stores the current local revision number of the content files. Defaults to 0.
        /// </summary>
        public int revisionNumber = 0;
        /// <summary>
        /// Stores the current local micro number of the content files. Defaults to 0.
        /// </summary>
        public int micro = 0;
    }
}
