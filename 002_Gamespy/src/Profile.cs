using UnityEngine;

/// <summary>
/// This class is meant to define the basic behaviour and properties of a profile.
/// At this moment (11th October 2013), we've got separated profiles (LocalProfile and RemoteProfile), 
/// and we need to provide an interface to manage them transparently.
/// In the very close future profiles system will suffer a costumization process that will add new 
/// subclasses to this basic one.
/// Anyway, this class should mean that a profile class represents a unique information unit serving 
/// to store progress about a player.
/// 
/// Besides, a user can represents both types of profiles at the same time so separation isn't allowed.
/// </summary>

public abstract class Profile {
	//Integration attributes names
	protected static readonly string ATTR_VERSION = "Version";
	protected static readonly string ATTR_LEVEL = "Level";
	protected static readonly string ATTR_BRO_CHARACTER = "BroCharacter";
	protected static readonly string ATTR_COLLECTED_HEALTH = "CollectedHealth";
	protected static readonly string ATTR_COLLECTED_SPEED = "CollectedSpeed";
	protected static readonly string ATTR_COLLECTED_DEFENSE = "CollectedDefense";
	protected static readonly string ATTR_COLLECTED_HEALTH_NEW = "IncludeLevelHP";

	protected static readonly int CURRENT_PROFILE_VERSION = 3;

	//Instance variables
	protected int level;
	protected BroCharacterType broCharacter;
	protected InventoryManager inventory;
	protected float collectedHealth;
	protected float collectedSpeed;
	protected float collectedDefense;

	//Public properties

	/// <summary>
	/// Gets or sets the current level of this profile (last completed level).
	/// </summary>
	/// <value>The level.</value>
	public int Level {
		get {
			return level;
		}
		set {
			level = value;
		}
	}

	public BroCharacterType BroCharacter {
		get {
			return broCharacter;
		}
	}

	public InventoryManager Inventory {
		get {
			return inventory;
		}
	}

	//Constructor
	/// <summary>
	/// Initializes a new instance of the <see cref="Profile"/> class.
	/// </summary>
	public Profile() {
		this.level = 0;
		this.broCharacter = BroCharacterType.None;
		ItemDataManager itemDataManager = GameApp.Instance.ItemDataManager;
		inventory = new InventoryManager(itemDataManager);
		collectedHealth = 0;
		collectedSpeed = 0;
		collectedDefense = 0;
	}

	//Profile interrogation concrete common methods

	/// <summary>
	/// Gets the amount collected for the given stat.
	/// </summary>
	/// <returns>The collected stat.</returns>
	/// <param name="stat">Stat.</param>
	public float GetCollectedStat(string stat) {
		if(stat == "DEF")
			return collectedDefense;
		else if(stat == "HPB")
			return collectedHealth;
		else if(stat == "SPD")
			return collectedSpeed;
		return 0;
	}

	/// <summary>
	/// Values accumulate and unknown keys are ignored, so a typo in the key silently drops the
	/// bonus.
	/// </summary>
	public void AddStat(string stat, float value) {
		if(stat == "DEF")
			collectedDefense += value;
		else if(stat == "HPB")
			collectedHealth += value;
		else if(stat == "SPD")
			collectedSpeed += value;
	}

