using System;

/// <summary>
/// Tells the player about a GameSpy error with an OK popup: what failed and the service's error
/// code. The popup's closing is handed back to the caller.
/// </summary>
public static class Gamespy_ErrorHandler
{
	public enum ErrorType
	{
		NO_ERROR,
		AUTH_ERROR,
		HOST_ERROR,
		SEARCH_ERROR,
	}

	/// <summary>
	/// Shows the error under the title; onClosed gets the popup's data when the player closes it.
	/// </summary>
	public static void DoError(string title, ErrorType errorType, int errorCode, Action<object> onClosed)
	{
		string text = title + "\n" + GetErrorString(errorType, errorCode);
		PopupsQueueManager.Instance.ShowOkPopup(text, data =>
		{
			if (onClosed != null)
			{
				onClosed(data);
			}
		});
	}

	/// <summary>
	/// The text for an error; empty for NO_ERROR.
	/// </summary>
	public static string GetErrorString(ErrorType errorType, int errorCode)
	{
		switch (errorType)
		{
			case ErrorType.AUTH_ERROR:
				return "Signing in to GameSpy failed (error " + errorCode + ").";
			case ErrorType.HOST_ERROR:
				return "Hosting the game failed (error " + errorCode + ").";
			case ErrorType.SEARCH_ERROR:
				return "Finding a game failed (error " + errorCode + ").";
		}
		return string.Empty;
	}
}
