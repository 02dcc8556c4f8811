/*
 * On enable, makes the named layer walkable via EnvironmentManager; the player and enemy flags
 * pick the call form, and with both cleared nothing happens.
 */
using UnityEngine;

[AddComponentMenu("Scripts/SpawnSequence/ActivateNavMeshLayer")]
public class ActivateNavMeshLayer : MonoBehaviour {
	
	public string layer;
	public bool player = true;
	public bool enemy = true;

	void OnEnable()
	{
		if (player && enemy)
		{
			EnvironmentManager.Instance.SetWalkable(layer, true);
		}
		else if (player)
		{
			EnvironmentManager.Instance.SetWalkable(false, layer, true);
		}
		else if (enemy)
		{
			EnvironmentManager.Instance.SetWalkable(true, layer, true);
		}
	}	
}
