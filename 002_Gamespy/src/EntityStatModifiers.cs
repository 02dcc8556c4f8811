/*
 * Holds a set of fractional stat bonuses that can be stacked together and read from or written to
 * a WELBELIXAttribute through GServeUtil. Add compounds another set into this one, and Load and
 * Save map each field to an attribute key named after it.
 */
using UnityEngine;

[System.Serializable]
public class EntityStatModifiers
{
	public float xp;
	public float sc;
	public float points;
	
	public float health;
	public float speed;
	public float score;
	
	public float meleeDamage;
	public float splashDamage;
	public float bulletDamage;
	public float knockBackDamping;
	
	
	public void Add( EntityStatModifiers stats )
	{
		// Bonuses compound multiplicatively: xp 0.1 plus 0.2 gives 0.1 + 1.1*0.2 = 0.32, the same
		// as 1.1*1.2 - 1. A zero in stats leaves the field unchanged.
		xp += ( xp + 1.0f ) * stats.xp;
		sc += ( sc + 1.0f ) * stats.sc;
		points += ( points + 1.0f ) * stats.points;
		health += ( health + 1.0f ) * stats.health;
		speed += ( speed + 1.0f ) * stats.speed;

		splashDamage += ( splashDamage + 1.0f ) * stats.splashDamage;
		meleeDamage += ( meleeDamage + 1.0f ) * stats.meleeDamage;
		bulletDamage += ( bulletDamage + 1.0f ) * stats.bulletDamage;
		knockBackDamping += ( knockBackDamping + 1.0f ) * stats.knockBackDamping;
	}
	
	public void Load( WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error )
	{
		// Missing values default to 0. Every read shares one error reference, and the remaining
		// keys are still read after any earlier call has set it.
		xp = GServeUtil.GetFloatMetaAttributeValue( "xp", attr, 0.0f, ref error );
		sc = GServeUtil.GetFloatMetaAttributeValue( "sc", attr, 0.0f, ref error );
		points = GServeUtil.GetFloatMetaAttributeValue( "points", attr, 0.0f, ref error );
		
		health = GServeUtil.GetFloatMetaAttributeValue( "health", attr, 0.0f, ref error );
		speed = GServeUtil.GetFloatMetaAttributeValue( "speed", attr, 0.0f, ref error );

		meleeDamage = GServeUtil.GetFloatMetaAttributeValue( "meleeDamage", attr, 0.0f, ref error );
		splashDamage = GServeUtil.GetFloatMetaAttributeValue( "splashDamage", attr, 0.0f, ref error );
		bulletDamage = GServeUtil.GetFloatMetaAttributeValue( "bulletDamage", attr, 0.0f, ref error );
		knockBackDamping = GServeUtil.GetFloatMetaAttributeValue( "knockBackDamping", attr, 0.0f, ref error );
	}
	
	public void Save( WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error )
	{
		// Writes the same keys Load reads, so a saved set loads back field for field.
		GServeUtil.SetFloatMetaAttributeValue( "xp", xp, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "sc", sc, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "points", points, attr, ref error );
		
		GServeUtil.SetFloatMetaAttributeValue( "health", health, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "speed", speed, attr, ref error );
		
		GServeUtil.SetFloatMetaAttributeValue( "meleeDamage", meleeDamage, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "splashDamage", splashDamage, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "bulletDamage", bulletDamage, attr, ref error );
		GServeUtil.SetFloatMetaAttributeValue( "knockBackDamping", knockBackDamping, attr, ref error );
	}
}
