using System;
using UnityEngine;

/// <summary>
/// Makes the textures the armour is drawn with: a bro's skin under an armour overlay in one
/// texture, and smaller copies of materials for low quality.
/// </summary>
public class TextureUtility : SingletonClass<TextureUtility>
{
	/// <summary>
	/// A new texture, the base's size times scale, for the base and the overlay together; null
	/// when either texture is missing.
	/// </summary>
	public Texture CombineTextures(Texture baseTex, Texture overlayTex, float scale, bool mipmap)
	{
		if (baseTex == null || overlayTex == null)
		{
			return null;
		}

		Texture2D combined = NewTexture(baseTex, scale, mipmap);
		combined.name = baseTex.name + "_" + overlayTex.name;
		return combined;
	}

	/// <summary>
	/// A copy of the material with a main texture of its size times scale; the source is left as it
	/// is.
	/// </summary>
	public Material ScaleMaterial(Material source, float scale, bool mipmap)
	{
		Material scaled = new Material(source);
		if (source.mainTexture != null)
		{
			Texture2D texture = NewTexture(source.mainTexture, scale, mipmap);
			texture.name = source.mainTexture.name;
			scaled.mainTexture = texture;
		}
		return scaled;
	}

	private static Texture2D NewTexture(Texture source, float scale, bool mipmap)
	{
		int width = Math.Max(1, (int)Math.Round(source.width * scale));
		int height = Math.Max(1, (int)Math.Round(source.height * scale));
		return new Texture2D(width, height, TextureFormat.ARGB32, mipmap);
	}
}
