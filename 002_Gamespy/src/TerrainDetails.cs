/*
 * Serializable record of one terrain source, holding its object, Unity terrain, raycast layer mask
 * and height band; Assign copies each field by field.
 */
using UnityEngine;

[System.Serializable]
public class TerrainDetails
{
	public GameObject gameObject = null;
	public Terrain unityTerrain = null;
	public LayerMask rayCastTestMask = 0;
	
	public float heightOffsetMin = 0.0f;
	public float heightOffsetMax = 0.0f;

	public void Assign( TerrainDetails details )
	{
		gameObject = details.gameObject;
		unityTerrain = details.unityTerrain;
		heightOffsetMin = details.heightOffsetMin;
		heightOffsetMax = details.heightOffsetMax;
		rayCastTestMask = details.rayCastTestMask;
	}
}
