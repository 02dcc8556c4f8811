using UnityEngine;

/// <summary>
/// What a mission is set up with, on its main sequence object: the wave sequence, the enemy pools,
/// the spawners that run all mission long, the shield settings and the enemies' stat increases.
/// </summary>
[AddComponentMenu("Scripts/SpawnSequence/MissionSettings")]
public class MissionSettings : MonoBehaviour
{
	/// <summary>
	/// One spawn manager the mission uses.
	/// </summary>
	[System.Serializable]
	public class SpawnManagerDetails
	{
		public EntitySpawnManager spawnManager;
	}

	/// <summary>
	/// The sequence whose entries are the mission's waves.
	/// </summary>
	public SpawnSequenceManager missionSequence;
	/// <summary>
	/// The pools every enemy of the mission comes from, spawned or not.
	/// </summary>
	public SpawnManagerDetails[] enemyPools;
	/// <summary>
	/// Spawners that keep spawning outside the wave sequence.
	/// </summary>
	public SpawnManagerDetails[] continiousSpawners;
	public ShieldRingSettings shieldRingSettings;
	public EnemyMissionIncreases missionIncreases;
}
