/*
 * A serializable description of a sound built from optional intro, loop and outro clips, for
 * AudioPlayer to play in sequence. AudioPlayer's register and play methods call Init, which builds
 * one AudioObject for each assigned clip.
 */
using UnityEngine;
using System;

[Serializable]
public class MultiAudioObject
{
	public AudioClip introAudioClip;
	public AudioClip loopAudioClip;
	public AudioClip outroAudioClip;

	public float pitchVariance = 0.0f;
	public bool playDuringPause = false;

	public int maximumInstances = 1;

	[System.NonSerializedAttribute]
	public AudioObject introAudioObject;

	[System.NonSerializedAttribute]
	public AudioObject loopAudioObject;

	[System.NonSerializedAttribute]
	public AudioObject outroAudioObject;

	[System.NonSerializedAttribute]
	private bool initialized = false;

	public void Init()
	{
		// Init runs once per instance. Each sub-object copies maximumInstances and
		// playDuringPause, and only the loop object is set to loop. A missing clip leaves its
		// object null.
		if( initialized == false )
		{
			if( introAudioClip != null )
			{
				introAudioObject = new AudioObject();
				introAudioObject.audioClip = introAudioClip;
				introAudioObject.maximumInstances = maximumInstances;
				introAudioObject.playDuringPause = playDuringPause;
			}

			if( loopAudioClip != null )
			{
				loopAudioObject = new AudioObject();
				loopAudioObject.audioClip = loopAudioClip;
				loopAudioObject.maximumInstances = maximumInstances;
				loopAudioObject.playDuringPause = playDuringPause;
				loopAudioObject.loop = true;
			}

			if( outroAudioClip != null )
			{
				outroAudioObject = new AudioObject();
				outroAudioObject.audioClip = outroAudioClip;
				outroAudioObject.maximumInstances = maximumInstances;
				outroAudioObject.playDuringPause = playDuringPause;
			}

			initialized = true;
		}
	}
}
