// Stands in for the load balancer the game asks for a relay (proxy) server to host a match through
// (the game's RetrieveProxy). Its relays are named by the setting GAME_PROXY_SERVERS
// ("host:port[,host:port...]"), this machine by default; they take no password, so the password
// and the encrypted form a host publishes are both empty.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Gamespy.Net
{
	public static class ProxyBalancer
	{
		const int DefaultRelayPort = 10746;

		public sealed class Relay
		{
			public string ip;
			public int port;
			public string password;
			public string encryptedPassword;
		}

		static List<Relay> Relays()
		{
			List<Relay> relays = new List<Relay>();
			string setting = Environment.GetEnvironmentVariable("GAME_PROXY_SERVERS");
			if (string.IsNullOrWhiteSpace(setting))
				setting = Backend.MachineAddress + ":" + DefaultRelayPort;
			foreach (string entry in setting.Split(','))
			{
				string[] parts = entry.Trim().Split(':');
				int port;
				if (parts.Length == 2 && parts[0].Length > 0 && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port))
					relays.Add(new Relay { ip = parts[0], port = port, password = "", encryptedPassword = "" });
			}
			return relays;
		}

		/// <summary>A relay to host through: one other than the relay at avoidIp:avoidPort when there is another; null when there is none at all.</summary>
		public static Relay Assign(string avoidIp, int avoidPort)
		{
			List<Relay> relays = Relays();
			Relay other = relays.Find(r => r.ip != avoidIp || r.port != avoidPort);
			return other ?? (relays.Count > 0 ? relays[0] : null);
		}
	}
}
