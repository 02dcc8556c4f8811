// Stands in for the GameSpy SDK's Gamespy.Matchmaking namespace: hosting a listing with keys,
// searching and subscribing to the game's hosts, messaging a host by its address, and detecting
// the NAT this machine is behind (none). The caller polls each request every frame (see
// Backend.cs and MatchmakingServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gamespy.Auth;
using Gamespy.Common;
using Gamespy.Net;

namespace Gamespy.Matchmaking
{
	public enum HostRequestState
	{
		Begin,
		Processing,
		Listed,
		ClientMessageReceived,
		Complete,
	}

	public enum SearchRequestState
	{
		Begin,
		Processing,
		UpdateReceived,
		Complete,
	}

	public enum SendMessageRequestState
	{
		Begin,
		Processing,
		Complete,
	}

	public enum NATDetectionState
	{
		Begin,
		Processing,
		Complete,
	}

	/// <summary>A key a host reports, as a name and a text value.</summary>
	public class Key
	{
		public Key(string keyName, string keyValue)
		{
			KeyName = keyName;
			KeyValue = keyValue;
		}

		public string KeyName { get; set; }
		public string KeyValue { get; set; }
	}

	/// <summary>A host a search found: its public address, its private one ("-1" and -1 when it has none apart), and the keys asked for.</summary>
	public class GameHost
	{
		public string ip;
		public int port;
		public string privateIp;
		public int privatePort;
		public List<Key> keys = new List<Key>();
	}

	public class MatchmakingSession
	{
		static readonly TimeSpan Heartbeat = TimeSpan.FromSeconds(5);

		readonly AuthSecurityToken token;
		readonly Requests requests = new Requests();

		int listingId;
		string listedKeys;
		DateTime lastHeartbeat;
		bool subscribed;
		string subscribedView;

		public MatchmakingSession(AuthSecurityToken token)
		{
			this.token = token;
		}

		/// <summary>How the last request that was answered ended.</summary>
		public Result Result { get; private set; }
		public string ResultMessage { get; private set; }
		/// <summary>The message Host handed over with ClientMessageReceived.</summary>
		public string Host_ClientMessage { get; private set; }
		public List<GameHost> Search_GameHosts { get; private set; }

		static List<MatchmakingServer.StoredKey> Copy(List<Key> keys)
		{
			List<MatchmakingServer.StoredKey> list = new List<MatchmakingServer.StoredKey>();
			if (keys != null)
				foreach (Key k in keys)
					if (k != null && !string.IsNullOrEmpty(k.KeyName))
						list.Add(new MatchmakingServer.StoredKey { Name = k.KeyName, Value = k.KeyValue });
			return list;
		}

		static string View(IEnumerable<MatchmakingServer.StoredKey> keys)
		{
			return string.Join("\n", keys.Select(k => k.Name + "=" + k.Value));
		}

		/// <summary>
		/// Lists this host with the keys, called every frame while hosting: Listed once the listing is
		/// up (the keys as they are now are sent again when they change), ClientMessageReceived when a
		/// client's message came in (in Host_ClientMessage), Complete when the listing failed.
		/// </summary>
		public HostRequestState Host(List<Key> keys)
		{
			List<MatchmakingServer.StoredKey> copy = Copy(keys);
			if (listingId == 0)
			{
				bool done = requests.Poll("Host", () =>
				{
					int id;
					string message;
					Result = MatchmakingServer.List(token, copy, out id, out message);
					ResultMessage = message;
					listingId = id;
					listedKeys = View(copy);
					lastHeartbeat = DateTime.UtcNow;
				});
				if (!done)
					return HostRequestState.Processing;
				return listingId != 0 ? HostRequestState.Listed : HostRequestState.Complete;
			}
			string view = View(copy);
			bool send = view != listedKeys || DateTime.UtcNow - lastHeartbeat > Heartbeat;
			bool take = MatchmakingServer.HasMessage(token, listingId);
			string clientMessage = null;
			if (send || take)
			{
				if (!MatchmakingServer.Refresh(token, listingId, send ? copy : null, take, out clientMessage))
				{
					// The listing was dropped: list again.
					listingId = 0;
					return HostRequestState.Processing;
				}
				if (send)
				{
					listedKeys = view;
					lastHeartbeat = DateTime.UtcNow;
				}
			}
			if (clientMessage != null)
			{
				Host_ClientMessage = clientMessage;
				return HostRequestState.ClientMessageReceived;
			}
			return HostRequestState.Listed;
		}

		public void StopHosting()
		{
			requests.Cancel("Host");
			if (listingId != 0)
				MatchmakingServer.Unlist(token, listingId);
			listingId = 0;
		}

		static List<GameHost> Hosts(List<MatchmakingServer.Listing> listings, List<string> keyNames)
		{
			List<GameHost> hosts = new List<GameHost>();
			foreach (MatchmakingServer.Listing l in listings)
			{
				GameHost host = new GameHost { ip = l.Ip, port = l.Port, privateIp = "-1", privatePort = -1 };
				foreach (MatchmakingServer.StoredKey k in l.Keys)
					if (keyNames == null || keyNames.Exists(n => string.Equals(n, k.Name, StringComparison.OrdinalIgnoreCase)))
						host.keys.Add(new Key(k.Name, k.Value));
				hosts.Add(host);
			}
			return hosts;
		}

