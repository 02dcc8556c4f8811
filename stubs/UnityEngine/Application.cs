// Stand-in for UnityEngine.Application: scene loading by name or index through the frame loop,
// the data and cache folders under Engine.DataPath, and the platform the game is built for.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The platform the game runs as; the game ships for Android.</summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static string unityVersion { get { return "4.1.2f1"; } }
		public static int loadedLevel { get; internal set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isLoadingLevel { get { return Engine.LoadPending; } }
		/// <summary>The last URL the game asked to open; nothing opens here.</summary>
		public static string lastOpenedURL;

		public static string persistentDataPath { get { return Folder(Engine.DataPath); } }
		public static string temporaryCachePath { get { return Folder(Path.Combine(Engine.DataPath, "cache")); } }
		public static string dataPath { get { return Folder(Path.Combine(Engine.DataPath, "data")); } }
		public static string streamingAssetsPath { get { return Path.Combine(Engine.ResourcesPath, "..", "StreamingAssets"); } }

		static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
		public static void LoadLevel(int index) { LoadLevel(Engine.SceneName(index)); }
		/// <summary>Null, with an error logged, for a scene that is not in the build, as Unity answers.</summary>
		public static AsyncOperation LoadLevelAsync(string name) { return InBuild(name) ? Engine.RequestLoad(name, false) : null; }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(Engine.SceneName(index)); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return InBuild(name) ? Engine.RequestLoad(name, true) : null; }

		static bool InBuild(string name)
		{
			if (Engine.SceneIndex(name) >= 0)
				return true;
			Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			Debug.Log("OpenURL " + url);
		}

		public static void Quit() { Engine.Quit(); }
	}
}
