// Stand-in for a UPnP internet gateway device (the home router): answers SSDP M-SEARCH, serves its device description and keeps WANIPConnection port mappings; loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace OGAT.Router
{
	public static class Program
	{
		const string usage = "usage: Router [--ssdp PORT] [--http PORT]";
		const string serviceType = "urn:schemas-upnp-org:service:WANIPConnection:1";
		const string deviceType = "urn:schemas-upnp-org:device:InternetGatewayDevice:1";
		const string uuid = "uuid:4f474154-0000-4000-8000-000000000001";

		static int ssdpPort = 19000;
		static int httpPort = 19001;

		static readonly object _lock = new object();
		static readonly List<Mapping> _mappings = new List<Mapping>();

		class Mapping
		{
			public string remoteHost;
			public int externalPort;
			public string protocol;
			public int internalPort;
			public string internalClient;
			public bool enabled;
			public string description;
			public int leaseDuration;

			public override string ToString()
			{
				return protocol + " " + externalPort + " -> " + internalClient + ":" + internalPort + " " + description;
			}
		}

		public static int Main(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (i + 1 < args.Length && args[i] == "--ssdp") ssdpPort = int.Parse(args[++i]);
				else if (i + 1 < args.Length && args[i] == "--http") httpPort = int.Parse(args[++i]);
				else
				{
					Console.Error.WriteLine(usage);
					return 2;
				}
			}

			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
			http.Start();
			UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));
			Thread ssdp = new Thread(() => _ssdpLoop(udp));
			ssdp.IsBackground = true;
			ssdp.Start();
			_log("[router] SSDP on udp 127.0.0.1:" + ssdpPort + ", description on http://127.0.0.1:" + httpPort + "/rootDesc.xml");

			while (true)
			{
				HttpListenerContext ctx = http.GetContext();
				try
				{
					_serve(ctx);
				}
				catch (Exception e)
				{
					_log("[router] " + e.Message);
					try { ctx.Response.Abort(); } catch { }
				}
			}
		}

		static void _log(string line)
		{
			lock (_lock) Console.WriteLine(line);
		}

		// ---- SSDP ----

		static void _ssdpLoop(UdpClient udp)
		{
			while (true)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] data;
				try
				{
					data = udp.Receive(ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				string msg = Encoding.ASCII.GetString(data);
				string[] lines = msg.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
				if (!lines[0].StartsWith("M-SEARCH * HTTP/1.1", StringComparison.OrdinalIgnoreCase))
					continue;
				string man = _header(lines, "MAN");
				string st = _header(lines, "ST");
				if (man == null || man.Trim('"') != "ssdp:discover" || st == null)
					continue;
				if (st != "ssdp:all" && st != "upnp:rootdevice" && st != uuid && st != deviceType && st != serviceType)
					continue;
				string usn = st == uuid ? uuid : uuid + "::" + st;
				// The reply goes out as soon as the search arrives. A real UPnP device waits a
				// random time of up to the MX header's seconds before answering; this ignores MX.
				string reply = "HTTP/1.1 200 OK\r\n"
					+ "CACHE-CONTROL: max-age=1800\r\n"
					+ "EXT:\r\n"
					+ "LOCATION: http://127.0.0.1:" + httpPort + "/rootDesc.xml\r\n"
					+ "SERVER: OGAT-Router/1.0 UPnP/1.0\r\n"
					+ "ST: " + st + "\r\n"
					+ "USN: " + usn + "\r\n"
					+ "\r\n";
				byte[] bytes = Encoding.ASCII.GetBytes(reply);
				udp.Send(bytes, bytes.Length, from);
				_log("[router] M-SEARCH " + st + " from " + from);
			}
		}

		static string _header(string[] lines, string name)
		{
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0 && string.Equals(lines[i].Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
					return lines[i].Substring(colon + 1).Trim();
			}
			return null;
		}

		// ---- HTTP: description, control, mappings ----

		static void _serve(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			string path = req.Url.AbsolutePath;
			// Only the root description is served. The SCPDURL (/WANIPCn.xml) and eventSubURL
			// (/evt/IPConn) that the description lists get 404 here, whereas a real gateway serves
			// the service description and accepts event subscriptions there.
			if (req.HttpMethod == "GET" && path == "/rootDesc.xml")
				_reply(ctx, 200, "text/xml; charset=\"utf-8\"", _description());
			else if (req.HttpMethod == "POST" && path == "/ctl/IPConn")
				_control(ctx);
			else if (req.HttpMethod == "GET" && path == "/mappings")
			{
				StringBuilder sb = new StringBuilder();
				lock (_lock)
					foreach (Mapping m in _mappings)
						sb.Append(m.ToString()).Append('\n');
				_reply(ctx, 200, "text/plain; charset=utf-8", sb.ToString());
			}
			else
				_reply(ctx, 404, "text/plain; charset=utf-8", "not found\n");
		}

		static void _reply(HttpListenerContext ctx, int status, string contentType, string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = contentType;
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		static string _description()
		{
			return "<?xml version=\"1.0\"?>\r\n"
				+ "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">"
				+ "<specVersion><major>1</major><minor>0</minor></specVersion>"
				+ "<URLBase>http://127.0.0.1:" + httpPort + "</URLBase>"
				+ "<device>"
				+ "<deviceType>" + deviceType + "</deviceType>"
				+ "<friendlyName>OGAT stand-in router</friendlyName>"
				+ "<manufacturer>OGAT</manufacturer>"
				+ "<modelName>Router stand-in</modelName>"
				+ "<UDN>" + uuid + "</UDN>"
				+ "<deviceList><device>"
				+ "<deviceType>urn:schemas-upnp-org:device:WANDevice:1</deviceType>"
				+ "<friendlyName>WANDevice</friendlyName>"
				+ "<UDN>" + uuid + "-wan</UDN>"
				+ "<deviceList><device>"
				+ "<deviceType>urn:schemas-upnp-org:device:WANConnectionDevice:1</deviceType>"
				+ "<friendlyName>WANConnectionDevice</friendlyName>"
				+ "<UDN>" + uuid + "-wanconn</UDN>"
				+ "<serviceList><service>"
				+ "<serviceType>" + serviceType + "</serviceType>"
				+ "<serviceId>urn:upnp-org:serviceId:WANIPConn1</serviceId>"
				+ "<SCPDURL>/WANIPCn.xml</SCPDURL>"
				+ "<controlURL>/ctl/IPConn</controlURL>"
				+ "<eventSubURL>/evt/IPConn</eventSubURL>"
				+ "</service></serviceList>"
				+ "</device></deviceList>"
				+ "</device></deviceList>"
				+ "</device>"
				+ "</root>\r\n";
		}

		static void _control(HttpListenerContext ctx)
		{
			string body;
			using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				body = sr.ReadToEnd();

			XmlElement action = null;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(body);
				XmlNode bodyNode = doc.DocumentElement == null ? null : doc.DocumentElement["Body", "http://schemas.xmlsoap.org/soap/envelope/"];
				if (bodyNode != null)
					foreach (XmlNode n in bodyNode.ChildNodes)
						if (n is XmlElement) { action = (XmlElement)n; break; }
			}
			catch (XmlException)
			{
			}

			string soapAction = (ctx.Request.Headers["SOAPAction"] ?? string.Empty).Trim().Trim('"');
			if (action == null || action.NamespaceURI != serviceType || soapAction != serviceType + "#" + action.LocalName)
			{
				_fault(ctx, 401, "Invalid Action");
				return;
			}

			// AddPortMapping is the only action handled. Any other, such as DeletePortMapping or
			// GetExternalIPAddress, gets fault 401, unlike a real WANIPConnection service, which
			// provides them.
			if (action.LocalName == "AddPortMapping")
				_addPortMapping(ctx, action);
			else
				_fault(ctx, 401, "Invalid Action");
		}

		static string _arg(XmlElement action, string name)
		{
			foreach (XmlNode n in action.ChildNodes)
				if (n is XmlElement && n.LocalName == name)
					return n.InnerText.Trim();
			return null;
		}

		static void _addPortMapping(HttpListenerContext ctx, XmlElement action)
		{
			string remoteHost = _arg(action, "NewRemoteHost");
			string externalPort = _arg(action, "NewExternalPort");
			string protocol = _arg(action, "NewProtocol");
			string internalPort = _arg(action, "NewInternalPort");
			string internalClient = _arg(action, "NewInternalClient");
			string enabled = _arg(action, "NewEnabled");
			string description = _arg(action, "NewPortMappingDescription");
			string lease = _arg(action, "NewLeaseDuration");

			Mapping m = new Mapping();
			IPAddress client;
			if (remoteHost == null || description == null
				|| !int.TryParse(externalPort, out m.externalPort) || m.externalPort < 0 || m.externalPort > 65535
				|| !int.TryParse(internalPort, out m.internalPort) || m.internalPort < 1 || m.internalPort > 65535
				|| (protocol != "TCP" && protocol != "UDP")
				|| (enabled != "0" && enabled != "1")
				|| !int.TryParse(lease, out m.leaseDuration) || m.leaseDuration < 0
				|| !IPAddress.TryParse(internalClient ?? string.Empty, out client) || client.AddressFamily != AddressFamily.InterNetwork)
			{
				_fault(ctx, 402, "Invalid Args");
				return;
			}
			if (m.externalPort == 0)
			{
				_fault(ctx, 716, "WildCardNotPermittedInExtPort");
				return;
			}
			m.remoteHost = remoteHost;
			m.protocol = protocol;
			m.internalClient = client.ToString();
			m.enabled = enabled == "1";
			m.description = description;

			lock (_lock)
			{
				int at = _mappings.FindIndex(x => x.protocol == m.protocol && x.externalPort == m.externalPort && x.remoteHost == m.remoteHost);
				if (at >= 0 && _mappings[at].internalClient != m.internalClient)
				{
					_fault(ctx, 718, "ConflictInMappingEntry");
					return;
				}
				// The lease duration is only stored and never counted down, so a mapping stays
				// until the process ends. A real gateway removes a mapping when its non-zero lease
				// runs out.
				if (at >= 0)
					_mappings[at] = m;
				else
					_mappings.Add(m);
			}
			_log("[router] AddPortMapping " + m);
			_reply(ctx, 200, "text/xml; charset=\"utf-8\"", _envelope("<u:AddPortMappingResponse xmlns:u=\"" + serviceType + "\"/>"));
		}

		static void _fault(HttpListenerContext ctx, int code, string description)
		{
			_log("[router] fault " + code + " " + description);
			_reply(ctx, 500, "text/xml; charset=\"utf-8\"", _envelope(
				"<s:Fault><faultcode>s:Client</faultcode><faultstring>UPnPError</faultstring><detail>"
				+ "<UPnPError xmlns=\"urn:schemas-upnp-org:control-1-0\"><errorCode>" + code + "</errorCode>"
				+ "<errorDescription>" + description + "</errorDescription></UPnPError></detail></s:Fault>"));
		}

		static string _envelope(string inner)
		{
			return "<?xml version=\"1.0\"?>\r\n"
				+ "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">"
				+ "<s:Body>" + inner + "</s:Body></s:Envelope>\r\n";
		}
	}
}
