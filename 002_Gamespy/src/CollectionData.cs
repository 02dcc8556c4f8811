/*
 * Holds one serializable collection record with its export id, bonus entries and display fields,
 * plus a cached integer id derived from the export id, a main stat defaulting to "DEF", and a
 * bonus lookup by stat name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CollectionData
{
	[Serializable]
	public class BonusData
	{
		public string bonusName;
		public float bonusValue;
	}
	public string collectionExportId;
	[NonSerialized]
	private int collectionId;
	[NonSerialized]
	public List<ItemData> items = new List<ItemData>();
	
	public BonusData[] bonusData;
	public string campaign;
	public string collectionName;
	public string category;
    public string mainStat;
	public int order;
	public int CollectionId
	{
		get
		{
			// Zero doubles as "not computed yet", so an export id whose hash is zero is rehashed
			// on every read.
			if (this.collectionId == 0 && !string.IsNullOrEmpty(this.collectionExportId))
			{
				this.collectionId = this.collectionExportId.GetHashCode();
			}
			return this.collectionId;
		}
	}

    public string MainStat
    {
        get
        {
            if(string.IsNullOrEmpty(mainStat))
            {
                return "DEF";
            }
            return mainStat;
        }
    }

	public float GetStatValue(string stat)
	{
		if (this.bonusData == null)
		{
			return 0f;
		}
		// Linear scan where the first matching name wins; an unknown stat or a null array yields
		// 0.
		for (int i = 0; i < this.bonusData.Length; i++)
		{
			if (this.bonusData[i].bonusName == stat)
			{
				return this.bonusData[i].bonusValue;
			}
		}
		return 0f;
	}
}
