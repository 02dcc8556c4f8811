// Stand-in for UnityEngine.AndroidJNI and AndroidJavaClass, with no Java VM behind them.
using System;

namespace UnityEngine
{
	// No class is found, every field reads as its default and a static call does nothing.
	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
	}

	public class AndroidJavaClass : IDisposable
	{
		public AndroidJavaClass(string className) { }

		public void CallStatic(string methodName, params object[] args) { }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }

		public void Dispose() { }
	}
}
