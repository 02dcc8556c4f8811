// Stand-in for UnityEngine.NetworkView, whose RPCs are delivered within this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// An RPC goes to the scripts of every other NetworkView with the same viewID (and of this one for
	// RPCMode.All/AllBuffered), through their [RPC] methods of that name.
	public sealed class NetworkView : Behaviour
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> rpcCache = new Dictionary<(Type, string, int), MethodInfo>();

		public NetworkViewID viewID;
		public int group;
		public Component observed;

		public bool isMine { get { return true; } }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			args = args ?? new object[0];
			bool toSelf = mode == RPCMode.All || mode == RPCMode.AllBuffered;
			List<NetworkView> targets = new List<NetworkView>();
			foreach (GameObject go in Engine.SceneObjects())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (NetworkView view in go.GetComponents<NetworkView>())
						if (view.viewID == viewID && (toSelf || view != this))
							targets.Add(view);
			NetworkMessageInfo info = new NetworkMessageInfo(Network.player, Time.realtimeSinceStartup, this);
			foreach (NetworkView view in targets)
				if (!view.destroyed)
					view.Receive(name, args, info);
		}

		void Receive(string name, object[] args, NetworkMessageInfo sent)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(sent.sender, sent.timestamp, this);
			bool found = false;
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = FindRpc(mb.GetType(), name, args.Length);
				if (m == null)
					continue;
				found = true;
				// Each receiver gets its own copy of the arguments, as if they came over the wire.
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
