/*
 * Per-sound settings for AudioPlayer. index and instance stay -1 until registration and playback
 * assign an entry and a source.
 */
using UnityEngine;
using System;

[Serializable]
public class AudioObject
{
	public AudioClip audioClip;

	public float pitchVariance = 0.0f;

	public bool loop = false;
	public bool playDuringPause = false;

	public int maximumInstances = 1;

	[System.NonSerializedAttribute]
	public int index = -1;

	[System.NonSerializedAttribute]
	public int instance = -1;

	[System.NonSerializedAttribute]
	public float pitch = 1.0f;
}
