/*
 * Places a rectangle by offsetting its left/top by a pivot fraction of its own size and by an
 * anchor, converting implicitly to a Unity Rect.
 */
using UnityEngine;

public class AnchoredRect 
{
	private float left;
	private float top;
	private float width;
	private float height;
	private float pivotX;
	private float pivotY;
	private float anchorX;
	private float anchorY;
	
	public AnchoredRect(float left, float top, float width, float height, float pivotX, float pivotY, float anchorX, float anchorY)
	{
		this.left = left;
		this.top = top;
		this.width = width;
		this.height = height;
		this.pivotX = pivotX;
		this.pivotY = pivotY;
		this.anchorX = anchorX;
		this.anchorY = anchorY;
	}
	
	public static implicit operator Rect(AnchoredRect srcRect)
	{
		float resultWidth = srcRect.width;
		float resultHeight = srcRect.height;
		// For example, left 10, width 100, pivotX 0.5 and anchorX 200 give 10 − 50 + 200 = 160.
		// The top edge is computed the same way.
		float resultLeft = srcRect.left - (srcRect.pivotX * resultWidth) + srcRect.anchorX;
		float resultTop = srcRect.top - (srcRect.pivotY * resultHeight) + srcRect.anchorY;
		
		return new Rect(resultLeft, resultTop, resultWidth, resultHeight);
	}
}
