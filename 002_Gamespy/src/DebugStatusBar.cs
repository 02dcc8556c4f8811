/*
 * Keeps the last ten status messages, newest first and each prefixed with a running number from 1,
 * and draws them as a half-screen-wide stack centered at the bottom, with the newest message
 * lowest.
 */
using UnityEngine;

public class DebugStatusBar : MonoBehaviour 
{
	public Vector2 offset = new Vector2(0, 0);
	string[] lines = new string[10];
	int nextLineNumber = 1;
		
	public void PostStatus(string text)
	{
		for (int i = lines.Length - 1; i > 0; i--)
		{
			lines[i] = lines[i - 1];
		}
		lines[0] = nextLineNumber + " " + text;
		++nextLineNumber;
	}
	
	void OnGUI()
	{
		if (lines != null)
		{
			int width = Screen.width/2;
			int heightPos = 20;
			int x = (Screen.width - width)/2;
			
			int y = Screen.height - (lines.Length * heightPos);
			
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[lines.Length - i - 1];
				if (line != null)
				{
					GUI.Label(new Rect(offset.x + x, offset.y + (y + (i * heightPos)), width, heightPos), line);
				}
			}
		}
	}
}
