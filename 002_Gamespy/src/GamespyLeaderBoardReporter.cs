/*
 * Collects leaderboard scores for the local player and for other networked players keyed by unique
 * nick. On request it submits them all as one match result through the auto-match game session.
 * Local scores are also broadcast to other players as "nick|board|score". A push request sets a
 * flag, and the next Update turns it into a coroutine that builds the player list and polls the
 * submit call until it completes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Gamespy;
using Gamespy.Common;
using Gamespy.MetricsAndRankings;
using Gamespy.Auth;
	
public class GamespyLeaderBoardReporter : MonoBehaviour
{
	private static 				GamespyLeaderBoardReporter	instance ;
	private 					LBR_States 					m_state ;
	
	enum LBR_States
		{
		NOT_READY,
		AUTHENTICATED,
		PUSHING_DATA
		} ;
	
	//NOTE : increment this each time the parser code is modified to conform to the atlas rules
	public static int                   atlasRulesetVersion = 100; //NOTE: if you bump this up, make sure the version in GSMetrics.cs is also updated!
	
	private Hashtable localPlayerDataHT;
	private Hashtable networkPlayersDataHT;
	
	bool pushLBData = false;
    bool joinSessionDone = false;
	
	AuthSecurityToken authSecurityToken;
	
	/// <summary>
	/// Adds the component to the GameApp object the first time it is needed; Awake then records it
	/// as the instance.
	/// </summary>
	public static  GamespyLeaderBoardReporter Instance
	{
		get
		{
			if( instance == null )
			{
                ((Component)GameApp.Instance).gameObject.AddComponent("GamespyLeaderBoardReporter");
				instance = ((Component)GameApp.Instance).gameObject.GetComponent("GamespyLeaderBoardReporter") as GamespyLeaderBoardReporter;
			}
			return instance;
		}
	}
	
	void Awake()
	{
		// Only the first component becomes the instance; later duplicates remove themselves, and
		// the object stays.
		if (instance == null)
			{
			instance = this;
			networkPlayersDataHT = new Hashtable();
			localPlayerDataHT = new Hashtable();
			InitPlayerData(ref localPlayerDataHT);
			}
		else
			{
			DestroyImmediate(this);
			}
	}

	/// <summary>
	/// Clears networked players' scores but keeps the local player's scores.
	/// </summary>
	public void Init()
	{
		networkPlayersDataHT.Clear();
	}

	public void BroadcastInitialLBData()
		{
		}


	public void InitPlayerData(ref Hashtable playerData)
	{
	}
	
	Gamespy_Atlas_KeyID GetIdFromString(string leaderBoardID)
	{
		Gamespy_Atlas_KeyID id = Gamespy_Atlas_KeyID.INVALID;
		return id;
	}
	public void ReportScore(string leaderBoardID, long score)
	{
        Gamespy_Atlas_KeyID atlasId = GetIdFromString(leaderBoardID);
		// Scores are stored only for a recognised board id, never for INVALID or either reserved
		// DONT_USE id.
		if (atlasId != Gamespy_Atlas_KeyID.INVALID && atlasId != Gamespy_Atlas_KeyID.DONT_USE_0 && atlasId != Gamespy_Atlas_KeyID.DONT_USE_1)
		{
			// A long score is stored as Int64, so PopulatePlayerKeys later sends it with the Int64
			// data type.
			localPlayerDataHT[atlasId] = score;
			if(Gamespy_AutoMatch.Instance != null)
			{
				string broadcastStr = Gamespy_Authenticate.UniqueNick + "|" + leaderBoardID + "|" + score;
				Gamespy_AutoMatch.Instance.BroadcastLeaderBoardData(broadcastStr);
			}
		}
	}
	
	//this is used to report the network leaderboard stats.
	//it's slightly different from the regular report score in the sense that we need to account for the uniquenick
	public void ReportNetworkScore(string uniquenick, string leaderBoardID, string score)
	{
        Gamespy_Atlas_KeyID atlasId = GetIdFromString(leaderBoardID);
		if (atlasId != Gamespy_Atlas_KeyID.INVALID && atlasId != Gamespy_Atlas_KeyID.DONT_USE_0 && atlasId != Gamespy_Atlas_KeyID.DONT_USE_1)
		{
			// Creates a per-player table on first report and tags it with the nick so PushLBData
			// can match connections.
			Hashtable ht = (Hashtable)networkPlayersDataHT[uniquenick];
			if(ht == null)
			{
				ht = new Hashtable();
				InitPlayerData(ref ht);
				ht[Gamespy_Atlas_KeyID.UNIQUE_NICK] = uniquenick;
			}
			// Numeric scores are stored as Int32, e.g. "42" becomes 42 and a non-numeric string
			// throws. Character id and nick stay strings.
			if(atlasId != Gamespy_Atlas_KeyID.CHARACTER_ID && atlasId != Gamespy_Atlas_KeyID.UNIQUE_NICK)
			{
				ht[atlasId] = Convert.ToInt32(score);
			}
			else
			{
				ht[atlasId] = score;
			}
			networkPlayersDataHT[uniquenick] = ht;
		}
	}

    /// <summary>
    /// The token is captured now, but the submit starts on the next Update.
    /// </summary>
    public void PushLeaderBoardData()
	{
		pushLBData = true;
		authSecurityToken = Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken;
    }

    void Update()
	{
		if(pushLBData == false)
		{
			return;
		}
        // Each push request starts exactly one submit coroutine.
        StartCoroutine(PushLBData());
		pushLBData = false;
	}
	
	/// <summary>
	/// Unboxes each enum key to its int id and picks the data type from the value's runtime type.
	/// Values of any other type are skipped.
	/// </summary>
	void PopulatePlayerKeys(Hashtable playerData, ref List<GameSession.Key> playerKeys)
	{
		foreach (DictionaryEntry kvp in playerData)
		{
			int id = (int)kvp.Key;
			if (kvp.Value is string)
			{
				string value = (string)kvp.Value;
                playerKeys.Add(new GameSession.Key(id, GameSession.DataType.String, value));
			}
			else if (kvp.Value is Int64)
			{
				Int64 value = (Int64)kvp.Value;
				playerKeys.Add(new GameSession.Key(id, GameSession.DataType.Int64, Convert.ToString(value)));
			}
			else if (kvp.Value is Int32)
			{
				Int32 value = (Int32)kvp.Value;
				playerKeys.Add(new GameSession.Key(id, GameSession.DataType.Int32, Convert.ToString(value)));
			}
			else if (kvp.Value is Int16)
			{
				Int16 value = (Int16)kvp.Value;
				playerKeys.Add(new GameSession.Key(id, GameSession.DataType.Int16, Convert.ToString(value)));
			}
		}
	}
	
	IEnumerator PushLBData()
	{
		// Gives up when the auto-match object exists but has no session id yet.
		if (Gamespy_AutoMatch.Instance != null && string.IsNullOrEmpty(Gamespy_AutoMatch.Instance.SessionID))
			yield break;

		if(authSecurityToken != null)
		{
			List<GameSession.PlayerData> players = new List<GameSession.PlayerData>();
			List<GameSession.Key> playerKeys = new List<GameSession.Key>();
			// The local player always comes first in the list and uses the auto-match connection
			// id.
			localPlayerDataHT[Gamespy_Atlas_KeyID.UNIQUE_NICK] = Gamespy_Authenticate.UniqueNick;
			PopulatePlayerKeys(localPlayerDataHT, ref playerKeys);
			players.Add(new GameSession.PlayerData(playerKeys, GameSession.MatchResult.None, string.Empty));
            players[0].connectionId = Gamespy_AutoMatch.Instance.ConnectionID;
			
			foreach (DictionaryEntry entry in networkPlayersDataHT)
			{
				playerKeys = new List<GameSession.Key>();
				Hashtable ht = (Hashtable)entry.Value;
				
				string uniquenick = ht[Gamespy_Atlas_KeyID.UNIQUE_NICK] as string;
				PopulatePlayerKeys((Hashtable)entry.Value, ref playerKeys);
				players.Add(new GameSession.PlayerData(playerKeys, GameSession.MatchResult.None, string.Empty));
				
				if (!string.IsNullOrEmpty(uniquenick))
				{
                    for (int i = 0; i < Gamespy_AutoMatch.Instance.currentNPSList.Count; i++)
					{
                        // Links a networked player to the connection whose alias equals the stored
                        // nick; if none match, that player has no connection id.
                        if (Gamespy_AutoMatch.Instance.currentNPSList[i].alias == uniquenick)
						{
                            players[players.Count-1].connectionId = Gamespy_AutoMatch.Instance.currentNPSList[i].connectionId;
						}
					}
				}
			}
			
            GameSession gameSession = Gamespy_AutoMatch.Instance.LB_GameSession;
            if (string.IsNullOrEmpty(Gamespy_AutoMatch.Instance.SessionID) == false && string.IsNullOrEmpty(Gamespy_AutoMatch.Instance.ConnectionID) == false)
            {
                // The flag stays true for later pushes once both ids have been seen.
                joinSessionDone = true;
            }
            if (joinSessionDone)
			{
				RequestState submitMatchDataState = RequestState.Beginning;
				while(submitMatchDataState != RequestState.Complete)
				{
					submitMatchDataState = gameSession.Submit(new List<GameSession.Key>(), players );
					// WaitForSeconds uses scaled time and would never end while paused, so with a
					// time scale of zero the loop polls every frame instead.
					if (Time.timeScale != 0)
						yield return new WaitForSeconds(0.1f);
					else
						yield return null;
				}
			}
		}
		
		yield return new WaitForSeconds(7f);
	}
}
