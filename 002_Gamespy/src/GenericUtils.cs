using System.Diagnostics;

public static class GenericUtils
{
	/// <summary>
	/// The caller's stack trace, for telling later where a request was made.
	/// </summary>
	public static string StackTrace()
	{
		return new StackTrace(1, true).ToString();
	}
}
