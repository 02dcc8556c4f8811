/*
 * Serializable records describing preset characters: each DefaultBro holds stats, armor names, a
 * profile picture and two DefaultBroGun loadouts, and DefaultBroList exposes an array of them for
 * editing in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class DefaultBroGun
{
    public string gun;
    public ShieldRingLayerType barrierColor;
    public string mod1;
    public string mod2;
    public string mod3;
}

[Serializable]
public class DefaultBro
{
    public string   aliasId;
    public int      level;
    public float    defense;
    public float    speed;
    public BroCharacterType    character;
    public string   headArmor;
    public string   torsoArmor;
    public string   legArmor;
    
    public DefaultBroGun gun1;
    public DefaultBroGun gun2;
    public Texture2D profilePic;
}

public class DefaultBroList : MonoBehaviour 
{
    public DefaultBro[]   defaultBro;
}
