using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs the game hands to its plug-ins: a currency pack bought in the bank and the clock's
/// offset from a time server.
/// </summary>
public class PluginTests : World
{
	public override void Dispose()
	{
		UnityEngine.Debug.Writer = Console.WriteLine;
		Environment.SetEnvironmentVariable("SNTP_SERVER", null);
		base.Dispose();
	}

	[Fact]
	public void PackBoughtInTheBankEndsUnpaidAndAddsNoCurrency()
	{
		PlayerData player = SceneTests.StartAtMainMenu().PlayerData;
		List<string> log = new List<string>();
		UnityEngine.Debug.Writer = log.Add;

		SceneTests.Press("BankPressed", "com.zenmetor.gb2.hc_1/BuyPressed");

		// The bank's handler heard that the purchase was cancelled, and credited nothing.
		Assert.Contains(log, line => line.StartsWith("Analytics: IAP_Bank_Failed | com.zenmetor.gb2.hc_1 |") && line.Contains("| CANCELLED |"));
		Assert.DoesNotContain(log, line => line.StartsWith("Analytics: IAP_Bank_Succeeded"));
		Assert.Equal(32, player.GetHardCurrency());
		Assert.Equal(0, player.GetSoftCurrency());
	}

	[Fact]
	public void UtcOffsetIsTheTimeServersLead()
	{
		using (TimeServer server = new TimeServer(TimeSpan.FromSeconds(90)))
		{
			Environment.SetEnvironmentVariable("SNTP_SERVER", "127.0.0.1:" + server.Port);
			bool done = false;
			GripNetwork.Result result = GripNetwork.Result.Failed;
			double offset = 0;
			GripNetwork_GetUTCOffset query = Spawn<GripNetwork_GetUTCOffset>("UTCOffset");

			query.GetUTCOffset((r, o) => { result = r; offset = o; done = true; });
			// The answer comes on the client's thread; the game hands it on in a later frame.
			Assert.True(Engine.RunUntil(() => { if (!done) Thread.Sleep(5); return done; }, 2000));

			Assert.Equal(GripNetwork.Result.Success, result);
			Assert.InRange(offset, 89000.0, 91000.0);
			Assert.True(query == null);
		}
	}

	/// <summary>A one-shot SNTP server on 127.0.0.1 whose clock runs ahead of this machine's by a set amount.</summary>
	sealed class TimeServer : IDisposable
	{
		static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		readonly Thread thread;

		public int Port { get { return ((IPEndPoint)socket.Client.LocalEndPoint).Port; } }

		public TimeServer(TimeSpan ahead)
		{
			socket.Client.ReceiveTimeout = 10000;
			thread = new Thread(() =>
			{
				try
				{
					IPEndPoint client = null;
					byte[] request = socket.Receive(ref client);
					byte[] reply = new byte[48];
					reply[0] = 0x24; // version 4, mode 4 (server)
					reply[1] = 1; // stratum 1
					Array.Copy(request, 40, reply, 24, 8); // originate: the client's transmit time
					Write(reply, 32, DateTime.UtcNow + ahead);
					Write(reply, 40, DateTime.UtcNow + ahead);
					socket.Send(reply, reply.Length, client);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			});
			thread.Start();
		}

		static void Write(byte[] buffer, int index, DateTime time)
		{
			TimeSpan since = time - NtpEpoch;
			ulong seconds = (ulong)since.Ticks / TimeSpan.TicksPerSecond;
			ulong fraction = (ulong)(since.Ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
			ulong value = (seconds << 32) | fraction;
			for (int i = 7; i >= 0; i--, value >>= 8)
				buffer[index + i] = (byte)value;
		}

		public void Dispose()
		{
			socket.Close();
			thread.Join();
		}
	}
}
