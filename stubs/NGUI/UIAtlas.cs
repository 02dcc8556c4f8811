// Stand-in for NGUI 2.x UIAtlas: the atlas a sprite names, with the names of the sprites it holds (no images, since nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
	}

	/// <summary>The atlas's sprites, as its prefab lists them.</summary>
	[SerializeField] List<Sprite> sprites = new List<Sprite>();

	/// <summary>The sprite of that name, or null when the atlas has none (or the name is empty).</summary>
	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;
		foreach (Sprite s in sprites)
			if (s != null && s.name == name)
				return s;
		return null;
	}
}
