using UnityEngine;
using System;

/// <summary>
/// A Singleton for C# classes, the major caveat is that it does not destroy itself at runtime.
/// </summary>
public class SingletonClass<classType> : IDisposable where classType : class, IDisposable, new()
{
	protected static classType instance = null;

	protected SingletonClass(){}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static classType Instance
	{
		get
		{
			// Lazily created on first access; this check is not locked, so concurrent first calls
			// can each build an instance.
			if (SingletonClass<classType>.instance == null)
			{
				SingletonClass<classType>.instance = new classType();
			}
			
			return SingletonClass<classType>.instance;
		}
	}

	public virtual void Dispose (){}

	/// <summary>
	/// Gets a value indicating whether an instance exists.
	/// </summary>
	/// <value><c>true</c> if instance exists; otherwise, <c>false</c>.</value>
	public static bool InstanceExists
	{
		get
		{
			return SingletonClass<classType>.instance != null;
		}
	}

	/// <summary>
	/// Resets the instance.
	/// </summary>
	public static void ResetInstance()
	{
		// Disposes before clearing, so the next Instance access builds a new object.
		if (SingletonClass<classType>.instance != null)
		{
			SingletonClass<classType>.instance.Dispose();
		}
		SingletonClass<classType>.instance = null;
	}
}