		/// <summary>Finds at most count of the game's hosts that pass the filter; Search_GameHosts holds them once Complete.</summary>
		public SearchRequestState Search(List<string> keyNames, int count, string filter)
		{
			bool done = requests.Poll("Search", () =>
			{
				List<MatchmakingServer.Listing> found;
				string message;
				Result = MatchmakingServer.Search(token, filter, count, out found, out message);
				ResultMessage = message;
				Search_GameHosts = Hosts(found, keyNames);
			});
			return done ? SearchRequestState.Complete : SearchRequestState.Processing;
		}

		/// <summary>
		/// Called every frame while subscribed: UpdateReceived, with the hosts that pass the filter in
		/// Search_GameHosts, whenever that list has changed; Complete when the subscription failed.
		/// </summary>
		public SearchRequestState Subscribe(List<string> keyNames, string filter)
		{
			if (!subscribed)
			{
				bool done = requests.Poll("Subscribe", () =>
				{
					List<MatchmakingServer.Listing> found;
					string message;
					Result = MatchmakingServer.Search(token, filter, 0, out found, out message);
					ResultMessage = message;
				});
				if (!done)
					return SearchRequestState.Processing;
				if (Result != Result.NoError)
					return SearchRequestState.Complete;
				subscribed = true;
				subscribedView = null;
			}
			List<MatchmakingServer.Listing> hosts;
			string detail;
			if (MatchmakingServer.Search(token, filter, 0, out hosts, out detail) != Result.NoError)
				return SearchRequestState.Processing;
			string view = string.Join("\n\n", hosts.Select(h => h.Ip + ":" + h.Port + "\n" + View(h.Keys)));
			bool changed = subscribedView == null ? hosts.Count > 0 : view != subscribedView;
			subscribedView = view;
			if (!changed)
				return SearchRequestState.Processing;
			Search_GameHosts = Hosts(hosts, keyNames);
			return SearchRequestState.UpdateReceived;
		}

		public SearchRequestState StopSubscribing()
		{
			requests.Cancel("Subscribe");
			subscribed = false;
			Result = Result.NoError;
			ResultMessage = "";
			return SearchRequestState.Complete;
		}

		/// <summary>Sends a message to the host listed at the address; the host reads it at its next Host call.</summary>
		public SendMessageRequestState SendMessageToHost(string ip, int port, string message)
		{
			bool done = requests.Poll("SendMessageToHost", () =>
			{
				string detail;
				Result = MatchmakingServer.Send(token, ip, port, message, out detail);
				ResultMessage = detail;
			});
			return done ? SendMessageRequestState.Complete : SendMessageRequestState.Processing;
		}
	}

	public enum NatType
	{
		NoNat,
	}

	public enum NatPromiscuity
	{
		NotApplicable,
	}

	public enum NatMappingScheme
	{
		PrivateAsPublic,
	}

	/// <summary>How one probe's private address came out in public.</summary>
	public class NATMapping
	{
		public string privateIPAddress;
		public int privatePort;
		public string publicIPAddress;
		public int publicPort;
	}

	public class NATInfo
	{
		public bool ipRestricted;
		public bool portRestricted;
		public NatPromiscuity promiscuity;
		public NatType natType;
		public NatMappingScheme mappingScheme;
		public NATMapping[] mappingIP;
	}

	/// <summary>Finds what NAT this machine is behind by sending probes from four local ports; it is behind none, so each comes out as it went.</summary>
	public class Negotiator
	{
		const int Probes = 4;

		readonly AuthSecurityToken token;
		readonly Requests requests = new Requests();

		public Negotiator(AuthSecurityToken token)
		{
			this.token = token;
		}

		public Result Result { get; private set; }
		public NATInfo NATInfo { get; private set; }

		public NATDetectionState DetectMyNAT()
		{
			bool done = requests.Poll("DetectMyNAT", () =>
			{
				if (token == null)
				{
					Result = Result.NotAuthenticated;
					return;
				}
				NATInfo info = new NATInfo
				{
					natType = NatType.NoNat,
					promiscuity = NatPromiscuity.NotApplicable,
					mappingScheme = NatMappingScheme.PrivateAsPublic,
					mappingIP = new NATMapping[Probes],
				};
				for (int i = 0; i < Probes; i++)
				{
					int port;
					using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
						port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
					info.mappingIP[i] = new NATMapping
					{
						privateIPAddress = Backend.MachineAddress,
						privatePort = port,
						publicIPAddress = Backend.MachineAddress,
						publicPort = port,
					};
				}
				NATInfo = info;
				Result = Result.NoError;
			});
			return done ? NATDetectionState.Complete : NATDetectionState.Processing;
		}
	}
}
