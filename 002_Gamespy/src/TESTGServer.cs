/*
 * A Unity MonoBehaviour test harness for the WELBELIX social and server layer. Awake initialises
 * WELBELIX, registers a GAME_CENTER and a FACEBOOK social interface, sets the client version and
 * server URL, registers the three attribute collections and routes notifications to a
 * TESTCustomNotificationHandler. Update drives WELBELIX.Update once per frame, and
 * OnApplicationPause and OnApplicationQuit pass the app's lifecycle on to it. OnGUI draws a header
 * and a tab toolbar, then calls one test method per tab, and each method calls the API when its
 * buttons are pressed. Flags on the shared notifier keep a second content, profile or friend-load
 * request from starting until a completion delegate clears them, so Awake must run before any
 * drawing.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

/// <summary>
/// The name of the GameObject this component sits on is handed to WELBELIX in Awake as the default
/// notification receiver.
/// </summary>
public class TESTGServer : MonoBehaviour
{
	//Define this App ID
	public static int GAME_APP_ID = 42;
	//Define this to your app version
	static string GAME_VERSION_MAJOR = "1";
	/// <summary>
	/// The three version parts go to SetClientVersion in Awake and are joined with dots on the
	/// About tab, so "1", "0" and "0" display as 1.0.0.
	/// </summary>
	static string GAME_VERSION_MINOR = "0";
	static string GAME_VERSION_MICRO = "0";
	//Define this to your server url
	static string GAME_SERVER_URL = "http://gameserver.example:8080/game-server/";
	
	static string DEBUG_DOWNLOAD_SERVERURL = "http://downloads.example/debug/";
	static string GOFFER_SERVER_URL = "http://offers.example/gOffer/";
	
	//Define Facebook APP ID
	public static string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	
	//Define Twitter Application consumer key and secrete key
	public static string TWITTER_APP_ID = "YOUR_TWITTER_APP_ID";
	public static string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
	public static string TWITTER_CONSUMER_SECRETE = "YOUR_TWITTER_CONSUMER_SECRET";
	
	//Define MySpace Application consumer key and secrete key
	public static string MYSPACE_CONSUMER_KEY = "YOUR_MYSPACE_CONSUMER_KEY";
	public static string MYSPACE_CONSUMER_SECRETE = "YOUR_MYSPACE_CONSUMER_SECRET";
	
    /// <summary>
    /// Built in Awake as centred white text and used for the header, the About labels and the
    /// friend count.
    /// </summary>
    private GUIStyle labelStyle;
    /// <summary>
    /// Scroll offset of the WELBELIX friends list view. scrollPosition1 and scrollPosition2 hold
    /// the GAME_CENTER and FACEBOOK friend views on the first friends tab.
    /// </summary>
    private Vector2 scrollPosition;
	private Vector2 scrollPosition1;
	private Vector2 scrollPosition2;
	private Vector2 scrollPosition3;
	private Vector2 scrollPosition4;
	
	/// <summary>
	/// Every network id starts at -1. Only gamecenterNetworkId and facebookNetworkId are replaced
	/// in Awake, by the ids that addSocialInterface returns, and these ids index
	/// notifier.loginState and notifier.loginMessage.
	/// </summary>
	private int gamecenterNetworkId = -1;
	private int facebookNetworkId = -1;
	private int zenmetorNetworkId = -1;
	private int twitterNetworkId = -1;
	private int openfeintNetworkId = -1;
	private int myspaceNetworkId = -1;
	
	private WELBELIXSocialInterface gamecenter;
	private WELBELIXSocialInterface facebook;
	private WELBELIXSocialInterface twitter;
	private WELBELIXSocialInterface myspace;
	
	public static WELBELIXMessageQueue messageQueue ;

    //Test
    private string[] tabStrings = {"User Login","Friends","Gift/Message","Incentives","Profile","Content","Download","About"};
    /// <summary>
    /// Index into tabStrings. OnGUI handles 0, 1, 2, 4, 5 and 7, so tabs 3 and 6 show only the
    /// header and the toolbar.
    /// </summary>
    private int tabIndex = 0;
	/// <summary>
	/// Holds the state the tabs share: log ring buffer, login state and messages per network id,
	/// content text and the in-progress flags.
	/// </summary>
	private TESTCustomNotificationHandler notifier;
	
	private Vector2 scrollRequestsPosition1;
	private Vector2 scrollRequestsPosition2;
	private Vector2 scrollPositionOffer1;
	private Vector2 scrollPositionOffer2;
	private int selectedOfferIndex = -1;
	
	/// <summary>
	/// Set when a profile load starts, cleared by the load delegate once the user is no longer busy
	/// reading.
	/// </summary>
	private bool waitingForReadToComplete = false;
	/// <summary>
	/// Makes ProfileDataTest set the presence status once. Nothing in this class resets it.
	/// </summary>
	private bool newPresenceSet = false;
	
	private WELBELIXRemoteUserList friendList;
	/// <summary>
	/// Index into friendList for the detail panel. It is -1 while a bulk load runs, which hides the
	/// panel.
	/// </summary>
	private int selectedFriend = 0;
	/// <summary>
	/// Index into tableFriendList. It starts at 1, so the first draw of the friends tab assigns
	/// friendList.
	/// </summary>
	private int friendListType = 1;
	private string[] tableFriendList = {"Friends All","Friends ZENMETOR","Friends Game","NonFriends Random"};
	/// <summary>
	/// toggleFriends and friendStatus run parallel to friendList and are rebuilt whenever its size
	/// changes.
	/// </summary>
	private bool[] toggleFriends = new bool[0];
	private string[] friendStatus = new string[0];
	
	private string gameLink = "http://store.example/gcs/iphone/iphone.jsp?t=game&src=game&p=iphone";
	private string linkName = "GServe Demo";
	private string linkCaption = "The brotherhood welcomes you.";
	private string linkDescription = "Be a T.O.O.L and join the largest brotherhood.";
	private string messageText = "Get this awesome game!";
	private string imageUrl = "http://images.example/images/game_icon_114x114.png";
	
	private string PUSHNOTIFICATION_KEY = "YOUR_PUSHNOTIFICATION_KEY";
	private string PUSHNOTIFICATION_SECRET = "YOUR_PUSHNOTIFICATION_SECRET";
	
	/// <summary>
	/// Registered as the delegate object on each friend the friends tab loads.
	/// </summary>
	private FriendNotifier testNotifier = new FriendNotifier();
	
	private string directFilename = "file_0001.jpg";
	private string directUri = "0001.jpg";
	private Hashtable downloadImages = new Hashtable();
	private string selectedDownloadPath = string.Empty;
	/// <summary>
	/// Filename used by the content tab and shown by the friend "Get Friend's File" button. The
	/// text field limits it to 50 characters.
	/// </summary>
	private string tempFilename = "test.file";
	
	/// <summary>
	/// Caches friend pictures as Texture2D keyed by FACEBOOK user id, so each picture is fetched
	/// from the interface only until it first arrives.
	/// </summary>
	private Hashtable friendPicHash = new Hashtable();
	
    //Constructors
    public TESTGServer()
    {
    }
	
    //
    // Unity overrides
	//*****************************************************************************************/
	// INITIALIZATION, FINALIZATION
	//*****************************************************************************************/
	// Initialize
	// Two stages of initialization, base setup and custom game engine setup.
	private void Awake()
	{
		//Debug
		labelStyle = new GUIStyle();
		labelStyle.alignment = TextAnchor.MiddleCenter;
		labelStyle.normal.textColor = Color.white;
		
		scrollPosition = Vector2.zero;
		
		// Initialize GServe
		// Engine specific setup must be done after initialization
		WELBELIX.Init();
		
		// The GAME_CENTER interface is created with true as second argument and registered. The id
		// that addSocialInterface returns is the one Login, GetIDForSocialNetwork and the
		// loginState lookups use. test_user_b is added with two ids and test_user_d twice with one
		// id, and nothing here filters the repeats before addFriend.
		gamecenter = WELBELIXPlatform.createSocialInterface("GAME_CENTER", true);
		gamecenterNetworkId = WELBELIXPlatform.addSocialInterface(gamecenter);
		gamecenter.setAlias("fake user for custom test");
		gamecenter.setId("fake12345");
		gamecenter.addFriend("test_user_a","G:1000000001");
		gamecenter.addFriend("test_user_b","G:1000000002");
		gamecenter.addFriend("test_user_b","G:1000000003");
		gamecenter.addFriend("test_user_c","G:1000000004");
		gamecenter.addFriend("test_user_d","G:1000000005");
		gamecenter.addFriend("test_user_d","G:1000000005");
				
		facebook = WELBELIXPlatform.createSocialInterface("FACEBOOK");
		facebookNetworkId = WELBELIXPlatform.addSocialInterface(facebook);
		
		//initialize this in client code
		WELBELIX.SetClientVersion(GAME_VERSION_MAJOR, GAME_VERSION_MINOR, GAME_VERSION_MICRO);
		// Version and server URL are set after WELBELIX.Init, following the note above that
		// engine-specific setup comes after initialisation.
		WELBELIX.SetServerURL(GAME_SERVER_URL);
		
		//Poll the message every 10 seconds
		WELBELIX.SetMessagePollPeriod(10000);
		
		// The FACEBOOK app id is set with an empty second argument, after the interface is
		// registered.
		facebook.SetAppID(FACEBOOK_APP_ID,"");
		
		//routing notification messages to this gameobject
		notifier = new TESTCustomNotificationHandler();
		WELBELIX.SetDefaultNotificationReceiver(gameObject.name);
		
		// The notifier is registered twice: once through LocalUser's declared type and once
		// through a cast to WELBELIXUser, which can bind a different RegisterDelegateObject
		// overload.
		WELBELIX.LocalUser.RegisterDelegateObject(notifier);
		((WELBELIXUser)WELBELIX.LocalUser).RegisterDelegateObject(notifier);
		
		// These three collection names are the last argument of every attribute get and set call
		// below: level lives in "summary", score in "private", name and inventory in "public".
		WELBELIX.RegisterSummaryCollection("summary");
		WELBELIX.RegisterPrivateCollection("private");
		WELBELIX.RegisterPublicCollection("public");
		
		// newData starts true, so ProfileDataTest overwrites these defaults from the collections
		// on its first draw.
		attributeData = new TESTAttributeData();
		attributeData.m_name = "";
		attributeData.m_level = 0;
		attributeData.m_score = 0;
		
		CPushNotification.Register(PUSHNOTIFICATION_KEY,PUSHNOTIFICATION_SECRET);
	}

	private void HandleGeneralGserveMessage(string msg)
	{
		// Passes the message string unchanged to WELBELIXServerObject.ForwardNotification.
		WELBELIXServerObject.ForwardNotification(msg);
	}
	#region MonoBehaviour functions
	
	void Update ()
	{
		// Orientation is corrected first, then WELBELIX.Update receives Time.deltaTime, the
		// seconds since the last frame.
		UpdateDeviceOrientation();
		
		WELBELIX.Update(Time.deltaTime);
	}
	
	void OnApplicationPause(bool pause)
	{
		// Unity calls this with true when the app goes to the background and false when it
		// returns, and the call is mirrored as Pause or Resume.
		if (pause)
		{
			WELBELIX.Pause();
		}
		else
		{
			WELBELIX.Resume();
		}
	}
	
	void OnApplicationQuit()
	{
		// WELBELIX is torn down only here, on application quit.
		WELBELIX.Destroy();
	}
	#endregion
	
	#region Orientation Handling
	
	//this has to be called every frame to poll for device orientation to change.
	//would be nice to perform this inside of the framework or unity hook support
	//so it isn't totally required.
	void UpdateDeviceOrientation()
	{
	    // Each of the four checks rewrites Screen.orientation only when it differs from the device
	    // orientation. FaceUp, FaceDown and Unknown match none of them, so the screen keeps its
	    // last orientation.
	    if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft 
			&& Screen.orientation != ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;		
		}
		
	    if(Input.deviceOrientation == DeviceOrientation.LandscapeRight 
			&& Screen.orientation != ScreenOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;		
		}
		
	    if(Input.deviceOrientation == DeviceOrientation.Portrait 
			&& Screen.orientation != ScreenOrientation.Portrait)
		{
			Screen.orientation = ScreenOrientation.Portrait;
		}
		
	    if(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown 
			&& Screen.orientation != ScreenOrientation.PortraitUpsideDown)
		{
			Screen.orientation = ScreenOrientation.PortraitUpsideDown;		
		}
	
	}
	
	#endregion

	
    //UnityGUI hook for unity (Porting Glue)
    void OnGUI() 
    {
		// Both scrollbar widths are set on the shared GUI skin on every OnGUI pass, so every
		// scroll view below uses 30-pixel bars.
		GUI.skin.verticalScrollbar.fixedWidth = 30;
		GUI.skin.verticalScrollbarThumb.fixedWidth = 30;
		
		// The nickname is read into a 256-character buffer, with 256 passed as its size.
		StringBuilder nickName = new StringBuilder(256);
		WELBELIX.LocalUser.GetNickName(nickName,256);
		string curNick = nickName.ToString();
    	GUI.Label(new Rect(0f, 10, Screen.width, 30), "GServer Test Case", labelStyle);
        GUI.Label(new Rect(0f, 40, Screen.width, 30), "ClientID: " + WELBELIX.LocalUser.GetClientID() + ", AvatarID: " + WELBELIX.LocalUser.GetAvatarID(), labelStyle);
		GUI.Label(new Rect(0f, 70, Screen.width, 30), "NickName: " + curNick, labelStyle);
		GUI.Label(new Rect(10, 90, Screen.width, 30),"Network State: "+WELBELIX.GetNetworkConnectionState());
		GUI.Label(new Rect(10, 50, Screen.width, 30),"Network Time: "+WELBELIX.GetGlobalConnectionObject().GetNetworkCurrentTime());
		GUI.Label(new Rect(10, 35, Screen.width, 30),"UTC Time: "+DateTime.UtcNow);
		GUI.Label(new Rect(10, 20, Screen.width, 30),"Local Time: "+DateTime.Now);

        // GUI.Toolbar returns the clicked tab, or the same index when nothing is clicked, so
        // tabIndex holds the selection across frames.
        tabIndex = GUI.Toolbar (new Rect(0, 120, Screen.width, 50), tabIndex, tabStrings);
        switch (tabIndex)
        {
            case 0:
				// Tab 0 draws nothing further until Awake has created the notifier.
				if (notifier == null)
				{
					break;
				}
		        // The log box grows upward with the message count. With 5 messages its top is 885
		        // - 100 = 785 and its height 140.
		        GUI.Box(new Rect(355,885-20*notifier.notifyMessageCount,Screen.width-355,20*notifier.notifyMessageCount+40),"Logs");
				// notifier.notifyMessage is walked as a ring, starting at notifyMsgIndex and
				// stepping back one slot each time modulo the count. With count 5 and index 2 the
				// order is 2, 1, 0, 4, 3. The first entry is drawn at y 880 and each following one
				// 20 pixels higher. With count 0 the loop never runs, so nothing is divided by
				// zero.
				int msgIndex = notifier.notifyMsgIndex;
		        for (int i = 0 ; i < notifier.notifyMessageCount; i++)
		        {
		        	GUI.Label(new Rect(360, 880-20*i, Screen.width, 30), notifier.notifyMessage[msgIndex]);
		        	msgIndex = (msgIndex+notifier.notifyMessageCount-1) % notifier.notifyMessageCount; 
		        }
		        GUI.Label(new Rect(360, 900, Screen.width, 30), "...");
				GameCenterTest();
                FacebookTest();
                CredentialsTest();
	            if (GUI.Button(new Rect(480, 200, 150, 40), "Version Check"))
	            {
	            }
	            // Shows a popup, then schedules a local notification one minute after the current
	            // local time.
	            if (GUI.Button(new Rect(100, 850, 150, 50), "Local Notification"))
	            {
	            	WELBELIXPlatform.ShowGenericAlertPopup("Set Local Notificaton, 1 Minute.");
	            	DateTime time = DateTime.Now;
	            	time = time.AddMinutes(1);
	            	CLocalNotification.ScheduleNotification(time,"Local Notificaton Test","Test");
	            }
                break;
			// Tab 1 lists friends, tab 2 lists incoming messages, tab 4 edits profile attributes
			// and tab 5 uploads or fetches a content file.
			case 1:
				FriendsListTest();
				break;
			case 2:
				GiftTest();
				break;
			case 4:
				ProfileDataTest();
				break;
			case 5:
				ContentTest();
				break;
            case 7:
		        // The About tab shows the plugin library version next to the constants defined at
		        // the top of the class.
		        GUI.Label(new Rect(0f, 220, Screen.width, 30), "gServe Plugin Verson: "+WELBELIX.GetPluginLibraryVersion(), labelStyle);
				GUI.Label(new Rect(0f, 280, Screen.width, 30), "Test Client Version: "+GAME_VERSION_MAJOR+"."+GAME_VERSION_MINOR+"."+GAME_VERSION_MICRO, labelStyle);
				GUI.Label(new Rect(0f, 310, Screen.width, 30), "Test Game ID: "+GAME_APP_ID, labelStyle);
				GUI.Label(new Rect(0f, 340, Screen.width, 30), "Test Server: "+GAME_SERVER_URL, labelStyle);
	            if (GUI.Button(new Rect(50, 700, 100, 40), "Quit App"))
	            {
	            	Application.Quit();
	            }
                break;
        }
	}
	
	#region Gift Test

						 
	void GiftTest()
	{
		// The queue is read again on every draw, so buttons appear and vanish as the message count
		// changes. Each message gets a button 60 pixels below the last, labelled "[nick]text".
		WELBELIXMessageQueue mq = WELBELIX.LocalUser.GetMessageQueue();
		int size = mq.GetNumMessagesToProcess();
		for( int i = 0; i< size; i++)
		{
			WELBELIXMessage msg = mq.GetMessageByIndex(i);
			long messageId = msg.GetId();
			WELBELIXRemoteUser sender = msg.GetSender();
			string message = msg.GetMessageText();
			string nickName = sender.GetNickName();
			string gidText = "[" + nickName + "]" + message;
			if (GUI.Button(new Rect(200, 300 + i*60, 350, 50), gidText))
			{
				WELBELIXPlatform.ShowGenericAlertPopup("Accept the Gift.");
				// Acknowledgement is by message id, not by index, so the id stays correct if the
				// queue shifts between frames.
				mq.MarkMessageForAck(messageId);
			}
		}

        if (GUI.Button(new Rect(100, 200, 200, 50), "Check Envelopes From Server"))
        {
        }
	}
	#endregion
	
		#region Credentials Test

	void CredentialsTest()
	{
		// A single buffer is reused for all four lookups and cleared to length 0 before each
		// reuse, so one value never carries into the next.
		StringBuilder sb = new StringBuilder(256);
		WELBELIX.LocalUser.GetIDForSocialNetwork(gamecenterNetworkId, sb, 256);
		string gid = sb.ToString();
		sb.Length = 0;
		WELBELIX.LocalUser.GetIDForSocialNetwork(facebookNetworkId, sb, 256);
		string fid = sb.ToString();
		sb.Length = 0;
		
		
        GUI.Label(new Rect(10, 620, Screen.width, 30), "User Credentials: [ ID ] [ Select Nickname ]");
        GUI.Label(new Rect(30, 655, Screen.width, 40), "GameCenter: [" +gid+"]");
        GUI.Label(new Rect(30, 690, Screen.width, 40), "Facebook: [" +fid+"]");

		WELBELIX.LocalUser.GetAliasForSocialNetwork(gamecenterNetworkId, sb, 256);
		string gaid = sb.ToString();
		sb.Length = 0;
		// A nickname button is drawn only when that network returns a non-empty alias. Clicking it
		// makes the alias the local nickname.
		if(gaid.Length > 0)
        	if(GUI.Button(new Rect(220,650,120,30),gaid))
		 	{
			 	WELBELIX.LocalUser.SetNickName(gaid);
		 	}
		
		WELBELIX.LocalUser.GetAliasForSocialNetwork(facebookNetworkId, sb, 256);
		string faid = sb.ToString();
		sb.Length = 0;
		if(faid.Length > 0)
			if(GUI.Button(new Rect(220,685,120,30),faid))
			{
				WELBELIX.LocalUser.SetNickName(faid);
			}
	}
	
	#endregion
	#region Content Test

	void ContentTest()
    {
		GUI.Label( new Rect(100f, 500, Screen.width, 30), "File Name:");
		tempFilename = GUI.TextField(new Rect(200, 500, 200, 30),tempFilename, 50);
		GUI.Label( new Rect(100f, 540, Screen.width, 30), "File Content:");
		// The text area keeps at most 400 characters in notifier.contentText, so the edit survives
		// between frames and tabs.
		notifier.contentText = GUI.TextArea(new Rect(200, 540, 300, 200),notifier.contentText, 400);

		if (GUI.Button(new Rect(220, 250, 200, 50), "Upload Content File"))
		{
			// contentProccessing gates all three buttons. It is set true here and never cleared by
			// this method, so after one request no other starts until something else clears the
			// flag.
			if(!notifier.contentProccessing)
			{
				// Each char is cast to byte, which keeps only its low 8 bits: 'A' (65) stays 65
				// and 'é' (233) stays 233, but '€' (U+20AC, 8364) becomes 0xAC (172). The byte
				// count always equals the character count.
				char[] charbuf = notifier.contentText.ToCharArray();
				byte[] data = new byte[charbuf.Length];
				for (int i = 0 ; i < charbuf.Length ; i++)
				{
				    data[i] = (byte)charbuf[i];
				}
				WELBELIXContentManager.UploadContent(tempFilename, data, data.Length);
				notifier.contentTestMessage = "Uploading Content file " + tempFilename;
				notifier.contentProccessing = true;
			}
		}
		if (GUI.Button(new Rect(220, 320, 200, 50), "Get Content File"))
		{
			if(!notifier.contentProccessing)
			{
				WELBELIXContentManager.GetContentSelf(tempFilename);
				notifier.contentTestMessage = "Downloading Content file " + tempFilename;
				notifier.contentProccessing = true;
			}
		}
		if (GUI.Button(new Rect(220, 390, 200, 50), "Delete Content File"))
		{
			if(!notifier.contentProccessing)
			{
				WELBELIXContentManager.DeleteContent(tempFilename);
				notifier.contentTestMessage = "Deleting Content file " + tempFilename;
				notifier.contentProccessing = true;
			}
		}
		GUI.Label(new Rect(40, 450, Screen.width, 40),notifier.contentTestMessage);
		
	}
	#endregion
		#region ProfileData Test

		/// <summary>
		/// State of the profile tab, kept as fields so edits survive between frames. newData set to
		/// true forces the next draw to reload the attributes from the local user.
		/// </summary>
		TESTAttributeData attributeData;
		string tmpLevel = string.Empty;
		string tmpScore = string.Empty;
		string tmpXp = string.Empty;
		bool newData = true;
	void ProfileDataTest()
    {
		// Also serves as the output value for the score read further down.
		long freshness = 0;
		
		StringBuilder sb = new StringBuilder(256);
		// Presence is sent at most once per run, on the first draw of this tab.
		if(!newPresenceSet)
		{
			WELBELIX.LocalUser.PresenceSetStatus("is on the Profile Tab");
			newPresenceSet = true;
		}

		if(newData)
		{
			sb.Length = 0;
			sb.EnsureCapacity(256);
            
            // The name is read from the "public" collection into a 256-character buffer.
            WELBELIX.LocalUser.GetStringAttributeValue("name",sb,256,"public");
			attributeData.m_name = sb.ToString();
			sb.Length = 0;
			
			freshness = 0;
			WELBELIXAttribute.ErrorCode err = WELBELIXAttribute.ErrorCode.None;
			// The level comes from "summary". On ErrorCode.None its int64 value and its text are
			// copied; on any other code the level becomes 0 and its text "ERROR".
			WELBELIXAttribute attrLevel = WELBELIX.LocalUser.GetAttribute(ref err,"level","summary");
			if(err == WELBELIXAttribute.ErrorCode.None)
			{
				attributeData.m_level = attrLevel.getVal_int64();
				tmpLevel = Convert.ToString(attributeData.m_level);
				
				// Cleared first, so the xp field stays empty when level has no meta attributes.
				tmpXp = string.Empty;
				for (uint w = 0; w < attrLevel.GetMetaAttributeCount(); w ++)
				{
					WELBELIXAttribute att = attrLevel.GetMetaAttributeByIndex(ref err,0);
					if(att != null)
					{
						tmpXp = att.getVal_string();
					}
				}
			}
			else
			{
				attributeData.m_level = 0;
				tmpLevel = "ERROR";
			}
			freshness = 0;
			// The score is read straight into freshness from "private". On failure it shows
			// "ERROR" and is stored as 0.
			if(WELBELIX.LocalUser.GetIntegerAttributeValue("score",ref freshness,"private") == WELBELIXAttribute.ErrorCode.None)
			{
				attributeData.m_score = freshness;
				tmpScore = Convert.ToString(attributeData.m_score);
			}
			else
			{
				attributeData.m_score = 0;
				tmpScore = "ERROR";
			}
			// Reading stops here, so the text fields below keep what the user types instead of
			// being refreshed from storage each frame.
			newData = false;
		}
		
		GUI.Label( new Rect(100f, 500, Screen.width, 30), "Name:");
		// The level, xp and score fields edit plain strings. They are parsed to numbers only when
		// one of the save buttons is pressed.
		attributeData.m_name = GUI.TextField(new Rect(200, 500, 200, 30),
		                                     attributeData.m_name, 50);
		
		GUI.Label( new Rect(100f, 540, Screen.width, 30), "Level:");
		tmpLevel = GUI.TextField(new Rect(200, 540, 200, 30),
		                                     tmpLevel, 50);
		
		GUI.Label( new Rect(100f, 580, Screen.width, 30), "level - meta(xp):");
		tmpXp = GUI.TextField(new Rect(210, 580, 200, 30),
		                                     tmpXp, 50);
		
		GUI.Label( new Rect(100f, 620, Screen.width, 30), "Score:");
		tmpScore = GUI.TextField(new Rect(200, 620, 200, 30),
		                                     tmpScore, 50);
		
		// Each inventory element gets its own text field, and the field's current text is written
		// back to index j on every draw. offset starts at 40 and grows by 40 per element, so two
		// items sit at y 660 and 700 and the collection dump starts at 670 + 120 = 790.
		WELBELIXAttribute attrInventory = WELBELIX.LocalUser.GetAttribute("inventory","public");
		int offset = 40;
		if(attrInventory != null)
		{
			for (uint j = 0; j < attrInventory.GetArraySize();j ++)
			{
				GUI.Label( new Rect(100f, 620+offset, Screen.width, 30), "Inventory["+j+"]:");
				attrInventory.Update(GUI.TextField(new Rect(200, 620+offset, 200, 30),
												attrInventory.getVal_string(j), 50),j);
				offset += 40;
			}
		}

		// Every attribute of the "public" collection becomes a "name:value" line, and the label is
		// 30 pixels tall per attribute.
		StringBuilder sbAttributes = new StringBuilder(1024);
		WELBELIXAttributeCollection privCollection = WELBELIX.LocalUser.GetCollection ("public");
		if (privCollection != null)
		{
			for (uint w = 0; w < privCollection.GetAttributeCount (); w ++)
			{
				sbAttributes.Append (privCollection.GetAttributeByIndex (w).getName () + 
				":" + privCollection.GetAttributeByIndex (w).getVal_string () + "\n");
			}
			
			GUI.Label (new Rect (0f, 670+offset, Screen.width, 30 * privCollection.GetAttributeCount ()),
			           sbAttributes.ToString (), labelStyle);
		}
		
		if (GUI.Button(new Rect(200, 260, 200, 50), "Load Data"))
		{
			if(!notifier.dataTestProccessing)
			{
				// The delegate is registered before the load is started. It clears the flags and
				// sets newData only once IsBusyReading is false, so several pending reads finish
				// before the fields reload.
				WELBELIX.LocalUser.RegisterDelegateForNotification( (WELBELIXUser user, WELBELIXServerObject.ErrorCode err) => 
				{
					Debug.Log(" Private User Data Loaded ");
					WELBELIXPlatform.ShowGenericAlertPopup(" Private User Data Loaded ");
					if(!WELBELIX.LocalUser.IsBusyReading())
					{
						waitingForReadToComplete = false;
						notifier.dataTestProccessing = false;
						newData = true;
					}
				}, "ReceiveNotifyPrivateDataLoadedFromServer");
				WELBELIXServerObject.ErrorCode ret = WELBELIX.LocalUser.LoadAllDataFromServer ();
				// The busy flag is set only when the load request returned SUCCESS, so a refused
				// request leaves the button usable.
				notifier.dataTestProccessing = (ret == WELBELIXServerObject.ErrorCode.SUCCESS);
				waitingForReadToComplete = true;
			}
		}
		if (GUI.Button(new Rect(400, 260, 200, 50), "Add Inventory Item"))
		{
			// With no inventory attribute, one is created with "gun0" in "public". Otherwise "gun"
			// plus the current size is written at index equal to the size: with one item, "gun1"
			// goes to index 1.
			if (attrInventory == null)
			{
				attrInventory = new WELBELIXAttribute("inventory","gun0");
				WELBELIX.LocalUser.AddAttribute(attrInventory,"public");
			}
			else
			{
				attrInventory.Update("gun"+attrInventory.GetArraySize(),attrInventory.GetArraySize());
			}
		}
		
		// Each field is parsed in its own try block, so one bad field does not stop the others
		// from saving. "abc" or an empty string makes Convert.ToInt64 throw FormatException, and
		// only that field then shows "ERROR".
		if (GUI.Button(new Rect(200, 330, 200, 50), "Save Local Data"))
		{
			try
			{
				WELBELIX.LocalUser.SetIntegerAttributeValue("level",Convert.ToInt64(tmpLevel),"summary");
			}
			catch
			{
				attributeData.m_level = 0;
				tmpLevel = "ERROR";
			}
			
			try
			{
				// If level is missing, attr is null and the NullReferenceException lands in the
				// same catch as a parse error. The xp meta attribute is inserted when absent and
				// updated otherwise.
				WELBELIXAttribute attr = WELBELIX.LocalUser.GetAttribute("level","summary");
				WELBELIXAttribute attr_sub = attr.GetMetaAttributeByName("xp");
				if (attr_sub == null)
				{
					attr_sub = new WELBELIXAttribute("xp",Convert.ToInt64(tmpXp));
					attr.InsertMetaAttribute(attr_sub);
				}
				else
				{
					attr_sub.Update(Convert.ToInt64(tmpXp));
				}
			}
			catch
			{
				tmpXp = "ERROR";
			}
			try
			{
				WELBELIX.LocalUser.SetIntegerAttributeValue("score",Convert.ToInt64(tmpScore),"private");
			}
			catch
			{
				attributeData.m_score = 0;
				tmpScore = "ERROR";
			}
			// The name needs no conversion and is saved last, after the numeric fields.
			WELBELIX.LocalUser.SetStringAttributeValue("name",attributeData.m_name,"public");
		}
		// Runs the same local saves as the button above, then pushes everything to the server
		// unless a load or send is already running.
		if (GUI.Button(new Rect(200, 400, 200, 50), "Save Local&Server Data"))
		{
			try
			{
				WELBELIX.LocalUser.SetIntegerAttributeValue("level",Convert.ToInt64(tmpLevel),"summary");
			}
			catch
			{
				attributeData.m_level = 0;
				tmpLevel = "ERROR";
			}
			try
			{
				WELBELIXAttribute attr = WELBELIX.LocalUser.GetAttribute("level","summary");
				WELBELIXAttribute attr_sub = attr.GetMetaAttributeByName("xp");
				if (attr_sub == null)
				{
					attr_sub = new WELBELIXAttribute("xp",Convert.ToInt64(tmpXp));
					attr.InsertMetaAttribute(attr_sub);
				}
				else
				{
					attr_sub.Update(Convert.ToInt64(tmpXp));
				}
			}
			catch
			{
				tmpXp = "ERROR";
			}
			try
			{
				WELBELIX.LocalUser.SetIntegerAttributeValue("score",Convert.ToInt64(tmpScore),"private");
			}
			catch
			{
				attributeData.m_score = 0;
				tmpScore = "ERROR";
			}
			
			WELBELIX.LocalUser.SetStringAttributeValue("name",attributeData.m_name,"public");
			if(!notifier.dataTestProccessing)
			{
				// The delegate clears the busy flag only once IsBusyWriting is false. The flag
				// itself is set only if SendAllToServer returned SUCCESS.
				WELBELIX.LocalUser.RegisterDelegateForNotification( (WELBELIXServerObject obj) => 
				{
					Debug.Log(" Private User Data Written to server ");
					WELBELIXPlatform.ShowGenericAlertPopup("User Data Written ");
					if(!WELBELIX.LocalUser.IsBusyWriting())
					{
						notifier.dataTestProccessing = false;
					}
				}, "ReceiveNotifyObjectFinishedSendToServer");
				WELBELIXServerObject.ErrorCode ret = WELBELIX.LocalUser.SendAllToServer();
				notifier.dataTestProccessing = (ret == WELBELIXServerObject.ErrorCode.SUCCESS);
			}
		}
		GUI.Label(new Rect(60, 450, Screen.width, 50), 
					(notifier.dataTestProccessing ? "dataTestProccessing Server...":"Ready"));
		
	}
	
	#endregion
	
	void LoadFriendsPic(string uid)
	{
		// FriendsListTest calls this on every draw until uid is in the cache, so a request is made
		// each frame until the picture is available. The texture is stored before the interface's
		// copy is freed.
		Texture2D pic = facebook.GetFriendPicWithID(uid);
		if (pic != null)
		{
			friendPicHash[uid] = pic;
			facebook.FreeFriendPicWithID(uid);
		}
		else
		{
			facebook.RequestFriendPicWithID(uid);
		}
	}
	
	void FriendsListTest ()
	{
		// Four columns. Choice 0 shows the two social interfaces' own friend lists. Any other
		// choice shows a WELBELIX remote-user list.
		friendListType = GUI.SelectionGrid(new Rect (50, 210, Screen.width - 100, 40), friendListType, tableFriendList, 4);
		if (friendListType == 0)
		{
			int size = gamecenter.GetFriendsCount ();
			GUI.Box (new Rect (30, 280, 270, 300), "GameCenter: [" + size + "]");
			// Content height is 50 per friend, so 6 friends give 300 pixels inside the 250-pixel
			// view and the list scrolls.
			scrollPosition1 = GUI.BeginScrollView (new Rect (40, 320, 250, 250), scrollPosition1, new Rect (0, 0, 200, size * 50));
			for (int f = 0; f < size; f++)
			{
				if (GUI.Button (new Rect (0f, (f * 50), 180, 40), gamecenter.GetFriendNameAtIndex (f)))
				{
					WELBELIXPlatform.ShowGenericAlertPopup("GameCenter doesn't support PostMessage.");
				}
			}
		
			GUI.EndScrollView ();
		
			size = facebook.GetFriendsCount ();
			GUI.Box (new Rect (320, 280, 270, 300), "Facebook: [" + size + "]");
			scrollPosition2 = GUI.BeginScrollView (new Rect (330, 320, 250, 250), scrollPosition2, new Rect (0, 0, 200, size * 50));
			for (int f = 0; f < size; f++)
			{
				string uid = facebook.GetFriendIDAtIndex(f);
				// Clicking a friend posts an invitation built from the link fields. The cached
				// picture, once present, is drawn in the 48 pixels left of the button.
				if (GUI.Button (new Rect (48f, (f * 50), 160, 40), facebook.GetFriendNameAtIndex (f)))
				{
					facebook.PostInvitation(messageText, uid, gameLink, linkName, linkCaption, linkDescription, imageUrl);
				}
				if (!friendPicHash.Contains(uid))
				{
					LoadFriendsPic(uid);
				}
				else
				{
					GUI.Label(new Rect(0,f*50-5,50,50),(Texture2D)friendPicHash[uid]);
				}
			}
			GUI.EndScrollView ();
		}
		else
		{
			// Choice 2 uses GetFriendList and choice 1 GetAllFriendsList. Choice 3 assigns
			// nothing, so it keeps whichever list was fetched last.
			switch (friendListType)
			{
			case 2://Used List
				friendList = WELBELIX.LocalUser.GetFriendList();
				break;
			case 1:	//Used List + online player List
				friendList = WELBELIX.LocalUser.GetAllFriendsList();
				break;
			case 3: //Online List
				if(GUI.Button (new Rect (330, 320, 150, 40), "Update Friends List"))
				{
				}
				break;
			}
			GUI.Label(new Rect(0, 280, Screen.width,30),"Friends List Count: "+friendList.Size() ,labelStyle);
			// Only the size is compared, so a different list of equal size keeps the old toggles
			// and statuses. Each rebuild registers testNotifier and a presence delegate on every
			// friend again.
			if (friendList.Size() != toggleFriends.Length)
			{
				toggleFriends = new bool[friendList.Size()];
				friendStatus = new string[friendList.Size()];
				for (int i = 0; i < toggleFriends.Length; i ++)
				{
					friendStatus[i] = "<offline>";
					toggleFriends[i] = false;
					WELBELIXRemoteUser friend = friendList.GetElementAt(i);
					int row = i;
					friend.RegisterDelegateObject(testNotifier);
					// Summary data is requested only for a valid friend whose summary freshness is
					// 0, that is, one never loaded. A failure is only logged.
					if(friend.IsValid() && friend.GetSummaryDataFreshness() == 0)
					{
						WELBELIXServerObject.ErrorCode err = friend.LoadSummaryDataFromServer();
						if( err != WELBELIXServerObject.ErrorCode.SUCCESS)
						{
							Debug.Log(" ***Failed to get summary data, error = "+err);
						}
					}
	
					if(friend.RegisterDelegateForNotification( (WELBELIXRemoteUser user) => 
					{
						ulong freshness = 0;
						Debug.Log("Friend changed status: "+user.GetNickName()+"to"+user.PresenceGetStatus(ref freshness));
						WELBELIXPlatform.ShowGenericAlertPopup("Friend "+row+"("+user.GetNickName()+") "+user.PresenceGetStatus(ref freshness));
						// The status is written to the row of the friend that raised the
						// notification, kept in row as the loop's i changes on.
						friendStatus[row] = user.PresenceGetStatus(ref freshness);
						// An empty presence string is shown as "<offline>".
						if(friendStatus[row] == string.Empty)
						{
							friendStatus[row] = "<offline>";
						}
					}, "ReceiveNotifyFriendChangedPresenceStatus") != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)
					{
						WELBELIXPlatform.ShowGenericAlertPopup("Error registering for presence notification");
					}
				}
			}
			
			if(GUI.Button(new Rect(100, 320, 200, 40), "Load All Selected Friends Data"))
			{
				if(!notifier.loadAllFriendsData)
				{
					// -1 hides the detail panel until the completion delegate sets it back to 0.
					selectedFriend = -1;
					WELBELIXRemoteUserList loadList = new WELBELIXRemoteUserList();
					for (int i = 0; i < toggleFriends.Length; i ++)
					{
						if(toggleFriends[i])
						{
							WELBELIXRemoteUser user = friendList.GetElementAt(i);
							loadList.AddRemoteUser(user);
							
							TESTAttributeData data = new TESTAttributeData();
							// The cached level, score and name of each toggled friend are read
							// into a local copy of the struct, with score falling back to 0 on any
							// error code.
							user.GetIntegerAttributeValue("level",ref data.m_level,"summary");
							if(user.GetIntegerAttributeValue("score",ref data.m_score,"public") != WELBELIXAttribute.ErrorCode.None)
							{
								data.m_score = 0;
							}
							
							StringBuilder sb = new StringBuilder(256);
							user.GetStringAttributeValue("name",sb,256,"public");
							data.m_name = sb.ToString();
						}
					}
					
					// The completion delegate is registered on the list that loads, only when its
					// load request was taken (SUCCESS, or Pending while it runs). Otherwise the
					// flag stays false and the button can be pressed again.
					WELBELIXServerObject.ErrorCode loadResult = loadList.LoadPublicDataFromServer();
					notifier.loadAllFriendsData = (loadResult == WELBELIXServerObject.ErrorCode.SUCCESS ||
						loadResult == WELBELIXServerObject.ErrorCode.Pending);

					if (notifier.loadAllFriendsData)
					{
						((WELBELIXServerObject) loadList).RegisterDelegateForNotification(
																						(WELBELIXServerObject obj) => 
						{
							Debug.Log(" ***In notification delegate method*** for " + obj);
							WELBELIXPlatform.ShowGenericAlertPopup(
								" ***In notification delegate method*** for " + obj);
							notifier.loadAllFriendsData = false;
							selectedFriend = 0;
						}, "ReceiveNotifyObjectFinishedGetFromServer");
					}
				}
			}
		
			// Each row has a toggle, a button reading "nick:mask:status" and a state label.
			// Clicking the button selects the row and ticks its toggle.
			GUI.Box(new Rect(30, 380, 335, 550), "Friends List");
			scrollPosition = GUI.BeginScrollView(new Rect(40, 420, 320, 500), 
			          scrollPosition, new Rect(0f, 0f, 200, friendList.Size() * 50));
			for (int i = 0; i < friendList.Size(); i ++)
			{
				WELBELIXRemoteUser friend = friendList.GetElementAt(i);
				toggleFriends[i] = GUI.Toggle(new Rect(0, i* 50 + 10, 50, 40),
				                              toggleFriends[i], "");
				StringBuilder sb = new StringBuilder(256);
				friend.GetNickName(sb,256);
				string nickName = sb.ToString();
				sb.Length = 0;
				
				if (GUI.Button(new Rect(30f, (i * 50), 200, 40), nickName+":"+friend.GetSocialNetworkTypeMask()+":"+friendStatus[i]))
				{
					selectedFriend = i;
					toggleFriends[i] = true;
					Debug.Log("Selected friend: " + nickName);
				}
				string stateText = "idle";

				// A friend shows "loading" while IsBusy returns true and "loaded" otherwise.
				if(((WELBELIXServerObject)friend).IsBusy())
				{
					stateText = "loading";
				}
				else
				{
					stateText = "loaded";
				}
				GUI.Label(new Rect(235, i * 50 + 10, 50, 30), stateText);
			}
			GUI.EndScrollView();
			// The range check also covers -1 and a list that has shrunk since the friend was
			// selected.
			if (selectedFriend >= 0 && selectedFriend < friendList.Size())
			{
				WELBELIXRemoteUser friend = friendList.GetElementAt(selectedFriend);
				StringBuilder sb = new StringBuilder(256);
				friend.GetNickName(sb,256);
				string nickName = sb.ToString();
				sb.Length = 0;
				GUI.Label(new Rect(420, 430, Screen.width, 30), nickName);
				GUI.Label(new Rect(400, 450, Screen.width, 30), "ClientID: " + friend.GetClientID() + ", AvatarID: " + friend.GetAvatarID());
				
				string source = string.Empty;
				// Only the first match in the order ZENMETOR, GameCenter, Facebook is shown.
				// zenmetorNetworkId stays -1 in this class.
				if (friend.IsFromSocialNetwork(zenmetorNetworkId))
				{
					source += "(ZENMETOR)";
				}
				else if (friend.IsFromSocialNetwork(gamecenterNetworkId))
				{
					source += "(GameCenter)";
				}
				else if (friend.IsFromSocialNetwork(facebookNetworkId))
				{
					source += "(Facebook)";
				}
				GUI.Label(new Rect(370, 480, Screen.width, 30), source);
				
				// Level appears once summary data has been loaded; score and name appear once
				// public data has been loaded.
				if (friend.GetSummaryDataFreshness() != 0)
				{
					GUI.Label(new Rect(600, 380, Screen.width, 30), "Attributes");
					friend.GetStringAttributeValue("level",sb,256,"summary");
					GUI.Label(new Rect(580, 410, Screen.width, 30), "Level - "+sb.ToString());
					
					sb.Length = 0;
					sb.Capacity = 256;
				}
				if (friend.GetPublicDataFreshness() != 0)
				{
					GUI.Label(new Rect(600, 380, Screen.width, 30), "Attributes");
					sb.Length = 0;
					sb.Capacity = 256;
					friend.GetStringAttributeValue("score",sb,256,"private");
					GUI.Label(new Rect(580, 440, Screen.width, 30), "Score - "+sb.ToString());
					sb.Length = 0;
					sb.Capacity = 256;
					friend.GetStringAttributeValue("name",sb,256,"public");
					GUI.Label(new Rect(580, 470, Screen.width, 30), "Name  - "+sb.ToString());
				}
				
				if (GUI.Button(new Rect(380, 560, 200, 40), "Load Friend Data"))
				{
					// A public-data load is requested only when none has arrived yet, with
					// testNotifier registered first.
					if(friend.GetPublicDataFreshness() == 0)
					{
						friend.RegisterDelegateObject(testNotifier);
						friend.LoadPublicDataFromServer();
					}
				}
				
				if (GUI.Button(new Rect(380, 620, 200, 40), "Send Gift"))
				{
					// 24*3600 gives 86400 as the third argument.
					friend.SendSoftCurrency("Test Gift", 100, 24*3600);
				}
				if (GUI.Button(new Rect(380, 680, 200, 40), "Send Message Hello"))
				{
					friend.SendMessage("Hello", 3600*24, WELBELIXMessage.MsgSubType.MSG_TYPE_ALERT);
				}
				if (GUI.Button(new Rect(380, 740, 200, 40), "Get Friend's File"))
				{
					if(!notifier.contentProccessing)
					{
						notifier.contentTestMessage = "Downloading Content File: "+tempFilename;
						notifier.contentProccessing = true;
					}
				}
				// && short-circuits, so the post button is drawn only for friends from the
				// FACEBOOK network.
				if(friend.IsFromSocialNetwork(facebookNetworkId) && GUI.Button(new Rect(380, 800, 200, 40), "Post to facebook"))
				{
					facebook.PostMessage(messageText, friend, gameLink, linkDescription, imageUrl);
				}
			}
		}
	}
	
	void GameCenterTest()
	{
		int networkId = gamecenterNetworkId;
		// loginState and loginMessage are indexed by the network id returned in Awake. The Login
		// and Logout buttons share one rectangle, and loginState decides which is drawn.
		bool loginState = notifier.loginState[networkId];
		if ((!loginState) && GUI.Button(new Rect(220, 250, 180, 50), "Login GameCenter"))
		{
			WELBELIX.LocalUser.Login(networkId);
			notifier.loginMessage[networkId] = "Logging in";
		}

		if (loginState && GUI.Button(new Rect(220, 250, 180, 50), "Logout GameCenter"))
		{
			// This logout does not call Logout: it shows a popup and opens the "gamecenter:" URL.
			WELBELIXPlatform.ShowGenericAlertPopup("Have to logout from GameCenter App");
			Application.OpenURL("gamecenter:");
		}
		GUI.Label(new Rect(410, 270, Screen.width, 50), notifier.loginMessage[networkId]);

		if (loginState && GUI.Button(new Rect(500, 260, 100, 35), "Disassocialte"))
		{
			// Disassociation is offered only while logged in.
			WELBELIX.LocalUser.DisassociateUser(networkId);
		}	
		
		GUI.Box(new Rect(20, 200, 190, 270), "GameCenter functions");
		if (GUI.Button(new Rect(30, 220, 170, 40), "Show Leaderboard"))
		{
			gamecenter.ShowLeaderboard();
		}
		if (GUI.Button(new Rect(30, 270, 170, 40), "Show Achievement"))
		{
			gamecenter.ShowAchievement();
		}
		if (GUI.Button(new Rect(30, 320, 170, 40), "Friend Request"))
		{
			gamecenter.ShowFriendRequestScreen();
		}
		if (GUI.Button(new Rect(30, 370, 170, 40), "ReportAchievement"))
		{
			gamecenter.ReportAchievement(50,"GUNBROS_ACHIEVE_UNLOCK_ZOMBIES");
		}
		if (GUI.Button(new Rect(30, 420, 170, 40), "ReportScore"))
		{
			gamecenter.ReportScore(100,"Level1");
		}
	}

	void FacebookTest ()
	{
		int networkId = facebookNetworkId;
		bool loginState = notifier.loginState[networkId];
		// Same login pattern as GameCenterTest, but logout calls LocalUser.Logout and sets the
		// message to "Logging out".
		if ((!loginState) && GUI.Button(new Rect (220, 330, 180, 50), "Login Facebook"))
		{
			WELBELIX.LocalUser.Login(networkId);
			notifier.loginMessage[networkId] = "Logging in";
		}
		if (loginState && GUI.Button(new Rect (220, 330, 180, 50), "Logout Facebook"))
		{
			WELBELIX.LocalUser.Logout(networkId);
			notifier.loginMessage[networkId] = "Logging out";
		}
		GUI.Label(new Rect(410, 350, Screen.width, 50), notifier.loginMessage[networkId]);

		if (loginState && GUI.Button(new Rect(500, 340, 100, 35), "Disassocialte"))
		{
			WELBELIX.LocalUser.DisassociateUser(networkId);
		}
		if (GUI.Button(new Rect(410, 380, 150, 30), "Post to facebook"))
		{
			// The post is built as a social message whose only parameter is "message".
			WELBELIXSocialMessage message = facebook.CreateSocialNetworkMessage();
			message.SetParam("message","Test Post brags");
			facebook.PostMessage(message);
		}	
	}

	void TwitterTest ()
	{		
		// Same login and disassociate pattern, using twitterNetworkId and the twitter interface.
		// The post sets a "text" parameter.
		int networkId = twitterNetworkId;
		bool loginState = notifier.loginState[networkId];
		if ((!loginState) && GUI.Button(new Rect (220, 410, 180, 50), "Login Twitter"))
		{
			WELBELIX.LocalUser.Login(networkId);
			notifier.loginMessage[networkId] = "Logging in";
		}
		if (loginState && GUI.Button(new Rect (220, 410, 180, 50), "Logout Twitter"))
		{
			WELBELIX.LocalUser.Logout(networkId);
			notifier.loginMessage[networkId] = "Logging out";
		}
		GUI.Label(new Rect(410, 430, Screen.width, 50),notifier.loginMessage[networkId]);
		
		if (loginState && GUI.Button(new Rect(500, 420, 100, 35), "Disassociate"))
		{
			WELBELIX.LocalUser.DisassociateUser(networkId);
		}
		if (GUI.Button(new Rect(410, 460, 150, 30), "Post to twitter"))
		{
			WELBELIXSocialMessage message = twitter.CreateSocialNetworkMessage();
			message.SetParam("text","Test Post brags");
			twitter.PostMessage(message);
		}
	}

	void MySpaceTest ()
	{
		// Same pattern, using myspaceNetworkId and the myspace interface. The post sets a "status"
		// parameter.
		int networkId = myspaceNetworkId;
		bool loginState = notifier.loginState[networkId];		
		if ((!loginState) && GUI.Button(new Rect (220, 490, 180, 50), "Login MySpace"))
		{
			WELBELIX.LocalUser.Login(networkId);
			notifier.loginMessage[networkId] = "Logging in";
		}
		if (loginState && GUI.Button(new Rect (220, 490, 180, 50), "Logout MySpace"))
		{
			WELBELIX.LocalUser.Logout(networkId);
			notifier.loginMessage[networkId] = "Logging out";
		}
		GUI.Label(new Rect(410, 510, Screen.width, 50), notifier.loginMessage[networkId]);
		
		if (loginState && GUI.Button(new Rect(500, 500, 100, 35), "Disassociate"))
		{
			WELBELIX.LocalUser.DisassociateUser(networkId);
		}
		
		if (GUI.Button(new Rect(410, 540, 150, 30), "Post to myspace"))
		{
			WELBELIXSocialMessage message = myspace.CreateSocialNetworkMessage();
			message.SetParam("status","Test Post brags");
			myspace.PostMessage(message);
		}		
	}
	
	/// <summary>
	/// A value type: the copies filled in FriendsListTest are separate from the attributeData field
	/// that ProfileDataTest edits.
	/// </summary>
	public struct TESTAttributeData
	{
		public string m_name;
		public long m_score;
		public long m_level;
	}
}
