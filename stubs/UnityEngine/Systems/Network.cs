// Stand-in for UnityEngine.Network, Unity's legacy networking, with every peer inside this process.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	// InitializeServer registers this process as the server on a port, Connect joins a server
	// registered on that port (or fails), and the network messages go to every script in the scene
	// at once. No proxy, NAT or wire is involved; the proxy settings are only kept.
	public static class Network
	{
		sealed class Server
		{
			public int port;
			public int maxConnections;
			public NetworkPlayer player;
			public int lastIndex;
			public readonly List<NetworkPlayer> clients = new List<NetworkPlayer>();
		}

		const string LocalAddress = "127.0.0.1";
		const int FirstClientPort = 49152;

		static readonly Dictionary<int, Server> servers = new Dictionary<int, Server>();
		static Server hosted;
		static Server joined;
		static NetworkPlayer clientPlayer;
		static int lastViewID;
		static ulong machineHash;

		public static bool useProxy;
		public static string proxyIP = "";
		public static int proxyPort;
		public static string proxyPassword = "";

		public static bool isServer { get { return hosted != null; } }
		public static bool isClient { get { return joined != null; } }
		public static NetworkPeerType peerType
		{
			get { return hosted != null ? NetworkPeerType.Server : joined != null ? NetworkPeerType.Client : NetworkPeerType.Disconnected; }
		}

		public static NetworkPlayer player
		{
			get { return hosted != null ? hosted.player : joined != null ? clientPlayer : MakePlayer(0, 0); }
		}

		public static NetworkPlayer[] connections
		{
			get
			{
				if (hosted != null)
					return hosted.clients.ToArray();
				return joined != null ? new[] { joined.player } : new NetworkPlayer[0];
			}
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (hosted != null || joined != null || servers.ContainsKey(listenPort))
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			hosted = new Server { port = listenPort, maxConnections = connections, player = MakePlayer(0, listenPort) };
			servers[listenPort] = hosted;
			SendToScripts("OnServerInitialized", hosted.player);
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort) { return Connect(IP, remotePort, ""); }
		public static NetworkConnectionError Connect(string IP, int remotePort, string password)
		{
			if (joined != null)
				return Fail(NetworkConnectionError.AlreadyConnectedToServer);
			if (string.IsNullOrEmpty(IP))
				return Fail(NetworkConnectionError.EmptyConnectTarget);
			if (!servers.TryGetValue(remotePort, out Server server))
				return Fail(NetworkConnectionError.ConnectionFailed);
			if (server.clients.Count >= server.maxConnections)
				return Fail(NetworkConnectionError.TooManyConnectedPlayers);
			server.lastIndex++;
			clientPlayer = MakePlayer(server.lastIndex, FirstClientPort + server.lastIndex);
			server.clients.Add(clientPlayer);
			joined = server;
			SendToScripts("OnPlayerConnected", clientPlayer);
			SendToScripts("OnConnectedToServer", null);
			return NetworkConnectionError.NoError;
		}

		static NetworkConnectionError Fail(NetworkConnectionError error)
		{
			SendToScripts("OnFailedToConnect", error);
			return error;
		}

		// Leaves the server this process joined and shuts down the one it runs; nothing happens when neither is so.
		public static void Disconnect() { Disconnect(200); }
		public static void Disconnect(int timeout)
		{
			if (hosted == null && joined == null)
				return;
			Server left = joined;
			NetworkPlayer leaving = clientPlayer;
			joined = null;
			if (left != null)
			{
				left.clients.Remove(leaving);
				// A server that goes on running hears that its player left.
				if (left != hosted && servers.ContainsKey(left.port))
					SendToScripts("OnPlayerDisconnected", leaving);
			}
			if (hosted != null)
			{
				servers.Remove(hosted.port);
				hosted = null;
			}
			SendToScripts("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		// Every NetworkView lives in this process and has had each RPC as it was sent, so none is
		// buffered for later players, and no object was made by Network.Instantiate.
		public static void RemoveRPCs(NetworkPlayer playerToClear) { }
		public static void RemoveRPCsInGroup(int group) { }
		public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy) { }

		public static NetworkViewID AllocateViewID() { return new NetworkViewID(++lastViewID); }

		static NetworkPlayer MakePlayer(int index, int port)
		{
			if (machineHash == 0)
				machineHash = BitConverter.ToUInt64(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0) | 1UL;
			ulong guid = machineHash ^ ((ulong)(index + 1) * 0x9E3779B97F4A7C15UL);
			return new NetworkPlayer(index, LocalAddress, port, guid.ToString());
		}

		static void SendToScripts(string message, object arg)
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (!go.destroyed && go.activeInHierarchy)
					Messages.Send(go, message, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static void ResetState()
		{
			servers.Clear();
			hosted = null;
			joined = null;
			clientPlayer = new NetworkPlayer();
			lastViewID = 0;
			useProxy = false;
			proxyIP = "";
			proxyPort = 0;
			proxyPassword = "";
		}
	}
}
