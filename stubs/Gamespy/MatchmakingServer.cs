// Stands in for GameSpy's matchmaking servers: the list of each game's hosts with the keys they
// report, kept while the host keeps reporting (a listing not refreshed for a minute is dropped),
// and the messages clients send to a host by its address, held until the host picks them up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gamespy.Auth;
using Gamespy.Common;

namespace Gamespy.Net
{
	internal static class MatchmakingServer
	{
		static readonly TimeSpan ListingLife = TimeSpan.FromMinutes(1);
		const int FirstPort = 49152;

		internal sealed class StoredKey
		{
			public string Name;
			public string Value;
		}

		internal sealed class Listing
		{
			public int Id;
			public int ProfileId;
			public string Ip;
			public int Port;
			public List<StoredKey> Keys = new List<StoredKey>();
			public long Heartbeat;
			public List<string> Messages = new List<string>();
		}

		internal sealed class HostList
		{
			public int NextId = 1;
			public int NextPort = FirstPort;
			public List<Listing> Hosts = new List<Listing>();
		}

		static string FileOf(AuthSecurityToken token)
		{
			return Path.Combine("matchmaking", Backend.SafeName(token.GameName) + ".json");
		}

		static void DropStale(HostList list)
		{
			long oldest = DateTime.UtcNow.Subtract(ListingLife).Ticks;
			list.Hosts.RemoveAll(h => h.Heartbeat < oldest);
		}

		static bool Check(AuthSecurityToken token, out Result result, out string message)
		{
			result = Result.NoError;
			message = "";
			if (token == null)
			{
				result = Result.NotAuthenticated;
				message = "The request was made without a security token; sign in first.";
			}
			return result == Result.NoError;
		}

		internal static string Value(List<StoredKey> keys, string name)
		{
			StoredKey key = keys.Find(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
			return key == null ? null : key.Value;
		}

		/// <summary>Lists a host with its keys; the listing gets this machine's address and a port of its own.</summary>
		internal static Result List(AuthSecurityToken token, List<StoredKey> keys, out int listingId, out string message)
		{
			listingId = 0;
			Result result;
			if (!Check(token, out result, out message))
				return result;
			listingId = Backend.Change<HostList, int>(FileOf(token), list =>
			{
				DropStale(list);
				Listing host = new Listing
				{
					Id = list.NextId++,
					ProfileId = token.ProfileId,
					Ip = Backend.MachineAddress,
					Port = list.NextPort++,
					Keys = keys,
					Heartbeat = DateTime.UtcNow.Ticks,
				};
				list.Hosts.Add(host);
				return host.Id;
			});
			return Result.NoError;
		}

		/// <summary>
		/// Refreshes a listing with the host's keys (when given) and hands over the oldest message for
		/// it, if any; false when the listing is gone.
		/// </summary>
		internal static bool Refresh(AuthSecurityToken token, int listingId, List<StoredKey> keys, bool takeMessage, out string clientMessage)
		{
			string taken = null;
			bool save = keys != null || takeMessage;
			bool alive = Backend.Change<HostList, bool>(FileOf(token), save, list =>
			{
				if (save)
					DropStale(list);
				Listing host = list.Hosts.Find(h => h.Id == listingId);
				if (host == null)
					return false;
				if (keys != null)
				{
					host.Keys = keys;
					host.Heartbeat = DateTime.UtcNow.Ticks;
				}
				if (takeMessage && host.Messages.Count > 0)
				{
					taken = host.Messages[0];
					host.Messages.RemoveAt(0);
				}
				return true;
			});
			clientMessage = taken;
			return alive;
		}

		internal static bool HasMessage(AuthSecurityToken token, int listingId)
		{
			return Backend.Read<HostList, bool>(FileOf(token), list =>
			{
				Listing host = list.Hosts.Find(h => h.Id == listingId);
				return host != null && host.Messages.Count > 0;
			});
		}

		internal static void Unlist(AuthSecurityToken token, int listingId)
		{
			if (token != null)
				Backend.Change<HostList, bool>(FileOf(token), list => list.Hosts.RemoveAll(h => h.Id == listingId) > 0);
		}

		/// <summary>The live hosts that pass the filter, in the order they were listed, at most count of them (all when count is not above 0).</summary>
		internal static Result Search(AuthSecurityToken token, string filter, int count, out List<Listing> hosts, out string message)
		{
			hosts = new List<Listing>();
			Result result;
			if (!Check(token, out result, out message))
				return result;
			Filter where;
			try
			{
				where = Filter.Parse(filter);
			}
			catch (FormatException e)
			{
				message = e.Message;
				return Result.InvalidParameters;
			}
			long oldest = DateTime.UtcNow.Subtract(ListingLife).Ticks;
			List<Listing> all = Backend.Read<HostList, List<Listing>>(FileOf(token), list => list.Hosts);
			hosts = all.Where(h => h.Heartbeat >= oldest && where.Matches(name => Value(h.Keys, name))).ToList();
			if (count > 0)
				hosts = hosts.Take(count).ToList();
			return Result.NoError;
		}

		internal static Result Send(AuthSecurityToken token, string ip, int port, string text, out string message)
		{
			Result result;
			if (!Check(token, out result, out message))
				return result;
			long oldest = DateTime.UtcNow.Subtract(ListingLife).Ticks;
			bool sent = Backend.Change<HostList, bool>(FileOf(token), list =>
			{
				Listing host = list.Hosts.Find(h => h.Ip == ip && h.Port == port && h.Heartbeat >= oldest);
				if (host == null)
					return false;
				host.Messages.Add(text);
				return true;
			});
			if (!sent)
			{
				message = "No host of this game is listed at " + ip + ":" + port + ".";
				return Result.HostNotFound;
			}
			return Result.NoError;
		}
	}
}
