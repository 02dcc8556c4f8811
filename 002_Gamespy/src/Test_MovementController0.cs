/*
 * A test driver that walks an Actor back and forth along world z at half speed, turning when it
 * passes distance beyond its starting position in either direction.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Test/Test_MovementController0")]
public class Test_MovementController0 : MonoBehaviour
{
    public float distance;

    protected Vector3 origin;
    protected byte stage;
    protected Actor movableActor;

	// Use this for initialization
	private void Start()
    {
        movableActor = this.GetComponent<Actor>();
        stage = 0;
        origin = transform.position;
	}
	
	// Update is called once per frame
	private void Update ()
    {
        movableActor.SpeedNormalized = 0.5f;
        Vector3 dist = movableActor.transform.position - origin;
        // Stage 0 heads forward until the z offset exceeds distance, and stage 1 heads back until
        // it drops below minus distance. With distance 5 the Actor swings between about z+5 and
        // z-5 of the origin.
        if (stage == 0)
        {
            movableActor.Direction = Vector3.forward;
            if (dist.z > distance)
            {
                stage = 1;
            }
        }
        else if (stage == 1)
        {
            movableActor.Direction = -Vector3.forward;
            if (dist.z < -distance)
            {
                stage = 0;
            }
        }
	}
}
