using System;

namespace DataBundle.Attributes
{
	/// <summary>
	/// Marks a field as a column of a data bundle row, shown ColumnWidth wide in the editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DataBundleFieldAttribute : Attribute
	{
		public int ColumnWidth;
	}
}
