/*
 * Shows the player level at which the next new item in a category unlocks. Start caches the
 * managers and fills the labels. Update calls UpdateLevel again whenever the profile level differs
 * from currentLevel.
 */
using UnityEngine;

public class NextNewItemPanel : MonoBehaviour
{
	public string category;
	public UILabel levelLabel = null;
	public UILabel headerLabel = null;
	
	private ProfileManager profileManager;
	private ItemDataManager itemDataManager;
	
	int currentLevel = 0;
	
	// Use this for initialization
	void Start () 
	{
		profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;
		
		UpdateLevel();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(currentLevel != profileManager.PlayerProfile.Level) 
		{
			UpdateLevel();
		}
	}
	
	void UpdateLevel() 
	{
		int nextNewItemLevel = profileManager.PlayerProfile.GetNextNewItemLevel(category);
				
		if(levelLabel!=null) 
		{	
			// A result equal to the last level index (GetLevelCount() - 1) is treated as no
			// further item, so the None text is shown.
			if(nextNewItemLevel == SingletonClass<LevelData>.Instance.GetLevelCount()-1) 
			{
				string levelString = Localization.instance.Get("Armory_Next_Item_None");
			
				levelLabel.text = levelString;
			} 
			else 
			{
				// The level is shown one-based: a returned 4 is displayed as level 5.
				string levelString = string.Format(Localization.instance.Get("Armory_Next_Item_Level"), (nextNewItemLevel+1));
			
				levelLabel.text = levelString;
			}
		}
			
		if(headerLabel!=null) 
		{
			if(nextNewItemLevel == SingletonClass<LevelData>.Instance.GetLevelCount()-1) 
			{
				// The header is hidden in the same no-further-item case and shown otherwise.
				headerLabel.enabled = false;
			}
			else 
			{
				headerLabel.enabled = true;
			}
		}
	}
}
