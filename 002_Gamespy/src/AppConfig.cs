/*
 * Answers configuration queries from the rest of the game: fixed flags, service endpoints and
 * per-service credentials, most of them chosen between a stage and a live value by the
 * AppConfigData.Stage flag. Install identity and the client version come from WELBELIX. The bundle
 * URL builders and the version-part getters all build on GetGameVersion, so the version string
 * must be available before any of them is called.
 */
using UnityEngine;
using System;

public static class AppConfig
{
    /// <summary>
    /// Constant true; nothing at run time can switch it off.
    /// </summary>
    public static bool LoadAndSaveWithServer
    {
        get
        {
            return true;
        }
    }

    public static bool UseGServeBrotherhood
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Chooses the server root by the stage flag; the returned root ends with a slash, so callers
    /// can append relative paths to it.
    /// </summary>
    public static string GetGServeServerURL()
    {
        if (AppConfigData.Stage)
        {
            return "http://gameserver.example/game-web-server/";
        }
        else
        {
            return "http://gameserver.example/game-web-server/";
        }
    }

    /// <summary>
    /// Builds the bundle folder as the base plus android/, then stage/ or live/, and for live only
    /// a further segment holding the client version. With version 1.2.3 a live path ends in
    /// android/live/1.2.3/, while a stage path always ends in android/stage/ whatever the version.
    /// </summary>
    public static string GetBundleURLS3()
    {
        var bundleDirectory = "http://bundles-a.example/gbro2/";
        bundleDirectory = "http://bundles-b.example/gunbros2/";

        bundleDirectory += "android/";
        bundleDirectory += AppConfigData.Stage ? "stage/" : "live/";
        if (!AppConfigData.Stage)
            bundleDirectory += GetGameVersion() + "/";

        return bundleDirectory;
    }

    /// <summary>
    /// Builds the path exactly as GetBundleURLS3 does over a different base; keep the two in step
    /// when the folder layout changes.
    /// </summary>
    public static string GetBundleURLCloudFront()
    {
        var bundleDirectory = "http://cdn-a.example/gbro2/";
        bundleDirectory = "http://cdn-b.example/gunbros2/";

        bundleDirectory += "android/";
        bundleDirectory += AppConfigData.Stage ? "stage/" : "live/";
        if (!AppConfigData.Stage)
            bundleDirectory += GetGameVersion() + "/";

        return bundleDirectory;
    }

    /// <summary>
    /// This and GetRateGameUrl delegate to the same AJavaTools call, so both return the same value.
    /// </summary>
    public static string GetAppStoreUrl()
    {
        return AJavaTools.Internet.GetGameURL();
    }

    public static string GetRateGameUrl()
    {
        return AJavaTools.Internet.GetGameURL();
    }

    /// <summary>
    /// Stage and live each have their own key; GetPushNotificationSecret below follows the same
    /// split.
    /// </summary>
    public static string GetPushNotificationKey()
    {
        if (AppConfigData.Stage)
        {
            return "YOUR_PUSH_NOTIFICATION_KEY_STAGE";
        }
        else
        {
            return "YOUR_PUSH_NOTIFICATION_KEY_LIVE";
        }

    }

    public static string GetPushNotificationSecret()
    {
        if (AppConfigData.Stage)
        {
            return "YOUR_PUSH_NOTIFICATION_SECRET_STAGE";
        }
        else
        {
            return "YOUR_PUSH_NOTIFICATION_SECRET_LIVE";
        }
    }

    // Facebook details
    public static string GetFacebookKey()
    {
        return "YOUR_FACEBOOK_APP_ID";
    }

    public static string GetFacebookSecret()
    {
        return "YOUR_FACEBOOK_APP_SECRET";
    }

	public static bool IsPlayHavenEnabled
    {
        get { return true; }
    }
    public static string GetPlayHavenAppToken()
    {
        return "";
    }

    public static string GetPlayHavenSecretCode()
    {
        return "";
    }

    public static string GetBurstlyPublisherID()
    {
        return "YOUR_BURSTLY_PUBLISHER_ID";
    }

    public static string GetBurstlyZoneID()
    {
        return "YOUR_BURSTLY_ZONE_ID";
    }

    public static string GetMobileAppTrackAdvertiserID()
    {
        return "YOUR_MOBILEAPPTRACK_ADVERTISER_ID";
    }

    public static string GetMobileAppTrackAppKey()
    {
        return "YOUR_MOBILEAPPTRACK_APP_KEY";
    }

    public static string GetPrivacyInfoUrl()
    {
        return "http://www.publisher.example/privacy";
    }

    public static string GetTapjoyAppId()
    {
        return "YOUR_TAPJOY_APP_ID";
    }

    public static string GetTapjoySecretKey()
    {
        return "YOUR_TAPJOY_SECRET_KEY";
    }

    /// <summary>
    /// Chooses by platform first and then by the stage flag. Any other platform, including the
    /// editor, gets null, so callers must handle a missing key.
    /// </summary>
    public static string GetFlurryAppKey()
    {
        string flurryAppKey = null;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (AppConfigData.Stage)
            {
                flurryAppKey = "YOUR_FLURRY_IOS_KEY_STAGE";
            }
            else
            {
                flurryAppKey = "YOUR_FLURRY_IOS_KEY_LIVE";
            }
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            if (AppConfigData.Stage)
            {
                flurryAppKey = "YOUR_FLURRY_ANDROID_KEY_STAGE";
            }
            else
            {
                flurryAppKey = "YOUR_FLURRY_ANDROID_KEY_LIVE";
            }
        }
        return flurryAppKey;
    }

    //kontagent api key
    public static string GetKontagentAPIKey()
    {
        string kontagentAPIKey = null;

        if (AppConfigData.Stage)
        {
            kontagentAPIKey = "YOUR_KONTAGENT_API_KEY_STAGE";
        }
        else
        {
            kontagentAPIKey = "YOUR_KONTAGENT_API_KEY_LIVE";
        }

        return kontagentAPIKey;
    }

    //device Identifier
    public static string GetDeviceIdentifier()
    {
        return WELBELIX.GetInstallID();
    }

    public static string GetGameVersion()
    {
        return WELBELIX.GetClientVersion();
    }

    /// <summary>
    /// Takes the first dot-separated part of the version, for example 2 from 2.5.1.
    /// </summary>
    public static string GetGameVersionMajor()
    {
        string[] versionBreakdown = GetGameVersion().Split('.');

        return versionBreakdown[0];
    }

    /// <summary>
    /// Index 1 needs at least one dot; a version such as 2 makes this throw
    /// IndexOutOfRangeException.
    /// </summary>
    public static string GetGameVersionMinor()
    {
        string[] versionBreakdown = GetGameVersion().Split('.');

        return versionBreakdown[1];
    }

    /// <summary>
    /// Needs at least two dots: from 2.5 there is no third part, and the lookup throws.
    /// </summary>
    public static string GetGameVersionMicro()
    {
        string[] versionBreakdown = GetGameVersion().Split('.');

        return versionBreakdown[2];
    }

    /// <summary>
    /// Returns the hardware model string that Unity reports, while GetDeviceModel below returns a
    /// constant platform name.
    /// </summary>
    public static string GetDeviceFamily()
    {
        return SystemInfo.deviceModel;
    }

    public static string GetDeviceModel()
    {
        return "Android";
    }


}
