/*
 * Keeps one item catalog alive across scenes and answers lookups on it. Items come from an
 * inspector-set default array or, after LoadDynamicItems, from prefabs that the Loader delivers
 * asynchronously to OnItemLoadComplete. ItemList switches to that dynamic set only once loading
 * has finished, and every getter reads through it. When a load completes, the "IAPS" catalog items
 * are sent to the store query, and InitAndroidIaps builds cloned purchase items from GWalletHelper
 * recommendations; GetItem checks these before the catalog. The remaining getters turn an item's
 * categories into sprite names, a color, a localized type name or a type id.
 */
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Scripts/ItemData/ItemDataManager")]
public class ItemDataManager : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Used here only as a gate: LoadDynamicItems does nothing while this is null.
    /// </summary>
    public Loader.BundleDetails[] items = null;

    /// <summary>
    /// Fallback catalog; Awake resets its overrides and sorts it by order, and ItemList returns it
    /// until a dynamic load has completed.
    /// </summary>
    [HideInInspector]
    public ItemData[] itemDataDefault = null;
    /// <summary>
    /// Clones created in OnItemLoadComplete and parented under this object; ResetDynamicItems
    /// destroys them through the Loader.
    /// </summary>
    ItemData[] itemDataDynamic = null;

    /// <summary>
    /// True from the LoadAllPrefabs request until its callback; while set, ItemList falls back to
    /// the defaults and WaitForItemsToLoad keeps waiting.
    /// </summary>
    bool loadingDynamicItems = false;

    /// <summary>
    /// Awake appends matching items to each entry's items list, then sorts the array by order.
    /// </summary>
    public CollectionData[] collections = null;

    #endregion

    /// <summary>
    /// Union of the three lists below, rebuilt by InitAndroidIaps; while null, GetAndroidIap finds
    /// nothing.
    /// </summary>
    private List<ItemData> androidIaps;
    private List<ItemData> androidHC;
    private List<ItemData> androidSC;
    private List<ItemData> androidSub;

    #region Initialization

    /// <summary>
    /// Subscription plan names mapped to store ids, filled in the constructor.
    /// </summary>
    public Dictionary<string, string> subIapActual;

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each plan name added here must stay distinct.
    /// </summary>
    public ItemDataManager() {
        subIapActual = new Dictionary<string, string>();
      subIapActual.Add("iap sub - 4.99","com.zenmetor.gb2.hc_1");
      subIapActual.Add("iap sub - 9.99","com.zenmetor.gb2.hc_2");
      subIapActual.Add("iap sub - 19.99","com.zenmetor.gb2.hc_3.2");
       subIapActual.Add("iap sub - 29.99","com.zenmetor.gb2.hc_4");
       subIapActual.Add("iap sub - 49.99","com.zenmetor.gb2.hc_5");
       subIapActual.Add("iap sub - 99.99","com.zenmetor.gb2.hc_6");
    }
    /// <summary>
    /// Counts whichever array ItemList picks, so the value can change when a dynamic load finishes.
    /// </summary>
    public int ItemCount {
        get { return ItemList.Length; }
    }
    /// <summary>
    /// Example: during a reload, ResetDynamicItems has nulled the dynamic array and
    /// loadingDynamicItems is true, so the default array is returned.
    /// </summary>
    ItemData[] ItemList {
        get {
            if (itemDataDynamic != null && !loadingDynamicItems) {
                return itemDataDynamic;
            }
            else {
                return itemDataDefault;
            }
        }
    }

    void Awake()
    {
        // The manager, and the clones parented under it, survive scene changes.
        DontDestroyOnLoad(gameObject);
        // No dynamic load can have finished yet, so collections are filled from the default items,
        // before the sort below.
        InitCollections();

        // Reset override values on default items
        for (int i = 0; i < itemDataDefault.Length; i++)
        {
            // Empty slots in the inspector array are skipped.
            if (itemDataDefault[i] != null)
            {
                itemDataDefault[i].ResetOverride();
            }
        }

        // Sort
        System.Array.Sort(itemDataDefault, delegate( ItemData item1, ItemData item2 ) { return item1.order.CompareTo(item2.order); } );
    }

    /// <summary>
    /// Cancels any pending load callback, destroys the previous clones, raises the loading flag and
    /// starts an asynchronous load of every Item bundle; the result arrives in OnItemLoadComplete.
    /// </summary>
    public void LoadDynamicItems()
    {
        if (items != null)
        {
            // Cancelling first keeps an earlier request from calling back after its results have
            // been discarded.
            SingletonMonoBehavior<Loader>.Instance.Cancel(OnItemLoadComplete);
            this.ResetDynamicItems();

            // Set before the request so ItemList serves defaults until the callback clears it.
            loadingDynamicItems = true;
            SingletonMonoBehavior<Loader>.Instance.LoadAllPrefabs(Loader.BundleType.Item, typeof(ItemData), OnItemLoadComplete, null);
        }
    }

    /// <summary>
    /// Destroys each dynamic clone through the Loader, then drops the array so ItemList falls back
    /// to the defaults.
    /// </summary>
    void ResetDynamicItems()
    {
        SingletonMonoBehavior<Loader>.Instance.Cancel(OnItemLoadComplete);

        if (itemDataDynamic != null)
        {
            foreach (ItemData iDynamic in itemDataDynamic)
            {
                // cleanup
                SingletonMonoBehavior<Loader>.Instance.DestroyObject(iDynamic.gameObject);
            }

            itemDataDynamic = null;
        }
    }

    /// <summary>
    /// Clones every loaded ItemData that has includeInDataManager set, resets its overrides and
    /// sorts the result by order. It then lowercases the IAP item ids, queries the store and
    /// rebuilds the Android purchase lists. With null prefabs the dynamic array stays as it was and
    /// only the IAP setup runs.
    /// </summary>
    void OnItemLoadComplete(Object[] prefabs, object notUsed) {
        if (prefabs != null) {
            List<ItemData> itemList = new List<ItemData>();
            // The foreach casts each loaded object to ItemData.
            foreach (ItemData i in prefabs) {
                if (i != null && i.includeInDataManager) {
                    // Force a clone so the loaded original is never changed
                    GameObject iClone = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(i.gameObject) as GameObject;
                    // Like the manager itself, each clone persists across scene loads.
                    DontDestroyOnLoad(iClone);
                    // Parenting groups the clones under the manager.
                    iClone.transform.parent = transform;
                    ItemData item = iClone.GetComponent<ItemData>();

                    // Clones lacking an ItemData component are left out of the list.
                    if (item != null) {
                        itemList.Add(item);
                        // Reset override values on default items
                        item.ResetOverride();
                    }
                }
            }
            // Cleared before the array is assigned, so ItemList switches to the new set as soon as
            // it exists.
            loadingDynamicItems = false;
            itemDataDynamic = itemList.ToArray();

            // Sort
            System.Array.Sort(itemDataDynamic, delegate( ItemData item1, ItemData item2 ) { return item1.order.CompareTo(item2.order); } );
        }
        // Cleared on the null path too, so WaitForItemsToLoad still ends when nothing was loaded.
        loadingDynamicItems = false;

       
    //Android IAPs set up
    List<ItemData> items = GetCategoryItems("IAPS");
    // Lowercases ids in place on the live catalog objects, so later lookups by these ids see the
    // lowercase form.
    for (int j = 0; j < items.Count; j++) {
        items[j].itemId = items[j].itemId.ToLower();
    }
    List<string> iapItems = new List<string>();
    for (int j = 0; j < items.Count; j++) {
        // Each id goes through GameApp.UnResumeIapId before the store query.
        iapItems.Add(GameApp.UnResumeIapId(items[j].itemId));
    }
    Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.QueryStoreItems(iapItems);
    // Runs straight after the query and builds its price table from whatever
    // AInAppPurchase.GetItems returns at that point.
    InitAndroidIaps();
}

    /// <summary>
    /// Re-sorts, in place, the array that ItemList currently returns, by the Order property rather
    /// than the order field used elsewhere.
    /// </summary>
    public void OnOverridesApplied()
    {
        System.Array.Sort(ItemList, delegate( ItemData item1, ItemData item2 ) { return item1.Order.CompareTo(item2.Order); } );
    }

    /// <summary>
    /// Coroutine for StartCoroutine: it always waits at least 0.2 s, then polls every 0.2 s until
    /// the loading flag clears.
    /// </summary>
    public IEnumerator WaitForItemsToLoad()
    {
        yield return new WaitForSeconds(0.2f);
        while (loadingDynamicItems == true)
        {
            yield return new WaitForSeconds(0.2f);
        }
    }
    #endregion

    #region Getters

    /// <summary>
    /// Android IAP clones are checked first with an exact, case-sensitive id match. The catalog is
    /// then searched with a case-insensitive current-culture comparison, and the first match in
    /// sort order wins. Returns null when neither search finds the id.
    /// </summary>
    public ItemData GetItem(string itemId)
    {

        //Android IAPs are dynamic, get object instead
        ItemData ad = GetAndroidIap(itemId);
        if (ad != null) {
            return ad;
        }

        if (ItemList != null)
        {
            for (int i = 0; i < ItemList.Length; ++i)
            {
                if (ItemList[i] == null)
                {
                    continue;
                }

                if (ItemList[i].itemId.Equals(itemId, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return ItemList[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reads ItemList once so the whole scan uses one array. It returns a new list, which is empty
    /// when nothing matches, in the catalog's sorted order.
    /// </summary>
    public List<ItemData> GetCategoryItems(string categoryId)
    {
        ItemData[] tempItemList = ItemList;
        List< ItemData > result = new List< ItemData >();
        if( tempItemList != null ) {
            foreach( ItemData i in tempItemList ) {
                if( i == null ) {
                    continue;
                }

                if( i.RelatesToCategory( categoryId ) ) {
                    result.Add( i );
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Also requires UnlockLevel &lt;= maxLevel; with maxLevel 5, items unlocking at level 5 are
    /// kept and those at 6 are dropped.
    /// </summary>
    public List<ItemData> GetCategoryItems(string categoryId, int maxLevel ) {
        ItemData[] tempItemList = ItemList;
        List< ItemData > result = new List< ItemData >();
        if( tempItemList != null ) {
            foreach( ItemData i in tempItemList ) {
                if( i == null ) {
                    continue;
                }

                if( i.UnlockLevel <= maxLevel && i.RelatesToCategory( categoryId ) ) {
                    result.Add( i );
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The predicate never receives a null slot; matches keep catalog order.
    /// </summary>
    public List< ItemData >GetFilteredItems(System.Predicate<ItemData> predicate) {
        ItemData[] tempItemList = ItemList;
        List< ItemData > result = new List< ItemData >();
        if( tempItemList != null ) {
            foreach( ItemData i in tempItemList ) {
                if( i == null ) {
                    continue;
                }

                if( predicate( i ) ) {
                    result.Add( i );
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Linear search returning the first collection whose CollectionId matches, or null.
    /// </summary>
    public CollectionData GetCollection(int collectionId)
    {
        for (int i = 0; i < collections.Length; i++)
        {
            if (collections[i].CollectionId == collectionId)
            {
                return collections[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Items with CollectionId 0 join no collection, and ids that have no collection are ignored.
    /// Each collection's items list is appended to in ItemList order.
    /// </summary>
    void InitCollections()
    {
        for (int i = 0; i < ItemList.Length; i++)
        {
            ItemData iData = ItemList[i];
            if (iData==null)
            {
                continue;
            }
            if (iData.CollectionId != 0)
            {
                CollectionData cData = GetCollection(iData.CollectionId);
                if (cData != null)
                {
                    cData.items.Add(iData);
                }
            }
        }
        // Sorting
        System.Array.Sort(collections, delegate( CollectionData collection1, CollectionData collection2 ) { return collection1.order.CompareTo(collection2.order); } );
    }

    /// <summary>
    /// Uses ordinal, case-sensitive string equality; results follow the sorted collections array.
    /// </summary>
    public List<CollectionData> GetCategoryCollections(string category) {
        List< CollectionData > result = new List< CollectionData >();
        for (int i = 0; i < collections.Length; i++) {
            if (collections[i].category==category) {
                result.Add( collections[i] );
            }
        }
        return result;
    }

    /// <summary>
    /// Each check overwrites the previous one, so the last match wins: Red over Purple over Blue
    /// over Common. An item tagged both COLOR_Blue and COLOR_Red gets Item_Background_Red.
    /// </summary>
    public string GetMainBackgroundPictureName(ItemData item)
    {
        string name = "Item_Background_Common";
        if (item.RelatesToCategory("COLOR_Blue"))
        {
            name = "Item_Background_Blue";
        }
        if(item.RelatesToCategory("COLOR_Purple"))
        {
            name = "Item_Background_Purple";
        }
        if (item.RelatesToCategory("COLOR_Red"))
        {
            name = "Item_Background_Red";
        }

        return name;
    }

    /// <summary>
    /// Same precedence as the main background: Red, then Purple, then Blue, else Common.
    /// </summary>
    public string GetPowerBackgroundPictureName(ItemData item)
    {
        string name = "Power_Background_Common";
        if (item.RelatesToCategory("COLOR_Blue"))
        {
            name = "Power_Background_Blue";
        }
        if (item.RelatesToCategory("COLOR_Purple"))
        {
            name = "Power_Background_Purple";
        }
        if (item.RelatesToCategory("COLOR_Red"))
        {
            name = "Power_Background_Red";
        }

        return name;
    }

    /// <summary>
    /// The last match wins: EPIC over RARE over UNCOMMON, else Common.
    /// </summary>
    public string GetPowerFramePictureName(ItemData item)
    {
        string name = "Power_Frame_Common";
        if (item.RelatesToCategory("UNCOMMON"))
        {
            name = "Power_Frame_Uncommon";
        }
        if (item.RelatesToCategory("RARE"))
        {
            name = "Power_Frame_Rare";
        }
        if (item.RelatesToCategory("EPIC"))
        {
            name = "Power_Frame_Epic";
        }
        return name;
    }

    /// <summary>
    /// Same rarity precedence as the power frame.
    /// </summary>
    public string GetMainFramePictureName(ItemData item)
    {
        string name = "Item_Frame_Common";
        if (item.RelatesToCategory("UNCOMMON"))
        {
            name = "Item_Frame_Uncommon";
        }
        if (item.RelatesToCategory("RARE"))
        {
            name = "Item_Frame_Rare";
        }
        if (item.RelatesToCategory("EPIC"))
        {
            name = "Item_Frame_Epic";
        }
        return name;
    }

    /// <summary>
    /// Has no EPIC tier, so an item tagged only EPIC gets Attach_Frame_Common.
    /// </summary>
    public string GetSmallFramePictureName(ItemData item)
    {
        string name = "Attach_Frame_Common";
        if (item.RelatesToCategory("UNCOMMON"))
        {
            name = "Attach_Frame_Uncommon";
        }
        if (item.RelatesToCategory("RARE"))
        {
            name = "Attach_Frame_Rare";
        }
        return name;
    }

    /// <summary>
    /// Same rarity precedence as the other frames.
    /// </summary>
    public string GetHeaderFramePictureName(ItemData item)
    {
        string name = "Item_Header_Common";
        if (item.RelatesToCategory("UNCOMMON"))
        {
            name = "Item_Header_Uncommon";
        }
        if (item.RelatesToCategory("RARE"))
        {
            name = "Item_Header_Rare";
        }
        if (item.RelatesToCategory("EPIC"))
        {
            name = "Item_Header_Epic";
        }
        return name;
    }

    /// <summary>
    /// The last match wins: RANKX over RANKA over RANKB, and C when none match.
    /// </summary>
    public string GetRankPictureName(ItemData item)
    {
        string name = "Class_C_Small";
        if (item.RelatesToCategory("RANKB"))
        {
            name = "Class_B_Small";
        }
        if (item.RelatesToCategory("RANKA"))
        {
            name = "Class_A_Small";
        }
        if (item.RelatesToCategory("RANKX"))
        {
            name = "Class_X_Small";
        }
        return name;
    }
    /// <summary>
    /// Same rank precedence as the small picture.
    /// </summary>
    public string GetRankBigPictureName(ItemData item)
    {
        string name = "Class_C_Big";
        if (item.RelatesToCategory("RANKB"))
        {
            name = "Class_B_Big";
        }
        if (item.RelatesToCategory("RANKA"))
        {
            name = "Class_A_Big";
        }
        if (item.RelatesToCategory("RANKX"))
        {
            name = "Class_X_Big";
        }
        return name;
    }

    /// <summary>
    /// An else-if chain, so the first match wins, giving the same Red, Purple, Blue precedence as
    /// the background getters. Blue is RGB 67, 173, 255 scaled to the 0–1 range.
    /// </summary>
    public Color GetItemPowerColor(ItemData item)
    {
        Color color;
        if (item.RelatesToCategory("COLOR_Red"))
        {
           color = Color.red;
        }
        else if (item.RelatesToCategory("COLOR_Purple"))
        {
            color = Color.magenta;
        }
        else if (item.RelatesToCategory("COLOR_Blue"))
        {
            color = new Color(67.0f/255.0f, 173.0f/255.0f, 1.0f);
        }
        else
        {
            color = Color.white;
        }
        return color;
    }

    /// <summary>
    /// Only GUNS items get a name; anything else returns an empty string. The first subtype matched
    /// in the listed order picks the localization key, and a gun with no listed subtype gets "GUN".
    /// </summary>
    public string GetItemTypeName(ItemData item)
    {
        string itemname = string.Empty;
        if (item.RelatesToCategory("GUNS"))
        {
            if (item.RelatesToCategory("beam"))
            {
                itemname = Localization.instance.Get("beam");
            }
            else if (item.RelatesToCategory("chain"))
            {
                itemname = Localization.instance.Get("chain");
            }
            else if (item.RelatesToCategory("flame"))
            {
                itemname = Localization.instance.Get("flame");
            }
            else if (item.RelatesToCategory("homing"))
            {
                itemname = Localization.instance.Get("homing");
            }
            else if (item.RelatesToCategory("laser"))
            {
                itemname = Localization.instance.Get("laser");
            }
            else if (item.RelatesToCategory("rifle"))
            {
                itemname = Localization.instance.Get("rifle");
            }
            else if (item.RelatesToCategory("pistol"))
            {
                itemname = Localization.instance.Get("pistol");
            }
            else if (item.RelatesToCategory("rocket"))
            {
                itemname = Localization.instance.Get("rocket");
            }
            else if (item.RelatesToCategory("shotgun"))
            {
                itemname = Localization.instance.Get("shotgun");
            }
            else if (item.RelatesToCategory("special"))
            {
                itemname = Localization.instance.Get("special");
            }
            else if (item.RelatesToCategory("spread"))
            {
                itemname = Localization.instance.Get("spread");
            }
            else
            {
                itemname = Localization.instance.Get("GUN");
            }
        }

        return itemname;
    }

    /// <summary>
    /// GUNS and ARMOR items report their second category when there is one, otherwise their first.
    /// Other items report their first category, or "Unknown" when they have none. Example:
    /// categories {"GUNS", "rifle"} gives "rifle".
    /// </summary>
    public static string GetItemTypeId(ItemData item)
    {
        string itemtype = "Unknown";
        if (item.RelatesToCategory("GUNS") || item.RelatesToCategory("ARMOR"))
        {
            if (item.categories.Length > 1)
            {
                itemtype = item.categories[1];
            }
            else
            {
                itemtype = item.categories[0];
            }
        }
        else if (item.categories.Length > 0)
        {
            itemtype = item.categories[0];
        }

        return itemtype;
    }

//Android IAPs
    public ItemData GetAndroidIap(string id) {
        // Exact, case-sensitive comparison against the clones' store-derived ids.
        if (androidIaps != null) {
            for (int i = 0; i < androidIaps.Count; i++) {
                if (id == androidIaps[i].itemId) {
                    return androidIaps[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// First records store prices in GameApp.iapPrices, then rebuilds all four Android lists from
    /// scratch and fills them with clones of catalog items, one per matched recommendation.
    /// </summary>
    public void InitAndroidIaps() {
        //adding all skus to the prices dictionary
        IList<ItemDescription> sublist = Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.GetItems();
        foreach (ItemDescription id in sublist) {
            string resumed = GameApp.UnResumeIapId(id.SKU);

            // Only the first price seen for each unresumed id is kept; later duplicates are
            // ignored.
            if (!GameApp.iapPrices.ContainsKey(resumed)) {
                string price = id.Price;
                // A price string without "$" has its first character removed; one containing "$"
                // is stored whole.
                if (!price.Contains("$")) {
                    price = price.Substring(1);
                }
                Debug.Log("akt, adding sku " + resumed + " with price " + price);
                GameApp.iapPrices.Add(resumed, price);
            }

        }

        androidHC = new List<ItemData>();
        androidSC = new List<ItemData>();
        androidSub = new List<ItemData>();
        androidIaps = new List<ItemData>();

        // Candidates are IAPS items tagged HC or SC whose product GameApp reports as available.
        List<ItemData> hcList = GetFilteredItems(HCItemFilter);
        List<ItemData> scList = GetFilteredItems(SCItemFilter);

        // Plan names mapped to fragments of catalog item ids; a candidate matches when its itemId
        // contains the fragment.
        Dictionary<string, string> subIaps = new Dictionary<string, string>();
        subIaps.Add("iap sub - 4.99","hc_1");
        subIaps.Add("iap sub - 9.99","hc_2");
        subIaps.Add("iap sub - 19.99","hc_3");
        subIaps.Add("iap sub - 29.99","hc_4");
        subIaps.Add("iap sub - 49.99","hc_5");
        subIaps.Add("iap sub - 99.99","hc_6");

        
        
        // Recommendation item names mapped to id fragments; the first candidate in hcList, then
        // scList, whose id contains the fragment is cloned.
        Dictionary<string, string> iaps = new Dictionary<string, string>();
        iaps.Add("iap_hc_1","hc_1");
        iaps.Add("iap_hc_2","hc_2");
        iaps.Add("iap_hc_3","hc_3");

        //new hard iaps
        iaps.Add("iap_hc_4","hc_4");
        iaps.Add("iap_hc_5","hc_5");
        iaps.Add("iap_hc_6","hc_6");

        iaps.Add("iap_sc_1","sc_1");
        iaps.Add("iap_sc_2","sc_2");
        iaps.Add("iap_sc_3","sc_3");

        //new soft iaps
        iaps.Add("iap_sc_4","sc_4");
        iaps.Add("iap_sc_5","sc_5");
        iaps.Add("iap_sc_6","sc_6");

        // The HC clone gets the resumed store SKU as its id, the recommendation name as its name,
        // and a Hard price parsed from m_displayUrl.
        if (GWalletHelper.IsIAPRecommendationAvailable()) {
            for (int i = 0; i < GWalletHelper.iap_recommendations.Length; ++i) {
                GWIAPRecommendation_Unity iap = GWalletHelper.iap_recommendations[i];
                int j = 0;
                for (; j < hcList.Count; j++) {
                    if( iaps.ContainsKey(iap.m_itemName) && hcList[j].itemId.Contains(iaps[iap.m_itemName])) {
                        ItemData item = Instantiate(hcList[j]) as ItemData;
                        item.itemId = GameApp.ResumeIapId(iap.m_storeSkuCode);
                        item.itemName = iap.m_itemName;
                        // Convert.ToInt32 throws when m_displayUrl is not an integer string and
                        // gives 0 for null.
                        item.BuyPrice.Hard = System.Convert.ToInt32(iap.m_displayUrl);
                        androidHC.Add(item);
                        androidIaps.Add(item);
                        break;
                    }
                }

                // j stops below the count only when the loop broke on a match; skipping then
                // ensures each recommendation produces at most one clone.
                if (j < hcList.Count) {
                    continue;
                }

                j = 0;
                for (; j < scList.Count; j++) {
                    if (iaps.ContainsKey(iap.m_itemName) && scList[j].itemId.Contains(iaps[iap.m_itemName])) {
                        
                        ItemData item = Instantiate(scList[j]) as ItemData;
                        // Unlike the HC branch, the SC clone keeps the raw store SKU as its id.
                        item.itemId = iap.m_storeSkuCode;
                        item.itemName = iap.m_itemName;
                        item.BuyPrice.Soft = System.Convert.ToInt32(iap.m_displayUrl);
                        androidSC.Add(item);
                        androidIaps.Add(item);
                        break;
                    }
                }
            }
        }
        
        // Subscriptions are built only when the plugin supports them and recommendations exist;
        // each clone takes the source item's BuyPrice.
        if (AInAppPurchase.IsSubscriptionSupported && GWalletHelper.IsSubscriptionRecommendationAvailable()) {
            for (int i = 0; i < GWalletHelper.subscription_recommendations.Length; ++i) {
                GWSubscriptionRecommendation_Unity iap = GWalletHelper.subscription_recommendations[i];

                for (int j = 0; j < hcList.Count; j++) {
                    if(subIaps.ContainsKey(iap.m_planName) && hcList[j].itemId.Contains(subIaps[iap.m_planName])) {
                      
                        ItemData item = Instantiate(hcList[j]) as ItemData;
                        item.itemId = iap.m_storeSkuCode;
                        item.itemName = iap.m_planName;
                        item.BuyPrice = hcList[j].BuyPrice;
                        androidSub.Add(item);
                        androidIaps.Add(item);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each list getter returns null until InitAndroidIaps has run.
    /// </summary>
    public List<ItemData> GetAndroidHC() {
        return androidHC;
    }

    public List<ItemData> GetAndroidSC() {
        return androidSC;
    }

    public List<ItemData> GetAndroidSub() {
        return androidSub;
    }

    /// <summary>
    /// Used through GetFilteredItems in InitAndroidIaps; SCItemFilter differs only in requiring SC
    /// instead of HC.
    /// </summary>
    private bool HCItemFilter(ItemData item) {
        return item.RelatesToCategory("IAPS") && item.RelatesToCategory("HC") && GameApp.Instance.ProductIsAvailable(item.itemId);
    }

    private bool SCItemFilter(ItemData item) {
        return item.RelatesToCategory("IAPS") && item.RelatesToCategory("SC") && GameApp.Instance.ProductIsAvailable(item.itemId);
    }
    #endregion
}
