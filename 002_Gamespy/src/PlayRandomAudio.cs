using UnityEngine;

/// <summary>
/// Plays one of its sounds, picked at random, after a random pause, over and over: a scene's
/// ambient sounds. Optimize, called on low quality while a mission loads, keeps only the first.
/// </summary>
[AddComponentMenu("Scripts/Audio/PlayRandomAudio")]
public class PlayRandomAudio : MonoBehaviour
{
	public AudioObject[] sounds = new AudioObject[0];
	public float delayMin = 5.0f;
	public float delayMax = 10.0f;

	private float delayTimer;

	void Start()
	{
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			for (int i = 0; i < sounds.Length; ++i)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref sounds[i]);
			}
		}
		delayTimer = Random.Range(delayMin, delayMax);
	}

	void Update()
	{
		delayTimer -= Time.deltaTime;
		if (delayTimer <= 0.0f)
		{
			delayTimer = Random.Range(delayMin, delayMax);
			if (sounds.Length > 0 && SingletonMonoBehavior<AudioPlayer>.Instance != null)
			{
				int index = Random.Range(0, sounds.Length);
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref sounds[index], transform.position);
			}
		}
	}

	/// <summary>
	/// Drops every sound but the first, so fewer clips stay loaded.
	/// </summary>
	public void Optimize()
	{
		if (sounds.Length > 1)
		{
			sounds = new AudioObject[] { sounds[0] };
		}
	}
}
