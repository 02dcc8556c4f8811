// Stand-in for UnityEngine.SystemInfo, describing a generic Android device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	// Never a Samsung model by default, which would turn on the game's Chord features; a host or a
	// test may set another.
	public static class SystemInfo
	{
		const string DefaultDeviceModel = "Generic Android Device";
		const string DefaultDeviceName = "Android Device";
		const string DefaultOperatingSystem = "Android OS";

		public static string deviceModel { get; set; } = DefaultDeviceModel;
		public static string deviceName { get; set; } = DefaultDeviceName;
		public static string operatingSystem { get; set; } = DefaultOperatingSystem;

		// The same on every run on one machine and stored nowhere: a hash of the machine's name.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		internal static void ResetState()
		{
			deviceModel = DefaultDeviceModel;
			deviceName = DefaultDeviceName;
			operatingSystem = DefaultOperatingSystem;
		}
	}
}
