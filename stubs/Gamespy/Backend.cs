// Stands in for GameSpy's servers, inside this process: their data lives in files in a folder
// (the setting GAMESPY_DATA_DIR, or the folder "gamespy" in UnityEngine.Engine.DataPath), so one
// run sees what an earlier run, or another process on this machine, created. Each request the
// SDK classes make is answered when the caller polls it on a later frame of the engine's loop,
// as a round trip to a server ends some time after it began.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace Gamespy.Net
{
	public static class Backend
	{
		/// <summary>The folder the servers keep their data in.</summary>
		public static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAMESPY_DATA_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(Engine.DataPath, "gamespy") : dir;
			}
		}

		static readonly object gate = new object();
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		/// <summary>Reads a data file, lets the change work on it, and writes it back if asked, with no other process between.</summary>
		internal static R Change<T, R>(string file, bool save, Func<T, R> change) where T : class, new()
		{
			lock (gate)
			{
				string folder = Folder;
				Directory.CreateDirectory(folder);
				using (FileStream held = Hold(Path.Combine(folder, ".lock")))
				{
					string path = Path.Combine(folder, file);
					T data = (File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), json) : null) ?? new T();
					R answer = change(data);
					if (save)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						string temp = path + ".tmp";
						File.WriteAllText(temp, JsonSerializer.Serialize(data, json));
						File.Move(temp, path, true);
					}
					return answer;
				}
			}
		}

		internal static R Change<T, R>(string file, Func<T, R> change) where T : class, new()
		{
			return Change(file, true, change);
		}

		internal static R Read<T, R>(string file, Func<T, R> read) where T : class, new()
		{
			return Change(file, false, read);
		}

		static FileStream Hold(string lockPath)
		{
			for (int tries = 0; ; tries++)
			{
				try
				{
					return new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException) when (tries < 500)
				{
					Thread.Sleep(10);
				}
			}
		}

		/// <summary>A name made safe for a file name: letters, digits, '-', '_' and '.' stay, the rest become "%XX".</summary>
		internal static string SafeName(string name)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || (c == '.' && sb.Length > 0))
					sb.Append(c);
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.Length == 0 ? "%" : sb.ToString();
		}

		/// <summary>This machine's address, as the servers see it: the machine is behind no NAT.</summary>
		internal static string MachineAddress
		{
			get { return System.Net.IPAddress.Loopback.ToString(); }
		}
	}

	/// <summary>
	/// The requests one SDK object has under way, by name: a request starts at its first poll with the
	/// work its arguments call for, and is answered at a poll on a later frame (or, for a caller that
	/// polls in a loop within one frame, once a short round trip has passed).
	/// </summary>
	internal sealed class Requests
	{
		static readonly TimeSpan RoundTrip = TimeSpan.FromMilliseconds(20);

		sealed class Entry
		{
			public int frame;
			public long started;
			public Action work;
		}

		readonly Dictionary<string, Entry> open = new Dictionary<string, Entry>();

		/// <summary>True when the request has just been answered (its work has run); false while it is under way.</summary>
		internal bool Poll(string name, Action work)
		{
			Entry entry;
			if (!open.TryGetValue(name, out entry))
			{
				open[name] = new Entry { frame = Time.frameCount, started = Stopwatch.GetTimestamp(), work = work };
				return false;
			}
			if (Time.frameCount == entry.frame && Stopwatch.GetElapsedTime(entry.started) < RoundTrip)
				return false;
			open.Remove(name);
			entry.work();
			return true;
		}

		internal void Cancel(string name)
		{
			open.Remove(name);
		}
	}
}
