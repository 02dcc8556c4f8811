/// <summary>
/// String helpers for labels.
/// </summary>
public static class StringUtils
{
	/// <summary>
	/// Cuts the text to at most maxLength characters; shorter text and null come back as they are.
	/// </summary>
	public static string Truncate(string text, int maxLength)
	{
		if (text == null || text.Length <= maxLength)
		{
			return text;
		}
		return text.Substring(0, maxLength);
	}

	/// <summary>
	/// A hash of the text that is the same in every run and on every device (FNV-1a over the
	/// characters), for ids that peers or saves compare; string.GetHashCode differs from run to run.
	/// </summary>
	public static int StableHashCode(string text)
	{
		uint hash = 2166136261;
		foreach (char c in text)
		{
			hash = (hash ^ c) * 16777619;
		}
		return (int)hash;
	}
}
