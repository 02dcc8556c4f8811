using UnityEngine;

/// <summary>
/// Plays a stinger over the music each time it is enabled, as PlayerDeathPopup does when it
/// opens.
/// </summary>
[AddComponentMenu("Scripts/Audio/PlayStinger")]
public class PlayStinger : MonoBehaviour
{
	public AudioClip stingerClip;
	public float stingerFadeDuration = 0.5f;
	/// <summary>
	/// Stops the music under the stinger instead of bringing it back after.
	/// </summary>
	public bool stopMusic = false;

	void OnEnable()
	{
		if (stingerClip != null && SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration, stopMusic);
		}
	}
}
