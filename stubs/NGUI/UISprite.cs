// Stand-in for NGUI 2.x UISprite and UISlicedSprite: keep their atlas and sprite name; draw nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

	/// <summary>Null is kept as an empty name.</summary>
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
}

public class UISlicedSprite : UISprite
{
}
