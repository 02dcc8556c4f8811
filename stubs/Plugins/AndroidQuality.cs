// Stand-in for the maker's Android device-class plug-in (AndroidQualitySettings): the class is
// read from this machine, four or more cores giving the X4 class and an ARM processor the NEON one.
using System;
using System.Runtime.InteropServices;

public enum AndroidQuality
{
	LOW,
	LOW_NEON,
	MEDIUM_X4,
	MEDIUM_NEON_X4,
	HIGH_NEON,
}

public static class AndroidQualitySettings
{
	public static AndroidQuality Quality
	{
		get
		{
			Architecture arch = RuntimeInformation.ProcessArchitecture;
			bool neon = arch == Architecture.Arm || arch == Architecture.Arm64;
			if (Environment.ProcessorCount >= 4)
				return neon ? AndroidQuality.MEDIUM_NEON_X4 : AndroidQuality.MEDIUM_X4;
			return neon ? AndroidQuality.LOW_NEON : AndroidQuality.LOW;
		}
	}
}
