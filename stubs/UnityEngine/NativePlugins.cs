// Stand-in for the Unity player's side of native plugins: a plugin library found beside the
// program that exports UnitySetSendMessage gets the player's UnitySendMessage(object, method,
// message), and the messages it sends are delivered on the main thread in the next frame through
// GameObject.Find(object).SendMessage(method, message).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	internal static class NativePlugins
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SendMessageFunction(IntPtr objectName, IntPtr methodName, IntPtr message);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetSendMessageFunction(IntPtr sendMessage);

		static readonly object gate = new object();
		static readonly SendMessageFunction sendMessage = UnitySendMessage;
		static readonly Queue<string[]> pending = new Queue<string[]>();
		static readonly HashSet<IntPtr> connected = new HashSet<IntPtr>();
		static bool installed;

		/// <summary>Hooks native library loading (once), then delivers the messages plugins sent since the last frame.</summary>
		internal static void Step()
		{
			Install();
			string[][] messages;
			lock (gate)
			{
				messages = pending.ToArray();
				pending.Clear();
			}
			foreach (string[] m in messages)
			{
				GameObject target = GameObject.Find(m[0]);
				if (target != null)
					target.SendMessage(m[1], m[2], SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>Hooks native library loading (once) and drops the messages of the previous run.</summary>
		internal static void Reset()
		{
			Install();
			lock (gate)
				pending.Clear();
		}

		static void Install()
		{
			if (installed)
				return;
			installed = true;
			AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => Hook(e.LoadedAssembly);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				Hook(assembly);
		}

		/// <summary>Only the program's own assemblies, those beside it.</summary>
		static void Hook(Assembly assembly)
		{
			if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location)
				|| !SameFolder(Path.GetDirectoryName(assembly.Location), AppContext.BaseDirectory))
				return;
			try { NativeLibrary.SetDllImportResolver(assembly, Resolve); }
			catch (InvalidOperationException) { }
		}

		static bool SameFolder(string a, string b)
		{
			return Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar) == Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>Loads a library found beside the program and connects it; anything else is left to the usual search.</summary>
		static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath)
		{
			foreach (string file in new[] { "lib" + name + ".so", name + ".so", "lib" + name + ".dylib", name + ".dll", name })
			{
				string path = Path.Combine(AppContext.BaseDirectory, file);
				if (!File.Exists(path))
					continue;
				IntPtr handle = NativeLibrary.Load(path);
				Connect(handle);
				return handle;
			}
			return IntPtr.Zero;
		}

		static void Connect(IntPtr handle)
		{
			lock (gate)
			{
				if (!connected.Add(handle))
					return;
			}
			if (NativeLibrary.TryGetExport(handle, "UnitySetSendMessage", out IntPtr export))
				Marshal.GetDelegateForFunctionPointer<SetSendMessageFunction>(export)(Marshal.GetFunctionPointerForDelegate(sendMessage));
		}

		static void UnitySendMessage(IntPtr objectName, IntPtr methodName, IntPtr message)
		{
			string[] m = { Marshal.PtrToStringUTF8(objectName), Marshal.PtrToStringUTF8(methodName), Marshal.PtrToStringUTF8(message) ?? "" };
			lock (gate)
				pending.Enqueue(m);
		}
	}
}
