// Stand-in for the engine's legacy networking front end (Network, RPCMode, RPC attribute, connection enums).
using System;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }

	public enum NetworkConnectionError
	{
		InternalDirectConnectFailed = -5,
		EmptyConnectTarget = -4,
		IncorrectParameters = -3,
		CreateSocketOrThreadFailure = -2,
		AlreadyConnectedToAnotherServer = -1,
		NoError = 0,
		ConnectionFailed = 15,
		TooManyConnectedPlayers = 18,
		RSAPublicKeyMismatch = 21,
		ConnectionBanned = 22,
		InvalidPassword = 23,
		NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71,
		NATPunchthroughFailed = 73
	}

	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

	public enum ConnectionTesterStatus
	{
		Error = -2,
		Undetermined = -1,
		PrivateIPNoNATPunchthrough = 0,
		PrivateIPHasNATPunchThrough = 1,
		PublicIPIsConnectable = 2,
		PublicIPPortBlocked = 3,
		PublicIPNoServerStarted = 4,
		LimitedNATPunchthroughPortRestricted = 5,
		LimitedNATPunchthroughSymmetric = 6,
		NATpunchthroughFullCone = 7,
		NATpunchthroughAddressRestrictedCone = 8
	}

	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class RPCAttribute : Attribute
	{
	}

	public static class Network
	{
		public static string incomingPassword = string.Empty;
		public static float sendRate = 15f;
		public static bool isMessageQueueRunning = true;
		public static int minimumAllocatableViewIDs = 100;
		public static string natFacilitatorIP = "127.0.0.1";
		public static int natFacilitatorPort = 50005;
		public static string proxyIP = string.Empty;
		public static int proxyPort;
		public static bool useProxy;
		public static string connectionTesterIP = "127.0.0.1";
		public static int connectionTesterPort = 10737;

		public static int maxConnections { get { return NetCore.maxConnections; } set { NetCore.maxConnections = value; } }
		public static bool isServer { get { return NetCore.peerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return NetCore.peerType == NetworkPeerType.Client; } }
		public static NetworkPeerType peerType { get { return NetCore.peerType; } }
		public static NetworkPlayer player { get { return NetCore.localPlayer; } }
		public static NetworkPlayer[] connections { get { return NetCore.Connections(); } }
		public static double time { get { return NetCore.Time(); } }

		/// <summary>
		/// useNat is ignored here; in Unity it makes the server use NAT punchthrough through the
		/// facilitator.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat) { return NetCore.InitializeServer(connections, listenPort); }

		public static NetworkConnectionError Connect(string IP, int remotePort) { return NetCore.Connect(new string[] { IP }, remotePort, string.Empty); }
		public static NetworkConnectionError Connect(string IP, int remotePort, string password) { return NetCore.Connect(new string[] { IP }, remotePort, password); }
		public static NetworkConnectionError Connect(string[] IPs, int remotePort) { return NetCore.Connect(IPs, remotePort, string.Empty); }
		public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password) { return NetCore.Connect(IPs, remotePort, password); }
		public static NetworkConnectionError Connect(HostData hostData) { return NetCore.Connect(hostData.ip, hostData.port, string.Empty); }
		public static NetworkConnectionError Connect(HostData hostData, string password) { return NetCore.Connect(hostData.ip, hostData.port, password); }

		public static void Disconnect() { NetCore.Disconnect(); }
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) { NetCore.CloseConnection(target, sendDisconnectionNotification); }

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group) { return NetCore.NetInstantiate(prefab, position, rotation, group); }
		public static void Destroy(NetworkViewID viewID) { NetCore.NetDestroy(viewID); }
		public static void Destroy(GameObject gameObject) { NetCore.NetDestroy(gameObject); }
		public static void DestroyPlayerObjects(NetworkPlayer playerID) { NetCore.DestroyPlayerObjects(playerID); }
		public static void RemoveRPCs(NetworkViewID viewID) { NetCore.RemoveRPCs(viewID); }
		public static void RemoveRPCs(NetworkPlayer playerID) { NetCore.RemoveRPCs(playerID, -1); }
		public static void RemoveRPCs(NetworkPlayer playerID, int group) { NetCore.RemoveRPCs(playerID, group); }
		public static NetworkViewID AllocateViewID() { return NetCore.AllocateViewID(); }

		public static int GetAveragePing(NetworkPlayer player) { return NetCore.GetAveragePing(player); }
		/// <summary>
		/// Every connection test here answers PublicIPIsConnectable at once, while Unity runs a
		/// real test and returns Undetermined until it has a result.
		/// </summary>
		public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.PublicIPIsConnectable; }
		public static ConnectionTesterStatus TestConnection(bool forceTest) { return ConnectionTesterStatus.PublicIPIsConnectable; }
		public static ConnectionTesterStatus TestConnectionNAT() { return ConnectionTesterStatus.PublicIPIsConnectable; }
		public static ConnectionTesterStatus TestConnectionNAT(bool forceTest) { return ConnectionTesterStatus.PublicIPIsConnectable; }
		/// <summary>
		/// Always true in this stub, while Unity checks whether the machine actually has a public
		/// address.
		/// </summary>
		public static bool HavePublicAddress() { return true; }
		/// <summary>
		/// SetSendingEnabled and SetLevelPrefix keep nothing in this stub, while in Unity they
		/// decide which groups send to which players and set the prefix put on view IDs.
		/// </summary>
		public static void SetSendingEnabled(int group, bool enabled) { }
		public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled) { }
		public static void SetLevelPrefix(int prefix) { }
	}
}
