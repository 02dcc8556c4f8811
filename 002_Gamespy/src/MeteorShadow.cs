/*
 * Keeps a shadow object pinned at a fixed ground pose under a falling Bullet, and sizes it by the
 * Bullet's height above that pose. It calls the Bullet's impact below one unit. Init spawns the
 * shadow from the template as a child. When there is no Bullet, Init samples the nav mesh for the
 * pose; otherwise StaticPos and StaticRot are set from outside. LateUpdate rewrites the shadow's
 * world pose every frame.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/MeteorShadow")]
public class MeteorShadow : Shadow
{    
    public Vector3 StaticPos
    {
        get { return staticPos; }
        // Adds the inherited groundOffset, so the getter returns the raised position.
        set { staticPos = value + new Vector3(0, groundOffset, 0); }
    }

    public Quaternion StaticRot
    {
        get { return staticRot; }
        set { staticRot = value; }
    }


    Bullet meteor;

    Vector3 staticPos;
    Quaternion staticRot;

    // Update is called once per frame
    void LateUpdate()
    {
        if (shadow)
        {
            // Do not move this over the walls, so the shadow info is stored in the Start() call
            shadow.transform.position = staticPos;
            shadow.transform.rotation = staticRot;

            // Height & scale
            float curHeight = meteor ? meteor.transform.position.y - staticPos.y : 0.0f;
            // Run impact test
            if (meteor && curHeight < 1.0f)
            {
                meteor.OnImpact();
            }

            // Height over dynamicHeightMax, clamped to 0..1, chooses the scale. For example,
            // height 5 with a max of 10 gives scaleMin plus half the range.
            float heightFraction = curHeight / dynamicHeightMax;
            if (heightFraction > 1.0f)
                heightFraction = 1.0f;
            if (heightFraction < 0.0f)
                heightFraction = 0.0f;

            shadow.transform.localScale = (scaleMin + heightFraction * (scaleMax - scaleMin)) * Vector3.one;
            
        }

        // Picks up a Bullet added after Init, so later frames can track it.
        if (!meteor)
            meteor = GetComponent<Bullet>();
    }
    public void VerifyInit()
    {
        if (!initialized)
            Init();
    }

    // Set up shadow
    protected override void Init()
    {
        if (!initialized)
        {
            meteor = GetComponent<Bullet>();
            if (shadowTemplate)
            {
                shadow = Loader.Instance.InstantiateObject(shadowTemplate) as GameObject;
                QualityManager.Instance.Process(shadow);
                shadow.transform.parent = gameObject.transform;
                shadowMeshRenderer = shadow.GetComponent<MeshRenderer>();
                if (shadowMeshRenderer)
                {
                }

                if (!meteor)
                {
                    NavMeshHit hit;
                    NavMesh.SamplePosition(transform.position, out hit, 10.0f, EnvironmentManager.Instance.WalkableMask);
                    if (hit.hit)
                    {
                        staticPos = hit.position;
                        staticRot = Quaternion.LookRotation(Vector3.left, hit.normal);
                    }

                }

                shadow.active = enabled;
            }
            initialized = true;
        }
    }
}
