/*
 * Switches a sibling ParticleSystemActivate on after a random delay and off again after a fixed
 * duration, with optional repeats. OnEnable draws the delay between startTimeMin and startTimeMax
 * and sets the duration. Update counts the delay down while the activator is off and the duration
 * while it is on, but only while the object is active. OnDisable turns the activator off.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemTimedActivate")]
public class ParticleSystemTimedActivate : MonoBehaviour
{
    public float startTimeMin;
    public float startTimeMax;
    public float duration;
    public bool loop;

    private ParticleSystemActivate psActivateScript;

    private float startTimer;
    private float durationTimer;

    // Use this for initialization
    void Start()
    {
        psActivateScript = GetComponent<ParticleSystemActivate>();
        if (psActivateScript == null)
        {
            enabled = false;
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Active
        if (psActivateScript != null && gameObject.active)
        {
            // Already started
            if (psActivateScript.enabled)
            {
                durationTimer -= Time.deltaTime;
                if (durationTimer < 0.0f)
                {
                    psActivateScript.enabled = false;

                    if (loop)
                    {
                        // Set new start timer and duration timer
                        startTimer = Random.Range( startTimeMin, startTimeMax );
                        durationTimer = duration;
                    }
                    else
                    {
                        // Deactivate
                        this.enabled = false;
                    }
                }
            }
            // Not on yet
            else
            {
                startTimer -= Time.deltaTime;
                if (startTimer < 0.0f)
                {
                    psActivateScript.enabled = true;
                }
            }
        }
    }

    void OnEnable()
    {
        // Set up initial timers
        startTimer = Random.Range( startTimeMin, startTimeMax );
        durationTimer = duration;
    }

    void OnDisable()
    {
        if (psActivateScript != null)
        {
            psActivateScript.enabled = false;
        }
    }
}
