// Stand-in for the values of Unity's legacy networking: players, view ids, RPC info, modes, errors.
using System;

namespace UnityEngine
{
	public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	/// <summary>
	/// Only part of Unity's connection errors is listed here; Unity's enum also has codes such as
	/// InvalidPassword and ConnectionBanned, which this stub can't give.
	/// </summary>
	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 15,
		AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18,
		AlreadyConnectedToAnotherServer = -1,
		CreateSocketOrThreadFailure = -2,
		EmptyConnectTarget = -4,
	}

	public struct NetworkPlayer
	{
		internal int index;
		internal string address;
		internal int portNumber;
		internal string guidText;

		internal NetworkPlayer(int index, string address, int port, string guid)
		{
			this.index = index;
			this.address = address;
			portNumber = port;
			guidText = guid;
		}

		public string ipAddress { get { return address ?? ""; } }
		public int port { get { return portNumber; } }
		public string guid { get { return guidText ?? ""; } }
		// Every peer runs on this machine: no NAT stands between them.
		public string externalIP { get { return ipAddress; } }
		public int externalPort { get { return portNumber; } }

		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index == rhs.index; }
		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index != rhs.index; }
		public override bool Equals(object other) { return other is NetworkPlayer p && p.index == index; }
		public override int GetHashCode() { return index; }
		public override string ToString() { return index.ToString(); }
	}

	/// <summary>
	/// Unity's NetworkViewID also has isMine and owner; this stub keeps only the id.
	/// </summary>
	public struct NetworkViewID
	{
		internal int id;

		internal NetworkViewID(int id) { this.id = id; }

		public static NetworkViewID unassigned { get { return new NetworkViewID(0); } }

		public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs) { return lhs.id == rhs.id; }
		public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs) { return lhs.id != rhs.id; }
		public override bool Equals(object other) { return other is NetworkViewID v && v.id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id == 0 ? "ViewID 0 (unassigned)" : "ViewID " + id; }
	}

	public struct NetworkMessageInfo
	{
		readonly NetworkPlayer senderPlayer;
		readonly double time;
		readonly NetworkView view;

		internal NetworkMessageInfo(NetworkPlayer sender, double timestamp, NetworkView networkView)
		{
			senderPlayer = sender;
			time = timestamp;
			view = networkView;
		}

		public NetworkPlayer sender { get { return senderPlayer; } }
		public double timestamp { get { return time; } }
		public NetworkView networkView { get { return view; } }
	}
}
