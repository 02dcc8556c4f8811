// Stand-in for UnityEngine.WWW and Caching: a download from a file path, a file:// URL, or an
// http(s) URL fetched in the background; its text, bytes, error, and its bytes read as a bundle.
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

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				download = http.GetByteArrayAsync(url);
			else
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
