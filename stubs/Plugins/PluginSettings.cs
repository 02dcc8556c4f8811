// The settings of the plug-in stand-ins in this folder: each is an environment variable, read when
// asked, so a host or a test can change it while the game runs.
using System;

internal static class PluginSettings
{
	/// <summary>The variable's text, or the default when it is unset or empty.</summary>
	public static string Text(string name, string defaultValue)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? defaultValue : value;
	}

	/// <summary>False for "0", "false", "no" or "off"; true for any other text; the default when unset.</summary>
	public static bool Flag(string name, bool defaultValue)
	{
		string value = Environment.GetEnvironmentVariable(name);
		if (string.IsNullOrEmpty(value))
			return defaultValue;
		switch (value.Trim().ToLowerInvariant())
		{
			case "0":
			case "false":
			case "no":
			case "off":
				return false;
			default:
				return true;
		}
	}
}
