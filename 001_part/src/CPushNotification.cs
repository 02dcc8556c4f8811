using UnityEngine;
using System.Runtime.InteropServices;

public class CPushNotification
{
    private const string m_ExternalFileName = "ngserv";

    [DllImport(m_ExternalFileName, EntryPoint="PushNotification_Register")]
    private static extern bool PushNotification_Register(string key, string authentication);

    [DllImport(m_ExternalFileName, EntryPoint="PushNotification_IsEnabled")]
    private static extern bool PushNotification_IsEnabled();

    [DllImport(m_ExternalFileName, EntryPoint="PushNotification_GetPayLoad")]
    public static extern string PushNotification_GetPayLoad();

    [DllImport(m_ExternalFileName, EntryPoint="PushNotification_ToggleEnable")]
    public static extern void PushNotification_ToggleEnable(bool enable);

    ///
    /// Register current device for Push Notification
    /// @return bool true if succesful, false otherwise
    ///
    public static bool Register() 
    { 
        return true; 
    }

    public static bool Register(string key, string authentication) 
    { 
        return true; 
    }

    ///
    /// Returns whether the current device is currently enabled for Push Notification
    /// @return bool true if registered, false otherwise
    ///
    public static bool IsEnabled()
    {
        return ANotificationManager.IsEnabled();
    }

    ///
    /// Enable/Disable Push Notification on current device.
    ///
    public static void ToggleEnable(bool enable) 
    { 
        ANotificationManager.SetEnabled(enable);
    }
    
    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public static string getAPID()
    {
        return(string.Empty);
    }
}
