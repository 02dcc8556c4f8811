/*
 * Serializable holders pair low, medium and high resolution game objects, material arrays and
 * textures, and a particle system with a UV rectangle, so Unity can edit and store them in the
 * inspector; material arrays start with one slot.
 */
using System;
using UnityEngine;

[Serializable]
public class LODObject
{
    public GameObject objectLowRes;
    public GameObject objectMediumRes;
    public GameObject objectHighRes;
}

[Serializable]
public class LODMaterial
{
    public GameObject obj;
    public Material[] materialLowRes = new Material[1];
    public Material[] materialMediumRes = new Material[1];
    public Material[] materialHighRes = new Material[1];
}

[Serializable]
public class LODTexture
{
    public Material mat;
    public Texture textureLowRes;
    public Texture textureMediumRes;
    public Texture textureHighRes;
}

[Serializable]
public class LODParticleMesh
{
    public ParticleSystem particle;
    public float UVX;
    public float UVY;
    public float UVWidth = 1;
    public float UVHeight = 1;
}
