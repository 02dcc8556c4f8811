// Stand-in for DaveyM69's SNTP client component (DaveyM69.Components.SNTPClient): a small SNTP
// client (RFC 4330) over UDP that asks one server for the time and reports the local clock's offset
// from it. The server is a setting, SNTP_SERVER, "host" or "host:port" (port 123 by default), with
// pool.ntp.org as the default since the game names none; tests point it at 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DaveyM69.Components.SNTP;

namespace DaveyM69.Components
{
	public class SNTPClient
	{
		const string DefaultServer = "pool.ntp.org";
		const int DefaultPort = 123;
		const int TimeoutMilliseconds = 5000;
		static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Raised on a worker thread when the query has an answer or has failed.</summary>
		public event EventHandler<QueryServerCompletedEventArgs> QueryServerCompleted;

		/// <summary>Starts the query; false when it could not be started.</summary>
		public bool QueryServerAsync()
		{
			string host;
			int port;
			if (!ParseServer(Environment.GetEnvironmentVariable("SNTP_SERVER"), out host, out port))
				return false;
			Task.Run(() =>
			{
				SNTPData data = null;
				try
				{
					data = Query(host, port);
				}
				catch (Exception)
				{
					// No answer: the server is unknown, unreachable or silent.
				}
				EventHandler<QueryServerCompletedEventArgs> handler = QueryServerCompleted;
				if (handler != null)
					handler(this, new QueryServerCompletedEventArgs(data));
			});
			return true;
		}

		static bool ParseServer(string setting, out string host, out int port)
		{
			host = string.IsNullOrEmpty(setting) ? DefaultServer : setting.Trim();
			port = DefaultPort;
			int colon = host.LastIndexOf(':');
			if (colon > 0 && host.IndexOf(':') == colon)
			{
				if (!int.TryParse(host.Substring(colon + 1), out port) || port <= 0 || port > 65535)
					return false;
				host = host.Substring(0, colon);
			}
			return host.Length > 0;
		}

		/// <summary>One request and its reply; null when the reply is not a valid answer to it.</summary>
		static SNTPData Query(string host, int port)
		{
			using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
			{
				udp.Client.ReceiveTimeout = TimeoutMilliseconds;
				udp.Connect(host, port);

				byte[] request = new byte[48];
				request[0] = 0x23; // leap indicator 0, version 4, mode 3 (client)
				DateTime originate = DateTime.UtcNow;
				WriteTimestamp(request, 40, originate);
				udp.Send(request, request.Length);

				IPEndPoint from = null;
				byte[] reply = udp.Receive(ref from);
				DateTime destination = DateTime.UtcNow;

				if (reply.Length < 48 || (reply[0] & 0x07) != 4 || reply[1] == 0)
					return null;
				for (int i = 0; i < 8; i++)
					if (reply[24 + i] != request[40 + i])
						return null;

				DateTime receive = ReadTimestamp(reply, 32);
				DateTime transmit = ReadTimestamp(reply, 40);
				double offset = ((receive - originate).TotalMilliseconds + (transmit - destination).TotalMilliseconds) / 2.0;
				return new SNTPData(offset);
			}
		}

		static void WriteTimestamp(byte[] buffer, int index, DateTime time)
		{
			ulong ticks = (ulong)(time - NtpEpoch).Ticks;
			ulong seconds = ticks / TimeSpan.TicksPerSecond;
			ulong fraction = ((ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
			ulong value = (seconds << 32) | fraction;
			for (int i = 7; i >= 0; i--)
			{
				buffer[index + i] = (byte)value;
				value >>= 8;
			}
		}

		static DateTime ReadTimestamp(byte[] buffer, int index)
		{
			ulong value = 0;
			for (int i = 0; i < 8; i++)
				value = (value << 8) | buffer[index + i];
			ulong seconds = value >> 32;
			ulong fraction = value & 0xFFFFFFFFUL;
			long ticks = (long)(seconds * TimeSpan.TicksPerSecond + ((fraction * TimeSpan.TicksPerSecond) >> 32));
			return NtpEpoch.AddTicks(ticks);
		}
	}
}

namespace DaveyM69.Components.SNTP
{
	/// <summary>What the server's reply tells.</summary>
	public class SNTPData
	{
		/// <summary>How far the server's clock is ahead of this machine's, in milliseconds.</summary>
		public double LocalClockOffset { get; private set; }

		internal SNTPData(double localClockOffset)
		{
			LocalClockOffset = localClockOffset;
		}
	}

	public class QueryServerCompletedEventArgs : EventArgs
	{
		/// <summary>Whether the server answered the query.</summary>
		public bool Succeeded { get; private set; }
		/// <summary>The answer; null when the query failed.</summary>
		public SNTPData Data { get; private set; }

		internal QueryServerCompletedEventArgs(SNTPData data)
		{
			Succeeded = data != null;
			Data = data;
		}
	}
}
