using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Base of every wrapper over a native object that talks to the server. Holds the native pointer,
/// the table of notification delegates (keyed "&lt;m_ptr&gt;:&lt;notification name&gt;") and the
/// dispatch of the native notifications that reach the default notification receiver.
/// </summary>
public class WELBELIXServerObject
{
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// Result of a server operation. The native side returns these numbers, and
	/// WELBELIXAttribute.ErrorCode keeps the same number for success.
	/// </summary>
	public enum ErrorCode
	{
		SUCCESS = 0,
		SUCCESS_WITH_RESIZE = 1,
		Pending = 2,
		Warning = 3,
		NotAvailable = 4,
		WELBELIX_ANONYMOUS_LOGIN = 5,
		WELBELIX_NOT_LOGGED_IN = 6,
		WELBELIX_INCORRECT_APP_VERSION = 7,
		WELBELIX_APP_INVALID = 8,
		INVALID_OBJECT = 9,
		FAILED = 10,
	}

	/// <summary>
	/// Result of registering a notification delegate.
	/// </summary>
	public enum DelegateErrorCode
	{
		NO_ERROR = 0,
		INVALID_DELEGATE,
		INVALID_OBJECT,
	}

	/// <summary>
	/// Delegate for the notifications of any server object (ReceiveNotifyObjectFinishedGetFromServer,
	/// ReceiveNotifyObjectFinishedSendToServer).
	/// </summary>
	public delegate void ServerObjectDelegateMethod(WELBELIXServerObject srcObject);

	public IntPtr m_ptr;

	private static readonly Dictionary<string, List<Delegate>> delegatesByKey = new Dictionary<string, List<Delegate>>();
	/// <summary>
	/// The last wrapper made for each native pointer, so a notification reaches its delegates with
	/// the object they registered on.
	/// </summary>
	private static readonly Dictionary<IntPtr, WELBELIXServerObject> wrappers = new Dictionary<IntPtr, WELBELIXServerObject>();

	public WELBELIXServerObject(IntPtr ptr)
	{
		m_ptr = ptr;
		if (ptr != IntPtr.Zero)
		{
			wrappers[ptr] = this;
		}
	}

	public IntPtr GetNativeInstanceReference()
	{
		return m_ptr;
	}

	/// <summary>
	/// False once the native object is gone, for example after WELBELIX.Destroy.
	/// </summary>
	public bool IsValid()
	{
		return NGSServerObject_IsValid(m_ptr);
	}

	public bool IsBusy()
	{
		return NGSServerObject_IsBusy(m_ptr);
	}

	public bool IsBusyReading()
	{
		return NGSServerObject_IsBusyReading(m_ptr);
	}

	public bool IsBusyWriting()
	{
		return NGSServerObject_IsBusyWriting(m_ptr);
	}

	/// <summary>
	/// Result of the last read from the server that finished for this object.
	/// </summary>
	public ErrorCode GetLastReadStatus()
	{
		return NGSServerObject_GetLastReadStatus(m_ptr);
	}

	public DelegateErrorCode RegisterDelegateForNotification(ServerObjectDelegateMethod delegateMethod, string notificationName)
	{
		return RegisterDelegateForNotification((Delegate)delegateMethod, notificationName);
	}

	/// <summary>
	/// Registers any notification delegate of this object under "&lt;m_ptr&gt;:&lt;notificationName&gt;",
	/// then asks the native side to deliver this object's notifications.
	/// </summary>
	public DelegateErrorCode RegisterDelegateForNotification(Delegate delegateMethod, string notificationName)
	{
		DelegateErrorCode errorCode = RegisterDelegateForKey(m_ptr + ":" + notificationName, delegateMethod);
		if (errorCode == DelegateErrorCode.NO_ERROR)
		{
			errorCode = NGSServerObject_RegisterDelegate(m_ptr, string.Empty);
		}
		return errorCode;
	}

