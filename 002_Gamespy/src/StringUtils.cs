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
}