	//Profile integration methods
	/// <summary>
	/// Loads the profile.
	/// </summary>
	/// <returns>The profile.</returns>
	/// <param name="user">User.</param>
	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user){
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		// A mismatched version stops loading here, so every field keeps its prior value and the
		// caller sees AttributeValueOutOfRange.
		int version = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_VERSION, GServeUtil.COLLECTION_SUMMARY, 0, ref ec);
		if(version != CURRENT_PROFILE_VERSION){
			ec = WELBELIXAttribute.ErrorCode.AttributeValueOutOfRange; //nãmas apropriado, mas resolve-se com o teste a seguir
			return ec;
		}
		
		this.level = (int) GServeUtil.GetIntegerAttributeValue(user, ATTR_LEVEL, GServeUtil.COLLECTION_SUMMARY, 0, ref ec);
		
		if(ec == WELBELIXAttribute.ErrorCode.None){
			// An empty or unknown name leaves broCharacter unchanged and turns the result into
			// AttributeValueInvalid, which also skips the inventory load.
			if(SetBroCharacter(GServeUtil.GetStringAttributeValue(user, ATTR_BRO_CHARACTER, GServeUtil.COLLECTION_SUMMARY, string.Empty, ref ec))){

			}
			else {
				ec = WELBELIXAttribute.ErrorCode.AttributeValueInvalid;
			}
		}

		//GSs may or may not have an equipment collection
		//if it exists load it up
		if(ec == WELBELIXAttribute.ErrorCode.None) {
			ec = inventory.LoadProfile(user, user.IsLocalUser());
		}

		// These reads run even when an earlier step set ec to an error, so the stat fields are
		// overwritten regardless of the inventory or character result.
		collectedHealth = GServeUtil.GetFloatAttributeValue(user, ATTR_COLLECTED_HEALTH, GServeUtil.COLLECTION_SUMMARY, 0f, ref ec);
		collectedSpeed = GServeUtil.GetFloatAttributeValue(user, ATTR_COLLECTED_SPEED, GServeUtil.COLLECTION_SUMMARY, 0f, ref ec);
		collectedDefense = GServeUtil.GetFloatAttributeValue(user, ATTR_COLLECTED_DEFENSE, GServeUtil.COLLECTION_SUMMARY, 0f, ref ec);
		// Profiles saved before this flag existed did not include the level's HP in
		// collectedHealth, so it is added once here; SaveProfile always writes the flag as true,
		// so the next load skips the addition.
		bool collectedHpNew = GServeUtil.GetBoolAttributeValue(user, ATTR_COLLECTED_HEALTH_NEW, GServeUtil.COLLECTION_SUMMARY, false, ref ec);
		if(!collectedHpNew) {
			collectedHealth += SingletonClass<LevelData>.Instance.GetHPForLevel(Level);
		}
		return ec;
	}

	/// <summary>
	/// Saves the profile.
	/// </summary>
	/// <param name="user">User.</param>
	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user){
		
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		GServeUtil.SetIntegerAttributeValue(user, ATTR_VERSION, CURRENT_PROFILE_VERSION, GServeUtil.COLLECTION_SUMMARY, ref ec);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_LEVEL, level, GServeUtil.COLLECTION_SUMMARY, ref ec);
		GServeUtil.SetStringAttributeValue(user, ATTR_BRO_CHARACTER, broCharacter.ToString(), GServeUtil.COLLECTION_SUMMARY, ref ec);
		// The inventory is only saved when version, level and character were written without
		// error; the stat attributes below are written either way.
		if(ec == WELBELIXAttribute.ErrorCode.None) {
			ec = inventory.SaveProfile(user);
		}

		GServeUtil.SetFloatAttributeValue(user, ATTR_COLLECTED_HEALTH, collectedHealth, GServeUtil.COLLECTION_SUMMARY, ref ec);
		GServeUtil.SetFloatAttributeValue(user, ATTR_COLLECTED_SPEED, collectedSpeed, GServeUtil.COLLECTION_SUMMARY, ref ec);
		GServeUtil.SetFloatAttributeValue(user, ATTR_COLLECTED_DEFENSE, collectedDefense, GServeUtil.COLLECTION_SUMMARY, ref ec);
		// Marks the saved collectedHealth as already including the level HP, so LoadProfile must
		// not add it again.
		GServeUtil.SetBoolAttributeValue(user, ATTR_COLLECTED_HEALTH_NEW, true, GServeUtil.COLLECTION_SUMMARY, ref ec);
		return ec;
	}
	
	/// <summary>
	/// Resets this profile to a new, empty state.
	/// </summary>
	public virtual void SetupNewProfile(){
		this.level = 0;
		this.broCharacter = BroCharacterType.None;
		ItemDataManager itemDataManager = GameApp.Instance.ItemDataManager;
		inventory = new InventoryManager(itemDataManager);
		collectedHealth = 0;
		collectedSpeed = 0;
		collectedDefense = 0;
	}
	
	/// <summary>
	/// Recreates a remote profile loading the JSON string from the stream instead of the database.
	/// </summary>
	public static RemoteProfile ProfileFromJsonString(string buffer){
		// The rebuilt profile is always a RemoteProfile, whatever kind of profile produced the
		// string.
		WELBELIXRemoteUser user = WELBELIXRemoteUser.GetUserFromStream(buffer);
		return new RemoteProfile(user, null);
	}

	public bool IsBroCharacterSet()
	{
		return (this.broCharacter != BroCharacterType.None);
	}

	public void SetBroCharacter(BroCharacterType broCharacter) {
		this.broCharacter = broCharacter;
	}

	public bool SetBroCharacter(string broCharacterString)
	{
		bool successful = false;

		// Only exact, case-sensitive enum names are accepted, so Enum.Parse below cannot throw for
		// a string that passed this check.
		string[] broCharacterNames = System.Enum.GetNames(typeof(BroCharacterType));
		foreach (string broChar in broCharacterNames)
		{
			if (broCharacterString.Equals(broChar))
			{
				successful = true;
				break;
			}
		}

		// DO NOT MOVE THIS INSIDE LOOP ABOVE IN HOPE OF SPEED UP - WRONGNESS SHOULD ALWAYS BE CORRECTED, NOT SKIPPED
		if (successful)
		{
			this.broCharacter = (BroCharacterType)System.Enum.Parse(typeof(BroCharacterType),broCharacterString);
		}

		return successful;
	}

	public void EquipBroLoadout(GameObject bro)
	{
		// The armor is set only when the bro has an ArmorManager; the inventory loadout is
		// equipped in either case.
		ArmorManager armor = bro.GetComponent<ArmorManager>();
		if (armor)
		{
			armor.SetBroCharacter(broCharacter);
		}
		Inventory.EquipBroLoadout(bro);
	}

	public static string LoadLevelAttr(WELBELIXUser user) {
		string level = "-";
		if(user != null){
			WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
			int retrievedLevel = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_LEVEL, GServeUtil.COLLECTION_SUMMARY, 0, ref ec);
			// The stored level is zero-based, so a stored 0 is shown as "1"; any read error leaves
			// the "-" placeholder.
			if(ec == WELBELIXAttribute.ErrorCode.None){ //standard behaviour assumes that level 1 has a zero there which would make no sense for our purpose
				retrievedLevel++;
				level = retrievedLevel.ToString();
			}
		}
		return level;
	}
	
	public static string LoadLastPlayedAttr(WELBELIXUser user) {
		string last_played = "-";
		
		if(user != null){
			// The uploaded timestamp is taken as milliseconds since the Unix epoch in UTC, for
			// example 86400000 shows as 2 January 1970 converted to local time.
			System.DateTime epochTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return epochTime.AddMilliseconds(user.GetLastUploadedTimestamp()).ToLocalTime().ToString();
		}
		return last_played;
	}

	public virtual Texture2D GetProfilePic(){ 
		return null;
	}

	// Serialization/deserialization
	public abstract bool GServeDataExists();
	public abstract string ProfileToJsonString();
	
}
