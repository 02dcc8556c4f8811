// Stand-in for NGUI 2.x UIWidget: keeps a widget's colour, alpha, pivot, depth and material; draws nothing.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Material mMat;
	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth = 0;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Transform cachedTransform { get { return transform; } }

	public virtual Material material { get { return mMat; } set { mMat = value; } }

	/// <summary>The material's main texture, as NGUI 2.x reads it.</summary>
	public virtual Texture mainTexture { get { Material mat = material; return mat != null ? mat.mainTexture : null; } }

	/// <summary>NGUI snaps the widget to whole pixels; with nothing drawn there is nothing to snap.</summary>
	public virtual void MakePixelPerfect() { }
}
