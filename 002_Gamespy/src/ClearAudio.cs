/*
 * Clears the shared audio player each time this component is enabled, when one exists.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Audio/ClearAudio")]
public class ClearAudio : MonoBehaviour
{

	void OnEnable()
	{
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.Clear();
		}
	}
}
