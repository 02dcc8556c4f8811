/*
 * Pairs an integer event type with an optional payload; the one-argument constructor leaves the
 * payload null, and two type ids are predefined.
 */
using System;

public class GameEvent 
{
	public const int EventId_PauseGame	= -1461970200;
	public const int EventId_ResumeGame	= 1435993567;
	
	public int 		eventType;
	public System.Object	eventData;
	
	public GameEvent(int eventType) 
	{
		this.eventType = eventType;
		this.eventData = null;
	}
	
	public GameEvent(int eventType, System.Object eventData) 
	{
		this.eventType = eventType;
		this.eventData = eventData;
	}
}
