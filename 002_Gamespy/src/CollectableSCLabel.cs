/*
 * Each frame, copies the CollectedSC count from the player's mission progress, cached in Start,
 * into the label.
 */
using UnityEngine;

public class CollectableSCLabel : MonoBehaviour 
{
	public UILabel label;
	
	private MissionProgressManager missionProgress;
	
	void Start()
	{
		missionProgress = GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress;
	}
	
	void Update()
	{
		if(label != null)
		{
			label.text = missionProgress.CollectedSC.ToString();
		}
	}
}
