/*
 * Fills one planet entry in a list: the localized name, description and thumbnail, plus its
 * mission buttons, which are gathered from children in Awake. SetPlanetInfo cuts the button list
 * down to the real mission count and destroys the extra buttons. It then calls UpdatePower, which
 * shows a low-power warning in place of the description when neither equipped gun reaches the
 * recommended power. SetMissionInfo passes each mission's load settings to its button.
 */
using UnityEngine;

[AddComponentMenu("")]
public class PlanetInfo : MonoBehaviour
{
	public UILabel        regionName;
	public UILabel        regionDescription;
	public UISprite		  regionThumbnail;
	public UILabel		  lowPowerLabel;
	public UILabel		  powerLabel;
	public Transform	  tutorialArrowPos;
	// Mission Buttons
	private PlanetMissionInfo[]	missionButtons = null;
	private UILocalize	   regionNameLoc;
	private UILocalize	   regionDescLoc;
	
	/// <summary>
	/// Placeholder until SetPlanetInfo supplies the planet's recommended power.
	/// </summary>
	private int			   neededPower = 200;
	
	public int InfoCount
	{
		get
		{
			return missionButtons != null ? missionButtons.Length : 0;
		}
	}
	
	public PlanetMissionInfo this [int index]
	{
		get
		{
			// Returns null only when there is no button array; an index past the end still throws.
			return missionButtons != null ? missionButtons[index] : null;
		}
	}

	private void Awake()
	{
		missionButtons = GetComponentsInChildren<PlanetMissionInfo>();
		regionNameLoc = regionName.GetComponent<UILocalize>();
		regionDescLoc = regionDescription.GetComponent<UILocalize>();
	}
	
	public void SetPlanetInfo( string regionId, string regionDescriptionId, string regionThumbnailId, int missionCount, int recommendedPower )
	{
		neededPower = recommendedPower;
		
		// Text is set to the raw ids and the UILocalize keys are set to the same ids, so the
		// localized text can replace them.
		regionName.text = regionId;
		regionDescription.text = regionDescriptionId;
		
		regionNameLoc.key = regionId;
		regionDescLoc.key = regionDescriptionId;
		
		regionThumbnail.spriteName = regionThumbnailId;
		
		// For example, with 5 buttons and 3 missions, buttons 0 to 2 are kept and buttons 3 and 4
		// are destroyed. InfoCount keeps reading the old array through the loop, because
		// missionButtons is only replaced afterwards. When there are at least as many missions as
		// buttons, nothing changes.
		if ( missionCount < InfoCount )
		{
			PlanetMissionInfo[] newInfo = new PlanetMissionInfo[missionCount];
			for ( int idx = 0; idx < InfoCount; ++idx )
			{
				if ( idx < missionCount )
				{
					newInfo[idx] = missionButtons[idx];
				}
				else
				{
					SingletonMonoBehavior<Loader>.Instance.DestroyObject( missionButtons[idx].gameObject );
				}
			}
			missionButtons = newInfo;
		}
		
		UpdatePower();
	}
	
	public void UpdatePower()
	{
		if ( powerLabel != null )
		{
			powerLabel.text = neededPower.ToString();
		}
		if ( lowPowerLabel != null )
		{
			InventoryManager inventory = GameApp.Instance.ProfileManager.PlayerProfile.Inventory;
			InventoryItem gunA = inventory.GetEquippedItemOnPlayerAtIndex( "GUNS", 0 );
			InventoryItem gunB = inventory.GetEquippedItemOnPlayerAtIndex( "GUNS", 1 );
			// The strongest of the two equipped guns counts. For example, gun A at 150 and gun B
			// at 180 give 180; against 200 needed, the warning shows and the description is
			// hidden. With no guns equipped, power is 0.
			float currentPower = 0.0f;
			
			if ( gunA != null )
			{
				currentPower = gunA.GetStatValue( "Power" );
			}
			
			if ( gunB != null && gunB.GetStatValue( "Power" ) > currentPower )
			{
				currentPower = gunB.GetStatValue( "Power" );
			}
			
			if ( currentPower < neededPower )
			{
				lowPowerLabel.enabled = true;
				if ( regionDescription != null )
				{
					regionDescription.enabled = false;
				}
			}
			else
			{
				lowPowerLabel.enabled = false;
				if ( regionDescription != null )
				{
					regionDescription.enabled = true;
				}
			}
		}
	}

	public void SetMissionInfo( int planetIdx, int missionIdx, string name, MissionStatus.Status status, string sceneToLoad, PlanetGameMode gameMode )
	{
		// Indexes beyond the remaining buttons are ignored.
		if ( missionButtons != null && missionIdx < missionButtons.Length )
		{
			// LoadParams is filled field by field without being constructed, which works because
			// it is a struct value.
			PlanetMissionInfo.LoadParams loadParams;
			loadParams.planetIdx = planetIdx;
			loadParams.missionIdx = missionIdx;
			loadParams.status = status;
			loadParams.gameMode = gameMode;
			loadParams.sceneToLoad = sceneToLoad;
			missionButtons[missionIdx].SetupMissionInfo(name, loadParams);
		}
	}
}
