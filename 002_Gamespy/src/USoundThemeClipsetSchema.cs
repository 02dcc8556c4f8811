/*
 * Declares one data bundle row that pairs an integer key with an audio clip.
 */
using UnityEngine;
using DataBundle.Attributes;

[DataBundleClass]
public class USoundThemeClipsetSchema
{
	[DataBundleKey(),DataBundleField(ColumnWidth = 200)]
	public int UnimportantKey;
	[DataBundleField(ColumnWidth = 400)]
	public AudioClip audioClip;



}
