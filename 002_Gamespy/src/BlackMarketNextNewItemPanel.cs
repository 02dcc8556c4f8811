/// <summary>
/// Fills the header and footer of the card announcing the category's next unlock. Start caches the
/// managers and fills both labels, and Update refills them only when the player level changes. If
/// the next new item level equals the last level index (level count minus one), the no-more texts
/// are shown. Otherwise the footer shows that level plus one; for example, 4 displays 5. Missing
/// labels are skipped.
/// </summary>
public class BlackMarketNextNewItemPanel : UnityEngine.MonoBehaviour
{
    
    public string category;
    public UILabel footerLabel;
    public UILabel headerLabel;

    ProfileManager profileManager;
    ItemDataManager itemDataManager;
    int currentLevel;

    void Start()
    {
        profileManager = GameApp.Instance.ProfileManager;
        itemDataManager = GameApp.Instance.ItemDataManager;

        UpdateLevel();
    }

    void Update()
    {
        if(currentLevel != profileManager.PlayerProfile.Level)
        {
            UpdateLevel();
        }
    }

    void UpdateLevel()
    {
        currentLevel = profileManager.PlayerProfile.Level;

        int nextNewItemLevel = profileManager.PlayerProfile.GetNextNewItemLevel(category);
        if(footerLabel != null)
        {
            if(nextNewItemLevel == SingletonClass<LevelData>.Instance.GetLevelCount()-1)
            {
                string noMoreText = Localization.instance.Get("BlackMarket_NoNewItemFooter");
                footerLabel.text = noMoreText;
            }
            else
            {
                string formattedText = string.Format(Localization.instance.Get("BlackMarket_NextNewItemFooter"), nextNewItemLevel + 1);
                footerLabel.text = formattedText;
            }
        }
        
        if(headerLabel != null)
        {
            if(nextNewItemLevel == SingletonClass<LevelData>.Instance.GetLevelCount()-1)
            {
                headerLabel.text = Localization.instance.Get("BlackMarket_NoNewItemHeader");
            }
            else
            {
                headerLabel.text = Localization.instance.Get("BlackMarket_NextNewItemHeader");
            }
        }
    }

}
