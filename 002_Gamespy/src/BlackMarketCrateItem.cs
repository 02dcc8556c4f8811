/*
 * Extends the black market row for bundle items. After the base refresh, each bundle entry's icon
 * and localized description are written into the matching slot of the rank sprite and value label
 * arrays.
 */
using UnityEngine;

public class BlackMarketCrateItem : BlackMarketItem 
{
	public UISprite[] rankSprite ;
	public UILabel[] valueLabel ;

	public override void UpdateItem()
	{
		base.UpdateItem() ;
		
		ItemDataBundle bundle = targetItemData as ItemDataBundle ;
		if( bundle != null )
		{
			// Only entries present in both arrays are shown; for example, 3 icon names and 2
			// descriptions fill slots 0 and 1.
			for( int i = 0; i < Mathf.Min( bundle.entryIconNames.Length, bundle.entryDescriptions.Length); ++i)
			{
				SetRankValues( i, bundle.entryDescriptions[i], bundle.entryIconNames[i]);
			}
		}
	}
	
	private void SetRankValues( int rankIndex, float value, string spriteName)
	{
		// Slots past the array length or left unassigned are skipped, so a bundle can have more
		// entries than the prefab has slots.
		if( rankSprite.Length > rankIndex && rankSprite[rankIndex] != null)
		{
			rankSprite[rankIndex].spriteName = spriteName ;
		}
		
		if( valueLabel.Length > rankIndex && valueLabel[rankIndex] != null)
		{
			// P0 formats the value as a whole percentage in the current culture, so 0.25 shows as
			// 25 percent, and zero is coloured red.
			valueLabel[rankIndex].text = string.Format("{0:P0}", value)  ;
			if( value == 0f )
			{
				valueLabel[rankIndex].color = Color.red;
			}
			else
			{
				valueLabel[rankIndex].color = Color.white ;
			}
		}
	}
	
	private void SetRankValues( int rankIndex, string value, string spriteName)
	{
		if( rankSprite.Length > rankIndex && rankSprite[rankIndex] != null)
		{
			rankSprite[rankIndex].spriteName = spriteName ;
		}
		
		if( valueLabel.Length > rankIndex && valueLabel[rankIndex] != null)
		{
			valueLabel[rankIndex].text = Localization.instance.Get( value ) ;
		}
	}
}
