using UnityEngine;

/// <summary>
/// How much stronger a mission's enemies are than their prefabs, applied to every pool when the
/// mission starts. A resumed mission adds in the increases gathered before it was left.
/// </summary>
[System.Serializable]
public class EnemyMissionIncreases
{
	public EntityStatModifiers stats = new EntityStatModifiers();
}
