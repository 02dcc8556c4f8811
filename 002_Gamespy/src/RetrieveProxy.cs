using System;
using UnityEngine;
using Gamespy.Net;

/// <summary>
/// Asks the load balancer for a relay (proxy) server to host a match through. GetServer starts the
/// request; on a later frame either proxyRetrieved is set, with the relay's address, its password
/// and the encrypted password a host publishes in its listing, or error is.
/// </summary>
public class RetrieveProxy : MonoBehaviour
{
	public bool proxyRetrieved = false;
	public bool error = false;
	public string ip;
	public int port;
	public string password;
	public string encryptedPassword;

	private bool requested = false;
	private string avoidIp;
	private int avoidPort;

	public void GetServer()
	{
		Request(null, 0);
	}

	/// <summary>
	/// Asks again, for a relay other than the one at ip:port when the balancer has another.
	/// </summary>
	public void RetryGetServer(string ip, int port)
	{
		Request(ip, port);
	}

	private void Request(string avoidIp, int avoidPort)
	{
		this.avoidIp = avoidIp;
		this.avoidPort = avoidPort;
		proxyRetrieved = false;
		error = false;
		requested = true;
	}

	void Update()
	{
		if (!requested)
		{
			return;
		}
		requested = false;

		ProxyBalancer.Relay relay = ProxyBalancer.Assign(avoidIp, avoidPort);
		if (relay == null)
		{
			error = true;
			return;
		}
		ip = relay.ip;
		port = relay.port;
		password = relay.password;
		encryptedPassword = relay.encryptedPassword;
		proxyRetrieved = true;
	}

	/// <summary>
	/// The relay password a host published in its listing, as the relay takes it. The balancer's
	/// relays take no password, so the empty one a host publishes reads as empty; any other is
	/// refused, and the callers then join with no password.
	/// </summary>
	public static string DecryptPassword(string encryptedPassword)
	{
		if (string.IsNullOrEmpty(encryptedPassword))
		{
			return string.Empty;
		}
		throw new FormatException("The relay password can't be read in this build.");
	}
}
