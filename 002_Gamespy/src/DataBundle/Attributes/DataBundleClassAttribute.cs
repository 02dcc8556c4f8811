using System;

namespace DataBundle.Attributes
{
	/// <summary>
	/// Marks a class as the schema of a data bundle's rows.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataBundleClassAttribute : Attribute
	{
	}
}
