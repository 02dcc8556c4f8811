using UnityEngine;

public static class ObjectUtils
{
	/// <summary>
	/// Destroys the object at once; one that is null or already destroyed is left alone.
	/// </summary>
	public static void DestroyImmediate(Object obj)
	{
		if (obj != null)
		{
			Object.DestroyImmediate(obj);
		}
	}
}
