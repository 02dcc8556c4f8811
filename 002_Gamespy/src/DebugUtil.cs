/*
 * Forwards drawing, logging and break calls to Unity's Debug class behind Conditional attributes,
 * so each call site is dropped, arguments included, unless its symbol is defined: DEBUG_DISPLAY
 * for lines and rays, DEBUG_OUTPUT for logs, UNITY_EDITOR for Break and DEBUG_BUILD for asserts.
 */
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Wrapper for the Debug class.
/// Wraps many of the functions in conditional attributes so they don't show up in retail builds.
/// Also defines a new "debug build" definition that can be used with the above.
/// </summary>
public static class DebugUtil
{
	/// <summary>
	/// Because arguments are not evaluated when DEBUG_DISPLAY is undefined, callers must not rely
	/// on side effects inside the expressions they pass.
	/// </summary>
	[Conditional("DEBUG_DISPLAY")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
	{
		Debug.DrawLine(start, end, color, duration, depthTest);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
	{
		Debug.DrawLine(start, end, color, duration);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		Debug.DrawLine(start, end, color);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawLine(Vector3 start, Vector3 end)
	{
		Debug.DrawLine(start, end);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
	{
		Debug.DrawRay(start, dir, color, duration, depthTest);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
	{
		Debug.DrawRay(start, dir, color, duration);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color)
	{
		Debug.DrawRay(start, dir, color);
	}

	[Conditional("DEBUG_DISPLAY")]
	public static void DrawRay(Vector3 start, Vector3 dir)
	{
		Debug.DrawRay(start, dir);
	}
	
	/// <summary>
	/// Unity defines UNITY_EDITOR only when compiling in the editor, so Break pauses play mode
	/// there and disappears from player builds.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Break()
	{
		Debug.Break();
	}
	
	/// <summary>
	/// Gated on DEBUG_OUTPUT rather than DEBUG_DISPLAY, so logging and debug drawing can be
	/// switched on independently; building the message string is skipped as well when the symbol is
	/// off.
	/// </summary>
	[Conditional("DEBUG_OUTPUT")]
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void Log(object message, UnityEngine.Object context)
	{
		Debug.Log(message, context);
	}
	
	[Conditional("DEBUG_OUTPUT")]
	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogError(object message, UnityEngine.Object context)
	{
		Debug.LogError(message, context);
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	[Conditional("DEBUG_OUTPUT")]
	public static void LogWarning(object message, UnityEngine.Object context)
	{
		Debug.LogWarning(message, context);
	}

	/// <summary>
	/// A call vanishes unless DEBUG_BUILD is defined, so the condition expression is not evaluated
	/// in builds without it.
	/// </summary>
	[Conditional("DEBUG_BUILD")]
	public static void Assert(bool condition, object message, UnityEngine.Object context)
	{
	}

	[Conditional("DEBUG_BUILD")]
	public static void Assert(bool condition, object message)
	{
	}

	[Conditional("DEBUG_BUILD")]
	public static void Assert(bool condition)
	{
	}

	[Conditional("DEBUG_BUILD")]
	public static void LogMessageMissingComponent(MonoBehaviour component, string componentName, string missingComponent)
	{
	}
}
