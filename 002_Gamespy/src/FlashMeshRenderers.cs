/*
 * Blinks every mesh and skinned mesh renderer under the object for a limited time after it is
 * enabled. OnEnable resets the timers and hides the renderers. Update flips visibility each time
 * the current phase's interval runs out, and disables the component once duration passes.
 * OnDisable then leaves every renderer visible.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/FlashMeshRenderers")]
public class FlashMeshRenderers : StateBehavior
{
    public float onInterval = 1.5f;
    public float offInterval = 0.5f;

    // Total duration
    public float duration = 2.0f;

    private float timer = 0.0f;
    private float timerStage = 0.0f;
    private bool stage = false;

    // Mesh renderers to change visibility
    private MeshRenderer[] meshRenderers = null;
    private SkinnedMeshRenderer[] meshRenderersSkinned = null;

    void Awake()
    {
        // Renderers are gathered once here, so children added later are not flashed.
        meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        meshRenderersSkinned = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
    }

	// Use this for initialization
	void Start ()
    {
        if (duration < onInterval + offInterval)
        {
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        timer += Time.deltaTime;
        if (timer > duration)
        {
            enabled = false;
        }
        else
        {
            // stage false means hidden, so the renderers wait offInterval before showing and
            // onInterval before hiding. With the defaults they are hidden for 0 to 0.5 s and shown
            // from 0.5 s on, and the component turns off after 2.0 s.
            float interval = stage ? onInterval : offInterval;
            if (timer - timerStage > interval)
            {
                stage = !stage;
                timerStage = timer;
                SetVisibility(stage);
            }
        }
	}

    void OnEnable()
    {
        timer = timerStage = 0.0f;
        stage = false;
        SetVisibility(false);
    }

    void OnDisable()
    {
        SetVisibility(true);
    }

    // Set the visibility of all mesh renderers
    void SetVisibility(bool visible)
    {
        if (meshRenderers != null)
        {
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                if(meshRenderer != null)
                    meshRenderer.enabled = visible;
            }
        }
        if (meshRenderersSkinned != null)
        {
             foreach (SkinnedMeshRenderer meshRenderer in meshRenderersSkinned)
            {
                if(meshRenderer != null)
                    meshRenderer.enabled = visible;
            }
        }
    }
}
