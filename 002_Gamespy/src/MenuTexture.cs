using UnityEngine;

/// <summary>
/// A UITexture shown at a size set from code (a profile picture or a rendered alias) rather than
/// at its texture's own size: MakePixelPerfect keeps that size.
/// </summary>
[AddComponentMenu("Scripts/UI/MenuTexture")]
public class MenuTexture : UITexture
{
	[SerializeField]
	private Vector2 size;
	[SerializeField]
	private bool hasSize = false;

	/// <summary>
	/// Sets the widget's size in pixels, which NGUI keeps in the local scale (z stays 1).
	/// </summary>
	public void SetSize(float width, float height)
	{
		size = new Vector2(width, height);
		hasSize = true;
		ApplySize();
	}

	public override void MakePixelPerfect()
	{
		if (hasSize)
			ApplySize();
		else
			base.MakePixelPerfect();
	}

	private void ApplySize()
	{
		cachedTransform.localScale = new Vector3(size.x, size.y, 1f);
	}
}
