// Stand-in for UnityEngine.Shader: a shader is its name; the global keywords and values are kept; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		internal static readonly HashSet<string> keywords = new HashSet<string>();
		internal static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
		internal static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

		Shader(string name) { this.name = name; }

		// The same shader object for the same name, as Unity finds each shader once.
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			if (!found.TryGetValue(name, out Shader shader) || !shader)
				found[name] = shader = new Shader(name);
			return shader;
		}

		public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public static void SetGlobalVector(string propertyName, Vector4 vec) { globalVectors[propertyName] = vec; }
		public static void SetGlobalColor(string propertyName, Color color) { globalColors[propertyName] = color; }
	}
}
