// Stand-in for Unity's messaging: a script's methods called by name through reflection, private
// ones included, as Unity calls Awake, Update, SendMessage targets and Invoke targets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			cache[(type, name)] = found;
			return found;
		}

		/// <summary>Calls the named method on one script; a method that returns IEnumerator runs as a coroutine.</summary>
		internal static bool Invoke(MonoBehaviour mb, string name, object arg, bool startCoroutine)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null)
				return false;
			object result = CallMethod(mb, m, arg);
			if (result is IEnumerator routine && mb.gameObject != null && !mb.destroyed)
				Engine.StartCoroutine(mb, routine, name);
			return true;
		}

		/// <summary>Calls the named method and hands back what it returns, as StartCoroutine(string) needs.</summary>
		internal static object Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Find(mb.GetType(), name);
			return m == null ? null : CallMethod(mb, m, arg);
		}

		static object CallMethod(MonoBehaviour mb, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(mb, args); }
			catch (Exception e) { Engine.Report(e); return null; }
		}

		internal static bool Send(GameObject go, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				if (!mb.destroyed)
					received |= Invoke(mb, name, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
			return received;
		}
	}
}
