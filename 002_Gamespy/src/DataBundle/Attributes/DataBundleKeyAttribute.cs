using System;

namespace DataBundle.Attributes
{
	/// <summary>
	/// Marks the field that keys a data bundle row.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DataBundleKeyAttribute : Attribute
	{
	}
}
