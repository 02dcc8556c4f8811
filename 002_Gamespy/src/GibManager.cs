/*
 * Breaks a group of child objects apart and removes them after a fixed life. Explode moves the
 * parent to a position and gives each direct child a rigidbody with random spin and velocity plus
 * drag. From then on, Update counts lifeTime down and blinks every renderer during the last
 * flashDuration seconds. It destroys the whole object when time runs out.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/GibManager")]
public class GibManager : MonoBehaviour
{
    private int gibChildCount;
    private Transform[] gibChild;

    public float velocityRange = 7.50f;
    public float angularVelocityRange = 5.0f;
    public float drag = 1.00f;
    public float angularDrag = 2.00f;

    private bool exploded = false;

    float lifeTime = 5.00f;
    float flashDuration = 2.00f;

    bool visible = true;

    // Use this for initialization
    void Start()
    {

    }
	
    void Update()
    {
        if (exploded)
        {
            lifeTime -= Time.deltaTime;
            if (lifeTime < 0.0f)
            {
                Destroy(gameObject);
                return;
            }

            // Determine visibility
            bool vis = true;
            if (lifeTime < flashDuration)
            {
                // The remainder splits each 0.2 s into a shown half and a hidden half. For
                // example, lifeTime 1.95 leaves about 0.15 and shows, while 1.85 leaves about 0.05
                // and hides.
                vis = (lifeTime % 0.20f > 0.10f);
            }

            // Apply visibility change
            if (vis != visible)
                SetVisibility(vis);
        }
    }

    public void Explode(Vector3 position)
    {
        transform.position = position;

        int childCount = transform.childCount;
        for(int i =0; i < childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if(child.rigidbody == null)
            {
                child.gameObject.AddComponent<Rigidbody>();
            }

            // Set rigidbody velocity
            Vector3 velocity = new Vector3();
            velocity.x = Random.Range(-velocityRange, velocityRange);
            // The upward component is never negative, so pieces fly up or sideways but not down.
            velocity.y = Random.Range(0.0f, velocityRange);
            velocity.z = Random.Range(-velocityRange, velocityRange);
            child.rigidbody.velocity = velocity;

            // Set rigidbody angular velocity
            velocity.x = Random.Range(-angularVelocityRange, angularVelocityRange);
            velocity.y = Random.Range(-angularVelocityRange, angularVelocityRange);
            velocity.z = Random.Range(-angularVelocityRange, angularVelocityRange);
            child.rigidbody.angularVelocity = velocity;

            // Set rigidbody drag & angular drag
            child.rigidbody.drag = drag;
            child.rigidbody.angularDrag = angularDrag;
        }
        exploded = true;
    }

    void SetVisibility(bool vis)
    {
        // The result includes this object's own Transform, so its renderers are toggled too.
        Transform[] childTransforms = gameObject.GetComponentsInChildren<Transform>();

        foreach (Transform child in childTransforms)
        {
            if (child.gameObject.GetComponent<MeshRenderer>())
                child.gameObject.GetComponent<MeshRenderer>().enabled = vis;
            if (child.gameObject.GetComponent<SkinnedMeshRenderer>())
                child.gameObject.GetComponent<SkinnedMeshRenderer>().enabled = vis;
        }

        visible = vis;
    }
}
