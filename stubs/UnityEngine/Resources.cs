// Stand-in for UnityEngine.Resources, TextAsset and AssetBundle: assets read from files under
// Engine.ResourcesPath (002_Gamespy/Resources). A text file (.txt, .bytes, .xml, .json, .csv) is a
// TextAsset; a .prefab file is a prefab in a plain JSON form (see PrefabReader); an image or a
// sound is a blank placeholder. A bundle is a folder or a zip of such files. Null where absent.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(byte[] data) { this.data = data; }
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	/// <summary>Where assets are read from: the Resources folder, or a bundle's files.</summary>
	internal abstract class AssetSource
	{
		internal abstract byte[] Read(string path);
		internal abstract IEnumerable<string> Names();
		readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static readonly string[] textExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv" };
		static readonly string[] imageExtensions = { ".png", ".jpg" };
		static readonly string[] soundExtensions = { ".wav", ".ogg", ".mp3" };

		internal Object Load(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in textExtensions)
					if (Cached(path + ext, data => new TextAsset(data)) is Object text)
						return text;
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
				if (Cached(path + ".prefab", data => PrefabReader.Read(Encoding.UTF8.GetString(data), this)) is GameObject root)
					return type.IsAssignableFrom(typeof(GameObject)) ? root : root.GetComponent(type);
			if (type.IsAssignableFrom(typeof(Texture2D)))
				foreach (string ext in imageExtensions)
					if (Cached(path + ext, data => new Texture2D(1, 1)) is Object image)
						return image;
			if (type.IsAssignableFrom(typeof(AudioClip)))
				foreach (string ext in soundExtensions)
					if (Cached(path + ext, data => new AudioClip()) is Object clip)
						return clip;
			return null;
		}

		/// <summary>The asset read from a file, made once and handed out again, as Unity keeps a loaded asset.</summary>
		Object Cached(string file, Func<byte[], Object> make)
		{
			if (cache.TryGetValue(file, out Object cached) && cached)
				return cached;
			byte[] data = Read(file);
			if (data == null)
				return null;
			Object asset = make(data);
			asset.name = Path.GetFileNameWithoutExtension(file);
			cache[file] = asset;
			return asset;
		}

		internal Object[] LoadAll(Type type)
		{
			return Names().Select(n => Path.ChangeExtension(n, null)).Distinct().Select(n => Load(n, type)).Where(o => o).ToArray();
		}

		internal IEnumerable<Object> Cached() { return cache.Values.Where(o => o); }
		internal void Clear() { cache.Clear(); }
	}

	internal sealed class FolderSource : AssetSource
	{
		readonly Func<string> folder;
		internal FolderSource(Func<string> folder) { this.folder = folder; }
		internal override byte[] Read(string path)
		{
			string file = Path.Combine(folder(), path);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
		internal override IEnumerable<string> Names()
		{
			string root = folder();
			return Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f).Replace('\\', '/')) : Enumerable.Empty<string>();
		}
	}

	internal sealed class ZipSource : AssetSource
	{
		readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		internal ZipSource(byte[] zip)
		{
			using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
				foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Length > 0 || !e.FullName.EndsWith("/")))
				{
					MemoryStream ms = new MemoryStream();
					using (Stream s = entry.Open())
						s.CopyTo(ms);
					files[entry.FullName] = ms.ToArray();
				}
		}
		internal override byte[] Read(string path) { return files.TryGetValue(path, out byte[] data) ? data : null; }
		internal override IEnumerable<string> Names() { return files.Keys; }
	}

	public static class Resources
	{
		static readonly AssetSource source = new FolderSource(() => Engine.ResourcesPath);

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return source.Load(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>
		/// Unity frees the asset's memory here; this stub does nothing, so the asset stays in the
		/// cache and the same object is handed out again.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Unity unloads every asset nothing refers to before this operation completes; this stub
		/// unloads nothing and returns an operation that is already done.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
		/// <summary>Every loaded object of the type, scene objects (active or not) and assets.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
				found.AddRange(go.components.Where(c => type.IsInstanceOfType(c)));
			found.AddRange(source.Cached().Where(o => type.IsInstanceOfType(o)));
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		internal static void ClearCache() { source.Clear(); }
	}

	public class AssetBundle : Object
	{
		readonly AssetSource files;
		internal AssetBundle(AssetSource files) { this.files = files; }

		/// <summary>The bundle's main asset: its file named "main".</summary>
		public Object mainAsset { get { return Load("main"); } }
		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type) { return files.Load(name, type); }
		/// <summary>
		/// The asset is loaded at once and the request is already complete, whereas Unity's request
		/// finishes over later frames.
		/// </summary>
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest(Load(name, type)); }
		public Object[] LoadAll(Type type) { return files.LoadAll(type); }
		/// <summary>
		/// The argument is ignored and only the bundle's cache is dropped, so objects already
		/// loaded live on, whereas in Unity passing true also destroys them.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { files.Clear(); }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) { return new AssetBundleCreateRequest(new AssetBundle(new ZipSource(binary))); }

		internal static AssetBundle FromPath(string path)
		{
			if (Directory.Exists(path))
				return new AssetBundle(new FolderSource(() => path));
			return File.Exists(path) ? new AssetBundle(new ZipSource(File.ReadAllBytes(path))) : null;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public readonly Object asset;
		internal AssetBundleRequest(Object asset) { this.asset = asset; Complete(); }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public readonly AssetBundle assetBundle;
		internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; Complete(); }
	}
}
