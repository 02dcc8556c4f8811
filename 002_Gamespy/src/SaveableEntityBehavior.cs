/*
 * Base for scene objects whose mission state is saved: it caches the profile manager in Awake,
 * reports its Id to mission progress when destroyed, and leaves loading and saving its attribute
 * data to subclasses.
 */
using UnityEngine;

public abstract class SaveableEntityBehavior : MonoBehaviour
{
    protected ProfileManager profileManager;

    // Use this for initialization
    protected void Awake ()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}

    protected int IdFromPos()
    {
        return StringUtils.StableHashCode(gameObject.transform.position.ToString());
    }

    void Start () 
	{

	}


	void Update () 
	{
	
	}

	void OnDestroy()
	{
		profileManager.PlayerProfile.MissionProgress.OnSaveableDestroy(Id());
	}

    public abstract int Id();
    public abstract void LoadMissionProgress(WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error);
    public abstract void SaveMissionProgress(WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error);
}
