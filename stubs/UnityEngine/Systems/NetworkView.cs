// Stand-in for UnityEngine.NetworkView, whose RPCs go through the Network stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// An RPC reaches the scripts of the views with the same viewID in the processes that the mode
	// names (this one too for RPCMode.All/AllBuffered), through their [RPC] methods of that name.
	public sealed class NetworkView : Behaviour
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> rpcCache = new Dictionary<(Type, string, int), MethodInfo>();

		public NetworkViewID viewID;
		public int group;
		public Component observed;

		public bool isMine { get { return true; } }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRPC(this, name, mode, args ?? new object[0]);
		}

		internal void Receive(string name, object[] args, NetworkMessageInfo sent)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(sent.sender, sent.timestamp, this);
			bool found = false;
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = FindRpc(mb.GetType(), name, args.Length);
				if (m == null)
					continue;
				found = true;
				// Each receiver gets its own copy of the arguments.
				List<object> callArgs = args.Select(a => a is byte[] bytes ? bytes.Clone() : a).ToList();
				if (m.GetParameters().Length > args.Length)
					callArgs.Add(info);
				try { m.Invoke(mb, callArgs.ToArray()); }
				catch (Exception e) { Engine.Report(e); }
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}

		// The [RPC] method of that name taking the arguments, or them and a NetworkMessageInfo last.
		static MethodInfo FindRpc(Type type, string name, int argCount)
		{
			if (rpcCache.TryGetValue((type, name, argCount), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetCustomAttribute<RPC>() != null && Takes(m.GetParameters(), argCount));
			rpcCache[(type, name, argCount)] = found;
			return found;
		}

		static bool Takes(ParameterInfo[] ps, int argCount)
		{
			return ps.Length == argCount || (ps.Length == argCount + 1 && ps[argCount].ParameterType == typeof(NetworkMessageInfo));
		}
	}
}
