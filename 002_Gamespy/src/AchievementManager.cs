/*
 * Keeps a list of achievement records (each with an id, a category, a completion percent and a
 * sync flag) and stores the percent and flag in a user's profile. Each value is saved as its own
 * attribute in the player-data collection. A report finds a record by id, only ever raises its
 * percent, caps it at 100, and sends it to the Amazon service on Amazon builds. By default a
 * report then asks the profile manager to save. Campaign progress turns a planet and mission
 * number into a percent for three fixed achievements. Awake must run first to set the profile
 * manager; until then, reports skip saving.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
	[System.Serializable]
	public enum AchievementType
	{
		Arcade, Armor, Campaign, Enemy, Guns, Player, Social, Count
	}
	
	[System.Serializable]
	public class AchievementDetails
	{
		public string id;
		public AchievementType category;
		private float percent;
		private bool needsSync; 
		public float version = 1.0f;
		
		public float Percent
		{
			get
			{ return percent; }
			set
			{ percent = value; }
		}
		
		public bool NeedsSync
		{
			get
			{ return needsSync; }
			set
			{ needsSync = value; }
		}
	}
	
	
	[System.Serializable]
	public class Player_Achievement
	{
	}
	
	[System.Serializable]
	public class Social_Achievement
	{
	}
	
	[System.Serializable]
	public class Campaign_Achievement
	{
		int planet;
		int mission;
	}
	
	[System.Serializable]
	public class Gun_Achievement
	{
		string[] itemIds;
	}
	
	[System.Serializable]
	public class Armor_Achievement
	{
		string[] itemIds;
	}
	
	[System.Serializable]
	public class Enemy_Achievement
	{
		int kills;
	}
	
	[System.Serializable]
	public class Arcade_Achievement
	{
	}
	
	
	
#region Variables
	/// <summary>
	/// The id is the lookup key for reports and the prefix of both stored attribute names. A report
	/// stops at the first matching id, so with duplicate ids the later entries are never updated.
	/// </summary>
	public AchievementDetails[] achievementDetails;
	private ProfileManager profileManager;
#endregion
	
#region Constants
	
	private static readonly string ATTR_ACHIEVEMENT_BASE = "Achievement";
	private static readonly string ATTR_ACHIEVEMENT_PERCENT = "Percent";
	private static readonly string ATTR_ACHIEVEMENT_SYNC = "NeedsSync";
#endregion
	
#region Unity callbacks
	
	// Use this for initialization
	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}
	
	 
#endregion
	
#region Profile Persistence
	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		// Reads the attributes id + "Percent" and id + "NeedsSync", passing 0 and false as
		// defaults. The loop stops once any read sets an error, so later entries keep their
		// previous values.
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < achievementDetails.Length; ++i)
		{
			achievementDetails[i].Percent = GServeUtil.GetFloatAttributeValue(user, achievementDetails[i].id + ATTR_ACHIEVEMENT_PERCENT, GServeUtil.COLLECTION_PLAYER_DATA, 0.0f, ref error);
			achievementDetails[i].NeedsSync = GServeUtil.GetBoolAttributeValue(user, achievementDetails[i].id + ATTR_ACHIEVEMENT_SYNC, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		}
		
		if (error != WELBELIXAttribute.ErrorCode.None)
		{
		}
		
		return error;
	}
	
	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
	{
		SyncOfflineAchievements();

		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		// Writes the same attribute names that LoadProfile reads. If a write fails, the remaining
		// entries are not written.
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < achievementDetails.Length; ++i)
		{
			string attrName = ATTR_ACHIEVEMENT_BASE + i.ToString();			
			GServeUtil.SetFloatAttributeValue(user, achievementDetails[i].id + ATTR_ACHIEVEMENT_PERCENT, achievementDetails[i].Percent, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
			GServeUtil.SetBoolAttributeValue(user, achievementDetails[i].id + ATTR_ACHIEVEMENT_SYNC, achievementDetails[i].NeedsSync, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		}
		
		if (error != WELBELIXAttribute.ErrorCode.None)
		{
		}
		
			return error;
	}
#endregion
	
#region Public Achievement Reporting API	
	public void ReportAchievement(string id, float percentComplete)
	{
		ReportAchievement(id, percentComplete, true);
	}
	
	public void ReportAchievement(string id, float percentComplete, bool saveProfile)
	{
		for (int i = 0; i < achievementDetails.Length; ++i)
		{
			if (id.Equals(achievementDetails[i].id))
			{
				// A finished entry (100 percent) is looked at again only while NeedsSync is set.
				// Even then, a new report must exceed 100 to pass the next check, and it is capped
				// back to 100.
				if (achievementDetails[i].Percent < 100.0f || achievementDetails[i].NeedsSync)				
				{
					// Progress never goes down. For example, if 40 is stored, a report of 30 does
					// nothing, and a report of 150 stores 100.
					if (percentComplete > achievementDetails[i].Percent)
					{
						// cap at 100 percent
						achievementDetails[i].Percent =  Mathf.Min(percentComplete, 100.0f);						
						ReportAchievementAndroid(achievementDetails[i].id, achievementDetails[i].Percent);
						string status = "Achievement Reported:"+achievementDetails[i].id+" "+achievementDetails[i].Percent.ToString()+"%";
						GameApp.Instance.PostToDebugStatus(status);
						// The flag is cleared only after the value has been forwarded, so it stays
						// set for entries that have not improved.
						achievementDetails[i].NeedsSync = false;
						if (profileManager != null && saveProfile)
						{
							profileManager.SaveProfile();
						}
					}
				}
				// The method returns at the first id match whether or not anything changed. An
				// unknown id does nothing.
				return;
			}
		}
	}
	
	/// <summary>
	/// Missions are counted from zero. On planet 0, mission 2 gives 3/4 = 75 and mission 3 gives
	/// 100. On other planets, mission 3 gives 80 and mission 4 gives 100. Only planets 0, 3 and 6
	/// report anything.
	/// </summary>
	public void CheckCampaignAchievements(int planet, int mission)
	{
		// each mission is 25% for the first planet and 20% for subsequent planets		
		if (planet == 0)
		{
			// there are actually 5 missons in the first planet, so if they are on the 4th mission
			// we need to recognize that they've completed it.
			float percentComplete = Mathf.Min(((mission + 1) / 4.0f) * 100.0f, 100.0f);			
			ReportAchievement("GB2_ACHIEVE_COMPLETE_C1M5", percentComplete);  // Complete Campaign 1 Mission 5
		}
		else
		{
			// for all the other planets the percentage complete is for 5 missions
			float percentComplete = Mathf.Min(((mission + 1) / 5.0f) * 100.0f, 100.0f);
			if (planet == 3)
			{
				ReportAchievement("GB2_ACHIEVE_COMPLETE_C4M5", percentComplete);
			}
			else if (planet == 6)
			{
				ReportAchievement("GB2_ACHIEVE_COMPLETE_C7M5", percentComplete);
			}
		}		
	}
#endregion
	
#region Achievement Syncing
	public void SyncOfflineAchievements()
	{
	}
#endregion
	
#region Reset API
	/// <summary>
	/// Clears the local values only. The profile is not saved here.
	/// </summary>
	public void ResetAchievements()
	{
		if (AJavaTools.Properties.IsBuildAmazon())
		{
			Zenmetor.Plugins.ASocial.Amazon.ResetAchievements();
		}
		
		foreach (AchievementDetails details in achievementDetails)
		{
			details.Percent = 0.0f;
			details.NeedsSync = false;
		}
	}

#endregion

	
	/// <summary>
	/// Renames the prefix, so "GB2_X" becomes "GUNBROS2_X". On non-Amazon builds nothing is
	/// forwarded.
	/// </summary>
	private void ReportAchievementAndroid(string id, float percent)
	{
		if (id.StartsWith("GB2_"))
		{
			id = "GUNBROS2_" + id.Substring(4);
		}
		
		if (AJavaTools.Properties.IsBuildAmazon())
		{
			Zenmetor.Plugins.ASocial.Amazon.UpdateProgress(id, percent);
		}
	}

}
