/*
 * Builds and keeps the brotherhood list: remote profiles for the local user's friends plus
 * built-in default bros, and which one is hired as the AI companion. When GServe reports a loaded
 * friend list, OnFriendsLoaded clears everything, creates one profile per friend in masterList and
 * rebuilds the display lists. Load-complete callbacks from profiles then validate each one into
 * displayList and the score-sorted list, and listeners are told about changes. Hiring keeps one
 * active avatar id, a used-in-game flag and per-avatar hire timestamps, which are saved as
 * attributes on the local user. Hiring, unhiring and OnFriendsLoaded use profileManager, which is
 * set only by SetProfileManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BroListManager
{
    /// <summary>
    /// Every profile created from the friend list or by RegisterRemoteUser, including ones not yet
    /// validated; default bros are kept apart in defaultBroList.
    /// </summary>
    private List<RemoteProfile> masterList;
    /// <summary>
    /// Valid master profiles plus, when authenticated, the default bros; Count, the indexer and all
    /// display indexes refer to this list's order.
    /// </summary>
    private List<RemoteProfile> displayList;
    /// <summary>
    /// Holds the same profiles as displayList, sorted from highest to lowest EndlessModeScore for
    /// the current planet and mission.
    /// </summary>
    private List<RemoteProfile> ordererByScoreList;
    /// <summary>
    /// Filled once by LoadDefaultBros; entries get avatar ids -100, -101 and so on, which keeps
    /// them apart from friends' ids.
    /// </summary>
    private List<RemoteProfile> defaultBroList;

    /// <summary>
    /// -1 means no bro is hired; default bros use ids of -100 and below.
    /// </summary>
    private long activeAiBroAvatarId; // The current AI Bro.
    /// <summary>
    /// Set by OnMissionLoad; while it is true, the active bro no longer counts as hired and
    /// LoadHiredFriend gives no AI profile.
    /// </summary>
    private bool hasBeenUsedInGame; // Is this bro already apart of our current game.

    /// <summary>
    /// These keys are read and written in COLLECTION_HIRED_BROS; renaming one makes existing saved
    /// values unreadable.
    /// </summary>
    private static readonly string ATTR_ACTIVE_AI_BRO_AVATAR_ID = "ActiveAiBroAvatarId";
    private static readonly string ATTR_HAS_BEEN_USED_IN_GAME   = "HasBeenUsedInGame";
	private static readonly string ATTR_HIRED_BRO_COUNT = "HiredBroCount";

    /// <summary>
    /// One hire timestamp per avatar id; it is saved with the brotherhood status and reapplied to
    /// profiles whenever they are built or validated.
    /// </summary>
    private List<HireInfo>  hiredBros;

    private ProfileManager profileManager;
    private GServeManager  gserveManager;

    /// <summary>
    /// Notified through ListChanged whenever the lists are cleared or a validation changes them.
    /// </summary>
    private List<BroListListener> listListeners;

    /// <summary>
    /// Passed to EndlessModeScore to rank bros; both start at 0 until OrderFriends changes them.
    /// </summary>
    private int orderByPlanet;
    private int orderByMission;
    /// <summary>
    /// Cleared by AvatarConflict; while false, OnFriendsLoaded only empties the lists.
    /// </summary>
    private bool isLoadingEnabled;

    public bool IsLoadingEnabled { get {return isLoadingEnabled;} }

    /// <summary>
    /// Recounted on each friend load; a friend on both networks adds to both counts.
    /// </summary>
    private int numFaceBookBros;
    private int numGameCenterBros;
    public int NumGameCenterBros { get{return numGameCenterBros;} }

    private BroListState state = BroListState.NotInitialized;

    public BroListManager(GServeManager gserveManager)
    {
        this.gserveManager = gserveManager;

        // From here on, OnFriendsLoaded can run whenever GServe signals, which rebuilds all lists.
        gserveManager.friendsLoadedNotification += OnFriendsLoaded;
        gserveManager.avatarConflictNotification += AvatarConflict;

        masterList = new List<RemoteProfile>();
        displayList = new List<RemoteProfile>();
        ordererByScoreList = new List<RemoteProfile>();
        // -1 until the saved status below says otherwise.
        activeAiBroAvatarId = -1;
        hiredBros = new List<HireInfo>();

        // Restores the saved hire state from the local user before any friend list arrives, so
        // hire timestamps are ready for the first profiles.
        LoadBrotherhoodStatus(WELBELIX.LocalUser);

        listListeners = new List<BroListListener>();

        defaultBroList = new List<RemoteProfile>();

        isLoadingEnabled = true;
    }

    /**
     * For backward compatibility, this function orders the friend list based
     * on planet + mission instead of endless mode.
     */
    public void OrderFriends(int planet, int mission)
    {
        // Rebuilds only when the order changes; the rebuild also posts the filter debug status.
        if (planet != orderByPlanet || mission != orderByMission)
        {
            orderByPlanet = planet;
            orderByMission = mission;

            UpdateDisplayList();
        }
    }

    /// <summary>
    /// Gives the live sorted list itself, so callers see later rebuilds and insertions.
    /// </summary>
    public List<RemoteProfile> GetOrderedFriendList
    {
        get {return ordererByScoreList; }
    }

    public BroListState State
    {
        get{ return state; }
    }

    public void LoadDefaultBros()
    {
        // Builds the list once; with no prefab set, the list stays empty and no default bros
        // appear.
        if (GameApp.Instance.defaultBroListPrefab != null && defaultBroList.Count == 0)
        {
            GameObject broListGo = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(GameApp.Instance.defaultBroListPrefab) as GameObject;
            DefaultBroList dbl = broListGo.GetComponent<DefaultBroList>();
            for (int ii = 0; ii < dbl.defaultBro.Length; ii++)
            {
                // Index to id: ii = 0 gives -100, ii = 2 gives -102; LoadHiredFriend maps back
                // with -100 - id.
                RemoteProfile profile = CreateDefaultBroProfile(dbl.defaultBro[ii], -100 - ii);
                defaultBroList.Add(profile);
            }
        }
    }

    public void SetProfileManager(ProfileManager profileManager)
    {
        // Only the first call takes effect, because Clear later resets the state to Initialized,
        // never to NotInitialized.
        if(state == BroListState.NotInitialized)
        {
            this.profileManager = profileManager;
            SetState(BroListState.Initialized);
        }
    }

    #region Save and Load of all the BroList Data

    public WELBELIXAttribute.ErrorCode LoadBrotherhoodStatus(WELBELIXUser localUser)
    {
        // One error code is passed by ref through every read; once it is nonzero, the hire loop
        // stops. Missing values default to -1, false and 0.
        WELBELIXAttribute.ErrorCode errorCode = 0;

        this.activeAiBroAvatarId = GServeUtil.GetIntegerAttributeValue(localUser, ATTR_ACTIVE_AI_BRO_AVATAR_ID, GServeUtil.COLLECTION_HIRED_BROS,  -1, ref errorCode);
        this.hasBeenUsedInGame = GServeUtil.GetBoolAttributeValue(localUser, ATTR_HAS_BEEN_USED_IN_GAME, GServeUtil.COLLECTION_HIRED_BROS, false, ref errorCode);

		long hiredBroCount = GServeUtil.GetIntegerAttributeValue(localUser, ATTR_HIRED_BRO_COUNT, 
			GServeUtil.COLLECTION_HIRED_BROS, 0, ref errorCode);

        // Cleared first so repeated loads replace entries instead of adding them twice.
        hiredBros.Clear();
        // Stops at the first failure and keeps what was read before it: with a count of 3 and a
        // failure at index 1, only entry 0 remains.
        for (int i = 0; errorCode == 0 && i < hiredBroCount; ++i)
        {
            HireInfo broInfo = HireInfo.CreateAndLoadBrotherhoodStatus(localUser, i, ref errorCode);
            // A null entry is skipped, but its index is still used up.
            if (errorCode == 0 && broInfo != null) 
            {
                hiredBros.Add(broInfo);
            }
        }

        return errorCode;
    }

    public WELBELIXAttribute.ErrorCode SaveBrotherhoodStatus(WELBELIXUser localUser)
    {
        WELBELIXAttribute.ErrorCode errorCode = 0;

        // The three setters share errorCode by ref; the per-entry loop runs only while it is still
        // 0.
        GServeUtil.SetIntegerAttributeValue(localUser, ATTR_ACTIVE_AI_BRO_AVATAR_ID, this.activeAiBroAvatarId, GServeUtil.COLLECTION_HIRED_BROS, ref errorCode);
        GServeUtil.SetBoolAttributeValue(localUser, ATTR_HAS_BEEN_USED_IN_GAME, this.hasBeenUsedInGame, GServeUtil.COLLECTION_HIRED_BROS, ref errorCode);

		GServeUtil.SetIntegerAttributeValue(localUser, ATTR_HIRED_BRO_COUNT, 
			hiredBros.Count, GServeUtil.COLLECTION_HIRED_BROS, ref errorCode);
        // Each HireInfo is saved under its list index, matching the indexes LoadBrotherhoodStatus
        // reads; the first nonzero code ends the loop and is returned.
        for (int i = 0; errorCode == 0 && i < this.hiredBros.Count; ++i) 
        {
            HireInfo broInfo = this.hiredBros[i];
            errorCode = broInfo.SaveBrotherhoodStatus(localUser, i);
        }

        return errorCode;      
    }
    #endregion

    #region Brotherhood List OPERATIONS

    // ***************************************************************
    // **************** Brotherhood List OPERATIONS ******************
    // ***************************************************************
    public void AddBroListListener(BroListListener l)
    {
        // No duplicate check: a listener added twice gets two calls per change, and Remove takes
        // out one occurrence.
        listListeners.Add(l);
    }

    public void RemoveBroListListener(BroListListener l)
    {
        listListeners.Remove(l);
    }

    public bool IsRemoteProfileHired(RemoteProfile remoteProfile)
    {
        // Hired means the ids match and the bro has not yet been used in a mission.
        if(remoteProfile != null && activeAiBroAvatarId != -1)
            return (activeAiBroAvatarId == remoteProfile.GetAvatarId() && !hasBeenUsedInGame);
        return false;
    }
    
    public void HireRemoteProfile(int displayIndex)
    {
        // An index outside displayList is ignored without any signal.
        if(0 <= displayIndex && displayIndex < displayList.Count)
        {
            HireRemoteProfile(displayList[displayIndex]);
        }
    }

    /// <summary>
    /// Returns true if the bro was already hired and unused, or is hired now; returns false for
    /// null, no network time, or a bro not available for hire.
    /// </summary>
    public bool HireRemoteProfile(RemoteProfile remoteProfile)
    {
        if(remoteProfile == null)
        {
            return false;
        }

        long networkCurrentTimeSeconds = GServeUtil.GetNetworkCurrentTimeSeconds();
        // A network time of 0 is taken as unavailable; no hire timestamp can be recorded without
        // it.
        if(networkCurrentTimeSeconds == 0)
        {
            return false;
        }
        // Hiring the current unused bro again succeeds without a new timestamp.
        if(activeAiBroAvatarId == remoteProfile.GetAvatarId() && !hasBeenUsedInGame)
        {
            return true;
        }

		if (remoteProfile.IsAvailableForHire())
        {
            // The previous bro is unhired first so that its unused timestamp is reset before
            // activeAiBroAvatarId is replaced.
            UnhireRemoteProfile();
            
            activeAiBroAvatarId = remoteProfile.GetAvatarId();
            hasBeenUsedInGame = false;

            // The timestamp goes on both the profile and hiredBros, so it survives a rebuild
            // through GetHiredOnNetworkTimeSecondsForFriend.
            remoteProfile.HiredOnNetworkTimeSeconds = networkCurrentTimeSeconds;
            SetHireInfo(activeAiBroAvatarId, networkCurrentTimeSeconds);
            
            profileManager.SetAiProfile(remoteProfile);
            FireStatusChanged(remoteProfile);

            // The tutorial flag is set before the save so that both are persisted together.
            this.profileManager.PlayerProfile.PlayerData.TutorialCompleteBrotherhoodHire = true;
            this.profileManager.SaveBrotherhoodStatus();

            // Game Center is checked first, so a bro on both networks is logged as GAMECENTER.
            string socialNetwork = string.Empty;
            if (remoteProfile.IsFromSocialNetwork(GameApp.Instance.GServeManager.GetGameCenterNetworkId()))
            {
                socialNetwork = "GAMECENTER";
            }
            else if (remoteProfile.IsFromSocialNetwork(GameApp.Instance.GServeManager.GetFacebookNetworkId()))
            {
                socialNetwork = "FACEBOOK";
            }
            else
            {
                socialNetwork = "UNKNOWN";
            }

            AnalyticsWrapper.LogEvent("BROTHERHOOD_USED", "SOCIAL", "BRO_HIRED", 
                                      socialNetwork, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 
                                      remoteProfile.Level);

            return true;
        }

        return false;
    }
    
    public void UnhireRemoteProfile()
    {
        // Nothing happens when no bro is hired.
        if(activeAiBroAvatarId != -1)
        {
            RemoteProfile previousRemoteProfile = FindBroByAvatarId(activeAiBroAvatarId);
            // Only an unused hire has its timestamp reset to 0; a bro already used in a mission
            // keeps its timestamp.
            if(!hasBeenUsedInGame)
            {
                if(previousRemoteProfile != null)
                {
                    previousRemoteProfile.HiredOnNetworkTimeSeconds = 0;
                }
                SetHireInfo(activeAiBroAvatarId, 0);
            }

            // hasBeenUsedInGame is left as it is; the next HireRemoteProfile resets it.
            activeAiBroAvatarId = -1;

            profileManager.SetAiProfile(null);
            // The profile may be null when the id matches no master or default bro;
            // FireStatusChanged then does nothing.
            FireStatusChanged(previousRemoteProfile);
        }
    }
    
    /// <summary>
    /// Marks the hire as used when a mission starts; after this, IsRemoteProfileHired returns false
    /// for the bro.
    /// </summary>
    public void OnMissionLoad()
    {
        if(activeAiBroAvatarId != -1)
        {
            hasBeenUsedInGame = true;
            profileManager.SaveBrotherhoodStatus();

            // Logs "N/A" as the level when no AI profile is set.
            string level = (profileManager.AiProfile != null) ? profileManager.AiProfile.Level.ToString() : "N/A";

            AnalyticsWrapper.LogEvent("Player_Bro_Used", level, string.Empty, profileManager.GetSocialNetworkName(), 
                GameSettings.Instance.GetProgressFlurryString(), GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
            GameApp.Instance.PostFlurryEvent("Player_Bro_Used");
        }
    }

    private void SetState(BroListState nextState)
    {
        state = nextState;

        // The Loading and Loaded cases do nothing further; only the state field changes.
        switch(state)
        {
            case BroListState.Loading :
            {
                break;
            }
            case BroListState.Loaded :
            {
                break;
            }
        }
    }

    /// <summary>
    /// Counts displayed bros; MasterCount counts all loaded friends, valid or not.
    /// </summary>
    public int Count
    {
        get {return displayList.Count; }
    }

    public int MasterCount
    {
        get {return masterList.Count; }
    }

    public RemoteProfile this[int index]
    {
        // A bad index throws, as List indexing does; HireRemoteProfile and GetRemoteProfile check
        // the range first.
        get {return displayList[index]; }
    }

    public void HandleReboot()
    {
		// Clearing keeps hire state and default bros; only the friend-based lists are emptied.
		Clear();
    }

    #endregion

    #region Event Handlers

    public void AvatarConflict()
    {
        // Loading stays off until EnableLoading, which reloads the friend list.
        isLoadingEnabled = false;
        Clear();
    }
    
    public void EnableLoading()
    {
        if(!isLoadingEnabled)
        {
            isLoadingEnabled = true;
            // Rebuilds at once from the friend list GServe currently holds.
            OnFriendsLoaded();
        }
    }
    
    public void Clear()
    {
        // The state goes back to Initialized; defaultBroList is not cleared, so default bros
        // reappear on the next rebuild.
        SetState(BroListState.Initialized);

        foreach(RemoteProfile remoteProfile in masterList)
        {
            if(remoteProfile != null) remoteProfile.OnBrotherhoodClear();
        }
        
        masterList.Clear();
        displayList.Clear();
        ordererByScoreList.Clear();
        FireListChanged();
    }
    

    
    /// <summary>
    /// Friends are searched before default bros; returns the first match, or null.
    /// </summary>
    public RemoteProfile FindBroByAvatarId(long avatarId)
    {
        RemoteProfile found = null;
        
        foreach(RemoteProfile remoteProfile in masterList)
        {
            if(remoteProfile.GetAvatarId() == avatarId)
            {
                found = remoteProfile;
                break;
            }
        }

        if (found == null) {
            foreach(RemoteProfile defaultBro in defaultBroList)
            {
                if(defaultBro.GetAvatarId() == avatarId)
                {
                    found = defaultBro;
                    break;
                }
            }
        }
        
        return found;
    }
    
    // Invoked async when the GServe system has friend list loaded.
    public void OnFriendsLoaded()
    {
        // Each notification rebuilds from empty, so a profile from an earlier load is never reused
        // here.
        Clear();
		
        if(isLoadingEnabled)
        {
            if(AppConfig.UseGServeBrotherhood)
            {
                WELBELIXRemoteUserList remoteList = WELBELIX.LocalUser.GetFriendList();
                GameApp.Instance.PostDebugStatus("There are " + remoteList.Size() + " friends in the friend list");

                // Reloads hire info so that the timestamps given to the new profiles below come
                // from the latest saved data.
                this.LoadBrotherhoodStatus(WELBELIX.LocalUser);

                numFaceBookBros = 0;
                numGameCenterBros = 0;
                List<string> allPlayerIDs = new List<string>();
                for(int i = 0; i < remoteList.Size(); ++i )
                {
                    WELBELIXRemoteUser remoteUser = remoteList.GetElementAt(i);
                    
                    RemoteProfile remoteProfile = new RemoteProfile(remoteUser, this);
                    masterList.Add(remoteProfile);
                    
                    // Profiles are only added to masterList here; they reach the display lists
                    // through UpdateDisplayList or ValidateProfileToDisplayList.
                    remoteProfile.HiredOnNetworkTimeSeconds = GetHiredOnNetworkTimeSecondsForFriend(remoteProfile);
                    
                    //distinguish those currently hired
                    remoteProfile.LoadSummaryData();

                    // Add to our game center array.
                    if (remoteUser.IsFromSocialNetwork(gserveManager.GetGameCenterNetworkId()))
                    {
                        // Game Center ids are gathered so that player data can be requested for
                        // all of them in one call below.
                        numGameCenterBros++;
                        allPlayerIDs.Add(remoteUser.GetIDForSocialNetwork(gserveManager.GetGameCenterNetworkId()));
                    }
                    if (remoteUser.IsFromSocialNetwork(gserveManager.GetFacebookNetworkId()))
                    {
                        numFaceBookBros++;
                    }
                    int mask = remoteUser.GetSocialNetworkTypeMask();
                }

                GameCenterBinding.loadPlayerData(allPlayerIDs.ToArray(), true, true);
                AnalyticsWrapper.LogEvent("Player_Brotherhood", masterList.Count.ToString(), numGameCenterBros.ToString(), numFaceBookBros.ToString(),
                            GameSettings.Instance.GetProgressFlurryString(), GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("Player_Brotherhood");

                AnalyticsWrapper.LogEvent("BROTHERHOOD_COUNT", "SOCIAL", "BROTHERHOOD", "GAMECENTER", 
                                          profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 
                                          numGameCenterBros);
                AnalyticsWrapper.LogEvent("BROTHERHOOD_COUNT", "SOCIAL", "BROTHERHOOD", "FACEBOOK",
                                          profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 
                                          numFaceBookBros);


            }
            
            // Rebuilds without debug status; friends that are not yet valid are left out, so the
            // list may hold only default bros at this point.
            UpdateDisplayList(false);
            
            // With no friends there is nothing to wait for, so the state becomes Loaded here;
            // otherwise the load-complete handlers set it once AreBrosLoading is false.
            if(masterList.Count == 0)
			{
				SetState(BroListState.Loaded);
			}
        }
        
        // Fires even when loading is disabled, so listeners see the cleared list.
        FireListChanged();
    }
    
    #endregion default profiles
    
				/// <summary>
				///  In order for Default Bros to match their level, we ordered the stats manually instead of
				///  base on the equipments equip to them.
				///  
				///  Stats: HP, DEF, SPD.
				///  
				///  Equipments: Head, Torso, Legs, Gun1, Gun2.
				///  
				///  Total of 9 values must be determined correctly in order for the bro to be generated correctly.
				///  
				///  Note: HP is base on level, and only DEF and SPD are stored in the default bro data.
				/// </summary>
				/// <returns>The default bro profile.</returns>
				/// <param name="defaultBro">Default bro.</param>
				/// <param name="avatarId">Avatar identifier.</param>
    private RemoteProfile CreateDefaultBroProfile(DefaultBro defaultBro, long avatarId)
    {
        // No remote user backs this profile; its avatar id is assigned by SetAsADefaultBro below.
        RemoteProfile profile = new RemoteProfile(null, this);
        profile.SetAlias(Localization.instance.Get(defaultBro.aliasId));
        profile.Level = defaultBro.level;
        profile.SetBroCharacter(defaultBro.character);
        profile.ProfilePic = defaultBro.profilePic;
        // HP comes from the level table; defense and speed come from the default bro data.
        profile.AddStat("HPB", SingletonClass<LevelData>.Instance.GetHPForLevel(defaultBro.level));
        profile.AddStat("DEF", defaultBro.defense);
        profile.AddStat("SPD", defaultBro.speed);
        // An empty or null item name gives null, and that piece is skipped below.
        InventoryItem gun1 = InventoryAddItem(profile, defaultBro.gun1.gun);
        InventoryItem gun2 = InventoryAddItem(profile, defaultBro.gun2.gun);
        InventoryItem head = InventoryAddItem(profile, defaultBro.headArmor);
        InventoryItem torso = InventoryAddItem(profile, defaultBro.torsoArmor);
        InventoryItem legs = InventoryAddItem(profile, defaultBro.legArmor);
        InventoryItem gun1_mod1 = InventoryAddItem(profile, defaultBro.gun1.mod1);
        InventoryItem gun1_mod2 = InventoryAddItem(profile, defaultBro.gun1.mod2);
        InventoryItem gun1_mod3 = InventoryAddItem(profile, defaultBro.gun1.mod3);
        InventoryItem gun2_mod1 = InventoryAddItem(profile, defaultBro.gun2.mod1);
        InventoryItem gun2_mod2 = InventoryAddItem(profile, defaultBro.gun2.mod2);
        InventoryItem gun2_mod3 = InventoryAddItem(profile, defaultBro.gun2.mod3);
        // Mods go into the gun's slots 0 to 2 before the gun goes on the player; gun1 takes GUNS
        // slot 0 and gun2 slot 1.
        if (gun1 != null) {
            if (gun1_mod1!= null)
                gun1_mod1.EquipOntoItem(gun1, 0);
            if (gun1_mod2 != null)
                gun1_mod2.EquipOntoItem(gun1, 1);
            if (gun1_mod3 != null)
                gun1_mod3.EquipOntoItem(gun1, 2);
            gun1.shieldColor = (int)defaultBro.gun1.barrierColor;
            gun1.EquipOntoPlayer("GUNS", 0);
        }
        if (gun2 != null) {
            if (gun2_mod1!= null)
                gun2_mod1.EquipOntoItem(gun2, 0);
            if (gun2_mod2 != null)
                gun2_mod2.EquipOntoItem(gun2, 1);
            if (gun2_mod3 != null)
                gun2_mod3.EquipOntoItem(gun2, 2);  
            gun2.shieldColor = (int)defaultBro.gun2.barrierColor;
            gun2.EquipOntoPlayer("GUNS", 1);
        }
        // The armor pieces are used without null checks, so the default bro data must name a head,
        // torso and leg item.
        head.EquipOntoPlayer("HEAD", 0);
        torso.EquipOntoPlayer("TORSO", 0);
        legs.EquipOntoPlayer("LEGS", 0);
        
        profile.SetAsADefaultBro(avatarId);
        // The id is set first because this lookup matches on avatar id; a saved hire timestamp for
        // a default bro is restored this way.
        profile.HiredOnNetworkTimeSeconds = GetHiredOnNetworkTimeSecondsForFriend(profile);

        return profile;
    }

    private InventoryItem InventoryAddItem(RemoteProfile profile, string item)
    {
        // Null or empty names add nothing and return null.
        if (item != null && item.Length > 0)
        {
            return profile.Inventory.AddItem(item, 1);
        }
        return null;
    }
    
    /// <summary>
    /// Returns the master profile with the user's avatar id; otherwise creates one, adds it to
    /// masterList and loads its summary. It is not added to the display lists here.
    /// </summary>
    public RemoteProfile RegisterRemoteUser(WELBELIXRemoteUser remoteUser)
    {
        RemoteProfile profile = null;
        
        foreach(RemoteProfile remoteProfile in masterList)
        {
            if(remoteProfile.GetAvatarId() == remoteUser.GetAvatarID())
            {
                profile = remoteProfile;
                break;
            }
        }
        
        if(profile == null)
        {
            profile = new RemoteProfile(remoteUser, this);
            masterList.Add(profile);
            
            profile.HiredOnNetworkTimeSeconds = GetHiredOnNetworkTimeSecondsForFriend(profile);
            profile.LoadSummaryData();
        }

        return profile;
    }
    
    public void OnRemoteProfileLoadSummaryComplete(RemoteProfile broProfile, bool success)
    {
        bool needsRefreshing = false;
        
        // On success loading goes on to the public data; on failure, once no profile is loading,
        // this profile is validated and the list is marked Loaded.
        if(success)
        {
            broProfile.LoadPublicData();
        }
        else if (!AreBrosLoading())
        {
            needsRefreshing = ValidateProfileToDisplayList(broProfile);
            SetState(BroListState.Loaded);
        }
        
        if(needsRefreshing)
        {
            FireListChanged();
        }
    }
    
    public void OnRemoteProfileLoadPublicComplete(RemoteProfile broProfile, bool success)
    {
        bool needsRefreshing = false;
        
        // The state becomes Loaded once no master profile is loading; the profile is validated
        // whether or not its load succeeded.
        if(!AreBrosLoading())
        {
            SetState(BroListState.Loaded);
        }
        
        needsRefreshing = ValidateProfileToDisplayList(broProfile);

        if(needsRefreshing)
        {
            FireListChanged();
        }
    }
    
    /// <summary>
    /// Returns true when listeners should refresh: the hire timestamp changed, the profile moved in
    /// the sorted list, or an invalid profile was removed.
    /// </summary>
    public bool ValidateProfileToDisplayList(RemoteProfile updatedRemoteProfile)
    {
        bool needsRefreshing = false;

        bool valid = updatedRemoteProfile.IsValid();
        if(valid)
        {
            //detect changes to brostatus (like timers)
            long prevHiredOnTimeSeconds = updatedRemoteProfile.HiredOnNetworkTimeSeconds;
            // Re-reads the timestamp from hiredBros, so hires or unhires made since the profile
            // was built show up here.
            updatedRemoteProfile.HiredOnNetworkTimeSeconds = GetHiredOnNetworkTimeSecondsForFriend(updatedRemoteProfile);
            if(prevHiredOnTimeSeconds != updatedRemoteProfile.HiredOnNetworkTimeSeconds)
            {
                needsRefreshing = true;
            }

            //reorder it in the ordered list
            int prevIndex = ordererByScoreList.IndexOf(updatedRemoteProfile);
            // A profile already in the sorted list is taken out and reinserted at its new rank; a
            // new one is appended to displayList, whose order therefore differs from the sorted
            // list.
            if( prevIndex >= 0)
            {
                ordererByScoreList.RemoveAt(prevIndex);
            }
            else
            {
                // but, add it to the output list only if it was not already there
                displayList.Add(updatedRemoteProfile);
            }

            // The comparer uses the current order fields, the same descending rule as the full
            // sort in UpdateDisplayList, so the binary search sees a sorted list.
            profileComparer comparer = new profileComparer();
            comparer.orderByPlanet = orderByPlanet;
            comparer.orderByMission = orderByMission;

            // With no equal element, BinarySearch returns the complement of the insertion point:
            // -3 becomes index 2. With an equal score, it inserts at the found index.
            int newIndex = ordererByScoreList.BinarySearch(updatedRemoteProfile, comparer);
            if(newIndex < 0)
            {
                newIndex = ~newIndex;
            }
            ordererByScoreList.Insert(newIndex, updatedRemoteProfile);

            // A new profile has prevIndex -1, which never matches a valid index, so each addition
            // reports a refresh.
            if (prevIndex != newIndex)
            {
                needsRefreshing = true;
            }
        }

        else // don't bother keeping invalid RemoteProfiles in the master list
        {
            GameApp.Instance.PostDebugStatus("Brotherhood filtered '" + updatedRemoteProfile.GetAlias() + "'");

            // masterList and displayList lose the profile only if it was in the sorted list;
            // otherwise nothing is removed and no refresh is reported.
            if (ordererByScoreList.Remove(updatedRemoteProfile))
            {
                masterList.Remove(updatedRemoteProfile);
                displayList.Remove(updatedRemoteProfile);
                needsRefreshing = true;
            }
        }

        return needsRefreshing;
    }
    
    public void UpdateDisplayList()
    {
        UpdateDisplayList(true);
    }
    
    /// <summary>
    /// The debug flag controls only the debug status messages.
    /// </summary>
    public void UpdateDisplayList(bool debug)
    {
        // Filter the input list into the normal list.
        displayList.Clear();
        foreach(RemoteProfile remoteProfile in masterList)
        {
            bool valid = remoteProfile.IsValid();
            if(valid)
            {
                displayList.Add(remoteProfile);
            }
            else if(debug)
            {
                GameApp.Instance.PostDebugStatus("Brotherhood filtered '" + remoteProfile.GetAlias() + "'");
            }
        }
        // With 10 master profiles of which 7 are valid, this reads "filtered 3 of 10"; it is built
        // before the default bros are added, so they are not counted.
        string statusMessage = "Brotherhood filtered " + (masterList.Count - displayList.Count) + " of " + masterList.Count + " bros.";
        
        // Add the default Bros
        if(gserveManager.IsAuthenticated())
        {
            // Default bros are shown only when authenticated, and their hire timestamps are
            // refreshed on each rebuild.
            for (int ii = 0; ii < defaultBroList.Count; ii++ )
            {
                defaultBroList[ii].HiredOnNetworkTimeSeconds = GetHiredOnNetworkTimeSecondsForFriend(defaultBroList[ii]); // Update remaining time
                displayList.Add(defaultBroList[ii]);
            }
        }
        
        // Sort the filtered output list
        ordererByScoreList.Clear();
        for (int i = 0; i < displayList.Count; ++i)
        {
            ordererByScoreList.Add(displayList[i]);
        }
        
        // Comparing p2 with p1 sorts from highest to lowest score, matching profileComparer.
        ordererByScoreList.Sort(delegate(RemoteProfile p1, RemoteProfile p2) {
            return p2.EndlessModeScore(orderByPlanet, orderByMission).CompareTo(p1.EndlessModeScore(orderByPlanet, orderByMission));
        });
        if(debug) GameApp.Instance.PostDebugStatus(statusMessage);
    }

    private void FireListChanged()
    {
        // The event names no profile, so listeners read the manager again for the changes.
        BroListEvent e = new BroListEvent(this, null);
        foreach(BroListListener l in listListeners)
        {
            // Null listeners are skipped.
            if(l != null) l.ListChanged(e);
        }
    }
    
    private void FireStatusChanged(RemoteProfile remoteProfile)
    {
        if(remoteProfile != null)
        {
            remoteProfile.FireStatusChanged();
        }
    }
    
    public void EquipDisplayBro(GameObject displayBro, int displayIndex)
    {
        RemoteProfile profile = GetRemoteProfile(displayBro, displayIndex);
        if(profile != null)
        {
            profile.EquipBroLoadout(displayBro);
            // The display object is equipped first, then told to load; a missing Load receiver is
            // not an error.
            displayBro.SendMessage("Load", SendMessageOptions.DontRequireReceiver);
        }
    }

    public RemoteProfile GetRemoteProfile(GameObject displayBro, int displayIndex)
    {
        RemoteProfile profile = null;
        
        // A null displayBro gives null; an index outside displayList falls back to the profile
        // manager's default AI profile.
        if(displayBro != null)
        {
            if(0 <= displayIndex && displayIndex < displayList.Count)
            {
                profile = displayList[displayIndex];
            }
            else
            {
                profile = profileManager.DefaultAiProfile;
            }
        }

        return profile;
    }

    /*
     * Looks at the saved hire info to find the friend in the hired bro list.
     */
    private long GetHiredOnNetworkTimeSecondsForFriend(RemoteProfile friendProfile)
    {
        // Returns the first matching entry's timestamp, or 0 when the avatar has no hire entry.
        foreach (HireInfo broInfo in hiredBros)
        {
            if (broInfo.AvatarId == friendProfile.GetAvatarId())
            {
                return broInfo.HiredOnNetworkTimeSeconds;
            }
        }
        return 0;
    }
    
   	public void ClearFriendTimers ()
	{
		// Drops only the in-memory timestamps; the saved data stays as it is until
		// SaveBrotherhoodStatus is called.
		hiredBros.Clear();
	}

	/// <summary>
	/// Finds a profile for the active hired id and sets it as the AI profile, or sets null when
	/// none is found, valid or unused.
	/// </summary>
	public void LoadHiredFriend ()
    {
		RemoteProfile hiredProfile = null;

		if (this.activeAiBroAvatarId != -1)
        {
            if(AppConfig.UseGServeBrotherhood)
            {
                WELBELIXRemoteUserList remoteList = WELBELIX.LocalUser.GetFriendList();
                if(remoteList != null)
                {
                    // An empty friend list is refilled from the cache when that load succeeds.
                    if(remoteList.Size() == 0)
                    {
                        bool gotFriendData = WELBELIX.LocalUser.LoadFriendDataFromCache();
                        if(gotFriendData)
                        {
                            remoteList = WELBELIX.LocalUser.GetFriendList();
                        }
                    }
                    
                    // A found friend is registered into masterList, reusing an existing profile
                    // with the same avatar id.
                    WELBELIXRemoteUser foundUser = remoteList.FindRemoteUserByID(activeAiBroAvatarId);
                    if(foundUser != null)
                    {
                        hiredProfile = RegisterRemoteUser(foundUser);
                    }
                }
                
                // Ids of -100 and below are default bros, built straight from the prefab: id -102
                // maps to defaultBro[2].
                if(hiredProfile==null && this.activeAiBroAvatarId <= -100 && GameApp.Instance.defaultBroListPrefab != null)
                {
                    GameObject broListGo = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(GameApp.Instance.defaultBroListPrefab) as GameObject;
                    DefaultBroList dbl = broListGo.GetComponent<DefaultBroList>();
                    hiredProfile = CreateDefaultBroProfile(dbl.defaultBro[-100 - this.activeAiBroAvatarId], this.activeAiBroAvatarId);
                }
            }
            else if(GameApp.Instance.defaultBroListPrefab != null)  // not in case that remote bros are required
            {
                GameObject broListGo = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(GameApp.Instance.defaultBroListPrefab) as GameObject;
                DefaultBroList dbl = broListGo.GetComponent<DefaultBroList>();
                hiredProfile = CreateDefaultBroProfile(dbl.defaultBro[-100 -this.activeAiBroAvatarId], this.activeAiBroAvatarId);
            }
        }

		// An invalid profile, or one already used in a mission, ends up null, which clears the AI
		// profile.
		if (hiredProfile != null && !hiredProfile.IsValid())
		{
			hiredProfile = null;
		}

		if (hiredProfile != null)
		{
			if (hasBeenUsedInGame)
			{
				hiredProfile = null;
			}
		}

        profileManager.SetAiProfile(hiredProfile);
    }

    /*
     * Updates the local copy of the hired bro information.
     */
    private void SetHireInfo(long avatarId, long hiredOnNetworkTimeSeconds)
    {
        // Updates the existing entry for the id or appends a new one, so updates made here keep
        // one entry per avatar id.
        HireInfo findInfo = null;

        foreach (HireInfo broInfo in hiredBros)
        {
            if (broInfo.AvatarId == avatarId)
            {
                findInfo = broInfo;
                break;
            }
        }

        if (findInfo != null)
        {
            findInfo.HiredOnNetworkTimeSeconds = hiredOnNetworkTimeSeconds;
        }
        else
        {
            hiredBros.Add(new HireInfo(avatarId, hiredOnNetworkTimeSeconds));
        }
    }



    private bool AreBrosLoading()
    {
        // True while any master profile still reports IsLoading; default bros are not checked.
        foreach (RemoteProfile p in masterList) {
            if (p.IsLoading) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Orders profiles by EndlessModeScore from highest to lowest; orderByPlanet and orderByMission
    /// must be set before the comparer is used.
    /// </summary>
    private class profileComparer : IComparer<RemoteProfile> {
        public int orderByPlanet;
        public int orderByMission;

        public profileComparer() {
        }
        public int Compare(RemoteProfile p1, RemoteProfile p2) {
            return p2.EndlessModeScore(orderByPlanet, orderByMission).CompareTo(p1.EndlessModeScore(orderByPlanet, orderByMission));
        }
    }
}
