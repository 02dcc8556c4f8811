using UnityEngine;
using System.Reflection;

/// <summary>
/// A Singleton for MonoBehaviours: the first instance to call InitInstance owns it. A class that
/// declares a static instantiateOnAccess field is created on a GameObject of its own the first
/// time Instance is read and none exists.
/// </summary>
public class SingletonMonoBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T behaviorInstance = null;
	protected static GameObject objectInstance = null;
	protected static bool appTerminated = false;

	/// <summary>
	/// Gets the instance, finding it in the scene, or creating it where the class asks for that.
	/// Nothing is created once the application is quitting.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (behaviorInstance == null && !appTerminated)
			{
				behaviorInstance = FindObjectOfType(typeof(T)) as T;
				if (behaviorInstance == null && typeof(T).GetField("instantiateOnAccess", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null)
				{
					behaviorInstance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				objectInstance = behaviorInstance != null ? behaviorInstance.gameObject : null;
			}
			return behaviorInstance;
		}
	}

	/// <summary>
	/// Gets a value indicating whether an instance exists, without creating one.
	/// </summary>
	public static bool InstanceExists
	{
		get { return behaviorInstance != null; }
	}

	/// <summary>
	/// Claims the singleton for this instance. A later copy is removed and gets false.
	/// </summary>
	protected bool InitInstance()
	{
		if (behaviorInstance == null || behaviorInstance == this)
		{
			behaviorInstance = this as T;
			objectInstance = gameObject;
			return true;
		}
		Destroy(this);
		return false;
	}

	public virtual void Awake()
	{
		InitInstance();
	}

	public virtual void OnDestroy()
	{
		if (behaviorInstance == this)
		{
			behaviorInstance = null;
			objectInstance = null;
		}
	}

	protected virtual void OnApplicationQuit()
	{
		appTerminated = true;
	}
}
