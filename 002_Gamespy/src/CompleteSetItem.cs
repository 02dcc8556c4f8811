/*
 * Shows one complete-set cell. Set stores the collection, and UpdateItem checks the profile's
 * CollectionComplete to colour the frame and title and toggle the star, then writes the set's
 * main-stat line. A null collection hides every widget.
 */
using UnityEngine;

public class CompleteSetItem : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UISprite frameSprite;
	public UISprite starSprite;
	
	private CollectionData targetCollection;
	private readonly Color32 unknownColor = new Color32(217, 0, 0, 255);
	private readonly Color32 collectedColor = new Color32(5, 225, 1, 255);
	
	public void UpdateItem()
	{
		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		ItemDataManager itemDataManager = GameApp.Instance.ItemDataManager;

		bool collected = false;
		
		if (targetCollection != null)
		{
			collected = profileManager.PlayerProfile.CollectionComplete(targetCollection);
			if (frameSprite != null)
				frameSprite.enabled = true;
			if (titleLabel != null)
				titleLabel.enabled = true;
			if (descriptionLabel != null)
				descriptionLabel.enabled = true;
		}
		else
		{
			if (frameSprite != null)
				frameSprite.enabled = false;
			if (starSprite != null)
				starSprite.enabled = false;
			if (titleLabel != null)
				titleLabel.enabled = false;
			if (descriptionLabel != null)
				descriptionLabel.enabled = false;
			// Hidden cells stop here, because the code below reads targetCollection.
			return;
		}
		
		if (collected)
		{
			if (frameSprite != null)
				frameSprite.color = collectedColor;
			if (titleLabel != null)
			{
				titleLabel.color = collectedColor;
				titleLabel.text = Localization.instance.Get("Collections_Complete");
			}
			if (starSprite != null)
				starSprite.enabled = true;
		}
		else
		{
			if (frameSprite != null)
				frameSprite.color = unknownColor;
			if (titleLabel != null)
			{
				titleLabel.color = unknownColor;
				titleLabel.text = Localization.instance.Get("Collections_Incomplete");
			}
			if (starSprite != null)
				starSprite.enabled = false;
		}
		
		if (descriptionLabel != null)
		{
			string statName = targetCollection.MainStat;
		
			// Uses the same Collections_ key scheme as CollectionsItem: the main stat name picks
			// the text, and its value fills slot zero.
			descriptionLabel.text = string.Format(Localization.instance.Get("Collections_" + statName), targetCollection.GetStatValue(statName));
		}
	}
	
	public void Set(CollectionData collection)
	{
		targetCollection = collection;
		
		UpdateItem();
	}
}
