/*
 * Holds the single loaded player profile, plus the AI and remote profiles used beside it, and
 * moves profile data between the local store and the game server. LoadAll runs the profile,
 * device, mission status, mission progress and brotherhood loads in that order, stopping at the
 * first failure. SaveAll and the separate Save methods write each part and then push everything to
 * the server, but only once something is loaded and saving is on. Loading the profile also creates
 * the tournament manager and hooks a message-queue callback that feeds server messages into
 * ProcessGServeMessage, which grants awards and acknowledges messages. The rest of the class
 * handles currency for purchases and sales, and picks featured, random and bundle items from the
 * item catalogue.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ProfileManager
{
    private static long myScore = 42;

    // The player's profile that is in memory. Since only one
	// profile is ever loaded at a time, this is the only place where
	// it is stored.
    private LocalProfile playerProfile;
    //whether the profile has been loaded or not yet
    private bool isLoaded = false;
	/// <summary>
	/// The profile that AiProfile returns: defaultAiProfile, unless SetAiProfile was last given a
	/// non-null profile.
	/// </summary>
	private RemoteProfile currentAiProfile;
	/// <summary>
	/// Built with null arguments and rebuilt by every SetupNewProfile call, with its character
	/// chosen from the player profile's character.
	/// </summary>
	private RemoteProfile defaultAiProfile;
	/// <summary>
	/// Last value passed to SetAiProfile, including null; reset to null whenever a new profile is
	/// set up.
	/// </summary>
	private RemoteProfile friendAiProfile;
	/// <summary>
	/// One slot per multiplayer seat, indexed 0 to Multiplayer.maximumPlayers - 1; a slot may hold
	/// any Profile, but only RemoteProfile occupants are unlocked when replaced or removed.
	/// </summary>
	private Profile[] remoteProfile = new Profile [Multiplayer.maximumPlayers];
    //table of items in the game and how much they cost, etc.
    private ItemDataManager itemDataManager;
    private GServeManager gserveManager;
    private BroListManager broListManager;
    /// <summary>
    /// Count of turn-based messages still unprocessed, set by the message-queue callback that
    /// LoadProfile registers and adjustable through SetNumGServeMessages.
    /// </summary>
    private int numGServeMessages = 0;
    /// <summary>
    /// Once DisableSaving clears this, every Save method and SaveAllToServer do nothing until Reset
    /// sets it back.
    /// </summary>
    private bool isSaveEnabled = true;
    /// <summary>
    /// SaveAll clears this while it saves each part, so the server push happens once at its end
    /// instead of after every part.
    /// </summary>
    private bool isSaveAllToServerEnabled = true;
    /// <summary>
    /// Replaced with a new instance each time LoadProfile succeeds and each time SetupNewProfile
    /// runs.
    /// </summary>
    public WELBELIXTournamentManager tournamentManager;
    public WELBELIXTournamentBracket tournamentBracket;

    /// <summary>
    /// The local profile object is only constructed here; its stored data is read later, in
    /// LoadAll.
    /// </summary>
    public ProfileManager( ItemDataManager itemDataManager, GServeManager gserveManager, BroListManager broListManager )
    {
        this.itemDataManager = itemDataManager;
        this.gserveManager = gserveManager;
        this.broListManager = broListManager;

        playerProfile = new LocalProfile( WELBELIX.LocalUser, broListManager, this );

        defaultAiProfile = new RemoteProfile( null, null );
        friendAiProfile = null;
        currentAiProfile = defaultAiProfile;

        defaultAiProfile.SetupNewProfile();
        defaultAiProfile.SetBroCharacter( BroCharacterManager.GetDifferentCharacter( playerProfile.BroCharacter ) );
    }

    public bool IsLoaded
    { get { return isLoaded; } }

    //the player's profile
    public LocalProfile PlayerProfile
    { get { return playerProfile; } }

	public RemoteProfile AiProfile
	{ get { return currentAiProfile; } }

	public RemoteProfile DefaultAiProfile
	{ get { return defaultAiProfile; } }

	/// <summary>
	/// Reference comparison: true while the current AI is the default instance rather than one set
	/// through SetAiProfile.
	/// </summary>
	public bool IsHiredBroDefault
	{ get { return currentAiProfile == DefaultAiProfile; } }

    public bool IsSaveEnabled
    { get { return isSaveEnabled; } }

    /// <summary>
    /// With stored data present, the five loads run through short-circuit &amp;&amp; so the first
    /// failure skips the rest; with none, a new profile is built and saved at once. isLoaded
    /// becomes true on both paths, and that is what lets the Save methods run afterward.
    /// </summary>
    public void LoadAll()
    {
        bool saveNecessary = false;

        if ( playerProfile.GServeDataExists() )
        {
            // A skipped login makes this condition false before any load runs, so that case goes
            // to the else branch with no data read.
            if ( !gserveManager.IsLoginSkipped() &&
                 LoadProfile() &&
                 LoadDeviceNameAndModel() &&
                 LoadMissionStatus() &&
                 LoadMissionProgress() &&
                 LoadBrotherhoodStatus() )
            {
                saveNecessary = true;
            }
            else
            {
                if ( !gserveManager.IsLoginSkipped() )
                {
                    // A load failed while logged in: the error scene is requested and no new
                    // profile is built here.
                    Application.LoadLevel( "ProfileLoadError_Scene" );
                }
                else
                {
                    // Without a login, saving is switched off first, so the fresh profile that
                    // SetupNewProfile builds is never written over the stored data.
                    DisableSaving( "Error loading profile. Saving disabled." );
                    SetupNewProfile();
                }
            }

            isLoaded = true;
        }
        else
        {
            if ( GServeManager.AlertsEnabled )
            {
                WELBELIXPlatform.ShowGenericAlertPopup( "No profile found. Setting up new profile." );
            }

            SetupNewProfile();
            // isLoaded must be set before SaveAll, which returns immediately while it is false.
            isLoaded = true;
            SaveAll();
        }

        // The device name and model are written back only after every load in the chain has
        // succeeded.
        if ( saveNecessary )
        {
            SaveDeviceNameAndModel();
        }
    }

    public void SaveAll()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        // Each Save method below calls SaveAllToServer; turning the flag off makes those calls
        // skip the send, and the caller's setting is restored before the single final push.
        bool originalIsSaveAllToServerEnabled = isSaveAllToServerEnabled;

        isSaveAllToServerEnabled = false;

        SaveProfile();
        SaveDeviceNameAndModel();
        SaveMissionStatus();
        SaveMissionProgress();
        SaveBrotherhoodStatus();

        isSaveAllToServerEnabled = originalIsSaveAllToServerEnabled;

        // If the flag was already off when SaveAll started, this final push is skipped as well.
        SaveAllToServer();
    }

    /// <summary>
    /// Returns whether the local profile load succeeded; the tournament setup depends on that
    /// result, but the message queue is hooked up either way.
    /// </summary>
    private bool LoadProfile()
    {
        bool success = true;

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.LoadProfile();
        }

        if ( err == 0 )
        {
            // The default AI's character is picked again from the loaded profile's character,
            // which can differ from the one used in the constructor.
            defaultAiProfile.SetBroCharacter( BroCharacterManager.GetDifferentCharacter( playerProfile.BroCharacter ) );
        }

        if ( err != 0 )
        {
            success = false;
        }
        if ( success )
        {
            // The qualification parameter "x" is set to the player's level before the tournament
            // list is requested from the server.
            tournamentManager = WELBELIXTournamentManager.Create( WELBELIX.LocalUser );
            tournamentManager.SetQualificationParameter( "x", playerProfile.Level );

            tournamentManager.UpdateTournamentListFromServer();

            // The callback returns early on any read status except success or a warning, so it
            // stays registered until a usable read arrives, then unregisters under the same
            // notification name.
            tournamentManager.RegisterDelegateForNotification(
                delegate( WELBELIXServerObject srcObject )
                {
                    WELBELIXTournamentManager obj = ( WELBELIXTournamentManager )srcObject;

                    if ( obj.GetLastReadStatus() != WELBELIXServerObject.ErrorCode.SUCCESS && obj.GetLastReadStatus() != WELBELIXServerObject.ErrorCode.Warning )
                        return;

                    obj.UnregisterDelegateForNotification( this, "ReceiveNotifyObjectFinishedGetFromServer" );
                }
                , "ReceiveNotifyObjectFinishedGetFromServer"
                );
        }

        WELBELIXMessageQueue welbelixMessageQueue = WELBELIX.LocalUser.GetMessageQueue();

        // A queue is created and attached to the local user only when none exists, so later loads
        // reuse the attached queue.
        if ( welbelixMessageQueue == null )
        {
            welbelixMessageQueue = WELBELIX.CreateMessageQueue( "Game", GServeManager.GAME_APP_ID, "Avatar", WELBELIX.LocalUser.GetAvatarID() );
            WELBELIX.LocalUser.SetMessageQueue( welbelixMessageQueue );
        }

        if ( welbelixMessageQueue != null )
        {
            welbelixMessageQueue.RegisterDelegateForNotification(
                delegate( WELBELIXMessageQueue inMessageQueue, int numMessages )
                {
                    // Notifications from a queue addressed to another avatar are ignored.
                    if ( inMessageQueue.GetRecipientId() != WELBELIX.LocalUser.GetAvatarID() )
                    {
                        return;
                    }

                    // The count starts at the smaller of the notified count and the queue's
                    // to-process count, then drops by one for each turn-based message
                    // ProcessGServeMessage handles; 5 notified, 4 to process and 3 handled leaves
                    // 1.
                    numGServeMessages = Math.Min( numMessages, inMessageQueue.GetNumMessagesToProcess() );
                    for ( int i = 0; i < numMessages; ++i )
                    {
                        WELBELIXMessage message = inMessageQueue.GetMessageByIndex( i );
                        // Already acknowledged messages are skipped, and messages of other
                        // priorities are left untouched.
                        if ( message.IsAcked() )
                        {
                            continue;
                        }

                        if ( message.GetPriority() == WELBELIXMessage.PriorityType.TurnBased )
                        {
                            if ( ProcessGServeMessage( message ) )
                            {
                                --numGServeMessages;
                            }
                        }
                    }
                }, "ReceiveNotifyMessagesReceived" );
        }

        return success;
    }

    public int GetNumGServeMessages()
    {
        return numGServeMessages;
    }

    public void SetNumGServeMessages( int newNumMessages )
    {
        numGServeMessages = newNumMessages;
    }

    /// <summary>
    /// Returns true when the message was handled. An already acknowledged message, a client-only
    /// message whose Apply fails, or a message for any other target layer returns false and stays
    /// unacknowledged.
    /// </summary>
    public bool ProcessGServeMessage( WELBELIXMessage message )
    {
        bool processed = false;

        if ( !message.IsAcked() )
        {
            if ( message.GetTargetLayer() == WELBELIXMessage.TargetLayerType.ClientOnly )
            {
                if ( message.Apply() )
                {
                    processed = true;
                    message.Ack();
                }
            }
            else if ( message.GetTargetLayer() == WELBELIXMessage.TargetLayerType.PluginOnly )
            {
                switch ( message.GetMessageSubType() )
                {
                    // The award is fully credited and the profile saved before the message is
                    // acknowledged.
                    case ( WELBELIXMessage.MsgSubType )WELBELIXMessage.MsgSubType.AWARD:
                        {
                            WELBELIXMessageAward award = ( WELBELIXMessageAward )message;
                            string displayString = message.GetMessageText();
                            // An empty message text shows no popup, but the same text is still
                            // passed as the label for both currency credits.
                            if ( displayString.Length > 0 )
                            {
                                WELBELIXPlatform.ShowGenericAlertPopup( displayString );
                            }

                            WELBELIXAward serverAward = award.GetAward();

                            playerProfile.AddXP( ( int )serverAward.GetExperience() );
                            int hardCurrency = ( int )serverAward.GetHardCurrency();
                            int softCurrency = ( int )serverAward.GetSoftCurrency();
                            playerProfile.PlayerData.AddHardCurrency( hardCurrency, GWalletTransaction.CREDIT_IN_GAME_AWARD, displayString );
                            playerProfile.PlayerData.AddSoftCurrency( softCurrency, displayString );

                            // Item types are walked from the last index to the first; GetItems
                            // returns each type's id and fills quantity through the ref argument.
                            for ( int iType = serverAward.GetNumItemTypes() - 1; iType >= 0; --iType )
                            {
                                int quantity = 0;
                                string itemId = serverAward.GetItems( iType, ref quantity );
                                ItemData item = itemDataManager.GetItem( itemId );

                                PlayerProfile.AddItem( item, quantity );
                            }

                            PlayerProfile.SaveProfile();
                            message.Ack();

                            // Analytics events go out only for positive amounts, each as one
                            // all-players event and one tagged by payer status.
                            string payerString = ( PlayerProfile.IsPayer() ) ? "PAYERS" : "NONPAYERS";
                            if ( hardCurrency > 0 )
                            {
                                AnalyticsWrapper.LogEvent( "GIFT", "SOURCE_ALL", "HC", "GIFT", PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), hardCurrency );
                                AnalyticsWrapper.LogEvent( "GIFT", "SOURCE", "HC_" + payerString, "GIFT", PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), hardCurrency );
                            }
                            if ( softCurrency > 0 )
                            {
                                AnalyticsWrapper.LogEvent( "GIFT", "SOURCE_ALL", "SC", "GIFT", PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), softCurrency );
                                AnalyticsWrapper.LogEvent( "GIFT", "SOURCE", "SC_" + payerString, "GIFT", PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), softCurrency );
                            }

                            processed = true;
                        }
                        break;

                    case ( WELBELIXMessage.MsgSubType )WELBELIXMessage.MsgSubType.MSG_TYPE_ALERT:
                        WELBELIXPlatform.ShowGenericAlertPopup( "Text Message Received:\n" + message.GetMsgAsString() );
                        message.Ack();
                        processed = true;
                        break;

                    default:
                        // Unrecognised subtypes go to GameApp first; a popup shows only when it
                        // reports the body unhandled, and the message is acknowledged either way.
                        if ( !GameApp.Instance.ProcessGServeMessage( message.GetMsgAsString() ) )
                        {
                            WELBELIXPlatform.ShowGenericAlertPopup( "GServe Message Received, Unknown Type, body:\n" + message.GetMsgAsString() );
                        }
                        message.Ack();
                        processed = true;
                        break;
                }
            }
        }

        return processed;
    }

    /// <summary>
    /// Does nothing before LoadAll has run or while saving is off. The server push runs only after
    /// the local save returns zero, and the debug status is posted only after both steps return
    /// zero.
    /// </summary>
    public void SaveProfile()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.SaveProfile();
        }

        if ( err == 0 )
        {
            err = SaveAllToServer();
        }

        if ( err != 0 )
        {
            return;
        }

        GameApp.Instance.PostDebugStatus( "Saved player data." );
    }

    //SAVE DEVICE
    public bool LoadDeviceNameAndModel()
    {
        bool success = true;

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.LoadDeviceNameAndModel();
        }

        if ( err != 0 )
        {
            success = false;
        }

        return success;
    }

    //SAVE DEVICE
    public void SaveDeviceNameAndModel()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.SaveDeviceNameAndModel();
        }

        if ( err == 0 )
        {
            err = SaveAllToServer();
        }

        if ( err != 0 )
        {
            return;
        }


        GameApp.Instance.PostDebugStatus( "Saved device name and model." );
    }

    /// <summary>
    /// Turns the profile's error code into a bool, where zero means success.
    /// </summary>
    public bool LoadMissionProgress()
    {
        bool success = true;
        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.LoadMissionProgress();
        }

        if ( err != 0 )
        {
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Same guards and order as SaveProfile, applied to mission progress.
    /// </summary>
    public void SaveMissionProgress()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.SaveMissionProgress();
        }

        if ( err == 0 )
        {
            err = SaveAllToServer();
        }

        if ( err != 0 )
        {
            return;
        }


        GameApp.Instance.PostDebugStatus( "Saved mission progress." );
    }

    /// <summary>
    /// Turns the profile's error code into a bool, where zero means success.
    /// </summary>
    public bool LoadMissionStatus()
    {
        bool success = true;
        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.LoadMissionStatus();
        }

        if ( err != 0 )
        {
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Same guards and order as SaveProfile, applied to mission status.
    /// </summary>
    public void SaveMissionStatus()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.SaveMissionStatus();
        }

        if ( err == 0 )
        {
            err = SaveAllToServer();
        }

        if ( err != 0 )
        {
            return;
        }


        GameApp.Instance.PostDebugStatus( "Saved mission status." );
    }

    private bool LoadBrotherhoodStatus()
    {
        bool success = true;
        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.LoadBrotherhoodStatus();
        }

        return success;
    }

    /// <summary>
    /// Same guards and order as SaveProfile, applied to the brotherhood status.
    /// </summary>
    public void SaveBrotherhoodStatus()
    {
        if ( !isLoaded )
        {
            return;
        }

        if ( !isSaveEnabled )
        {
            return;
        }

        WELBELIXAttribute.ErrorCode err = 0;

        if ( err == 0 )
        {
            err = playerProfile.SaveBrotherhoodStatus();
        }

        if ( err == 0 )
        {
            err = SaveAllToServer();
        }

        if ( err != 0 )
        {
            return;
        }

        GameApp.Instance.PostDebugStatus( "Saved brotherhood status." );
    }

    /// <summary>
    /// Replaces the player and default AI profiles with fresh ones and drops any friend AI. It then
    /// clears the bro list, resets specials when a specials manager exists, and creates a new
    /// tournament manager. It neither sets isLoaded nor saves; callers decide both.
    /// </summary>
    public void SetupNewProfile()
    {
        playerProfile = new LocalProfile( WELBELIX.LocalUser, broListManager, this );

        playerProfile.SetupNewProfile();

        defaultAiProfile = new RemoteProfile( null, null );
        friendAiProfile = null;
        currentAiProfile = defaultAiProfile;

        defaultAiProfile.SetupNewProfile();
        defaultAiProfile.SetBroCharacter( BroCharacterManager.GetDifferentCharacter( playerProfile.BroCharacter ) );

        broListManager.Clear();

        if ( GameApp.Instance.SpecialsManager != null )
        {
            GameApp.Instance.SpecialsManager.Reset();
        }
        tournamentManager = WELBELIXTournamentManager.Create( WELBELIX.LocalUser );
        tournamentManager.SetQualificationParameter( "x", playerProfile.Level );

        tournamentManager.UpdateTournamentListFromServer();
    }

    /// <summary>
    /// Sends all local user data only when saving and server saving are both on, the app config
    /// allows loading and saving with the server, and the user is authenticated. It returns zero on
    /// every path.
    /// </summary>
    private WELBELIXAttribute.ErrorCode SaveAllToServer()
    {
        WELBELIXAttribute.ErrorCode err = 0;

        if ( !isSaveEnabled )
        {
            return err;
        }

        if ( err == 0 && isSaveAllToServerEnabled && AppConfig.LoadAndSaveWithServer && gserveManager.IsAuthenticated() )
        {
            WELBELIX.LocalUser.SendAllToServer();
        }

        return err;
    }

    /// <summary>
    /// The alert depends on GServeManager.AlertsEnabled, but saving is turned off either way.
    /// </summary>
    public void DisableSaving( string message )
    {
        if ( GServeManager.AlertsEnabled )
        {
            WELBELIXPlatform.ShowGenericAlertPopup( message );
        }
        isSaveEnabled = false;
    }

	/// <summary>
	/// Passing null returns to the default AI profile.
	/// </summary>
	public void SetAiProfile( RemoteProfile remoteProfile )
	{
		friendAiProfile = remoteProfile;
		if ( remoteProfile != null ) currentAiProfile = remoteProfile;
		else currentAiProfile = defaultAiProfile;
	}

    /// <summary>
    /// Clears isLoaded before rebuilding, so every Save method does nothing until LoadAll runs
    /// again.
    /// </summary>
    public void HandleReboot()
    {
        isLoaded = false;
        SetupNewProfile();
    }

    /// <summary>
    /// Turns saving back on in case DisableSaving switched it off. SaveAll still returns at once if
    /// isLoaded is false, as after HandleReboot.
    /// </summary>
    public void Reset()
    {
        isSaveEnabled = true;
        SetupNewProfile();
        SaveAll();
    }

    /// <summary>
    /// An unknown id returns null before anything is added or charged. Otherwise the item is added
    /// first, its catalogue BuyPrice is charged, and the profile is saved.
    /// </summary>
    public InventoryItem Buy( string itemId )
    {
        ItemData item = itemDataManager.GetItem( itemId );

        if ( item == null ) { return null; }

        InventoryItem ret = playerProfile.AddItem( item, 1 );

        playerProfile.PlayerData.RemoveCurrency( item.BuyPrice, itemId );
        SaveProfile();
        return ret;
    }

    /// <summary>
    /// Charges the given price instead of the item's catalogue BuyPrice.
    /// </summary>
    public InventoryItem Buy( string itemId, GameCurrency price )
    {
        ItemData item = itemDataManager.GetItem( itemId );

        InventoryItem ret = playerProfile.AddItem( item, 1 );

        playerProfile.PlayerData.RemoveCurrency( price, itemId );
        SaveProfile();
        return ret;
    }

    /// <summary>
    /// An id that is not in the inventory is ignored.
    /// </summary>
    public void Sell( string itemId )
    {
        InventoryItem item = playerProfile.Inventory.GetItem( itemId );

        if ( item == null ) { return; }

        DoSell( item );
    }

    public void Sell( InventoryItem item )
    {
        DoSell( item );
    }

    /// <summary>
    /// Credits the sell price, removes the item and saves, then logs analytics only for the
    /// positive hard and soft parts of the price.
    /// </summary>
    private void DoSell( InventoryItem item )
    {
        GameCurrency sellPrice = item.GetSellPrice();
        ItemData itemData = item.ItemData;
        playerProfile.PlayerData.AddCurrency( sellPrice, GWalletTransaction.CREDIT_IN_GAME_AWARD, "Sell: " + item.ItemId );

        playerProfile.Inventory.RemoveItem( item );
        SaveProfile();

        string payerString = ( PlayerProfile.IsPayer() ) ? "PAYERS" : "NONPAYERS";
        if ( sellPrice.Hard > 0 )
        {
            AnalyticsWrapper.LogEvent( itemData.itemName, "SOURCE_ALL", "HC", "SELL", playerProfile.MissionStatusInfo.GetFarthestProgressId(), sellPrice.Hard );
            AnalyticsWrapper.LogEvent( itemData.itemName, "SOURCE", "HC_" + payerString, "SELL", playerProfile.MissionStatusInfo.GetFarthestProgressId(), sellPrice.Hard );
        }
        if ( sellPrice.Soft > 0 )
        {
            AnalyticsWrapper.LogEvent( itemData.itemName, "SOURCE_ALL", "SC", "SELL", playerProfile.MissionStatusInfo.GetFarthestProgressId(), sellPrice.Soft );
            AnalyticsWrapper.LogEvent( itemData.itemName, "SOURCE", "SC_" + payerString, "SELL", playerProfile.MissionStatusInfo.GetFarthestProgressId(), sellPrice.Soft );
        }
    }

    /// <summary>
    /// Returns null when the player can already afford the item, or when no IAP in the catalogue is
    /// enough.
    /// </summary>
    public ItemData GetMinimalSuitableIAPForBuying( ItemData itemToBuy )
    {
        ItemData ret = null;

        GameCurrency priceNeeded = itemToBuy.BuyPrice;

        if ( playerProfile.PlayerData.IsEnoughMoney( priceNeeded ) )
        {
            return null;
        }

        GameCurrencySecure weHave = playerProfile.PlayerData.CurrencyClone;
        List<ItemData> iapItems = itemDataManager.GetCategoryItems( "IAPS" );

        // Each IAP's BuyPrice is added to the current balance, and among those that reach the
        // needed price the lowest BuyPrice is kept; with 30 held and 100 needed, IAPs of 50, 80
        // and 200 give 80, 110 and 230, so the 80 one is returned.
        for ( int i = 0; i < iapItems.Count; i++ )
        {
            ItemData item = iapItems[i];

            GameCurrencySecure weHaveAfterPurchase = weHave + item.BuyPrice;
            bool isEnough = weHaveAfterPurchase >= priceNeeded;

            if ( isEnough )
            {
                // With >= here, a later IAP of equal price replaces an earlier one.
                if ( ret == null || ret.BuyPrice >= item.BuyPrice )
                {
                    ret = item;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Prefers the weakest gun that beats the equipped guns' best power, unlocks at or above the
    /// player's latest reached unlock level, has no soft price and is not owned. If no gun
    /// qualifies, it falls back to a random attachment.
    /// </summary>
    public ItemData GetFeaturedItem()
    {
        //Find the last unlocked gun
        // Get the power of both currently equipped guns.
        InventoryItem gun_1 = playerProfile.Inventory.GetEquippedItemOnPlayerAtIndex( "GUNS", 0 );
        InventoryItem gun_2 = playerProfile.Inventory.GetEquippedItemOnPlayerAtIndex( "GUNS", 1 );

        // Get the higher power
        float bestCurrentPower = Mathf.Max( gun_1.GetStatValue( "Power" ), ( gun_2 != null ) ? gun_2.GetStatValue( "Power" ) : 0f );

        List<ItemData> gunsList = itemDataManager.GetCategoryItems( "GUNS", SingletonClass<LevelData>.Instance.GetLevelCount() );
        // Guns unlocking below this level are skipped: with unlock levels 1, 5 and 10 and player
        // level 7 the result is 5, so guns at 5 and 10 are considered.
        int levelUnlockingItemFrom = FindLastUnlockLevel( playerProfile.Level, gunsList );

        // Loop through all the guns.
        int curLevel = PlayerProfile.Level;
        // Starting at float.MaxValue makes the first qualifying gun with finite power the first
        // candidate.
        float minPowerFound = float.MaxValue;
        ItemData featuredGun = null;
        for ( int i = 0; i < gunsList.Count; ++i )
        {
            ItemData item = gunsList[i];

            if ( item.UnlockLevel < levelUnlockingItemFrom )
            {
                continue;
            }

            float newPower = item.GetStatValue( "Power", 0 );

            // Skip guns that are not stronger than the equipped ones
            if ( newPower <= bestCurrentPower )
            {
                continue;
            }

            // Make sure that we are not pointing to a buyable item
            if ( item.BuyPrice.Soft > 0 )
            {
                continue;
            }

            if ( playerProfile.Inventory.Contains( item.itemId ) )
            {
                continue;
            }

            // Strict < keeps the earliest gun among those tied for lowest power.
            if ( newPower < minPowerFound )
            {
                minPowerFound = newPower; // Save the power to compare
                featuredGun = item; // Save this to later use it as part of the response
            }
        }

        if ( featuredGun == null )
        {
            // Get all the attachments
            List<ItemData> attachmentsList = itemDataManager.GetCategoryItems( "ATTACHMENTS" );
            // The cutoff is computed from the gun list again, so attachments are filtered by the
            // guns' unlock levels.
            levelUnlockingItemFrom = FindLastUnlockLevel( playerProfile.Level, gunsList );

            // Filter only the ones that have the unlock level that corresponds
            int validItemsCounter = 0;
            // Matching attachments are counted first; a second pass then reaches the chosen random
            // index by counting down on each match.
            for ( int i = 0; i < attachmentsList.Count; ++i )
            {
                ItemData item = attachmentsList[i];

                if ( item.UnlockLevel >= levelUnlockingItemFrom )
                {
                    validItemsCounter++;
                }
            }

            // Choose a randon item
            if ( validItemsCounter > 0 )
            {
                int currIndex = UnityEngine.Random.Range( 0, validItemsCounter - 1 );
                for ( int i = 0; i < attachmentsList.Count; ++i )
                {
                    ItemData item = attachmentsList[i];

                    if ( item.UnlockLevel >= levelUnlockingItemFrom )
                    {
                        if ( currIndex == 0 )
                        {
                            featuredGun = item;
                            break;
                        }

                        currIndex--;
                    }
                }
            }
        }

        return featuredGun;
    }

    /// <summary>
    /// Returns the highest UnlockLevel not above level, or 0 when the list is empty or every item
    /// unlocks later.
    /// </summary>
    int FindLastUnlockLevel( int level, List<ItemData> itemsList )
    {
        int lastUnlockLevel = 0; // The min value
        for ( int i = 0; i < itemsList.Count; ++i )
        {
            ItemData item = itemsList[i];
            int itemUnlockLevel = item.UnlockLevel;
            if ( itemUnlockLevel <= level )
            {
                if ( itemUnlockLevel > lastUnlockLevel )
                {
                    lastUnlockLevel = itemUnlockLevel;
                }
            }
        }

        return lastUnlockLevel;
    }

    /// <summary>
    /// Builds the category name from its parts: tier "2", rarity "RARE" and group "A" give
    /// "TIER2_RARE_GROUPA". An empty category logs an empty-crate event and returns null; otherwise
    /// each item is equally likely, since integer Random.Range excludes its upper bound.
    /// </summary>
    public ItemData GetRandomItem( string tierName, string rarityName, string groupName )
    {
        string itemGroupCategory = "TIER" + tierName + "_" + rarityName + "_GROUP" + groupName;
        List<ItemData> itemsUpForGrabsList = itemDataManager.GetCategoryItems( itemGroupCategory );
        if ( itemsUpForGrabsList.Count == 0 )
        {
            SendEmptyCrateEvent( "ProfileManager.GetRandomItem", itemGroupCategory );
            return null;
        }

        int randomNumber = UnityEngine.Random.Range( 0, itemsUpForGrabsList.Count );
        ItemData itemFound = itemsUpForGrabsList[randomNumber];
        return itemFound;
    }

    /// <summary>
    /// Reports the placement and id through the analytics wrapper, and posts the event name through
    /// GameApp.
    /// </summary>
    void SendEmptyCrateEvent( string placement, string id )
    {
        AnalyticsWrapper.LogEvent( "ENG_Empty_Crate", new object[] { placement, id } );
        GameApp.Instance.PostFlurryEvent( "ENG_Empty_Crate" );
    }

    /// <summary>
    /// Adds at most one entry per source, in this order: a uniform pick per random category, a
    /// weighted pick per random item definition, a weighted pick per random item table, then every
    /// fixed found item. An empty result triggers the empty-crate event.
    /// </summary>
    public List<BundleItem> GetBundleItems( ItemDataBundle bundle )
    {
        List<BundleItem> bundleItems = new List<BundleItem>();

        foreach ( var category in bundle.randomItemCategories )
        {
            List<ItemData> itemsUpForGrabsList = itemDataManager.GetCategoryItems( category );

            // An empty category adds nothing to the bundle.
            if ( itemsUpForGrabsList.Count == 0 )
                continue;

            int itemPosition = UnityEngine.Random.Range( 0, itemsUpForGrabsList.Count );
            ItemData itemFound = itemsUpForGrabsList[itemPosition];

            bundleItems.Add( new BundleItem( itemFound.itemId, 1 ) );
        }

        if ( bundle.randomItems.Length > 0 )
        {
            var randomItems = bundle.randomItems;
            foreach ( var randomBundleItem in randomItems )
            {
                RandomBundleItem.PrimaryCategory selectedMain = null;

                float mainWeight = 0;
                for ( int i = 0; i < randomBundleItem.primaryCategories.Length; i++ )
                {
                    mainWeight += randomBundleItem.primaryCategories[i].mainCategory.weight;
                }

                // Weighted draw: a value in [0, total] has each weight subtracted in turn until it
                // reaches zero or below. With weights 2, 3 and 5 and a draw of 4.2, 4.2 - 2 = 2.2
                // and 2.2 - 3 = -0.8, so the second category wins; if every weight is 0 the draw
                // is 0 and the first entry wins.
                float randomWeight = UnityEngine.Random.Range( 0f, mainWeight );
                for ( int i = 0; i < randomBundleItem.primaryCategories.Length; i++ )
                {
                    randomWeight -= randomBundleItem.primaryCategories[i].mainCategory.weight;

                    if ( randomWeight <= 0 )
                    {
                        selectedMain = randomBundleItem.primaryCategories[i];
                        break;
                    }
                }

                if ( selectedMain != null )
                {
                    List<ItemData> itemsUpForGrabsList;

                    // lockByLevel passes the player's level to the catalogue lookup; otherwise the
                    // whole category is used.
                    if ( selectedMain.lockByLevel )
                    {
                        itemsUpForGrabsList = itemDataManager.GetCategoryItems( selectedMain.mainCategory.category, PlayerProfile.Level );
                    }
                    else
                    {
                        itemsUpForGrabsList = itemDataManager.GetCategoryItems( selectedMain.mainCategory.category );
                    }

                    if ( selectedMain.secondaryCategories.Length > 0 )
                    {
                        List<RandomBundleItem.PotentialCategory> avaliableCategories = new List<RandomBundleItem.PotentialCategory>( selectedMain.secondaryCategories );

                        // Secondaries with no related item in the primary list are dropped first,
                        // so the weighted draw cannot land on one that would leave nothing to
                        // pick.
                        for ( int i = avaliableCategories.Count - 1; i >= 0; i-- ) // Remove unavaliable secondaries before getting the random one
                        {
                            RandomBundleItem.PotentialCategory potentialCategory = avaliableCategories[i];

                            bool contains = false;
                            for ( int j = 0; j < itemsUpForGrabsList.Count; j++ )
                            {
                                ItemData data = itemsUpForGrabsList[j];

                                if ( data.RelatesToCategory( potentialCategory.category ) )
                                {
                                    contains = true;
                                    break;
                                }
                            }

                            if ( !contains )
                            {
                                avaliableCategories.RemoveAt( i );
                            }
                        }

                        if ( avaliableCategories.Count > 0 ) // Get the random category
                        {
                            string selectedSecondary = null;
                            float secondaryWeight = 0;
                            for ( int i = 0; i < avaliableCategories.Count; i++ )
                            {
                                secondaryWeight += avaliableCategories[i].weight;
                            }

                            float randomSecondaryWeight = UnityEngine.Random.Range( 0f, secondaryWeight );
                            for ( int i = 0; i < avaliableCategories.Count; i++ )
                            {
                                randomSecondaryWeight -= avaliableCategories[i].weight;

                                if ( randomSecondaryWeight <= 0 )
                                {
                                    selectedSecondary = avaliableCategories[i].category;
                                    break;
                                }
                            }

                            if ( !String.IsNullOrEmpty( selectedSecondary ) )
                            {
                                // Narrows the list to items related to the chosen secondary,
                                // walking backward so removals don't shift items not yet checked;
                                // null entries are kept.
                                for ( int i = itemsUpForGrabsList.Count - 1; i >= 0; i-- )
                                {
                                    ItemData data = itemsUpForGrabsList[i];
                                    if ( data == null )
                                        continue;

                                    if ( !data.RelatesToCategory( selectedSecondary ) )
                                    {
                                        itemsUpForGrabsList.Remove( data );
                                    }
                                }
                            }
                        }
                    }
                    // If filtering emptied the list, this definition adds nothing.
                    if ( itemsUpForGrabsList.Count > 0 )
                    {
                        int itemPosition = UnityEngine.Random.Range( 0, itemsUpForGrabsList.Count );
                        bundleItems.Add( new BundleItem( itemsUpForGrabsList[itemPosition].itemId, 1 ) );
                    }
                }
            }
        }

        foreach ( var table in bundle.randomItemTables )
        {
            List<ItemData> items = new List<ItemData>();
            List<float> weights = new List<float>();
            float totalWeight = 0f;
            // Only items found in the catalogue and, with lockByLevel, unlocked at the player's
            // level count toward the total weight, so skipped items can never be drawn.
            for ( int i = 0; i < table.items.Length; i++ )
            {
                ItemData item = itemDataManager.GetItem( table.items[i].itemId );
                if ( item == null )
                    continue;

                if ( table.lockByLevel && item.UnlockLevel > PlayerProfile.Level )
                    continue;

                items.Add( item );
                weights.Add( table.items[i].weight );
                totalWeight += table.items[i].weight;
            }

            if ( items.Count > 0 )
            {
                float random = UnityEngine.Random.Range( 0f, totalWeight );
                for ( int i = 0; i < items.Count; i++ )
                {
                    random -= weights[i];
                    if ( random <= 0f )
                    {
                        bundleItems.Add( new BundleItem( items[i].itemId, 1 ) );
                        break;
                    }
                }
            }
        }

        // Fixed items are appended after all random picks.
        bundleItems.AddRange( bundle.foundItems );

        if ( bundleItems.Count == 0 )
        {
            SendEmptyCrateEvent( "ProfileManager.GetBundleItems", bundle.itemId );
        }

        return bundleItems;
    }

	/// <summary>
	/// Out-of-range indexes are ignored. A RemoteProfile already in the slot is unlocked before
	/// being replaced, and the new profile is stored as given, even when null.
	/// </summary>
	public void SetRemoteProfile( Profile profile, int index )
	{
		if ( index >= 0 && index < Multiplayer.maximumPlayers ) {
			if ( remoteProfile[index] != null ) {
				RemoteProfile testProfile = remoteProfile[index] as RemoteProfile;
				if ( testProfile != null )
					testProfile.SetLocked( false );
			}

			remoteProfile[index] = profile;
		}
	}

	/// <summary>
	/// Returns null for an out-of-range index or an empty slot.
	/// </summary>
	public Profile GetRemoteProfile( int index )
	{
		if ( index >= 0 && index < Multiplayer.maximumPlayers ) {
			return remoteProfile[index];
		}

		return null;
	}

	/// <summary>
	/// Unlocks a RemoteProfile occupant and clears the slot. One pass from slot 1 upward then pulls
	/// each entry into an empty slot just below it; slot 0 is never refilled by this shift.
	/// </summary>
	public void RemoveRemoteProfile( int index )
	{
		if ( remoteProfile[index] != null ) {
			RemoteProfile testProfile = remoteProfile[index] as RemoteProfile;
			if ( testProfile != null )
				testProfile.SetLocked( false );
		}
		remoteProfile[index] = null;

		for ( int i=1; i<Multiplayer.maximumPlayers-1; ++i ) {
			if ( remoteProfile[i] == null ) {
				remoteProfile[i] = remoteProfile[i + 1];
				remoteProfile[i+1] = null;
			}
		}
		
	}
    /// <summary>
    /// Returns "None" when no social interface is authenticated; with several authenticated, the
    /// highest-indexed one wins because later matches overwrite earlier ones.
    /// </summary>
    public string GetSocialNetworkName()
    {
        string socialNetworkName = "None";
        for ( int i = 0; i < WELBELIXPlatform.getNumSocialInterfaces(); ++i )
        {
            if ( WELBELIX.LocalUser.IsAuthenticated( i ) )
            {
                WELBELIXSocialInterface socialInterface = WELBELIXPlatform.getSocialInterface( i );
                socialNetworkName = socialInterface.getSocialNetworkAuthority();
            }
        }
        return socialNetworkName;
    }

}
