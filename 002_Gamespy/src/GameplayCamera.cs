/*
 * Abstract base for gameplay cameras. Each LateUpdate it places the transform from the subclass's
 * Position and LookAtVector, clamps that position into any registered bounds volumes, blends from
 * a previous camera's pose while a transition runs, and adds a random shake offset. Start calls
 * the subclass's Initialize, but nothing here sets initialized, so UpdateTransform does nothing
 * until a subclass sets it. AddCameraBoundsVolume precomputes eight corner vertices per volume so
 * BoundsCheckPosition can slice a volume at any height. CachedFrustumPlanes briefly scales and
 * shifts the camera to compute culling planes, then restores it.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public abstract class GameplayCamera : MonoBehaviour 
{
    /// <summary>
    /// Used only by CachedFrustumPlanes; a value of zero or below is ignored, so that camera
    /// setting keeps its original value.
    /// </summary>
    public float cullingFarScale = 1f;
    public float cullingFOVScale = 1f;
    public float cullingAspectScale = 1f;

    /// <summary>
    /// Rotated by RollRotation and then PitchRotation, and added to the position only while culling
    /// planes are computed.
    /// </summary>
    public Vector3 cullingXZOffset;

    public virtual GameObject LookAtTarget
    {
        get { return targetObject; }
        set { targetObject = value; }
    }

    public virtual Plane[] FrustumPlanes
    {
        get { return frustumPlanes; }
    }

    public abstract Camera CameraComponent { get; }
    public abstract Vector3 LookAtVector { get; }
    public abstract Vector3 Position { get; }
    public abstract Quaternion RollRotation { get; }
    public abstract Quaternion PitchRotation { get; }

    /// <summary>
    /// The base getter always returns false and the setter discards the value. LateUpdate writes
    /// false after every frame, so a subclass that stores the flag gets a one-frame request that
    /// ends a transition at once.
    /// </summary>
    public virtual bool SnapToTarget 
    { 
        get { return false; } 
        set { } 
    }

    /// <summary>
    /// When true, BoundsCheckPosition returns the position unchanged.
    /// </summary>
    protected virtual bool DisregardBounds
    {
        get { return false; }
    }

    /// <summary>
    /// Rotated by PitchRotation and added to the projector's position each frame.
    /// </summary>
    public Vector3 projectorOffset;

    protected bool initialized;
    protected Vector3 initialForward;
    protected GameObject targetObject;

    protected Vector3 transitionPosition;
    protected Vector3 transitionLookat;
    /// <summary>
    /// 1 means no transition is running. Lower values grow by real seconds each frame, so a blend
    /// started at 0 lasts about one second.
    /// </summary>
    protected float transitionInterp = 1f;

    /// <summary>
    /// Seconds between new random shake offsets: at 0.04 that is about 25 changes per second,
    /// whatever the frame rate.
    /// </summary>
    protected static readonly float shakeFrequency = 0.04f;
    protected float shakeDuration;
    protected float shakeDurationTimer;
    protected float shakeIntensity;
    protected bool shakeEasyInAndOut;
    protected Vector3 shakeOffset;

    protected EnvironmentProjector projector;
    /// <summary>
    /// Measured with realtimeSinceStartup, so Time.timeScale does not slow transitions.
    /// </summary>
    protected float timeDelta;
    protected float timeActual;
    protected Plane[] frustumPlanes;
    /// <summary>
    /// Created in Awake; AddCameraBoundsVolume does nothing while this is null.
    /// </summary>
    protected List<CameraBounds> positionalBounds;

    /// <summary>
    /// Initialize the camera
    /// </summary>
    public abstract void Initialize();

    #region Unity Functions
    void Awake()
    {
        // Created here rather than in Start, so bounds volumes can be added before Initialize
        // runs.
        positionalBounds = new List<CameraBounds>();
        projector = GetComponentInChildren<EnvironmentProjector>();
        initialForward = transform.forward;
        transitionInterp = 1f;
    }

    // Use this for initialization
    void Start()
    {
        Initialize();
    }

    void OnEnable()
    {
        // Resetting the clock here keeps the first frame after re-enabling from treating the whole
        // disabled time as one huge delta.
        timeActual = Time.realtimeSinceStartup;
        // CameraComponent must already return a camera when the component is enabled.
        CameraComponent.enabled = true;
    }

    void OnDisable()
    {
        OnCameraDisabled();

        // sync state
        CameraComponent.enabled = false;
    }

    // LateUpdate is called once per frame
    void LateUpdate()
    {
        // Clamped at zero, so a negative difference never runs a transition or shake backwards.
        timeDelta = Mathf.Max(0f, Time.realtimeSinceStartup - timeActual);
        timeActual = Time.realtimeSinceStartup;

        UpdateTransform();

        SnapToTarget = false;
    }

    #endregion

    protected virtual void OnCameraDisabled()
    { }

    public virtual void UpdateLookAtPosition()
    { }
    
    /// <summary>
    /// Order per frame: subclass look-at update, bounds clamp, transition blend, projector
    /// placement, then shake.
    /// </summary>
    private void UpdateTransform()
    {
        if (!initialized)
            return;

        UpdateLookAtPosition();

        // Only the target position is clamped; during a blend the starting pose from the old
        // camera is used as is.
        Vector3 finalPosition = BoundsCheckPosition(Position);

        // Exact comparison is reliable because the else branch sets the value to exactly 1 once it
        // passes 1.
        if (transitionInterp == 1f)
        {
            transform.rotation = Quaternion.LookRotation(LookAtVector);
            transform.position = finalPosition;
        }
        else
        {
            transitionInterp += timeDelta;

            if (SnapToTarget || transitionInterp > 1f)
                transitionInterp = 1f;

            // Vector3.Slerp blends both direction and length, so the position follows an arc
            // around the world origin rather than a straight line.
            transform.rotation = Quaternion.LookRotation(Vector3.Slerp(transitionLookat, LookAtVector, transitionInterp));
            transform.position = Vector3.Slerp(transitionPosition, finalPosition, transitionInterp);
        }
        
        // check if the projector is enabled
        if (projector != null)
        {
            // set the project rotation to match the camera pitch
            projector.transform.rotation = PitchRotation * Quaternion.LookRotation(Vector3.down);
   
            // if we have a look at object, offset it appropriately
            if (LookAtTarget != null)
            {
                // start with the transform of the look at object
                Vector3 projectorPosition = LookAtTarget.transform.position;
                
                // projector is centered on the frustum, so increase the projector vertically by half the depth
                projectorPosition.y += projector.CameraFrustumDepth / 2;

                // finally, asign the projector's position, rotating the projector offset appropriately
                projector.transform.position = projectorPosition + PitchRotation * projectorOffset;
            }
        }
        
        // apply camera shake
        if (shakeDurationTimer > 0f && Time.timeScale > 0f)
        {
            // Kept to tell whether this frame's time step crossed a shake interval.
            float prevTimer = shakeDurationTimer;
            shakeDurationTimer -= timeDelta;
            
            // clip shake at 0
            if (shakeDurationTimer < 0f)
            {
                // The shake is over; zeroing the offset leaves no residue on the final position.
                shakeDurationTimer = 0f;
                // set the shake offset back to 0 so no offset remains after the shake
                shakeOffset = Vector3.zero;
            }
            
            // this smooths the time step so the shake is more indepent of framerate
            if (shakeDurationTimer > 0f && Mathf.Round(prevTimer / shakeFrequency) != Mathf.Round(shakeDurationTimer / shakeFrequency))
            {
                // With easing, sin(pi * remaining / duration) is 0 at both ends and 1 halfway. For
                // duration 1: remaining 0.5 gives full intensity, remaining 0.9 gives about 0.31.
                float intensity = (shakeEasyInAndOut) ? shakeIntensity * Mathf.Sin(Mathf.PI * shakeDurationTimer / shakeDuration) : shakeIntensity;

                // Each axis gets a size between a third of the intensity and the full intensity,
                // with its sign flipped from the previous offset, so the camera jumps from side to
                // side.
                shakeOffset.x = Random.Range(intensity / 3, intensity) * ((shakeOffset.x > 0) ? -1 : 1);
                shakeOffset.y = Random.Range(intensity / 3, intensity) * ((shakeOffset.y > 0) ? -1 : 1);
                shakeOffset.z = Random.Range(intensity / 3, intensity) * ((shakeOffset.z > 0) ? -1 : 1);
            }
        }
        
        // Added after the bounds clamp, so a shake can move the camera slightly outside its
        // bounds.
        transform.position += shakeOffset;
    }

    #region Position Clamp
    /// <summary>
    /// Bounds equal to a volume already in the list are ignored. baseScale shrinks or widens only
    /// the lower face of the volume.
    /// </summary>
    public void AddCameraBoundsVolume(Bounds bounds, Vector2 baseScale)
    {
        if (positionalBounds != null)
        {
            // ignore identical bounds
            foreach (CameraBounds cameraVolume in positionalBounds)
            {
                if (cameraVolume.positionalBounds == bounds)
                {
                    return;
                }
            }

            CameraBounds newCameraBounds = new CameraBounds();

            newCameraBounds.positionalBounds = bounds;

            Vector3[] verts = null;
            CreateVertsFromBounds(bounds, baseScale, out verts);

            newCameraBounds.volumeVerts = verts;

            positionalBounds.Add(newCameraBounds);
        }
    }

    /// <summary>
    /// The lower face (min y) uses 0, 1, 4 and 5, with x extent scaled by baseScale.x and z extent
    /// by baseScale.y; the upper face uses 2, 3, 6 and 7 unscaled. Example: x extent 10 and
    /// baseScale.x 0.5 give a lower face spanning center ±5 and an upper face spanning center ±10.
    /// Pairs 3–0, 2–1, 6–5 and 7–4 are the side edges that CalculateBoundsSection interpolates.
    /// </summary>
    public static void CreateVertsFromBounds(Bounds bounds, Vector2 baseScale, out Vector3[] verts)
    {
        verts = new Vector3[8];

        float xExtent = bounds.extents.x * baseScale.x;
        float zExtent = bounds.extents.z * baseScale.y;

        // build the verts assuming a down facing camera
        verts[0] = new Vector3(bounds.center.x - xExtent, bounds.center.y - bounds.extents.y, bounds.center.z - zExtent);
        verts[1] = new Vector3(bounds.center.x + xExtent, bounds.center.y - bounds.extents.y, bounds.center.z - zExtent);
        verts[4] = new Vector3(bounds.center.x - xExtent, bounds.center.y - bounds.extents.y, bounds.center.z + zExtent);
        verts[5] = new Vector3(bounds.center.x + xExtent, bounds.center.y - bounds.extents.y, bounds.center.z + zExtent);

        verts[2] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z);
        verts[3] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z);
        verts[6] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z);
        verts[7] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z);
    }

    protected class CameraBounds
    {
        public Bounds positionalBounds;
        public Vector3[] volumeVerts;
    }

    /// <summary>
    /// An empty list counts as contained, so the position is returned unchanged.
    /// </summary>
    protected Vector3 BoundsCheckPosition(Vector3 position)
    {
        if (positionalBounds != null && !DisregardBounds)
        {
            bool contained = (positionalBounds.Count == 0);

            // quick check bounds
            foreach (CameraBounds cameraBounds in positionalBounds)
            {
                // Bounds.Contains tests the whole axis-aligned box, so a point inside the box but
                // outside the tapered volume is accepted as is.
                if (cameraBounds.positionalBounds.Contains(position))
                {
                    contained = true;
                    break;
                }
            }

            if (!contained)
            {
                // For each volume: clamp y to its height range, slice the volume at that height,
                // clamp x and z to the slice, then keep the result nearest the original position.
                Vector3 closestPosition = position;
                Vector3[] section = new Vector3[4];
                float distance = float.MaxValue;

                foreach (CameraBounds cameraBounds in positionalBounds)
                {
                    Vector3 testPos = position;

                    // clip test position
                    if (testPos.y < cameraBounds.positionalBounds.min[1])
                    {
                        testPos.y = cameraBounds.positionalBounds.min[1];
                    }
                    if (testPos.y > cameraBounds.positionalBounds.max[1])
                    {
                        testPos.y = cameraBounds.positionalBounds.max[1];
                    }

                    // Section corners: 0 is low-x low-z, 1 high-x low-z, 2 high-x high-z, 3 low-x
                    // high-z.
                    CalculateBoundsSection(cameraBounds, ref section, testPos.y);

                    if (testPos.x < section[0].x)
                    {
                        testPos.x = section[0].x;
                    }
                    if (testPos.z < section[0].z)
                    {
                        testPos.z = section[0].z;
                    }

                    if (testPos.x > section[1].x)
                    {
                        testPos.x = section[1].x;
                    }
                    if (testPos.z < section[1].z)
                    {
                        testPos.z = section[1].z;
                    }

                    if (testPos.x > section[2].x)
                    {
                        testPos.x = section[2].x;
                    }
                    if (testPos.z > section[2].z)
                    {
                        testPos.z = section[2].z;
                    }

                    if (testPos.x < section[3].x)
                    {
                        testPos.x = section[3].x;
                    }
                    if (testPos.z > section[3].z)
                    {
                        testPos.z = section[3].z;
                    }

                    // ok, the test position is now clamped to the existing bounds of the section.
                    // the final check is to see if this clip is closer than any other clip
                    float delta = (position - testPos).sqrMagnitude;

                    // Squared distance is enough to pick the nearest volume; the first volume wins
                    // a tie.
                    if (delta < distance)
                    {
                        distance = delta;
                        closestPosition = testPos;
                    }
                }

                position = closestPosition;
            }
        }

        return position;
    }

    protected void CalculateBoundsSection(CameraBounds bounds, ref Vector3[] section, float y)
    {
        // Does nothing unless the array holds exactly four entries.
        if (section != null && section.Length == 4)
        {
            section[0] = VolumeYAxisLerp(bounds.volumeVerts[3], bounds.volumeVerts[0], y);
            section[1] = VolumeYAxisLerp(bounds.volumeVerts[2], bounds.volumeVerts[1], y);
            section[2] = VolumeYAxisLerp(bounds.volumeVerts[6], bounds.volumeVerts[5], y);
            section[3] = VolumeYAxisLerp(bounds.volumeVerts[7], bounds.volumeVerts[4], y);
        }
    }

    /// <summary>
    /// Finds the point on the edge from vert0 to vert1 at height y. Example: vert0.y 10, vert1.y 0,
    /// y 5 gives interp 0.5, the edge midpoint. Vector3.Lerp clamps interp to 0..1, and an edge
    /// with no height change returns vert0.
    /// </summary>
    protected Vector3 VolumeYAxisLerp(Vector3 vert0, Vector3 vert1, float y)
    {
        float interp = 0f;

        interp = (vert1.y - vert0.y);

        if (interp == 0f)
            return vert0;

        interp = (y - vert0.y) / interp;

        return Vector3.Lerp(vert0, vert1, interp);
    }

    #endregion

    #region Effects

    /// <summary>
    /// Calling again replaces any running shake and restarts its timer; the current offset is kept,
    /// so the next pick flips from it.
    /// </summary>
    public void ShakeCamera(float intensity, float duration, bool easyInAndOut)
    {
        shakeDuration = duration;
        shakeDurationTimer = shakeDuration;
        shakeIntensity = intensity;
        shakeEasyInAndOut = easyInAndOut;
    }

    #endregion

    #region Camera Control
    /// <summary>
    /// With no old camera nothing happens, not even a target change. Otherwise the old camera's
    /// position and look direction become the start of a blend, unless snap skips the blend.
    /// </summary>
    public virtual void OnCameraChange(GameplayCamera oldCamera, GameObject newTarget, bool snap)
    {
        if (oldCamera != null)
        {
            if (snap)
            {
                transitionInterp = 1f;
            }
            else
            {
                transitionPosition = oldCamera.transform.position;
                transitionLookat = oldCamera.LookAtVector;
                transitionInterp = 0f;
            }

            // do this last because it might mess up the above calculations
            LookAtTarget = newTarget;
            // Places the camera right away so the new pose shows this frame; it does nothing while
            // initialized is false.
            UpdateTransform();
        }
    }
    #endregion

    /// <summary>
    /// Example: fov 60 with cullingFOVScale 1.2 computes planes for fov 72. Fov, far plane, aspect
    /// and position are all restored afterwards.
    /// </summary>
    protected void CachedFrustumPlanes()
    {
        Vector3 pos = transform.position;
        
        float originalFOV = camera.fov;
        float originalFarClipPlane = camera.farClipPlane;
        float originalAspectRatio = camera.aspect;

        // scale the camera variables for the purpose of calculating the
        // frustum; allows any camera position or variables to manipulate
        // the culling independently of what we're actually rendering for
        // the user.
        if (cullingFOVScale > 0f)
        {
            camera.fov *= cullingFOVScale;
        }
        if (cullingFarScale > 0f)
        {
            camera.farClipPlane *= cullingFarScale;
        }
        if (cullingAspectScale > 0f)
        {
            camera.aspect *= cullingAspectScale;
        }
        
        // we have to do forward offset with a down camera in order to achieve
        // the desired effect of bumping the camera forward/towards the horizon
        // to adjust culling
        Vector3 addPos = cullingXZOffset;
        // Roll is applied first and pitch second, so the offset is given in the camera's unpitched
        // frame.
        addPos = RollRotation * addPos;
        addPos = PitchRotation * addPos;
        
        transform.position += addPos;

        frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);

        camera.fov = originalFOV;
        camera.farClipPlane = originalFarClipPlane;
        camera.aspect = originalAspectRatio;
        transform.position = pos;
    }
}
