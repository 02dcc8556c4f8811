/*
 * Represents another player's profile, either wrapped around a WELBELIXRemoteUser or, without one,
 * a default bro whose alias and avatar id are set locally. With a remote user it registers as
 * delegate for both server interfaces: LoadSummaryData and LoadPublicData start server loads, the
 * ReceiveNotify callbacks pass the result to DoLoadSummaryData and DoLoadPublicData, and those
 * read attributes and report completion to the BroListManager. OnBrotherhoodClear unregisters and
 * sets disposed so later callbacks are ignored. Hire availability is a one-day cooldown in network
 * time from hiredOnNetworkTimeSeconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class RemoteProfile : Profile, WELBELIXRemoteUserDelegateInterface, WELBELIXUserDelegateInterface
{
	/// <summary>
	/// Shared by all instances; each constructor takes the next value, so ids follow creation
	/// order.
	/// </summary>
	private static int nextId = 0;
	
	private static readonly long SECONDS_PER_MIN = 60; 
	private static readonly long SECONDS_PER_HOUR = SECONDS_PER_MIN * 60; 
	private static readonly long SECONDS_PER_DAY = SECONDS_PER_HOUR * 24; 
	/// <summary>
	/// One day: 60 × 60 × 24 = 86400 seconds.
	/// </summary>
	private static readonly long HIRE_DURATION_SECONDS = SECONDS_PER_DAY; 

	private WELBELIXRemoteUser remoteUser;
	private Texture2D profilePic;
	private PlayerStatisticsManager playerStatistics;

	private BroListManager broListManager;
	private bool defaultBro;
	/// <summary>
	/// Returned by GetAlias only when there is no remote user.
	/// </summary>
	private string alias = "DefaultBro";

	/// <summary>
	/// 0 means never hired; values of 0 or less count as available.
	/// </summary>
	private long hiredOnNetworkTimeSeconds;
	/// <summary>
	/// Used by GetAvatarId only without a remote user; stays -1 unless SetAsADefaultBro sets it.
	/// </summary>
	private long avatarId = -1;
	
	private List<BroStatusListener> broStatusListeners;
	
	/// <summary>
	/// Written only by FirePublicLoadComplete and SetAsADefaultBro; summary loads never change it.
	/// </summary>
	private bool isValid;
	private bool isLoading;
	/// <summary>
	/// Set only by OnBrotherhoodClear; the summary and public callbacks do nothing once it is true.
	/// </summary>
	private bool disposed;
	
	private readonly int id;
	
	public RemoteProfile(WELBELIXRemoteUser remoteUser, BroListManager broListManager) : base()
	{
		this.remoteUser = remoteUser;
		this.broListManager = broListManager;
		id = nextId++;
		broStatusListeners = new List<BroStatusListener>();
		hiredOnNetworkTimeSeconds = 0;
        isValid = false;
		isLoading = false;
        disposed = false;

	    if (remoteUser != null)
		{
			WELBELIXServerObject.DelegateErrorCode dec =
				WELBELIXServerObject.DelegateErrorCode.NO_ERROR;
			// Registered under both interfaces; OnBrotherhoodClear undoes both.
			dec = remoteUser.RegisterDelegateObject((WELBELIXRemoteUserDelegateInterface)this);
			dec = ((WELBELIXUser)remoteUser).RegisterDelegateObject((WELBELIXUserDelegateInterface)this);
		}
    }
	
	/// <summary>
	/// A picture set here is returned by GetProfilePic without any network lookup.
	/// </summary>
	public Texture2D ProfilePic
	{
		set
		{
			profilePic = value;
		}
	}
	
	public void SetAlias(string alias)
	{
		this.alias = alias;
	}
	
	public bool DefaultBro
	{
		get
		{
			return defaultBro;
		}
	}
	
	/// <summary>
	/// Marks the profile valid without loading anything, so a default bro passes IsValid at once.
	/// </summary>
	public void SetAsADefaultBro(long avatarId)
	{
		isValid = true;
		this.avatarId = avatarId;
		defaultBro = true;
	}
	
	public long EndlessModeScore(int planet, int mission)
	{
		// Statistics are read from the remote user on first use; LoadSummaryData and
		// LoadPublicData drop them so the next call reads again. Without a remote user the score
		// is 0.
		if (playerStatistics == null && remoteUser != null)
		{
			playerStatistics = new PlayerStatisticsManager();
			playerStatistics.LoadProfile(remoteUser);
		}

		if (playerStatistics != null)
		{
			return playerStatistics.GetMissionHighscore(planet, mission, PlanetGameMode.Arcade);
		}

		return 0;
	}
	
	public long HiredOnNetworkTimeSeconds
	{
		get
		{
			return hiredOnNetworkTimeSeconds;
		}
		set
		{
			hiredOnNetworkTimeSeconds = value;
		}
	}

	public bool IsLoading
	{
		get
		{
			return isLoading;
		}
	}

	public void OnBrotherhoodClear()
	{
		// Once set, load callbacks are ignored, so loads still pending never report completion.
		disposed = true;
		if (remoteUser != null)
		{
			WELBELIXServerObject.DelegateErrorCode dec =
				WELBELIXServerObject.DelegateErrorCode.NO_ERROR;
			dec = remoteUser.UnregisterDelegate((WELBELIXRemoteUserDelegateInterface)this);
			dec = ((WELBELIXUser)remoteUser).UnregisterDelegate((WELBELIXUserDelegateInterface)this);
		}

	}

	public virtual bool IsValid()
	{
		return isValid;
	}

	public override bool GServeDataExists()
	{
		WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;

		WELBELIXAttributeCollection collection = GServeUtil.GetCollection(remoteUser, GServeUtil.COLLECTION_SUMMARY,
			ref errorCode);
		// True only when the summary collection exists and holds at least one attribute.
		return collection != null && collection.GetAttributeCount() != 0;
	}
	#region WELBELIXRemoteUserDelegateInterface implementation

	public void ReceiveNotifySummaryDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		if (!disposed)
		{
			// On success the attributes are read only if a BroListManager is attached with loading
			// enabled; otherwise DoLoadSummaryData(false) still reports a failed completion, so
			// the manager always hears back.
			if (resultStatus == WELBELIXServerObject.ErrorCode.SUCCESS ||
			    resultStatus == WELBELIXServerObject.ErrorCode.SUCCESS_WITH_RESIZE)
			{
				DoLoadSummaryData(broListManager != null && broListManager.IsLoadingEnabled);
			}
			else
			{
				DoLoadSummaryData(false);
			}
		}
	}

	public void ReceiveNotifyPublicDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		if (!disposed)
		{
			if (resultStatus == WELBELIXServerObject.ErrorCode.SUCCESS ||
			    resultStatus == WELBELIXServerObject.ErrorCode.SUCCESS_WITH_RESIZE)
			{
				// Same rule as the summary callback.
				DoLoadPublicData(broListManager != null && broListManager.IsLoadingEnabled);
			}
			else
			{
				DoLoadPublicData(false);
			}
		}
	}

	public void ReceiveNotifyPrivateDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
	}

	public void ReceiveNotifyTamperingDetected(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
	}

	public void ReceiveNotifyFriendChangedPresenceStatus(WELBELIXRemoteUser srcUser)
	{
		// Notifications about other users are dropped by comparing native references; the status
		// read is capped at 10 characters.
		if (((WELBELIXServerObject)srcUser).GetNativeInstanceReference() == ((WELBELIXServerObject)remoteUser).GetNativeInstanceReference())
		{
			StringBuilder status = new StringBuilder(10);
			srcUser.PresenceGetStatus(status, 10);
			if (status.Length == 0)
			{
				// This changed presence status indicates that the friend is not playing DK. Update accordingly.
				LoadSummaryData();
			}
		}
	}

	#endregion

	public override void SetupNewProfile()
	{
		base.SetupNewProfile();

	    // New bro profiles start with four items, each equipped into slot 0 of its category, and
	    // collected health 14.
	    InventoryItem pistol = inventory.AddItem("GUN_rifle_005", 1);
        InventoryItem tierOneHead = inventory.AddItem("Armor_000_Head", 1);
		InventoryItem tierOnePants = inventory.AddItem("Armor_001_Legs", 1);
		InventoryItem tierOneTorso = inventory.AddItem("Armor_001_Torso", 1);
		pistol.EquipOntoPlayer("GUNS", 0);
        tierOneHead.EquipOntoPlayer("HEAD", 0);
		tierOnePants.EquipOntoPlayer("LEGS", 0);
		tierOneTorso.EquipOntoPlayer("TORSO", 0);

        collectedHealth = 14.0f;
	}

	public override string ProfileToJsonString()
	{
		// Math.Min(0, 0) is 0, so the user is serialized with an empty attribute list.
		string[] dummyAttributeData = new string[System.Math.Min(0, 0)];
		return remoteUser.GetUserAsString(dummyAttributeData, dummyAttributeData.Length);
	}

	public virtual long GetAvatarId()
	{
		if (remoteUser != null)
		{
			return remoteUser.GetAvatarID();
		}
		else
		{
			return avatarId;
		}
	}
	
	public virtual void SendMessage(string message, ulong duration)
	{
		if (remoteUser != null)
		{
			remoteUser.SendMessage(message, duration);
		}
	}

	public virtual void SendExperience(string text, long experience, ulong duration)
	{
		if (remoteUser != null)
		{
			remoteUser.SendExperience(text, experience, duration, null);
		}
	}

	public virtual String PresenceGetStatus(ref ulong timestamp)
	{
		// No null check: needs a remote user.
		return remoteUser.PresenceGetStatus(ref timestamp);
	}

	public virtual string GetAlias()
	{
		if (remoteUser != null)
		{
			int maxBytes = 256;
			StringBuilder alias = new StringBuilder(maxBytes);
			
			// Every bit position up to the highest set bit is tested with IsFromSocialNetwork, and
			// each match overwrites the builder, so the last matching network wins. Example mask 5
			// (binary 101): positions 0, 1 and 2 are tested. A mask of 0 or less uses the
			// nickname; if no network matches the result is empty.
			int socialNetworkTypeMask = remoteUser.GetSocialNetworkTypeMask();
			if (socialNetworkTypeMask > 0)
			{
				int shifted = socialNetworkTypeMask;
				for (int bit = 0; (shifted >> bit) > 0; ++bit)
				{
					if (remoteUser.IsFromSocialNetwork(bit))
					{
						alias.Length = 0;
						remoteUser.GetAliasForSocialNetwork(bit, alias, maxBytes);
					}
				}
			}
			else
			{
				alias.Append(remoteUser.GetNickName());
			}

			return alias.ToString();
		}
		else
		{
			return this.alias;
        }
	}
	
	public bool IsFromSocialNetwork(int type)
	{
		if (remoteUser != null)
		{
			return remoteUser.IsFromSocialNetwork(type);
		}
		else
		{
			return false;
		}
	}

	public bool IsFriendOfLocalUser()
	{
		if (remoteUser != null)
		{
			return remoteUser.GetIsFriendOfLocalUser();
		}
		else
		{
			return false;
		}
	}
	
	public string GetIDForSocialNetwork(int type)
	{
		// Null without a remote user or when the user is not from that network.
		if (IsFromSocialNetwork(type))
		{
			return remoteUser.GetIDForSocialNetwork(type);
		}
		else
		{
			return null;
		}
	}
	
	public void LoadSummaryData()
	{
		// Cleared only by the completion methods.
		isLoading = true;
		
		if (remoteUser != null)
		{
			WELBELIXServerObject.ErrorCode errorCode = WELBELIXServerObject.ErrorCode.SUCCESS;
			// errorCode starts as SUCCESS, so the server request is always made; only codes other
			// than Pending and SUCCESS report failure here.
			if (errorCode == WELBELIXServerObject.ErrorCode.SUCCESS)
			{
				errorCode = ((WELBELIXUser)remoteUser).LoadSummaryDataFromServer();
			}
			if (errorCode == WELBELIXServerObject.ErrorCode.Pending)
			{
				// Nothing. Will be handled by delegation.
			}
			else if (errorCode != WELBELIXServerObject.ErrorCode.SUCCESS)
			{
				FireSummaryLoadComplete(false);
			}
			
			// Dropped so EndlessModeScore rereads the statistics.
			playerStatistics = null;
		}
		else
		{
			FireSummaryLoadComplete(false);
		}
	}

	public void LoadPublicData()
	{
		// Mirrors LoadSummaryData for public data, whose completion also sets isValid.
		isLoading = true;

		if (remoteUser != null)
		{
			WELBELIXServerObject.ErrorCode errorCode = WELBELIXServerObject.ErrorCode.SUCCESS;

			if (errorCode == WELBELIXServerObject.ErrorCode.SUCCESS)
			{
				errorCode = ((WELBELIXUser)remoteUser).LoadPublicDataFromServer();
			}
			if (errorCode == WELBELIXServerObject.ErrorCode.Pending)
			{
				// Nothing. Will be handled by delegation.
			}
			else if (errorCode != WELBELIXServerObject.ErrorCode.SUCCESS)
			{
				FirePublicLoadComplete(false);
			}
			
			playerStatistics = null;
		}
		else
		{
			FirePublicLoadComplete(false);
		}
	}

	public string GetAvailableForHireString()
	{
		long networkTimeSeconds = GServeUtil.GetNetworkCurrentTimeSeconds();
		// Network time of 0 or less is treated as unknown, giving the unavailable text.
		if (networkTimeSeconds > 0)
		{
			// Remaining cooldown: hired at 1000 and now 4600 gives 86400 − 3600 = 82800 seconds,
			// shown as hours 23, minutes 00, seconds 00.
			long deltaTimeSeconds = HIRE_DURATION_SECONDS - (networkTimeSeconds - this.hiredOnNetworkTimeSeconds);
			if (hiredOnNetworkTimeSeconds > 0 && deltaTimeSeconds > 0)
			{
				string hours = GetHoursString(deltaTimeSeconds);
				string minutes = GetMinutesString(deltaTimeSeconds);
				string seconds = GetSecondsString(deltaTimeSeconds);

				string msgAvailableInX = Localization.instance.Get("Brotherhood_Ready_Time");
				return string.Format(msgAvailableInX, hours, minutes, seconds);
			}
			else
			{
				return Localization.instance.Get("Brotherhood_Ready_Now");
			}
		}
		else
		{
			return Localization.instance.Get("Brotherhood_Ready_Unavailable");
		}
	}
	
	public bool IsAvailableForHire()
	{
		// A bro with no character set is never available, and unlike the string version, unknown
		// network time gives false.
		if (!IsBroCharacterSet())
		{
			return false;
		}
		
		long networkTimeSeconds = GServeUtil.GetNetworkCurrentTimeSeconds();
		if (networkTimeSeconds > 0)
		{
			long deltaTimeSeconds = HIRE_DURATION_SECONDS - (networkTimeSeconds - this.hiredOnNetworkTimeSeconds);
			if (hiredOnNetworkTimeSeconds <= 0 || deltaTimeSeconds <= 0)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void DoLoad()
	{
		// Runs both attribute reads at once with no server request and reports both completions.
		DoLoadSummaryData(true);
		DoLoadPublicData(true);
	}

    public void SetLocked(bool locked)
    {
        if (remoteUser != null)
        {
            remoteUser.SetLocked(locked);
        }
    }
    
	private void DoLoadSummaryData(bool success)
	{
		WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;

		if (success)
		{
			// Server alerts are off while attributes are read and restored to their previous value
			// afterwards.
			bool gservePrevAlertsEnabled = GServeManager.AlertsEnabled;
			GServeManager.AlertsEnabled = false;

			// Load Version.
			int version = (int) GServeUtil.GetIntegerAttributeValue(remoteUser, ATTR_VERSION,
				GServeUtil.COLLECTION_SUMMARY, 0, ref errorCode);
			// A version other than CURRENT_PROFILE_VERSION marks errorCode as failed before the
			// remaining reads.
			if (version != CURRENT_PROFILE_VERSION)
			{
				// Profile needs to be overwritten anyway.
				errorCode = WELBELIXAttribute.ErrorCode.ENGINE_ATTRIBUTE_NOT_SET;
			}

			// Load Level.
			level = (int) GServeUtil.GetIntegerAttributeValue(remoteUser, ATTR_LEVEL,
				GServeUtil.COLLECTION_SUMMARY, 0, ref errorCode);

			// Load Bro Character.
			if (!SetBroCharacter(GServeUtil.GetStringAttributeValue(remoteUser, ATTR_BRO_CHARACTER,
				GServeUtil.COLLECTION_SUMMARY, string.Empty, ref errorCode)))
			{
				errorCode = WELBELIXAttribute.ErrorCode.COLLECTION_DATA_ITEM_NOT_LOADED;
			}

			// Without a bro character the load fails even if every read succeeded.
			if (!IsBroCharacterSet())
			{
				success = false;
			}

			// Load Stats.
			if (errorCode == WELBELIXAttribute.ErrorCode.None)
			{
				collectedHealth = GServeUtil.GetFloatAttributeValue(remoteUser, ATTR_COLLECTED_HEALTH,
					GServeUtil.COLLECTION_SUMMARY, 0.0f, ref errorCode);
				collectedSpeed = GServeUtil.GetFloatAttributeValue(remoteUser, ATTR_COLLECTED_SPEED,
					GServeUtil.COLLECTION_SUMMARY, 0.0f, ref errorCode);
				collectedDefense = GServeUtil.GetFloatAttributeValue(remoteUser, ATTR_COLLECTED_DEFENSE,
					GServeUtil.COLLECTION_SUMMARY, 0.0f, ref errorCode);
				bool collectedHealthNew = GServeUtil.GetBoolAttributeValue(remoteUser, ATTR_COLLECTED_HEALTH_NEW,
					GServeUtil.COLLECTION_SUMMARY, false, ref errorCode);
				// Profiles without the new-health flag get the level's HP added to the stored
				// value.
				if (!collectedHealthNew)
				{
					collectedHealth += LevelData.Instance.GetHPForLevel(Level);
				}

		        // Errors from the stat reads are cleared, so missing stats alone never fail the
		        // load.
		        if (errorCode != WELBELIXAttribute.ErrorCode.None)
		        {
		            errorCode = WELBELIXAttribute.ErrorCode.None;
		        }
			}

			if (errorCode != WELBELIXAttribute.ErrorCode.None)
			{
				success = false;
			}

			GServeManager.AlertsEnabled = gservePrevAlertsEnabled;
		}

		// Reported on both success and failure.
		FireSummaryLoadComplete(success);
	}

	private void DoLoadPublicData(bool success)
	{
		if (success)
		{
			WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;

			bool gservePrevAlertsEnabled = GServeManager.AlertsEnabled;
			GServeManager.AlertsEnabled = false;
			
			// Load Inventory.
			if (errorCode == WELBELIXAttribute.ErrorCode.None)
			{
		    	errorCode = inventory.LoadProfile(remoteUser, false);
			}

			if (errorCode != WELBELIXAttribute.ErrorCode.None)
			{
				success = false;
			}

			GServeManager.AlertsEnabled = gservePrevAlertsEnabled;
		}
		
		FirePublicLoadComplete(success);
	}

	#region Status / event handling

	public void AddBroStatusListener(BroStatusListener l)
	{
		broStatusListeners.Add(l);
	}
	
	public void RemoveBroStatusListener(BroStatusListener l)
	{
		broStatusListeners.Remove(l);
	}

	public void FireStatusChanged()
	{
		BroStatusEvent statusEvent = new BroStatusEvent(this);
		// Listeners run in order of addition and must not add or remove listeners during
		// StatusChanged, since the list is being enumerated.
		foreach (BroStatusListener broStatusListener in broStatusListeners)
		{
			broStatusListener.StatusChanged(statusEvent);
		}
	}

	private void FireSummaryLoadComplete(bool success)
	{
		// Leaves isValid alone, so validity follows the last public load.
		isLoading = false;
		if (broListManager != null)
		{
			broListManager.OnRemoteProfileLoadSummaryComplete(this, success);
		}
	}
	
	private void FirePublicLoadComplete(bool success)
	{	
        isValid = success;
		isLoading = false;
		if (broListManager != null)
		{
			broListManager.OnRemoteProfileLoadPublicComplete(this, success);
		}
	}
	
	#endregion
	
	private static string GetHoursString(long seconds)
	{
		// Together the three helpers split seconds into zero-padded parts: 3725 gives "01", "02"
		// and "05". Hours are not wrapped at 24.
		long hours = seconds / SECONDS_PER_HOUR;
		return (hours < 10) ? ("0" + hours) : (hours.ToString());
	}

	private static string GetMinutesString(long seconds)
	{
		long hours = seconds / SECONDS_PER_HOUR;
		// Removes whole hours first: 3725 − 3600 = 125, giving 2 minutes.
		seconds -= SECONDS_PER_HOUR * hours;
		long minutes = seconds / SECONDS_PER_MIN;
		return (minutes < 10) ? ("0" + minutes) : (minutes.ToString());
	}

	private static string GetSecondsString(long seconds)
	{
		long hours = seconds / SECONDS_PER_HOUR;
		seconds -= SECONDS_PER_HOUR * hours;
		long minutes = seconds / SECONDS_PER_MIN;
		seconds -= SECONDS_PER_MIN * minutes;
		return (seconds < 10) ? ("0" + seconds) : (seconds.ToString());
	}

	public override Texture2D GetProfilePic()
	{
		// Runs only while no picture is cached, so a null result is retried on the next call.
		if (profilePic == null && remoteUser != null)
		{
			int socialNetworkTypeMask = remoteUser.GetSocialNetworkTypeMask();
			int shifted = socialNetworkTypeMask;
			for (int netId = 0; (shifted >> netId) > 0; ++netId)
			{
				if (remoteUser.IsFromSocialNetwork(netId))
				{
					string id = remoteUser.GetIDForSocialNetwork(netId);
					if (netId == GameApp.Instance.GServeManager.GetGameCenterNetworkId())
					{
						// A Game Center picture is kept only if none was found yet, while a
						// Facebook match replaces it and ends the loop, so Facebook wins when both
						// exist.
						if (profilePic == null)
						{
							profilePic = GameApp.Instance.GServeManager.GetGameCenterProfilePic(id);
						}
					}
					else if (netId == GameApp.Instance.GServeManager.GetFacebookNetworkId())
					{
						// Prefer Facebook image if available.
						profilePic = GameApp.Instance.GServeManager.GetFacebookProfilePic(id);
						break;
					}
				}
			}
		}
		return profilePic;
	}
}
