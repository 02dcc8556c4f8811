/*
 * Static helpers that hold the prefab names for the player, AI and remote characters, load
 * per-character skin textures from Resources, and pick the other character type. Each texture
 * getter builds a path from a fixed root, a folder per character and a part name. Types other than
 * Percy and Francis yield null without calling Resources.Load.
 */
using UnityEngine;

public class BroCharacterManager
{
	public static readonly string PlayerPrefab = "Bro_1_HQ";
	public static readonly string NPCPrefab = "Bro_1_HQ_AI";
	public static readonly string RemotePrefab = "Bro_1_HQ_Remote";
	
	public static Texture GetHeadTexture( BroCharacterType broCharacter )
	{
		Texture texture = null;
		string location = "BroCharacter/";
		switch( broCharacter )
		{
		case BroCharacterType.Percy:
			location += "Percy/";
			break;
		case BroCharacterType.Francis:
			location += "Francis/";
			break;
		default:
			// Nulling the path marks an unknown type, so the load below is skipped and null is
			// returned.
			location = null;
			break;
		}
		if( location != null )
		{
			// Example: Percy gives the path BroCharacter/Percy/BroSkin_Head.
			location += "BroSkin_Head";
			// Resources.Load returns null when nothing is at the path, so a missing asset also
			// returns null.
			texture = (Texture2D)Resources.Load( location, typeof( Texture2D ) );
		}
		
		return texture;
	}
	public static Texture GetTorsoTexture( BroCharacterType broCharacter )
	{
		Texture texture = null;
		string location = "BroCharacter/";
		switch( broCharacter )
		{
		case BroCharacterType.Percy:
			location += "Percy/";
			break;
		case BroCharacterType.Francis:
			location += "Francis/";
			break;
		default:
			location = null;
			break;
		}
		if( location != null )
		{
			// Example: Francis gives BroCharacter/Francis/BroSkin_Torso.
			location += "BroSkin_Torso";
			texture = (Texture2D)Resources.Load( location, typeof( Texture2D ) );
		}

		return texture;
	}
	public static Texture GetLegTexture( BroCharacterType broCharacter )
	{
		Texture texture = null;
		string location = "BroCharacter/";
		switch( broCharacter )
		{
		case BroCharacterType.Percy:
			location += "Percy/";
			break;
		case BroCharacterType.Francis:
			location += "Francis/";
			break;
		default:
			location = null;
			break;
		}
		if( location != null )
		{
			// Example: Percy gives BroCharacter/Percy/BroSkin_Legs.
			location += "BroSkin_Legs";
			texture = (Texture2D)Resources.Load( location, typeof( Texture2D ) );
		}
		
		return texture;
	}
	
	/// <summary>
	/// Swaps Percy and Francis; any other type maps to Francis.
	/// </summary>
	public static BroCharacterType GetDifferentCharacter( BroCharacterType broCharacter )
	{
		switch( broCharacter )
		{
		case BroCharacterType.Francis:
			return BroCharacterType.Percy;
		case BroCharacterType.Percy:
			return BroCharacterType.Francis;
		default:
			return BroCharacterType.Francis;
		}
	}
}
