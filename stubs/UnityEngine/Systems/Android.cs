// Stand-in for UnityEngine.AndroidJNI and AndroidJavaClass, with no Java VM behind them. A Java
// class that has a stand-in in this assembly (a class marked [JavaClass("its.Java.Name")], such as
// the maker's com.zenmetor.android.ZenmetorGServeUtil in stubs/Plugins) answers a static call
// through its public static method of that name and arguments; any other class is not found, every
// field reads as its default and a static call does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
	}

	/// <summary>Marks the stand-in of the Java class of that name, whose static calls it answers.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class JavaClassAttribute : Attribute
	{
		public JavaClassAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public class AndroidJavaClass : IDisposable
	{
		static Dictionary<string, Type> standIns;
		readonly Type standIn;

		public AndroidJavaClass(string className)
		{
			StandIns().TryGetValue(className ?? "", out standIn);
		}

		public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			object result = Call(methodName, args);
			return result is ReturnType value ? value : default(ReturnType);
		}

		public void Dispose() { }

		object Call(string methodName, object[] args)
		{
			args = args ?? new object[0];
			MethodInfo method = standIn?.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			return method?.Invoke(null, args);
		}

		static Dictionary<string, Type> StandIns()
		{
			if (standIns == null)
			{
				standIns = new Dictionary<string, Type>();
				foreach (Type type in typeof(AndroidJavaClass).Assembly.GetTypes())
					if (type.GetCustomAttribute<JavaClassAttribute>() is JavaClassAttribute java)
						standIns[java.Name] = type;
			}
			return standIns;
		}
	}
}
