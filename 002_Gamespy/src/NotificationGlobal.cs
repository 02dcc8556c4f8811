using UnityEngine;

/// <summary>
/// Keeps the first instance across scene loads; any later copy destroys itself in Start.
/// </summary>
public class NotificationGlobal : MonoBehaviour 
{
    public static bool gm_bFirstActive = false;
	// Use this for initialization
	void Start () 
    {
        if(NotificationGlobal.gm_bFirstActive == false)
        {
            NotificationGlobal.gm_bFirstActive = true;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // Runs even after Destroy was requested; the destroy still happens at the end of the
        // frame.
        DontDestroyOnLoad(this);
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
