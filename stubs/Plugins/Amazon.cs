// Stand-in for the maker's social plug-in for Amazon GameCircle (Zenmetor.Plugins.ASocial): no
// GameCircle player is signed in on this machine, so the player's name comes back empty; scores,
// achievement progress and saves are logged.
using System;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
	public class AmazonEventArgs : EventArgs
	{
		readonly string playerName;

		internal AmazonEventArgs(string playerName)
		{
			this.playerName = playerName;
		}

		public string GetPlayerName()
		{
			return playerName;
		}
	}

	public static class Amazon
	{
		public enum GameCircleFeatures
		{
			All,
		}

		public static event EventHandler<AmazonEventArgs> QueryPlayerNameHandler;

		public static void Init(GameCircleFeatures features)
		{
			Debug.Log("Amazon GameCircle: " + features + ", no player signed in");
		}

		/// <summary>Answers through QueryPlayerNameHandler.</summary>
		public static void GetPlayerName()
		{
			EventHandler<AmazonEventArgs> handler = QueryPlayerNameHandler;
			if (handler != null)
				handler(null, new AmazonEventArgs(string.Empty));
		}

		public static void SubmitScore(string leaderboardId, long score)
		{
			Debug.Log("Amazon GameCircle: score " + score + " for " + leaderboardId);
		}

		public static void UpdateProgress(string achievementId, float percent)
		{
			Debug.Log("Amazon GameCircle: " + achievementId + " at " + percent + "%");
		}

		public static void ResetAchievements()
		{
			Debug.Log("Amazon GameCircle: achievements reset");
		}

		public static void Sync(string description, string data)
		{
			Debug.Log("Amazon GameCircle: sync \"" + description + "\"");
		}

		public static void SyncOnExit()
		{
			Debug.Log("Amazon GameCircle: sync on exit");
		}
	}
}
