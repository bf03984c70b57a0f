// Stand-in for the engine's Ping (round-trip time to an address; loopback answers at once with 0 ms).
namespace UnityEngine
{
	public sealed class Ping
	{
		readonly string _ip;
		int _time;

		public Ping(string address)
		{
			_ip = address ?? string.Empty;
			// Only this machine is reachable in this stand-in: loopback answers in 0 ms, anything else is unknown (-1).
			_time = (_ip == "127.0.0.1" || _ip == "localhost" || _ip == "::1") ? 0 : -1;
		}

		public bool isDone { get { return true; } }
		public int time { get { return _time; } }

		public void DestroyPing() { }
	}
}
