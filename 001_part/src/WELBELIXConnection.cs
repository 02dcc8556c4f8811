using System;
using System.Runtime.InteropServices;

/// <summary>
/// The connection to the server: its state and the server's clock.
/// </summary>
public class WELBELIXConnection : WELBELIXServerObject
{
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// Online once a social network login has gone through; Offline before and after.
	/// </summary>
	public enum NetworkConnectionState
	{
		Offline = 0,
		Online = 2,
	}

	public WELBELIXConnection(IntPtr ptr)
		: base(ptr)
	{
	}

	/// <summary>
	/// The server's time in milliseconds since 1970 (UTC).
	/// </summary>
	public long GetNetworkCurrentTime()
	{
		return NGSConnection_GetNetworkCurrentTimeMS(m_ptr);
	}

	/// <summary>
	/// The server's time in seconds since 1970 (UTC).
	/// </summary>
	public long GetNetworkCurrentTimeSeconds()
	{
		return NGSConnection_GetNetworkCurrentTimeMS(m_ptr) / 1000;
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSConnection_GetNetworkCurrentTimeMS")]
	private static extern long NGSConnection_GetNetworkCurrentTimeMS(IntPtr connection);
}
