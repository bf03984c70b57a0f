/*
 * Exception carrying a message, optionally wrapping the exception that caused it.
 */
using System;

namespace ZENDEVEX
{
    [Serializable]
    public class ApiException : Exception
    {
        /// <summary>
        /// Passes null as the inner exception, so InnerException stays unset.
        /// </summary>
        public ApiException(string message) : base(message, null)
        {
        }

        public ApiException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
