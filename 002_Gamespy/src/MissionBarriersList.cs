/*
 * Marks which barrier colours (purple, red and blue) a mission has, and warns when the player's
 * guns can't match one of them. Set stores the mission and asks the planet data manager about each
 * colour. Present colours are shown at full alpha and absent ones at dimmedAlpha, and each present
 * colour is compared with the shield colours of the first two equipped guns. Both warning controls
 * are brought in on a mismatch and dismissed immediately otherwise.
 */
using UnityEngine;

////////////////////////////////////////////////////////////////////
// MissionBarriersList
////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/UI/MissionBarriersList")]
public class MissionBarriersList : MonoBehaviour 
{
	// Variables //////////////////////////////////////////////////////
	public UISprite purpleSprite;
	public UISprite redSprite;
	public UISprite blueSprite;
	/// <summary>
	/// Alpha given to the sprite of a colour the mission lacks; present colours use 1.
	/// </summary>
	public float dimmedAlpha;
	public ControlStateController barrierWarning1;
	public ControlStateController barrierWarning2;
	
	private int planet;
	private int mission;
	private PlanetGameMode gameMode;
	
	// Functions //////////////////////////////////////////////////////


	public void Set(int planet, int mission, PlanetGameMode gameMode)
	{
		// Save data.
		this.planet   = planet;
		this.mission  = mission;
		this.gameMode = gameMode;
		
		// Get managers

		PlanetDataManager planetDataManager = SingletonClass<PlanetDataManager>.Instance;
		InventoryManager inventoryManager = GameApp.Instance.ProfileManager.PlayerProfile.Inventory;

		// Get the player's colors.
		InventoryItem primary = inventoryManager.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
		InventoryItem secondary = inventoryManager.GetEquippedItemOnPlayerAtIndex("GUNS", 1);
		ShieldRingLayerType primaryColor = (ShieldRingLayerType) primary.shieldColor;
		ShieldRingLayerType secondaryColor = ShieldRingLayerType.None;
		if(secondary != null)
		{
			secondaryColor = (ShieldRingLayerType) secondary.shieldColor;
		}
		
		bool playerColorMismatch = false;
		// With no planet data the whole object is deactivated, and the mismatch flag stays false,
		// so the warnings below are dismissed.
		if(planetDataManager == null)
		{
			// Hide entire list.
			SetEmpty();
		}
		else
		{
			if(purpleSprite != null)
			{
				if(planetDataManager.IsBarrierColorPresent(ShieldRingLayerType.Purple, planet, mission, gameMode))
				{
					purpleSprite.alpha = 1.0f;
					
					// A present colour counts as a mismatch when neither gun carries it. For
					// example, with red and blue barriers, a red primary and no secondary, the
					// flag is set at the blue check.
					if(primaryColor != ShieldRingLayerType.Purple && secondaryColor != ShieldRingLayerType.Purple)
					{
						playerColorMismatch = true;
					}
				}
				else
				{
					purpleSprite.alpha = dimmedAlpha;
				}
			}
			
			if(redSprite != null)
			{
				if(planetDataManager.IsBarrierColorPresent(ShieldRingLayerType.Red, planet, mission, gameMode))
				{
					redSprite.alpha = 1.0f;
					
					if(primaryColor != ShieldRingLayerType.Red && secondaryColor != ShieldRingLayerType.Red)
					{
						playerColorMismatch = true;
					}
				}
				else
				{
					redSprite.alpha = dimmedAlpha;
				}
			}
			
			if(blueSprite != null)
			{
				if(planetDataManager.IsBarrierColorPresent(ShieldRingLayerType.Blue, planet, mission, gameMode))
				{
					blueSprite.alpha = 1.0f;
					
					if(primaryColor != ShieldRingLayerType.Blue && secondaryColor != ShieldRingLayerType.Blue)
					{
						playerColorMismatch = true;
					}
				}
				else
				{
					blueSprite.alpha = dimmedAlpha;
				}
			}
		}
		
		// Disable help message until the player has seen the manual upgrade screen.
		if(!GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.UpgradeColorDone)
		{
			playerColorMismatch = false;
		}
		
		// If the player has one or more weapon colors that don't work for this mission and they have completed the upgrade colors help, show warning.
		if(playerColorMismatch)
		{
			if(barrierWarning1 != null)
			{
				// Display.
				barrierWarning1.BringIn();
			}
			if(barrierWarning2 != null)
			{
				// Display.
				barrierWarning2.BringIn();
			}
		}
		else
		{
			if(barrierWarning1 != null)
			{
				// Hide it.
				barrierWarning1.DismissImmediate();
			}
			if(barrierWarning2 != null)
			{
				// Hide it.
				barrierWarning2.DismissImmediate();
			}
		}
	}
	
	private void SetEmpty()
	{
		gameObject.SetActiveRecursively(false);
	}
}
