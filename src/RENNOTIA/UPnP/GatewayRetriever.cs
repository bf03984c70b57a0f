using System;
using System.Net.NetworkInformation;
using UnityEngine;

namespace RENNOTIA.UPnP
{
    class GatewayRetriever
    {
        /// <summary>
        /// Always throws; callers get an exception rather than a gateway address.
        /// </summary>
        public static string retrieveDefaultGatewayMac()
        {
            throw new Exception("Can't find default gateway");
        }
    }
}
