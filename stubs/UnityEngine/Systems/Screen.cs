// Stand-in for UnityEngine.Screen, 1280x720 landscape by default.
namespace UnityEngine
{
	// A host or a test may set the size; turning to portrait or back swaps width and height, as a
	// phone's screen does.
	public static class Screen
	{
		static ScreenOrientation screenOrientation = ScreenOrientation.LandscapeLeft;

		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		// SleepTimeout.SystemSetting (-2) by default; -1 never sleeps.
		public static int sleepTimeout { get; set; } = -2;

		public static ScreenOrientation orientation
		{
			get { return screenOrientation; }
			set
			{
				screenOrientation = value;
				bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
				bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				if ((portrait && width > height) || (landscape && height > width))
				{
					int w = width;
					width = height;
					height = w;
				}
			}
		}

		internal static void ResetState()
		{
			width = 1280;
			height = 720;
			sleepTimeout = -2;
			screenOrientation = ScreenOrientation.LandscapeLeft;
		}
	}
}
