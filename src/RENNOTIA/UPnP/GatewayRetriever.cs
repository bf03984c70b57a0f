using System;
using System.Net.NetworkInformation;
using UnityEngine;

namespace RENNOTIA.UPnP
{
    class GatewayRetriever
    {
        /// <summary>
        /// The first IPv4 gateway of an interface that is up; throws when there is none.
        /// </summary>
        public static string retrieveDefaultGatewayMac()
        {
            foreach( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() )
            {
                if( ni.OperationalStatus != OperationalStatus.Up )
                    continue;
                foreach( GatewayIPAddressInformation gw in ni.GetIPProperties().GatewayAddresses )
                    if( gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !gw.Address.Equals( System.Net.IPAddress.Any ) )
                        return gw.Address.ToString();
            }
            throw new Exception("Can't find default gateway");
        }
    }
}
