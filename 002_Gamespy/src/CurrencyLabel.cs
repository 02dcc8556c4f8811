/*
 * Shows a price as text plus an optional currency icon, and can alternate it with a sale price.
 * Set writes the regular price and resets any sale display. SetSalePrice then writes the sale
 * text, lays a strike-through over the regular amount and starts a cycle that Update runs each
 * frame. The cycle shows the struck regular price for amountTime seconds, then the sale price for
 * saleAmountTime seconds, fading each in and out through GetAlpha. Set, SetSalePrice and Hide
 * null-check every label and the sprite; Update does not.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/CurrencyLabel")]

public class CurrencyLabel : MonoBehaviour {
	
	public UILabel amountLabel;
	public UILabel saleAmountLabel;
	public UILabel strikeThruLabel;
	public UISprite currencySprite;
	
	public string scSpriteName;
	public string hcSpriteName;
	
	public bool showZeroAsFree = false;
	
	public float  amountTime = 1.25f;
	public float  saleAmountTime = 3f;
	public float  fadeTime = 0.125f;
	
	/// <summary>
	/// True only while a sale cycle runs; SetSalePrice sets it only when all three labels are
	/// assigned, which lets Update use them without null checks. Set clears it.
	/// </summary>
	bool hasSalePrice = false;
	/// <summary>
	/// Seconds spent in the current phase of the sale cycle; it restarts at zero on every phase
	/// swap.
	/// </summary>
	float time;
	
	//Set a currency amount, including a hard currency icon if included. Otherwise uses set soft currency icon
	public void Set( GameCurrency currency ) 
	{
		// Mixed amounts show only the hard part with the hard icon. Zero and Invalid show either
		// the localized free text with the icon hidden, or the soft amount with the soft icon,
		// depending on showZeroAsFree.
		switch ( currency.GetType() ) 
		{
		case GameCurrencyType.Hard:
		case GameCurrencyType.Mixed:
			if (currencySprite != null && !string.IsNullOrEmpty(hcSpriteName)) 	// The currency sprites will not always exist an individual game.
			{							// The sprite is optional so we don't break things if it doesn't.
				currencySprite.spriteName = hcSpriteName;
				currencySprite.enabled = true;
			}
			
			if (amountLabel != null) {
				amountLabel.text = currency.Hard.ToString();
			}
			break;

		case GameCurrencyType.Soft:
			if (currencySprite != null && !string.IsNullOrEmpty(scSpriteName)) 
			{	
				currencySprite.spriteName = scSpriteName;	
				currencySprite.enabled = true;
			}
			if (amountLabel != null) {
				amountLabel.text = currency.Soft.ToString();
			}
			break;
				
		case GameCurrencyType.Zero :
		// fallthrough, no break
		case GameCurrencyType.Invalid:
			if (showZeroAsFree) 
			{
				if (currencySprite != null) 
				{
					currencySprite.enabled = false;
				}
				
				if (amountLabel != null) 
				{
					amountLabel.text = Localization.instance.Get("Currency_Free");
				}
			} 
			else 
			{
				if (currencySprite != null && !string.IsNullOrEmpty(scSpriteName)) 
				{	
					currencySprite.spriteName = scSpriteName;	
					currencySprite.enabled = true;
				}
				if (amountLabel != null) 
				{
					amountLabel.text = currency.Soft.ToString();
				}	
			}
			break;
		}
		
		// Returns the label to its plain state: sale text and strike-through hidden, amount fully
		// opaque, so an earlier sale cycle leaves nothing behind.
		if (saleAmountLabel != null) {
			saleAmountLabel.enabled = false;
		}
		if (strikeThruLabel != null) {
			strikeThruLabel.enabled = false;
			strikeThruLabel.alpha = 1f;
		}
		if (amountLabel != null) {
			amountLabel.enabled = true;
			amountLabel.alpha = 1f;
		}
		if (currencySprite != null) 
		{
			currencySprite.MakePixelPerfect();
		}
		
		hasSalePrice = false;
	}		
	
	//Show a sale price for an item and a strike-through effect. Shows the full price in hard currency only
	public void SetSalePrice( GameCurrency currency ) 
	{
		// Same type rules as Set, but the text goes to saleAmountLabel. The cycle starts from
		// whichever price label is enabled, and Set leaves amountLabel enabled.
		switch ( currency.GetType() ) 
		{
		case GameCurrencyType.Hard:
		case GameCurrencyType.Mixed:
			if (saleAmountLabel != null) {
				saleAmountLabel.text = currency.Hard.ToString();
			}
			break;
		case GameCurrencyType.Soft:
			if (saleAmountLabel != null) {
				saleAmountLabel.text = currency.Soft.ToString();
			}
			break;
		case GameCurrencyType.Zero :
			// fallthrough, no break
		case GameCurrencyType.Invalid:
			if (showZeroAsFree) {
				if (saleAmountLabel != null) {
					saleAmountLabel.text = Localization.instance.Get("Currency_Free");
				}
			}
			else {
				if (saleAmountLabel != null) {
					saleAmountLabel.text = currency.Soft.ToString();
				}
			}
			break;
		}
		
		if (amountLabel != null && saleAmountLabel != null && strikeThruLabel != null) {
			time = 0f;
			hasSalePrice = true;
			
			// Centres the strike-through on the amount text: a scaled width of 40 puts it 20 units
			// right of the amount label's position and gives it an x scale of 320.
			float amountWidth = amountLabel.relativeSize.x * amountLabel.transform.localScale.x;
			
			Vector3 pos = strikeThruLabel.transform.position;
			pos.x = amountLabel.transform.position.x + amountWidth / 2;
			strikeThruLabel.transform.position = pos;
			
			Vector3 scale = strikeThruLabel.transform.localScale;
			scale.x = amountWidth * 8;
			strikeThruLabel.transform.localScale = scale;
			
			strikeThruLabel.enabled = true;
		}
	}
	
	/// <summary>
	/// Leaves hasSalePrice set; with both price labels disabled, neither branch in Update runs
	/// until Set or SetSalePrice enables one again.
	/// </summary>
	public void Hide() 
	{
		if (saleAmountLabel != null) {
			saleAmountLabel.enabled = false;
		}
		if (strikeThruLabel != null) {
			strikeThruLabel.enabled = false;
		}
		if (amountLabel != null) {
			amountLabel.enabled = false;
		}
		if (currencySprite != null) {
			currencySprite.enabled = false;
		}
	}
	
	void Update()
	{
		if (hasSalePrice)
		{
			time += Time.deltaTime;
			
			//We have a valid sale price.. fade-in/fade-out ~forever
			if (amountLabel.enabled)
			{
				// On each phase swap the incoming label starts at alpha 0 and time restarts, so
				// GetAlpha fades it in from nothing.
				if (time >= amountTime)
				{
					amountLabel.enabled = false;
					strikeThruLabel.enabled = false;
					
					saleAmountLabel.enabled = true;
					saleAmountLabel.alpha = 0;
					time = 0f;
				}
				else
				{
					//Fade-in and fade out the prices and the strike-through
					amountLabel.alpha = GetAlpha(time, amountTime, fadeTime);
					strikeThruLabel.alpha = amountLabel.alpha;
				}
			}
			else if (saleAmountLabel.enabled)
			{
				if (time >= saleAmountTime)
				{
					amountLabel.enabled = true;
					amountLabel.alpha = 0;
					
					strikeThruLabel.enabled = true;
					strikeThruLabel.alpha = 0;
					
					saleAmountLabel.enabled = false;
					time = 0f;
				}
				else
				{
					//Fading-in and fading out the sale price
					saleAmountLabel.alpha = GetAlpha(time, saleAmountTime, fadeTime);
				}
			}
		}
	}
	
	/// <summary>
	/// Trapezoid fade that rises over the first fadeTime, holds at 1, falls over the last fadeTime,
	/// and is 0 from amountTime on. With 1.25 and 0.125: t 0.0625 gives 0.5, t 0.6 gives 1, t 1.2
	/// gives 0.4. The parameters shadow the fields of the same names.
	/// </summary>
	float GetAlpha(float time, float amountTime, float fadeTime)
	{
		float alpha = 0;
		
		if (time < amountTime)
		{
			if (time < fadeTime)
				alpha = time / fadeTime;
			else if (time > (amountTime - fadeTime))
				alpha = (amountTime - time) / fadeTime;
			else 
				alpha = 1.0f;
		}
		
		return alpha;
	}
}
