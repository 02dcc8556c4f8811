using UnityEngine;

#if !UNITY_XBOX360
public class LevelController : MonoBehaviour
{
	[System.Serializable]
	public class LevelItem
	{
		public GameObject subject; 	//!< if null, we'll use this object for our subject
		public string componentName; //!< component to gain access to
		public string fieldName; 	 //!< parameter to change
		public string[] fieldValue;  //!< values to set the parameter to depending upon level
		
		public void ApplyLevel(int level)
		{
			if(subject != null && level < fieldValue.Length)
			{
				AssetOverrides.ProcessComponent(subject, componentName, fieldName, fieldValue[level]);
			}
		}
	}
	
	void Awake()
	{
		for(int i = 0; i < levelItem.Length; ++i)
		{
			if(levelItem[i].subject == null)
				levelItem[i].subject = this.gameObject;
			levelItem[i].ApplyLevel(level);
		}
		
		level0 = level;
	}
	
	// Update is called once per frame
	void Update ()
	{
		ApplyLevel();
	}
	
	public void ApplyLevel()
	{
		if(level0 != level)
		{
			for(int i = 0; i < levelItem.Length; ++i)
			{
				levelItem[i].ApplyLevel(level);
			}
			
			level0 = level;
		}
	}
	
	public int level;
	public LevelItem[] levelItem;
	private int level0;
}
#endif
