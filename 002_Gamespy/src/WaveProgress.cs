/*
 * On start, passes this object's SpawnSequenceManager to HUDController for wave progress, when a
 * HUD controller exists.
 */
using UnityEngine;

[AddComponentMenu("Scripts/SpawnSequence/WaveProgress")]
public class WaveProgress : MonoBehaviour 
{
	private SpawnSequenceManager sequenceMan;
	
	// Use this for initialization
	void Start () 
	{
		sequenceMan = GetComponent<SpawnSequenceManager>();
			
		if(HUDController.Instance)
			HUDController.Instance.SetWaveProgressObject(sequenceMan);
	}
}
