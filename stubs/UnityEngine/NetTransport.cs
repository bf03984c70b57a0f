// Stand-in for the engine's legacy network layer internals: TCP transport on loopback, message routing, view registry.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// One TCP connection. A reader thread turns frames into main-thread work; a writer thread drains the send queue.
	// Frame: int32 little-endian payload length, then the payload (first byte = message kind).
	internal sealed class NetConn
	{
		internal readonly TcpClient tcp;
		internal int playerIndex = -1;
		internal bool accepted;
		internal string address = "127.0.0.1";
		internal int port;
		readonly BlockingCollection<byte[]> _out = new BlockingCollection<byte[]>();
		volatile bool _closed;
		internal readonly int session;

		internal NetConn(TcpClient tcp, int session)
		{
			this.tcp = tcp;
			this.session = session;
			tcp.NoDelay = true;
			IPEndPoint ep = tcp.Client.RemoteEndPoint as IPEndPoint;
			if (ep != null) { address = ep.Address.MapToIPv4().ToString(); port = ep.Port; }
		}

		internal void Start(Action<NetConn, byte[]> onFrame, Action<NetConn> onClosed)
		{
			NetworkStream s = tcp.GetStream();
			Thread r = new Thread(() =>
			{
				try
				{
					BinaryReader br = new BinaryReader(s);
					while (!_closed)
					{
						int len = br.ReadInt32();
						byte[] payload = br.ReadBytes(len);
						if (payload.Length < len) break;
						onFrame(this, payload);
					}
				}
				catch (Exception) { }
				bool was = _closed;
				Close();
				if (!was) onClosed(this);
			});
			r.IsBackground = true;
			r.Name = "net-read";
			r.Start();
			Thread w = new Thread(() =>
			{
				try
				{
					foreach (byte[] f in _out.GetConsumingEnumerable())
					{
						byte[] len = BitConverter.GetBytes(f.Length);
						s.Write(len, 0, 4);
						s.Write(f, 0, f.Length);
					}
					s.Flush();
				}
				catch (Exception) { }
				try { tcp.Close(); } catch (Exception) { }
			});
			w.IsBackground = true;
			w.Name = "net-write";
			w.Start();
		}

		internal void Send(byte[] payload)
		{
			if (_closed) return;
			try { _out.Add(payload); } catch (InvalidOperationException) { }
		}

		// Sends what is queued, then closes.
		internal void Close()
		{
			if (_closed) return;
			_closed = true;
			try { _out.CompleteAdding(); } catch (Exception) { }
		}
	}

	internal static class NetCore
	{
		// message kinds
		const byte M_Hello = 1, M_Welcome = 2, M_Refuse = 3, M_Instantiate = 4, M_Destroy = 5, M_Rpc = 6, M_State = 7, M_Bye = 8, M_RemoveRpcsView = 9, M_RemoveRpcsPlayer = 10;
		// RPC targets (>= 0: one player index)
		const int T_Server = -1, T_Others = -2, T_All = -3;

		internal static NetworkPeerType peerType = NetworkPeerType.Disconnected;
		internal static NetworkPlayer localPlayer = new NetworkPlayer(-1);
		internal static int maxConnections;
		internal static int listenPort;

		static int _session;
		static readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
		static TcpListener _listener;
		static NetConn _server;                                           // client side: the link to the server
		static readonly Dictionary<int, NetConn> _clients = new Dictionary<int, NetConn>();   // server side: accepted clients by player index
		static int _nextPlayerIndex = 1;
		static string _serverAddress = "127.0.0.1";
		static int _serverPort;
		static int _nextViewId = 1;
		static readonly Dictionary<int, NetworkView> _views = new Dictionary<int, NetworkView>();
		static readonly List<Buffered> _buffer = new List<Buffered>();       // server side: replayed to newcomers
		static float _syncTimer;
		static readonly Dictionary<string, List<MethodInfo>> _methodCache = new Dictionary<string, List<MethodInfo>>();

		sealed class Buffered
		{
			internal bool isInstantiate;
			internal int viewId;       // RPC: its view; instantiate: first view id
			internal int viewCount;
			internal int sender;
			internal int group;
			internal byte[] frame;
		}

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.FrameStart += Frame;
			Engine.ResetHooks += Reset;
		}

		internal static void Post(Action a) { _inbox.Enqueue(a); }

		static void PostFromNet(int session, Action a)
		{
			_inbox.Enqueue(() => { if (session == _session) a(); });
		}

		// ---------------- frame / reset ----------------

		static void Frame()
		{
			int n = _inbox.Count;
			Action a;
			for (int i = 0; i < n && Network.isMessageQueueRunning && _inbox.TryDequeue(out a); i++)
			{
				try { a(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
			SyncState();
		}

		static void Reset()
		{
			CloseAll();
			Action a;
			while (_inbox.TryDequeue(out a)) { }
			_views.Clear();
			_sceneViews.Clear();
			_methodCache.Clear();
			Network.incomingPassword = string.Empty;
			Network.sendRate = 15f;
			Network.isMessageQueueRunning = true;
			Network.minimumAllocatableViewIDs = 100;
			Network.natFacilitatorIP = "127.0.0.1";
			Network.natFacilitatorPort = 50005;
			Network.proxyIP = string.Empty;
			Network.proxyPort = 0;
			Network.useProxy = false;
			Network.connectionTesterIP = "127.0.0.1";
			Network.connectionTesterPort = 10737;
		}

		static void CloseAll()
		{
			_session++;
			if (_listener != null) { try { _listener.Stop(); } catch (Exception) { } _listener = null; }
			if (_server != null) { _server.Close(); _server = null; }
			foreach (NetConn c in _clients.Values) c.Close();
			_clients.Clear();
			_buffer.Clear();
			peerType = NetworkPeerType.Disconnected;
			localPlayer = new NetworkPlayer(-1);
			_nextPlayerIndex = 1;
			_nextViewId = 1;
			_syncTimer = 0f;
			maxConnections = 0;
			listenPort = 0;
		}

		/// <summary>
		/// Message timestamps come from this peer's own game time, which nothing here keeps in step
		/// between peers. Unity stamps messages with a network clock that clients align with the
		/// server.
		/// </summary>
		internal static double Time() { return UnityEngine.Time._time; }

		// ---------------- peers ----------------

		internal static NetworkPlayer[] Connections()
		{
			if (peerType == NetworkPeerType.Server)
			{
				List<NetworkPlayer> l = new List<NetworkPlayer>();
				foreach (NetConn c in _clients.Values) if (c.accepted) l.Add(new NetworkPlayer(c.playerIndex));
				l.Sort((x, y) => x.index.CompareTo(y.index));
				return l.ToArray();
			}
			if (peerType == NetworkPeerType.Client) return new NetworkPlayer[] { new NetworkPlayer(0) };
			return new NetworkPlayer[0];
		}

		internal static string PlayerAddress(int index)
		{
			NetConn c;
			if (peerType == NetworkPeerType.Server && _clients.TryGetValue(index, out c)) return c.address;
			if (peerType == NetworkPeerType.Client && index == 0) return _serverAddress;
			return "127.0.0.1";
		}

		internal static int PlayerPort(int index)
		{
			NetConn c;
			if (peerType == NetworkPeerType.Server && index == 0) return listenPort;
			if (peerType == NetworkPeerType.Server && _clients.TryGetValue(index, out c)) return c.port;
			if (peerType == NetworkPeerType.Client && index == 0) return _serverPort;
			return 0;
		}

		/// <summary>
		/// Fixed values rather than measurements: 0 for this peer, 1 for any connected peer and -1
		/// otherwise. Unity measures the real round-trip time.
		/// </summary>
		internal static int GetAveragePing(NetworkPlayer p)
		{
			if (p == localPlayer) return 0;
			if (peerType == NetworkPeerType.Server && _clients.ContainsKey(p.index)) return 1;
			if (peerType == NetworkPeerType.Client && p.index == 0) return 1;
			return -1;
		}

		internal static NetworkConnectionError InitializeServer(int connections, int port)
		{
			if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			CloseAll();
			// Listens on the loopback address only, so only processes on this machine can join.
			// Unity's legacy server accepts remote clients, and over UDP rather than TCP.
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			try { l.Start(); }
			catch (SocketException ex)
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + ex.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			_listener = l;
			maxConnections = connections;
			listenPort = ((IPEndPoint)l.LocalEndpoint).Port;
			peerType = NetworkPeerType.Server;
			localPlayer = new NetworkPlayer(0);
			_nextViewId = 1;
			int session = _session;
			Thread t = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient tc = l.AcceptTcpClient();
						NetConn c = new NetConn(tc, session);
						c.Start(OnFrame, OnClosed);
					}
				}
				catch (Exception) { }
			});
			t.IsBackground = true;
			t.Name = "net-accept";
			t.Start();
			Broadcast("OnServerInitialized", null);
			return NetworkConnectionError.NoError;
		}

		internal static NetworkConnectionError Connect(string[] ips, int port, string password)
		{
			if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			if (ips == null || ips.Length == 0 || string.IsNullOrEmpty(ips[0])) return NetworkConnectionError.EmptyConnectTarget;
			CloseAll();
			peerType = NetworkPeerType.Connecting;
			_serverPort = port;
			int session = _session;
			string[] targets = (string[])ips.Clone();
			string pw = password ?? string.Empty;
			Task.Run(() =>
			{
				foreach (string ip in targets)
				{
					TcpClient tc = new TcpClient();
					try
					{
						if (!tc.ConnectAsync(ip, port).Wait(5000)) { tc.Close(); continue; }
					}
					catch (Exception) { tc.Close(); continue; }
					NetConn c = new NetConn(tc, session);
					PostFromNet(session, () =>
					{
						_server = c;
						_serverAddress = ip;
					});
					c.Start(OnFrame, OnClosed);
					MemoryStream ms; BinaryWriter w = Begin(M_Hello, out ms);
					w.Write(pw);
					c.Send(ms.ToArray());
					return;
				}
				PostFromNet(session, () =>
				{
					peerType = NetworkPeerType.Disconnected;
					Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				});
			});
			return NetworkConnectionError.NoError;
		}

		internal static void Disconnect()
		{
			if (peerType == NetworkPeerType.Disconnected) return;
			bool wasConnected = peerType != NetworkPeerType.Connecting;
			byte[] bye = Begin(M_Bye).ToArray();
			if (_server != null) _server.Send(bye);
			foreach (NetConn c in _clients.Values) c.Send(bye);
			NetworkPeerType was = peerType;
			CloseAll();
			_views.Clear();
			// as in the engine, isServer/isClient still tell during the callback what this peer was
			peerType = was;
			if (wasConnected) Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			peerType = NetworkPeerType.Disconnected;
		}

		internal static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			if (peerType == NetworkPeerType.Client && target.index == 0) { Disconnect(); return; }
			if (peerType != NetworkPeerType.Server) return;
			NetConn c;
			if (!_clients.TryGetValue(target.index, out c)) return;
			if (sendDisconnectionNotification) c.Send(Begin(M_Bye).ToArray());
			c.Close();
			_clients.Remove(target.index);
			if (c.accepted) Broadcast("OnPlayerDisconnected", target);
		}

		// ---------------- incoming frames (background threads) ----------------

		static void OnFrame(NetConn c, byte[] payload)
		{
			PostFromNet(c.session, () => Handle(c, payload));
		}

		static void OnClosed(NetConn c)
		{
			PostFromNet(c.session, () =>
			{
				if (peerType == NetworkPeerType.Server)
				{
					if (c.playerIndex >= 0 && _clients.ContainsKey(c.playerIndex) && _clients[c.playerIndex] == c)
					{
						_clients.Remove(c.playerIndex);
						if (c.accepted) Broadcast("OnPlayerDisconnected", new NetworkPlayer(c.playerIndex));
					}
				}
				else if (c == _server)
				{
					bool wasConnected = peerType == NetworkPeerType.Client;
					CloseAll();
					_views.Clear();
					if (wasConnected) Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
					else Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				}
			});
		}

		// Main thread: apply one message.
		static void Handle(NetConn c, byte[] payload)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(payload));
			byte kind = r.ReadByte();
			if (peerType == NetworkPeerType.Server)
			{
				if (kind == M_Hello) { ServerHello(c, r.ReadString()); return; }
				if (!c.accepted) return;
				switch (kind)
				{
					case M_Bye:
						c.Close();
						if (_clients.ContainsKey(c.playerIndex) && _clients[c.playerIndex] == c)
						{
							_clients.Remove(c.playerIndex);
							Broadcast("OnPlayerDisconnected", new NetworkPlayer(c.playerIndex));
						}
						break;
					case M_Instantiate:
						ApplyInstantiate(r, payload, c.playerIndex);
						break;
					case M_Destroy:
						{
							int id = r.ReadInt32();
							DestroyHere(id);
							DropBufferedInstantiate(id);
							Relay(payload, c.playerIndex);
						}
						break;
					case M_Rpc:
						ServerRpc(r, payload, c.playerIndex);
						break;
					case M_State:
						{
							int id = r.ReadInt32();
							byte[] data = r.ReadBytes(r.ReadInt32());
							ApplyState(id, data, c.playerIndex);
							Relay(payload, c.playerIndex);
						}
						break;
					case M_RemoveRpcsView:
						DropBufferedRpcs(r.ReadInt32());
						break;
					case M_RemoveRpcsPlayer:
						{
							int p = r.ReadInt32();
							DropBufferedRpcs(p, r.ReadInt32());
						}
						break;
				}
				return;
			}
			if (c != _server) return;
			switch (kind)
			{
				case M_Welcome:
					localPlayer = new NetworkPlayer(r.ReadInt32());
					// The client numbers its own views from a fixed block that starts at its
					// player index times NetworkViewID.IdRange plus one, and never asks the server
					// for ids. Unity's server hands clients view-id pools, sized by
					// minimumAllocatableViewIDs.
					_nextViewId = localPlayer.index * NetworkViewID.IdRange + 1;
					peerType = NetworkPeerType.Client;
					Broadcast("OnConnectedToServer", null);
					break;
				case M_Refuse:
					{
						NetworkConnectionError err = (NetworkConnectionError)r.ReadInt32();
						CloseAll();
						Broadcast("OnFailedToConnect", err);
					}
					break;
				case M_Bye:
					CloseAll();
					_views.Clear();
					Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
					break;
				case M_Instantiate:
					ApplyInstantiate(r, payload, -1);
					break;
				case M_Destroy:
					DestroyHere(r.ReadInt32());
					break;
				case M_Rpc:
					{
						int id = r.ReadInt32();
						string name = r.ReadString();
						int sender = r.ReadInt32();
						r.ReadInt32();
						double ts = r.ReadDouble();
						object[] args = ReadArgs(r);
						Deliver(id, name, args, sender, ts);
					}
					break;
				case M_State:
					{
						int id = r.ReadInt32();
						byte[] data = r.ReadBytes(r.ReadInt32());
						int sender = r.ReadInt32();
						ApplyState(id, data, sender);
					}
					break;
			}
		}

		static void ServerHello(NetConn c, string password)
		{
			if (c.accepted) return;
			NetworkConnectionError err = NetworkConnectionError.NoError;
			string want = Network.incomingPassword ?? string.Empty;
			if (want.Length > 0 && password != want) err = NetworkConnectionError.InvalidPassword;
			else if (AcceptedCount() >= maxConnections) err = NetworkConnectionError.TooManyConnectedPlayers;
			if (err != NetworkConnectionError.NoError)
			{
				MemoryStream ms; BinaryWriter w = Begin(M_Refuse, out ms);
				w.Write((int)err);
				c.Send(ms.ToArray());
				c.Close();
				return;
			}
			c.playerIndex = _nextPlayerIndex++;
			c.accepted = true;
			_clients[c.playerIndex] = c;
			MemoryStream ms2; BinaryWriter w2 = Begin(M_Welcome, out ms2);
			w2.Write(c.playerIndex);
			c.Send(ms2.ToArray());
			foreach (Buffered b in _buffer) c.Send(b.frame);
			Broadcast("OnPlayerConnected", new NetworkPlayer(c.playerIndex));
		}

		static int AcceptedCount()
		{
			int n = 0;
			foreach (NetConn c in _clients.Values) if (c.accepted) n++;
			return n;
		}

		// Server: send a frame to every accepted client except one player index.
		static void Relay(byte[] frame, int except)
		{
			foreach (NetConn c in _clients.Values) if (c.accepted && c.playerIndex != except) c.Send(frame);
		}

		static void SendToServerOrClients(byte[] frame)
		{
			if (peerType == NetworkPeerType.Server) Relay(frame, -1);
			else if (peerType == NetworkPeerType.Client && _server != null) _server.Send(frame);
		}

		// ---------------- callbacks ----------------

		// Sends a message to every active script, once per GameObject, as the engine does for network events.
		internal static void Broadcast(string message, object arg)
		{
			HashSet<GameObject> seen = new HashSet<GameObject>();
			foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (mb == null || mb.gameObject == null || !seen.Add(mb.gameObject)) continue;
				if (arg == null) mb.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
				else mb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		// ---------------- views ----------------

		internal static NetworkViewID AllocateViewID()
		{
			if (peerType != NetworkPeerType.Server && peerType != NetworkPeerType.Client)
			{
				Debug.LogError("Can't allocate a view ID while not connected.");
				return NetworkViewID.unassigned;
			}
			return new NetworkViewID(_nextViewId++);
		}

		internal static void SetViewID(NetworkView v, NetworkViewID id)
		{
			if (v._viewID.id != 0 && _views.ContainsKey(v._viewID.id) && _views[v._viewID.id] == v) _views.Remove(v._viewID.id);
			v._viewID = id;
			if (id.id != 0) _views[id.id] = v;
		}

		static NetworkView FindView(int id)
		{
			NetworkView v;
			if (_views.TryGetValue(id, out v))
			{
				if (v != null && v._viewID.id == id) return v;
				_views.Remove(id);
			}
			// Views placed in the scene get their id from their place in the hierarchy, the same on every peer.
			if (id < 0)
			{
				if (_sceneViews.TryGetValue(id, out v) && v != null && v._viewID.id == 0 && SceneId(v) == id) return v;
				foreach (NetworkView sv in Object.FindObjectsOfType<NetworkView>())
				{
					if (sv._viewID.id != 0 || SceneId(sv) != id) continue;
					_sceneViews[id] = sv;
					return sv;
				}
			}
			return null;
		}

		static readonly Dictionary<int, NetworkView> _sceneViews = new Dictionary<int, NetworkView>();

		// A NetworkView with no id that was not network-instantiated is a scene view: its id is a negative hash of its
		// current path in the hierarchy (names and place among same-named siblings), so it is the same on every peer
		// whenever it is asked; it belongs to the server. Prefab assets have none.
		internal static int SceneId(NetworkView v)
		{
			if (v.gameObject == null || v.transform.root.gameObject._prefab) return 0;
			StringBuilder path = new StringBuilder();
			Transform t = v.transform;
			while (t != null)
			{
				Transform parent = t.parent;
				int same = 0;
				if (parent != null)
				{
					for (int i = 0; i < parent.childCount; i++)
					{
						Transform s = parent.GetChild(i);
						if (s == t) break;
						if (s.name == t.name) same++;
					}
				}
				path.Insert(0, "/" + t.name + "#" + same);
				t = parent;
			}
			NetworkView[] onGo = v.gameObject.GetComponents<NetworkView>();
			path.Append(":" + Array.IndexOf(onGo, v));
			uint h = 2166136261;
			foreach (char ch in path.ToString()) { h ^= ch; h *= 16777619; }
			return -(int)(h & 0x3fffffff) - 1;
		}

		static NetworkViewID IdOf(NetworkView v)
		{
			return v._viewID.id != 0 ? v._viewID : new NetworkViewID(SceneId(v));
		}

		internal static NetworkViewID ViewIdOf(NetworkView v) { return IdOf(v); }

		// ---------------- instantiate / destroy ----------------

		static string PrefabName(Object prefab)
		{
			Component c = prefab as Component;
			if (c != null && c.gameObject != null) return c.gameObject.name;
			return prefab.name;
		}

		static GameObject GoOf(Object o)
		{
			GameObject go = o as GameObject;
			if (go == null && o is Component) go = ((Component)o).gameObject;
			return go;
		}

		internal static Object NetInstantiate(Object prefab, Vector3 pos, Quaternion rot, int group)
		{
			if (peerType != NetworkPeerType.Server && peerType != NetworkPeerType.Client)
			{
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			GameObject pgo = GoOf(prefab);
			int count = pgo == null ? 0 : pgo.GetComponentsInChildren<NetworkView>(true).Length;
			int first = _nextViewId;
			_nextViewId += count;
			MemoryStream ms; BinaryWriter w = Begin(M_Instantiate, out ms);
			w.Write(PrefabName(prefab));
			WriteVec(w, pos);
			WriteQuat(w, rot);
			w.Write(group);
			w.Write(first);
			w.Write(count);
			w.Write(localPlayer.index);
			w.Write(Time());
			byte[] frame = ms.ToArray();
			if (peerType == NetworkPeerType.Server)
			{
				if (count > 0) _buffer.Add(new Buffered { isInstantiate = true, viewId = first, viewCount = count, sender = 0, group = group, frame = frame });
				Relay(frame, -1);
			}
			else _server.Send(frame);
			// the peers hear of the object before anything its scripts send as they wake (an RPC from OnEnable)
			return InstantiateWithIds(prefab, pos, rot, first, localPlayer.index);
		}

		// Clones the prefab with its NetworkViews carrying ids first, first+1, ... (set on the prefab for the copy, then
		// put back), so the clone's scripts see their ids from Awake on; then OnNetworkInstantiate.
		static Object InstantiateWithIds(Object prefab, Vector3 pos, Quaternion rot, int first, int sender)
		{
			GameObject pgo = GoOf(prefab);
			NetworkView[] pviews = pgo == null ? new NetworkView[0] : pgo.GetComponentsInChildren<NetworkView>(true);
			NetworkViewID[] saved = new NetworkViewID[pviews.Length];
			for (int i = 0; i < pviews.Length; i++) { saved[i] = pviews[i]._viewID; pviews[i]._viewID = new NetworkViewID(first + i); }
			Object clone;
			try { clone = Object.Instantiate(prefab, pos, rot); }
			finally { for (int i = 0; i < pviews.Length; i++) pviews[i]._viewID = saved[i]; }
			GameObject go = GoOf(clone);
			if (go == null) return clone;
			NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
			for (int i = 0; i < views.Length; i++)
			{
				views[i]._viewID = new NetworkViewID(first + i);
				_views[first + i] = views[i];
			}
			NetworkMessageInfo info = new NetworkMessageInfo();
			info._sender = new NetworkPlayer(sender);
			info._timestamp = Time();
			info._view = views.Length > 0 ? views[0] : null;
			go.SendMessage("OnNetworkInstantiate", info, SendMessageOptions.DontRequireReceiver);
			return clone;
		}

		static void ApplyInstantiate(BinaryReader r, byte[] frame, int fromClient)
		{
			string name = r.ReadString();
			Vector3 pos = ReadVec(r);
			Quaternion rot = ReadQuat(r);
			int group = r.ReadInt32();
			int first = r.ReadInt32();
			int count = r.ReadInt32();
			int sender = r.ReadInt32();
			Object prefab = FindPrefab(name);
			if (prefab == null) Debug.LogError("Network.Instantiate: no prefab named '" + name + "' is registered.");
			else InstantiateWithIds(prefab, pos, rot, first, sender);
			if (fromClient >= 0)
			{
				if (count > 0) _buffer.Add(new Buffered { isInstantiate = true, viewId = first, viewCount = count, sender = sender, group = group, frame = frame });
				Relay(frame, fromClient);
			}
		}

		// Prefabs are found by name among the assets the host registered (GameObjects, or components by their GameObject's name).
		static Object FindPrefab(string name)
		{
			foreach (Object o in Resources.LoadAll<Object>(""))
			{
				GameObject go = GoOf(o);
				if (go != null && go.name == name) return go;
			}
			return null;
		}

		internal static void NetDestroy(GameObject go)
		{
			if (go == null) return;
			NetworkView v = go.GetComponent<NetworkView>();
			if (v == null) v = go.GetComponentInChildren<NetworkView>();
			if (v == null) { Object.Destroy(go); return; }
			NetDestroy(IdOf(v));
		}

		internal static void NetDestroy(NetworkViewID id)
		{
			DestroyHere(id.id);
			if (peerType == NetworkPeerType.Server) DropBufferedInstantiate(id.id);
			MemoryStream ms; BinaryWriter w = Begin(M_Destroy, out ms);
			w.Write(id.id);
			SendToServerOrClients(ms.ToArray());
		}

		static void DestroyHere(int id)
		{
			NetworkView v = FindView(id);
			if (v == null) return;
			GameObject go = v.gameObject;
			foreach (NetworkView cv in go.GetComponentsInChildren<NetworkView>(true))
				if (_views.ContainsKey(cv._viewID.id)) _views.Remove(cv._viewID.id);
			Object.Destroy(go);
		}

		static void DropBufferedInstantiate(int id)
		{
			_buffer.RemoveAll(b => b.isInstantiate && id >= b.viewId && id < b.viewId + b.viewCount);
		}

		internal static void DestroyPlayerObjects(NetworkPlayer p)
		{
			List<int> ids = new List<int>();
			foreach (KeyValuePair<int, NetworkView> kv in _views)
				if (kv.Value != null && kv.Key > 0 && kv.Key / NetworkViewID.IdRange == p.index) ids.Add(kv.Key);
			foreach (int id in ids) if (_views.ContainsKey(id)) NetDestroy(new NetworkViewID(id));
		}

		internal static void RemoveRPCs(NetworkViewID id)
		{
			if (peerType == NetworkPeerType.Server) DropBufferedRpcs(id.id);
			else if (peerType == NetworkPeerType.Client && _server != null)
			{
				MemoryStream ms; BinaryWriter w = Begin(M_RemoveRpcsView, out ms);
				w.Write(id.id);
				_server.Send(ms.ToArray());
			}
		}

		internal static void RemoveRPCs(NetworkPlayer p, int group)
		{
			if (peerType == NetworkPeerType.Server) DropBufferedRpcs(p.index, group);
			else if (peerType == NetworkPeerType.Client && _server != null)
			{
				MemoryStream ms; BinaryWriter w = Begin(M_RemoveRpcsPlayer, out ms);
				w.Write(p.index);
				w.Write(group);
				_server.Send(ms.ToArray());
			}
		}

		static void DropBufferedRpcs(int viewId) { _buffer.RemoveAll(b => !b.isInstantiate && b.viewId == viewId); }
		static void DropBufferedRpcs(int player, int group) { _buffer.RemoveAll(b => !b.isInstantiate && b.sender == player && (group < 0 || b.group == group)); }

		// ---------------- RPC ----------------

		internal static void SendRPC(NetworkView v, string name, RPCMode mode, object[] args)
		{
			if (args == null) args = new object[0];
			int target = mode == RPCMode.Server ? T_Server : (mode == RPCMode.All || mode == RPCMode.AllBuffered) ? T_All : T_Others;
			bool buffered = mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered;
			SendRPC(v, name, target, buffered, args);
		}

		internal static void SendRPC(NetworkView v, string name, NetworkPlayer target, object[] args)
		{
			if (args == null) args = new object[0];
			SendRPC(v, name, target.index, false, args);
		}

		static void SendRPC(NetworkView v, string name, int target, bool buffered, object[] args)
		{
			NetworkViewID id = IdOf(v);
			bool connected = peerType == NetworkPeerType.Server || peerType == NetworkPeerType.Client;
			bool self = target == T_All || (target == T_Server && peerType == NetworkPeerType.Server) || target == localPlayer.index;
			if (!connected)
			{
				if (target == T_All) Invoke(v, name, args, localPlayer, Time());
				else Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			bool remote = target == T_All || target == T_Others || (target == T_Server && peerType == NetworkPeerType.Client) || (target >= 0 && target != localPlayer.index);
			if (remote)
			{
				byte[] frame;
				try { frame = RpcFrame(id.id, name, localPlayer.index, target, Time(), args); }
				catch (ArgumentException ex) { Debug.LogError(ex.Message); return; }
				if (peerType == NetworkPeerType.Server)
				{
					if (buffered) _buffer.Add(new Buffered { viewId = id.id, sender = 0, group = v.group, frame = frame });
					if (target >= 0) { NetConn c; if (_clients.TryGetValue(target, out c) && c.accepted) c.Send(frame); }
					else Relay(frame, -1);
				}
				else
				{
					if (buffered) frame[frame.Length - 1] = 1; // buffered flag trails the frame sent to the server
					_server.Send(frame);
				}
			}
			if (self) Invoke(v, name, args, localPlayer, Time());
		}

		// Payload: kind, view id, name, sender, target, timestamp, args, buffered flag (byte, for the server).
		static byte[] RpcFrame(int viewId, string name, int sender, int target, double ts, object[] args)
		{
			MemoryStream ms; BinaryWriter w = Begin(M_Rpc, out ms);
			w.Write(viewId);
			w.Write(name);
			w.Write(sender);
			w.Write(target);
			w.Write(ts);
			WriteArgs(w, args);
			w.Write((byte)0);
			return ms.ToArray();
		}

		static void ServerRpc(BinaryReader r, byte[] payload, int from)
		{
			int id = r.ReadInt32();
			string name = r.ReadString();
			r.ReadInt32();
			int target = r.ReadInt32();
			double ts = r.ReadDouble();
			object[] args = ReadArgs(r);
			bool buffered = r.ReadByte() != 0;
			payload[payload.Length - 1] = 0;
			NetworkView v = FindView(id);
			if (buffered) _buffer.Add(new Buffered { viewId = id, sender = from, group = v == null ? 0 : v.group, frame = payload });
			if (target == T_Server || target == 0 || target == T_All || target == T_Others) Deliver(id, name, args, from, ts);
			if (target == T_All || target == T_Others) Relay(payload, from);
			else if (target > 0) { NetConn c; if (_clients.TryGetValue(target, out c) && c.accepted) c.Send(payload); }
		}

		static void Deliver(int id, string name, object[] args, int sender, double ts)
		{
			NetworkView v = FindView(id);
			if (v == null)
			{
				Debug.LogWarning("Could't invoke RPC function '" + name + "' because the networkView 'ViewID " + id + "' doesn't exist");
				return;
			}
			Invoke(v, name, args, new NetworkPlayer(sender), ts);
		}

		// Calls the [RPC] method of that name on every script of the view's GameObject.
		static void Invoke(NetworkView v, string name, object[] args, NetworkPlayer sender, double ts)
		{
			bool found = false;
			foreach (MonoBehaviour mb in v.gameObject.GetComponents<MonoBehaviour>())
			{
				if (mb == null) continue;
				foreach (MethodInfo m in RpcMethods(mb.GetType(), name))
				{
					ParameterInfo[] ps = m.GetParameters();
					bool wantsInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
					int n = wantsInfo ? ps.Length - 1 : ps.Length;
					if (n != args.Length) continue;
					object[] call = new object[ps.Length];
					bool ok = true;
					for (int i = 0; i < n && ok; i++) ok = Convert(args[i], ps[i].ParameterType, out call[i]);
					if (!ok) continue;
					if (wantsInfo)
					{
						NetworkMessageInfo info = new NetworkMessageInfo();
						info._sender = sender;
						info._timestamp = ts;
						info._view = v;
						call[n] = info;
					}
					found = true;
					try { m.Invoke(mb, call); }
					catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
					break;
				}
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + v.gameObject.name + "'");
		}

		static List<MethodInfo> RpcMethods(Type t, string name)
		{
			string key = t.FullName + "::" + name;
			List<MethodInfo> l;
			if (_methodCache.TryGetValue(key, out l)) return l;
			l = new List<MethodInfo>();
			for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
				foreach (MethodInfo m in x.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.IsDefined(typeof(RPCAttribute), true)) l.Add(m);
			_methodCache[key] = l;
			return l;
		}

		static bool Convert(object a, Type want, out object result)
		{
			result = a;
			if (a == null) return !want.IsValueType;
			if (want.IsInstanceOfType(a)) return true;
			try
			{
				if (a is IConvertible && typeof(IConvertible).IsAssignableFrom(want)) { result = System.Convert.ChangeType(a, want); return true; }
			}
			catch (Exception) { }
			return false;
		}

		// ---------------- argument encoding ----------------

		static void WriteArgs(BinaryWriter w, object[] args)
		{
			w.Write(args.Length);
			foreach (object a in args)
			{
				if (a == null) { w.Write((byte)0); continue; }
				if (a is int) { w.Write((byte)1); w.Write((int)a); }
				else if (a is float) { w.Write((byte)2); w.Write((float)a); }
				else if (a is bool) { w.Write((byte)3); w.Write((bool)a); }
				else if (a is string) { w.Write((byte)4); w.Write((string)a); }
				else if (a is Vector3) { w.Write((byte)5); WriteVec(w, (Vector3)a); }
				else if (a is Quaternion) { w.Write((byte)6); WriteQuat(w, (Quaternion)a); }
				else if (a is NetworkViewID) { w.Write((byte)7); w.Write(((NetworkViewID)a).id); }
				else if (a is NetworkPlayer) { w.Write((byte)8); w.Write(((NetworkPlayer)a).index); }
				else if (a is byte[]) { w.Write((byte)9); w.Write(((byte[])a).Length); w.Write((byte[])a); }
				else if (a is char) { w.Write((byte)10); w.Write((ushort)(char)a); }
				else if (a is short) { w.Write((byte)11); w.Write((short)a); }
				else if (a is long) { w.Write((byte)12); w.Write((long)a); }
				else if (a is double) { w.Write((byte)13); w.Write((double)a); }
				else throw new ArgumentException("Unsupported RPC parameter type " + a.GetType().Name);
			}
		}

		static object[] ReadArgs(BinaryReader r)
		{
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
			{
				switch (r.ReadByte())
				{
					case 1: args[i] = r.ReadInt32(); break;
					case 2: args[i] = r.ReadSingle(); break;
					case 3: args[i] = r.ReadBoolean(); break;
					case 4: args[i] = r.ReadString(); break;
					case 5: args[i] = ReadVec(r); break;
					case 6: args[i] = ReadQuat(r); break;
					case 7: args[i] = new NetworkViewID(r.ReadInt32()); break;
					case 8: args[i] = new NetworkPlayer(r.ReadInt32()); break;
					case 9: args[i] = r.ReadBytes(r.ReadInt32()); break;
					case 10: args[i] = (char)r.ReadUInt16(); break;
					case 11: args[i] = r.ReadInt16(); break;
					case 12: args[i] = r.ReadInt64(); break;
					case 13: args[i] = r.ReadDouble(); break;
					default: args[i] = null; break;
				}
			}
			return args;
		}

		static void WriteVec(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
		static Vector3 ReadVec(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
		static void WriteQuat(BinaryWriter w, Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
		static Quaternion ReadQuat(BinaryReader r) { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }

		static MemoryStream Begin(byte kind)
		{
			MemoryStream ms = new MemoryStream();
			ms.WriteByte(kind);
			return ms;
		}

		static BinaryWriter Begin(byte kind, out MemoryStream ms)
		{
			ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(kind);
			return w;
		}

		// ---------------- state synchronisation ----------------

		static void SyncState()
		{
			if (peerType != NetworkPeerType.Server && peerType != NetworkPeerType.Client) return;
			float rate = Network.sendRate <= 0f ? 15f : Network.sendRate;
			_syncTimer += UnityEngine.Time.unscaledDeltaTime;
			if (_syncTimer < 1f / rate) return;
			_syncTimer -= 1f / rate;
			if (_syncTimer > 1f / rate) _syncTimer = 0f;
			// every active view, scene views included (their ids come from their place in the hierarchy)
			foreach (NetworkView v in Object.FindObjectsOfType<NetworkView>())
			{
				// Every mode except Off is handled alike: each owned view sends a full snapshot on
				// every tick over the reliable TCP link, whether or not anything changed. Unity's
				// ReliableDeltaCompressed sends only changed data, and its Unreliable mode is not
				// reliable.
				if (v == null || !v.enabled || v.stateSynchronization == NetworkStateSynchronization.Off) continue;
				if (v.viewID.id == 0 || v.owner != localPlayer) continue;
				BitStream s = new BitStream();
				NetworkMessageInfo info = new NetworkMessageInfo();
				info._sender = localPlayer;
				info._timestamp = Time();
				info._view = v;
				Serialize(v, s, info);
				byte[] data = s.ToArray();
				if (data.Length == 0) continue;
				MemoryStream ms; BinaryWriter w = Begin(M_State, out ms);
				w.Write(v.viewID.id);
				w.Write(data.Length);
				w.Write(data);
				w.Write(localPlayer.index);
				SendToServerOrClients(ms.ToArray());
			}
		}

		static void ApplyState(int id, byte[] data, int sender)
		{
			NetworkView v = FindView(id);
			if (v == null || v.stateSynchronization == NetworkStateSynchronization.Off) return;
			NetworkMessageInfo info = new NetworkMessageInfo();
			info._sender = new NetworkPlayer(sender);
			info._timestamp = Time();
			info._view = v;
			Serialize(v, new BitStream(data), info);
		}

		// The observed script's OnSerializeNetworkView; an observed Transform syncs position and rotation; with
		// nothing observed, every script on the object that has the method.
		static void Serialize(NetworkView v, BitStream s, NetworkMessageInfo info)
		{
			Component obs = v.observed;
			if (obs != null && obs is Transform)
			{
				Transform t = (Transform)obs;
				Vector3 p = t.position;
				Quaternion q = t.rotation;
				s.Serialize(ref p);
				s.Serialize(ref q);
				if (s.isReading) { t.position = p; t.rotation = q; }
				return;
			}
			List<MonoBehaviour> targets = new List<MonoBehaviour>();
			if (obs is MonoBehaviour) targets.Add((MonoBehaviour)obs);
			else foreach (MonoBehaviour mb in v.gameObject.GetComponents<MonoBehaviour>()) if (mb != null) targets.Add(mb);
			foreach (MonoBehaviour mb in targets)
			{
				MethodInfo m = SerializeMethod(mb.GetType());
				if (m == null) continue;
				try { m.Invoke(mb, new object[] { s, info }); }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
		}

		static readonly Dictionary<Type, MethodInfo> _serializeCache = new Dictionary<Type, MethodInfo>();

		static MethodInfo SerializeMethod(Type t)
		{
			MethodInfo m;
			if (_serializeCache.TryGetValue(t, out m)) return m;
			for (Type x = t; x != null && m == null && x != typeof(MonoBehaviour); x = x.BaseType)
				m = x.GetMethod("OnSerializeNetworkView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, new Type[] { typeof(BitStream), typeof(NetworkMessageInfo) }, null);
			_serializeCache[t] = m;
			return m;
		}
	}
}
