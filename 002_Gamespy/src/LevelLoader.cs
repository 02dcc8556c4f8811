using UnityEngine;
using System.Collections;

/// <summary>
/// Held by every mission scene: brings in the bros, has the GameplayManager ready the mission,
/// and once the bros are in hands it the scene's main sequence.
/// </summary>
[AddComponentMenu("")]
public class LevelLoader : MonoBehaviour
{
	/// <summary>
	/// The mission's main sequence, which holds its MissionSettings.
	/// </summary>
	public SpawnSequenceManager mainSequence;

	IEnumerator Start()
	{
		BroLoader broLoader = BroLoader.InitLoaderGameObject().GetComponent<BroLoader>();
		SingletonMonoBehavior<GameplayManager>.Instance.OnMissionLoad();
		yield return StartCoroutine(broLoader.WaitForBroLoadingToFinish());
		SingletonMonoBehavior<GameplayManager>.Instance.OnMissionLoadComplete(mainSequence);
	}
}
