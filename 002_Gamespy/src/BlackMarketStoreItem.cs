/// <summary>
/// A card that also shows the item's main stat after the base refresh. The value comes from the
/// item data at index 0, or from the owned inventory item when there is one, which also supplies
/// the label colour; otherwise the colour is white. The label is hidden when there is no item or no
/// main stat.
/// </summary>
public class BlackMarketStoreItem : BlackMarketItem 
{
    public UILabel statValueLabel;


    public override void UpdateItem()
    {
		base.UpdateItem();

        if(targetItemData != null)
        {
            if(!string.IsNullOrEmpty(targetItemData.MainStat))
            {
                float statValue = targetItemData.GetStatValue(targetItemData.MainStat, 0);
                UnityEngine.Color statColor = UnityEngine.Color.white; 
                if(targetInventoryItem != null)
                {
                    statValue = targetInventoryItem.GetStatValue(targetItemData.MainStat);
                    statColor = targetInventoryItem.GetShieldColor();
                }

                if(statValueLabel != null)
                {
                    statValueLabel.enabled = true;
                    statValueLabel.text = string.Format(Localization.instance.Get("Collections_"+targetItemData.MainStat), statValue);
                }

                if(statValueLabel != null)
                {
                    statValueLabel.color = statColor;
                }
            }
            else
            {
                if(statValueLabel != null)
                {
                    statValueLabel.enabled = false;
                }
            }
        }
        else
        {
            if(statValueLabel != null)
            {
                statValueLabel.enabled = false;
            }
        }
    }
}
