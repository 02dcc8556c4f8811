/*
 * AudioPlayer's record of one clip: its GameObject, source pool, music resume time, and stop and
 * pause flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class InternalAudioObject
{
	public AudioClip audioClip;
	public GameObject gameObject;
	public List<AudioSource> source = new List<AudioSource>();
	public bool stop;
	public float musicTime;
	public bool playDuringPause;
}
