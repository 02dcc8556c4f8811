// Stand-in for UnityEngine.Network, Unity's legacy networking, over TCP on this machine's loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// InitializeServer listens on a port, Connect joins a server there (in this process or another),
	// and what comes in over a connection (players joining and leaving, RPCs) reaches the scripts at
	// the start of the next frame, as Unity delivers it. A server hands each RPC a client sends for
	// others on to its other clients, and keeps the buffered ones for the players who join later.
	// No proxy or NAT is involved: the proxy settings are only kept.
	public static class Network
	{
		const byte Welcome = 1, Call = 2, Bye = 3;
		const string LocalAddress = "127.0.0.1";

		sealed class Link
		{
			public Socket socket;
			public NetworkPlayer player;
			public bool lost;
			public readonly List<byte> inbox = new List<byte>();
		}

		sealed class BufferedCall
		{
			public int sender;
			public int group;
			public byte[] frame;
		}

		static Socket listener;
		static int maxConnections;
		static int lastIndex;
		static readonly List<Link> clients = new List<Link>();
		static readonly List<BufferedCall> buffered = new List<BufferedCall>();
		static Link joining;
		static Task connecting;
		static Link server;
		static NetworkPlayer self;
		static int lastViewID;
		static ulong machineHash;

		public static bool useProxy;
		public static string proxyIP = "";
		public static int proxyPort;
		public static string proxyPassword = "";

		public static bool isServer { get { return listener != null; } }
		public static bool isClient { get { return server != null; } }
		public static NetworkPeerType peerType
		{
			get { return listener != null ? NetworkPeerType.Server : server != null ? NetworkPeerType.Client : joining != null ? NetworkPeerType.Connecting : NetworkPeerType.Disconnected; }
		}

		public static NetworkPlayer player
		{
			get { return listener != null || server != null ? self : MakePlayer(0, LocalAddress, 0); }
		}

		public static NetworkPlayer[] connections
		{
			get
			{
				if (listener != null)
					return clients.Select(c => c.player).ToArray();
				return server != null ? new[] { server.player } : new NetworkPlayer[0];
			}
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				// Where another game on this machine (another device) listens already, this one gets a
				// port of its own, which its player reports, as two devices each have their address.
				try { socket.Bind(new IPEndPoint(IPAddress.Loopback, listenPort)); }
				catch (SocketException) { socket.Bind(new IPEndPoint(IPAddress.Loopback, 0)); }
				socket.Listen(connections + 1);
			}
			catch (SocketException)
			{
				socket.Dispose();
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			listener = socket;
			maxConnections = connections;
			lastIndex = 0;
			self = MakePlayer(0, LocalAddress, ((IPEndPoint)socket.LocalEndPoint).Port);
			SendToScripts("OnServerInitialized", self);
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort) { return Connect(IP, remotePort, ""); }
		public static NetworkConnectionError Connect(string IP, int remotePort, string password)
		{
			if (server != null || joining != null)
				return Fail(NetworkConnectionError.AlreadyConnectedToServer);
			if (listener != null)
				return Fail(NetworkConnectionError.AlreadyConnectedToAnotherServer);
			if (string.IsNullOrEmpty(IP))
				return Fail(NetworkConnectionError.EmptyConnectTarget);
			joining = new Link { socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) };
			connecting = joining.socket.ConnectAsync(IP, remotePort);
			return NetworkConnectionError.NoError;
		}

		static NetworkConnectionError Fail(NetworkConnectionError error)
		{
			SendToScripts("OnFailedToConnect", error);
			return error;
		}

		// Leaves the server this process joined, or shuts down the one it runs and lets its clients
		// know; nothing happens when neither is so.
		public static void Disconnect() { Disconnect(200); }
		public static void Disconnect(int timeout)
		{
			if (listener == null && (server == null || server.lost) && joining == null)
				return;
			foreach (Link link in clients.Concat(new[] { server, joining }).Where(l => l != null))
				Close(link, true);
			clients.Clear();
			buffered.Clear();
			server = joining = null;
			if (listener != null)
				listener.Dispose();
			listener = null;
			SendToScripts("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		// A server forgets the buffered RPCs a player sent, or those of a group; a client keeps none.
		public static void RemoveRPCs(NetworkPlayer playerToClear) { buffered.RemoveAll(b => b.sender == playerToClear.index); }
		public static void RemoveRPCsInGroup(int group) { buffered.RemoveAll(b => b.group == group); }
		// No object was made by Network.Instantiate.
		public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy) { }

		public static NetworkViewID AllocateViewID() { return new NetworkViewID(++lastViewID); }

		// Sends a view's RPC: to this process's views of that id for All, over the connections for
		// the others, to be handed on by the server.
		internal static void SendRPC(NetworkView view, string name, RPCMode mode, object[] args)
		{
			byte[] frame = Frame(Call, w =>
			{
				w.Write(self.index);
				w.Write(view.viewID.id);
				w.Write(view.group);
				w.Write((byte)mode);
				w.Write(name);
				w.Write(args.Length);
				foreach (object arg in args)
					WriteArgument(w, arg);
			});
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && listener != null))
				Dispatch(frame, self);
			if (server != null)
				Send(server, frame);
			else
				HandOn(frame, null);
		}

		static void WriteArgument(BinaryWriter w, object arg)
		{
			switch (arg)
			{
				case int i: w.Write((byte)'i'); w.Write(i); break;
				case float f: w.Write((byte)'f'); w.Write(f); break;
				case string s: w.Write((byte)'s'); w.Write(s); break;
				case byte[] b: w.Write((byte)'b'); w.Write(b.Length); w.Write(b); break;
				default: throw new ArgumentException("An RPC can't send a value of type " + (arg == null ? "null" : arg.GetType().Name));
			}
		}

		static object ReadArgument(BinaryReader r)
		{
			switch ((char)r.ReadByte())
			{
				case 'i': return r.ReadInt32();
				case 'f': return r.ReadSingle();
				case 's': return r.ReadString();
				default: return r.ReadBytes(r.ReadInt32());
			}
		}

		// The server's part in an RPC from one of its players (from is null for its own): unless it
		// is for the server alone, its other clients get it, and a buffered one is kept for those
		// who join later. The frame holds the sender at 1, the group at 9 and the mode at 13.
		static void HandOn(byte[] frame, Link from)
		{
			RPCMode mode = (RPCMode)frame[13];
			if (listener == null || mode == RPCMode.Server)
				return;
			foreach (Link client in clients.ToList())
				if (client != from)
					Send(client, frame);
			if (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered)
				buffered.Add(new BufferedCall { sender = BitConverter.ToInt32(frame, 1), group = BitConverter.ToInt32(frame, 9), frame = frame });
		}

		// Calls the RPC in a frame on this process's views of its id.
		static void Dispatch(byte[] frame, NetworkPlayer sender)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1));
			r.ReadInt32();
			NetworkViewID id = new NetworkViewID(r.ReadInt32());
			r.ReadInt32();
			r.ReadByte();
			string name = r.ReadString();
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
				args[i] = ReadArgument(r);
			NetworkMessageInfo info = new NetworkMessageInfo(sender, Time.realtimeSinceStartup, null);
			foreach (GameObject go in Engine.SceneObjects().ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (NetworkView view in go.GetComponents<NetworkView>())
						if (view.viewID == id && !view.destroyed)
							view.Receive(name, args, info);
		}

		/// <summary>Takes in what came over the connections since the last frame, as Unity does before Update.</summary>
		internal static void Poll()
		{
			if (joining != null)
				PollJoining();
			if (server != null)
				PollServer();
			if (listener != null)
				PollClients();
		}

		static void PollJoining()
		{
			if (!connecting.IsCompleted)
				return;
			List<byte[]> frames = new List<byte[]>();
			bool open = !connecting.IsFaulted && Receive(joining, frames);
			if (frames.Count == 0)
			{
				if (!open)
				{
					Close(joining, false);
					joining = null;
					SendToScripts("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				}
				return;
			}
			int index = BitConverter.ToInt32(frames[0], 1);
			Link link = joining;
			joining = null;
			if (index < 0)
			{
				Close(link, false);
				SendToScripts("OnFailedToConnect", NetworkConnectionError.TooManyConnectedPlayers);
				return;
			}
			IPEndPoint local = (IPEndPoint)link.socket.LocalEndPoint;
			IPEndPoint remote = (IPEndPoint)link.socket.RemoteEndPoint;
			self = MakePlayer(index, local.Address.ToString(), local.Port);
			link.player = MakePlayer(0, remote.Address.ToString(), remote.Port);
			server = link;
			SendToScripts("OnConnectedToServer", null);
			foreach (byte[] frame in frames.Skip(1))
				if (server != null && frame[0] == Call)
					Dispatch(frame, server.player);
		}

		static void PollServer()
		{
			List<byte[]> frames = new List<byte[]>();
			bool open = Receive(server, frames);
			foreach (byte[] frame in frames)
			{
				if (frame[0] == Bye)
					open = false;
				else if (server != null)
					Dispatch(frame, server.player);
			}
			if (open || server == null)
				return;
			Close(server, false);
			server.lost = true;
			bool told = frames.Any(f => f[0] == Bye);
			// As in Unity, the scripts hear of it while the peer type still stands (isClient); a
			// Disconnect of theirs there finds nothing more to close.
			SendToScripts("OnDisconnectedFromServer", told ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
			server = null;
		}

		static void PollClients()
		{
			while (listener != null && listener.Poll(0, SelectMode.SelectRead))
			{
				Link link = new Link { socket = listener.Accept() };
				IPEndPoint remote = (IPEndPoint)link.socket.RemoteEndPoint;
				if (clients.Count >= maxConnections)
				{
					Send(link, Frame(Welcome, w => w.Write(-1)));
					Close(link, false);
					continue;
				}
				link.player = MakePlayer(++lastIndex, remote.Address.ToString(), remote.Port);
				clients.Add(link);
				Send(link, Frame(Welcome, w => w.Write(lastIndex)));
				foreach (BufferedCall call in buffered)
					Send(link, call.frame);
				SendToScripts("OnPlayerConnected", link.player);
			}
			foreach (Link client in clients.ToList())
			{
				List<byte[]> frames = new List<byte[]>();
				bool open = Receive(client, frames);
				foreach (byte[] frame in frames)
				{
					if (frame[0] == Bye)
						open = false;
					else if (listener != null && clients.Contains(client))
					{
						Dispatch(frame, client.player);
						HandOn(frame, client);
					}
				}
				if (open || !clients.Remove(client))
					continue;
				Close(client, false);
				SendToScripts("OnPlayerDisconnected", client.player);
			}
		}

		// Reads what has come in on a link into whole frames; false once the other side has closed it.
		static bool Receive(Link link, List<byte[]> frames)
		{
			bool open = true;
			try
			{
				while (link.socket.Available > 0)
				{
					byte[] chunk = new byte[link.socket.Available];
					link.inbox.AddRange(chunk.Take(link.socket.Receive(chunk)));
				}
				open = !(link.socket.Poll(0, SelectMode.SelectRead) && link.socket.Available == 0);
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				open = false;
			}
			while (link.inbox.Count >= 4)
			{
				int length = BitConverter.ToInt32(link.inbox.GetRange(0, 4).ToArray(), 0);
				if (link.inbox.Count < 4 + length)
					break;
				frames.Add(link.inbox.GetRange(4, length).ToArray());
				link.inbox.RemoveRange(0, 4 + length);
			}
			return open;
		}

		static byte[] Frame(byte kind, Action<BinaryWriter> write)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8);
			w.Write(kind);
			write(w);
			w.Flush();
			return stream.ToArray();
		}

		// Sends a frame whole, after its length; a connection that fails shows as closed at the next poll.
		static void Send(Link link, byte[] frame)
		{
			try { link.socket.Send(BitConverter.GetBytes(frame.Length).Concat(frame).ToArray()); }
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
		}

		static void Close(Link link, bool sayBye)
		{
			if (sayBye && link.socket.Connected)
				Send(link, Frame(Bye, w => { }));
			link.socket.Dispose();
		}

		static NetworkPlayer MakePlayer(int index, string address, int port)
		{
			if (machineHash == 0)
				machineHash = BitConverter.ToUInt64(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0) | 1UL;
			ulong guid = machineHash ^ ((ulong)(index + 1) * 0x9E3779B97F4A7C15UL);
			return new NetworkPlayer(index, address, port, guid.ToString());
		}

		static void SendToScripts(string message, object arg)
		{
			foreach (GameObject go in Engine.SceneObjects().ToList())
				if (!go.destroyed && go.activeInHierarchy)
					Messages.Send(go, message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// Closes every socket without a word, as a process that ends does.
		internal static void ResetState()
		{
			foreach (Link link in clients.Concat(new[] { server, joining }).Where(l => l != null))
				Close(link, false);
			if (listener != null)
				listener.Dispose();
			listener = null;
			clients.Clear();
			buffered.Clear();
			server = joining = null;
			connecting = null;
			self = new NetworkPlayer();
			lastViewID = 0;
			useProxy = false;
			proxyIP = "";
			proxyPort = 0;
			proxyPassword = "";
		}
	}
}
