/*
 * Declares a global Debug class that shadows UnityEngine.Debug, so calls in this program go
 * through these wrappers. Each wrapper does nothing outside debug builds, and the log methods also
 * do nothing for a null message. Log writes to the Unity console unless the app reports Chord
 * enabled, in which case it goes to AndroidMagnet.logGeneric with a prefix. Errors and warnings
 * always go to logGeneric.
 */
using UnityEngine;
using System;

public class Debug
{
    public static bool isDebugBuild { get { return UnityEngine.Debug.isDebugBuild; } }
    public static void Log(object str, UnityEngine.Object context = null)
    {
        if (str == null)
            return;

        if (!isDebugBuild)
            return;

        // In Chord mode the message is diverted and never reaches the Unity console.
        if (GameApp.Instance && GameApp.Instance.IsChordEnabled())
        {
            AndroidMagnet.logGeneric("Chord (extra): " + str);
            return;
        }

        if (context == null)
            UnityEngine.Debug.Log(str);
        else
            UnityEngine.Debug.Log(str, context);
    }

    public static void LogError(object str, UnityEngine.Object context = null)
    {
        if (str == null)
            return;

        if (!isDebugBuild)
            return;

        // The context argument is accepted but not passed on.
        AndroidMagnet.logGeneric ("Chord (extra) ERROR: " + str);
    }

    public static void LogWarning(object str, UnityEngine.Object context = null)
    {
        if (str == null)
            return;

        if (!isDebugBuild)
            return;

        AndroidMagnet.logGeneric ("Chord (extra) WARNING: " + str);
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color? colorNullable=null, float duration = 0, bool depthTest = true)
    {
        // Color cannot be a compile-time default parameter, so null stands in for white.
        Color color = colorNullable.HasValue ? colorNullable.Value : Color.white;
        if (isDebugBuild)
            UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest);
    }

    public static void DrawRay(Vector3 start, Vector3 dir, Color? colorNullable=null, float duration = 0, bool depthTest = true)
    {
        Color color = colorNullable.HasValue ? colorNullable.Value : Color.white;
        if (isDebugBuild)
            UnityEngine.Debug.DrawRay(start, dir, color, duration, depthTest);
    }

    public static void Break()
    {
        if (isDebugBuild)
            UnityEngine.Debug.Break();
    }
}
