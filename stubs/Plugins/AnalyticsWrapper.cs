// Stand-in for the analytics wrapper plug-in (AnalyticsWrapper): each event is accepted and logged
// with its values, in every form the game calls it (a name and any values, an object array, or a
// dictionary of extra values among them).
using System.Collections;
using System.Text;
using UnityEngine;

public static class AnalyticsWrapper
{
	public static void LogEvent(string eventName, params object[] values)
	{
		StringBuilder line = new StringBuilder("Analytics: ").Append(eventName);
		if (values != null)
			foreach (object value in values)
				Append(line.Append(" | "), value);
		Debug.Log(line.ToString());
	}

	static void Append(StringBuilder line, object value)
	{
		IDictionary dictionary = value as IDictionary;
		if (dictionary == null)
		{
			line.Append(value);
			return;
		}
		bool first = true;
		foreach (DictionaryEntry entry in dictionary)
		{
			line.Append(first ? "" : ", ").Append(entry.Key).Append('=').Append(entry.Value);
			first = false;
		}
	}
}
