/*
 * Pairs an action set with the state time, in seconds, at which StateController runs it.
 */
using UnityEngine;

[System.Serializable()]
public class StateCustomActionDetails { 
	public float startTimeOffset;
	public StateActionDetails details;
}
