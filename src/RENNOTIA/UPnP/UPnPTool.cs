/*
 * Asks the local router, over UPnP, to forward a UDP port to this machine. OpenFirewallPort finds
 * the gateway and this machine's address. getServicesFromDevice sends an SSDP search and downloads
 * the device description named in the reply, recording urlBase and routerName along the way.
 * openPortFromService then posts a SOAP AddPortMapping to the control URL of a WAN connection
 * service. The IP and PPP variants are tried independently, upnpSuccess turns true when any
 * request gets a response, and no failure reaches the caller of OpenFirewallPort.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using UnityEngine;

namespace RENNOTIA.UPnP
{
    public class UPnPTool
    {
        /// <summary>
        /// Set by openPortFromService once a mapping request returns a response; nothing here
        /// clears it.
        /// </summary>
        public bool upnpSuccess = false;

        /// <summary>
        /// Scheme, host and port that relative control URLs are appended to. It is set from the
        /// description's location and replaced by the description's URLBase element when one is
        /// present.
        /// </summary>
        string urlBase = string.Empty;
        public string routerName = string.Empty;

        public void OpenFirewallPort( int port )
        {
            Debug.Log( "[UPnP.OpenFirewallPort] port: " + port );
            try
            {
                // The setting OGAT_GATEWAY ("ip:port") replaces the default gateway and its SSDP port 1900.
                string firewallIP = Environment.GetEnvironmentVariable( "OGAT_GATEWAY" );
                if( string.IsNullOrEmpty( firewallIP ) )
                    firewallIP = GatewayRetriever.retrieveDefaultGatewayMac() + ":1900";
                // This machine's address is the local end of the route to the gateway.
                using( Socket route = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp ) )
                {
                    // Connecting a UDP socket sends nothing; it only makes the OS choose a route,
                    // so LocalEndPoint is the interface address facing the gateway.
                    route.Connect( IPEndPoint.Parse( firewallIP ) );
                    _openFirewallPort( ( (IPEndPoint)route.LocalEndPoint ).Address.ToString(), firewallIP, port );
                }
            }
            catch( Exception ex )
            {
                Debug.LogError( "[uPnP] " + ex.Message );
            }
        }

        void _openFirewallPort( string machineIP, string firewallIP, int openPort )
        {
            UnityEngine.Debug.LogWarning( "[UPnp.OpenFirewallPort] machineip:" + machineIP + " fw ip: " + firewallIP + " port: " + openPort );
            string services = getServicesFromDevice( firewallIP );

            try
            {
                // Each service type has its own catch, so a failure on the IP service still lets
                // the PPP one be tried; both are tried even after a success.
                openPortFromService( services, "urn:schemas-upnp-org:service:WANIPConnection:1", machineIP, openPort );
            }
            catch( Exception ex )
            {
                UnityEngine.Debug.LogError( "[uPnP] " + ex );
            }

            try
            {
                openPortFromService( services, "urn:schemas-upnp-org:service:WANPPPConnection:1", machineIP, openPort );
            }
            catch( Exception ex )
            {
                UnityEngine.Debug.LogError( "[uPnP] " + ex );
            }
        }

        string getServicesFromDevice( string firewallIP )
        {
            string response = string.Empty;
            try
            {
                // The SSDP discovery request is sent straight to the gateway rather than
                // multicast; MX:3 is the maximum response delay in seconds.
                string ssdpDial = "M-SEARCH * HTTP/1.1\r\nHost:" + firewallIP + "\r\nST:upnp:rootdevice\r\nMan:\"ssdp:discover\"\r\nMX:3\r\n\r\n\r\n";
                Socket sentFrom = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                IPEndPoint sendTo = IPEndPoint.Parse( firewallIP );
                // The receive waits at most 1500 ms, after which ReceiveFrom throws and the empty
                // response below ends discovery.
                sentFrom.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1500 );
                byte[] transmitBytes = Encoding.ASCII.GetBytes( ssdpDial );
                sentFrom.SendTo( transmitBytes, transmitBytes.Length, SocketFlags.None, sendTo );
                IPEndPoint sender = new IPEndPoint( IPAddress.Any, 0 );
                EndPoint tempEP = (EndPoint)sender;
                byte[] buffer = new byte[1024];
                sentFrom.ReceiveFrom( buffer, ref tempEP );
                // Decodes the whole 1024-byte buffer, so after any reply the length is 1024 and
                // the emptiness check only catches the timeout case.
                response = Encoding.ASCII.GetString( buffer );
            }
            catch // Will throw exception if no response (such as dead modem), just continue
            {
            }
            if( response.Length == 0 )
                return string.Empty;

            string locationURL = string.Empty;
            string[] rows = response.Split( new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );
            foreach( string l in rows )
            {
                if( l.ToLower().StartsWith( "location" ) )
                {
                    locationURL = l.Substring( l.IndexOf( ':' ) + 1 );
                    break;
                }
            }
            if( locationURL.Length == 0 )
                return string.Empty;

            WebClient wc = null;
            try
            {
                wc = new WebClient();
                if( wc == null )
                    throw new Exception( "webClient is NULL" );
                string services = wc.DownloadString( locationURL );
                urlBase = new Uri( locationURL.Trim() ).GetLeftPart( UriPartial.Authority );
                // Parsing may replace urlBase and sets routerName; if it throws, the catch below
                // leads to an empty return, so no port mapping is attempted.
                _parseDescXML( services );
                return services;
            }
            catch( Exception ex )
            {
                UnityEngine.Debug.LogWarning( "[uPnP.getServicesFromDevice] EXCEPTION " + ex.Message );
                if( ex.InnerException != null )
                    UnityEngine.Debug.LogWarning( "[uPnP] " + ex.InnerException.ToString() );
            }
            finally
            {
                if( wc != null )
                    wc.Dispose();
            }
            return string.Empty;
        }

        void openPortFromService( string services, string serviceType, string machineIP, int portToForward )
        {
            try
            {
                if( services.Length == 0 )
                    return;
                // The control URL is the first controlURL element after the first mention of the
                // service type, found by text search instead of XML parsing.
                int index = services.IndexOf( serviceType );
                if( index == -1 )
                    return;

                string controlURL = services.Substring( index );
                string urlBegin = "<controlURL>";
                string urlEnd = "</controlURL>";
                controlURL = controlURL.Substring( controlURL.IndexOf( urlBegin ) + urlBegin.Length );
                controlURL = controlURL.Substring( 0, controlURL.IndexOf( urlEnd ) );
                controlURL = urlBase + controlURL;

                string xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\n";
                xml += "<s:Body>\n";
                xml += "<u:AddPortMapping xmlns:u=\"" + serviceType + "\">\n";
                xml += "<NewRemoteHost></NewRemoteHost>\n";
                // Uses the same port number externally and internally, UDP only, with an empty
                // remote host and a lease of 0, which UPnP IGD treats as a mapping with no expiry.
                xml += "<NewExternalPort>" + portToForward.ToString() + "</NewExternalPort>\n";
                xml += "<NewProtocol>UDP</NewProtocol>\n";
                xml += "<NewInternalPort>" + portToForward.ToString() + "</NewInternalPort>\n";
                xml += "<NewInternalClient>" + machineIP + "</NewInternalClient>\n";
                xml += "<NewEnabled>1</NewEnabled>\n";
                xml += "<NewPortMappingDescription>NorthwindStudio</NewPortMappingDescription>\n";
                xml += "<NewLeaseDuration>0</NewLeaseDuration>\n";
                xml += "</u:AddPortMapping>\n";
                xml += "</s:Body>\n";
                xml += "</s:Envelope>\n";
                byte[] bytes = Encoding.ASCII.GetBytes( xml );
                WebRequest r = WebRequest.Create( controlURL );
                r.Method = "POST";
                r.Headers.Add( "SOAPAction", "\"" + serviceType + "#AddPortMapping\"" );
                r.ContentType = "text/xml;charset=\"utf-8\"";
                r.ContentLength = bytes.Length;
                Stream reqs = r.GetRequestStream();
                reqs.Write( bytes, 0, bytes.Length );
                reqs.Flush();
                reqs.Close();
                WebResponse wres = r.GetResponse();
                StreamReader sr = new StreamReader( wres.GetResponseStream() );
                string result = sr.ReadToEnd();
                sr.Close();
                Debug.Log( "[uPnP] Success! Set port forwarding: " + portToForward.ToString() );
                Analytics.NewEvent( "uPnP", 0, "success" );
                upnpSuccess = true;
            }
            catch( Exception ex )
            {
                Debug.LogError( "[uPnP.openPortFromService] EX: " + ex.ToString() );
                Analytics.NewEvent( "uPnP", 0, "fail" );
                // Rethrown after logging and reporting, so the per-service catch in
                // _openFirewallPort sees it.
                throw;
            }
        }

        void _parseDescXML( string xml )
        {
            var doc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities named in the
            // router's XML.
            doc.XmlResolver = null;
            doc.LoadXml( xml );
            XmlNode device = findDevicesNode( doc );
            findURLBase( doc );

            XmlNode friendlyName = findChildByName( device, "friendlyName" );
            // Throws when the description lacks a root/device/friendlyName chain, which ends
            // getServicesFromDevice with an empty result.
            this.routerName = friendlyName.FirstChild.InnerText;
        }
        XmlNode findDevicesNode( XmlDocument doc )
        {
            foreach( XmlNode node in doc.ChildNodes )
            {
                // Matches "root" case-sensitively, unlike findChildByName.
                if( node.Name != "root" )
                    continue;
                XmlNode device = findChildByName( node, "device" );
                return device;
            }

            return null;
        }
        void findURLBase( XmlDocument doc )
        {
            foreach( XmlNode node in doc.ChildNodes )
            {
                if( node.Name != "root" )
                    continue;

                XmlNode urlBaseNode = findChildByName( node, "URLBase" );
                if( urlBaseNode != null )
                    urlBase = urlBaseNode.FirstChild.InnerText;
                return;
            }
            // Reached only when the document has no root element; a root without URLBase keeps the
            // base taken from the description's location.
            throw new Exception( "Cant't find URLBase node" );
        }

        static XmlNode findChildByName( XmlNode root, string name )
        {
            foreach( XmlNode node in root.ChildNodes )
            {
                // Case-insensitive match; returns the first direct child with that name, or null.
                if( node.Name.ToLower() != name.ToLower() )
                    continue;
                return node;
            }

            return null;
        }
    }
}
