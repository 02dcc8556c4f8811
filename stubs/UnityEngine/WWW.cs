// Stand-in for UnityEngine.WWW and Caching: a download from a file path, a file:// URL, or an
// http(s) URL, which goes to the server set in GAME_WEB_SERVER or fails as with no network; its
// text, bytes, error, and its bytes read as a bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task<byte[]> download;
		readonly string path;
		public readonly string url;

		/// <summary>
		/// Where http(s) URLs go: GAME_WEB_SERVER, a base URL or a folder on this machine that stands for
		/// every web server the game names (the URL's path is kept). Unset, nothing is reached and a
		/// request fails at once, as on a device with no network.
		/// </summary>
		public static string Server = Environment.GetEnvironmentVariable("GAME_WEB_SERVER");

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				string local = string.IsNullOrEmpty(Server) ? null : Server.TrimEnd('/') + new Uri(url).AbsolutePath;
				if (local == null)
					download = Task.FromException<byte[]>(new HttpRequestException("Could not resolve host: " + new Uri(url).Host + " (no network)"));
				else if (local.StartsWith("http", StringComparison.OrdinalIgnoreCase))
					download = http.GetByteArrayAsync(local);
				else
					url = local;
			}
			if (download == null)
			{
				path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
				download = Task.FromResult(File.Exists(path) ? File.ReadAllBytes(path) : Directory.Exists(path) ? new byte[0] : null);
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW www = new WWW(url);
			Caching.cached.Add(url + "#" + version);
			return www;
		}

		public bool isDone { get { return download.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error
		{
			get
			{
				if (!isDone)
					return null;
				if (download.IsFaulted)
					return download.Exception.GetBaseException().Message;
				return download.Result == null ? "Couldn't open file " + path : null;
			}
		}
		public byte[] bytes { get { return isDone && error == null ? download.Result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle
		{
			get
			{
				if (!isDone || error != null)
					return null;
				return path != null && Directory.Exists(path) ? AssetBundle.FromPath(path) : AssetBundle.CreateFromMemory(bytes).assetBundle;
			}
		}
		public void Dispose() { }
	}

	public static class Caching
	{
		internal static readonly HashSet<string> cached = new HashSet<string>();
		public static bool IsVersionCached(string url, int version) { return cached.Contains(url + "#" + version); }
		public static bool CleanCache() { cached.Clear(); return true; }
	}
}
