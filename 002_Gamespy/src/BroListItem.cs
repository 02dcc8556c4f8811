/*
 * A base component with empty virtual hooks for setting a RemoteProfile and for timer ticks.
 */
using UnityEngine;

public abstract class BroListItem : MonoBehaviour
{
	public virtual void SetRemoteProfile( RemoteProfile remoteProfile )
	{
	}

	public virtual void TimerUpdate()
	{
	}
}