	/// <summary>
	/// Removes the delegates of this notification whose target is delegateObject.
	/// </summary>
	public bool UnregisterDelegateForNotification(object delegateObject, string notificationName)
	{
		List<Delegate> list;
		if (!delegatesByKey.TryGetValue(m_ptr + ":" + notificationName, out list))
		{
			return false;
		}
		return list.RemoveAll(d => d.Target == delegateObject) > 0;
	}

	/// <summary>
	/// A delegate already registered under the key is not added twice.
	/// </summary>
	public static DelegateErrorCode RegisterDelegateForKey(string key, Delegate delegateMethod)
	{
		if (delegateMethod == null)
		{
			return DelegateErrorCode.INVALID_DELEGATE;
		}
		List<Delegate> list;
		if (!delegatesByKey.TryGetValue(key, out list))
		{
			list = new List<Delegate>();
			delegatesByKey[key] = list;
		}
		if (!list.Contains(delegateMethod))
		{
			list.Add(delegateMethod);
		}
		return DelegateErrorCode.NO_ERROR;
	}

	public static bool UnregisterDelegateForKey(string key, Delegate delegateMethod)
	{
		List<Delegate> list;
		return delegatesByKey.TryGetValue(key, out list) && list.Remove(delegateMethod);
	}

	/// <summary>
	/// Forgets every delegate and wrapper; the native objects they named are gone.
	/// </summary>
	public static void ClearDelegates()
	{
		delegatesByKey.Clear();
		wrappers.Clear();
	}

	/// <summary>
	/// Dispatches a native notification, "&lt;pointer&gt;:&lt;notification name&gt;[:argument...]",
	/// to the delegates registered under "&lt;pointer&gt;:&lt;notification name&gt;". The first
	/// parameter of each delegate gets the object the notification is about; the arguments fill the
	/// others in order: a pointer for a wrapper parameter, a number for an enum or an integer.
	/// </summary>
	public static void ForwardNotification(string msg)
	{
		if (string.IsNullOrEmpty(msg))
		{
			return;
		}
		string[] parts = msg.Split(':');
		List<Delegate> list;
		if (parts.Length < 2 || !delegatesByKey.TryGetValue(parts[0] + ":" + parts[1], out list))
		{
			return;
		}
		IntPtr source = (IntPtr)long.Parse(parts[0]);
		foreach (Delegate method in list.ToArray())
		{
			ParameterInfo[] parameters = method.Method.GetParameters();
			object[] args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				string arg = (i == 0) ? parts[0] : (i + 1 < parts.Length ? parts[i + 1] : "0");
				if (typeof(WELBELIXServerObject).IsAssignableFrom(type))
				{
					args[i] = Wrap((i == 0) ? source : (IntPtr)long.Parse(arg), type);
				}
				else if (type.IsEnum)
				{
					args[i] = Enum.ToObject(type, long.Parse(arg));
				}
				else if (type == typeof(string))
				{
					args[i] = arg;
				}
				else
				{
					args[i] = Convert.ChangeType(long.Parse(arg), type);
				}
			}
			method.DynamicInvoke(args);
		}
	}

	/// <summary>
	/// The wrapper last made for ptr when it is of the wanted type, else a new one.
	/// </summary>
	private static object Wrap(IntPtr ptr, Type type)
	{
		WELBELIXServerObject existing;
		if (wrappers.TryGetValue(ptr, out existing) && type.IsInstanceOfType(existing))
		{
			return existing;
		}
		return Activator.CreateInstance(type, ptr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_IsValid")]
	private static extern bool NGSServerObject_IsValid(IntPtr obj);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_IsBusy")]
	private static extern bool NGSServerObject_IsBusy(IntPtr obj);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_IsBusyReading")]
	private static extern bool NGSServerObject_IsBusyReading(IntPtr obj);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_IsBusyWriting")]
	private static extern bool NGSServerObject_IsBusyWriting(IntPtr obj);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_GetLastReadStatus")]
	private static extern ErrorCode NGSServerObject_GetLastReadStatus(IntPtr obj);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSServerObject_RegisterDelegate")]
	private static extern DelegateErrorCode NGSServerObject_RegisterDelegate(IntPtr obj, string delegateObjectName);
}
