/*
 * Plays one animation clip on one body-part transform for a state and keeps its speed, direction,
 * wrap mode and culling in step. Init fetches the transform's Animation. PlayAnimation looks up
 * the clip, caches its AnimationState and length, and starts it. The speed, loop and query methods
 * later work through that cached state and do nothing, or return defaults, before a clip has
 * started. An override name and playback time set by the state machine take precedence over
 * animationName and playbackSpeed.
 */
using System;
using UnityEngine;

[Serializable]
public class StateMachineBodyPartDetails
{
    public Transform bodyPart = null;
    public string animationName = null;
    public int priority = 0; //Define which states should override other states while actives

    public bool scaleSpeedWithEntity = false;
    public bool reverseDirectionWithEntity = false;

    [NonSerialized]
    public Animation animation;
    /// <summary>
    /// Set by PlayAnimation; null until a clip has been found and started.
    /// </summary>
    private AnimationState animState;
    [NonSerialized]	//No need to serialize this to a prefab
    public float duration;
    public float playbackSpeed = 1f;

    /// <summary>
    /// Changes only through PlaybackReversed, which ignores writes unless
    /// reverseDirectionWithEntity is set.
    /// </summary>
    bool playbackReversed = false;

    /// <summary>
    /// Copied from Init's argument and used by UpdateCullType.
    /// </summary>
    bool animCulling = false;

    [NonSerialized]
    public string overrideAnimationName = null; //This is not serialized and it is to be used globally
    /// <summary>
    /// Seconds one play of the override clip should take; 0 keeps the clip's natural speed.
    /// </summary>
    [NonSerialized]
    public float overridePlaybackTime;

    public bool PlaybackReversed
    {
        set { if (reverseDirectionWithEntity) playbackReversed = value; }
        get { return playbackReversed; }
    }

    /// <summary>
    /// Turns off automatic playback so clips start only through PlayAnimation, and samples once so
    /// the transform takes the current pose.
    /// </summary>
    public void Init(bool allowAnimCulling)
    {
        animation = bodyPart.GetComponent<Animation>();
        if (animation != null)
        {
            animation.playAutomatically = false;
            animation.Sample();
        }

        animCulling = allowAnimCulling;
    }

    /// <summary>
    /// Returns false when there is no Animation component, no name, or no clip with that name.
    /// </summary>
    public bool PlayAnimation(bool loop)
    {
        if (animation == null)
        {
            return false;
        }

        String animToPlay = overrideAnimationName != null ? overrideAnimationName : animationName;

        //Animations aren't guaranteed to be in the game, this way we save the warning at init time
        if (animToPlay != null)
        {
            animState = animation[animToPlay];
            if (animState != null)
            {
                duration = animState.length;

                if (overrideAnimationName != null)
                {
                    if (overridePlaybackTime != 0f)
                    {
                        // Speed that fits the clip length into the requested time: a 2 s clip over
                        // 4 s plays at 0.5, or at -0.5 when reversed.
                        animState.speed = duration / overridePlaybackTime * (playbackReversed ? -1f : 1f);
                    }
                    else
                    {
                        animState.speed = (playbackReversed ? -1f : 1f);
                    }
                }
                else animState.speed = playbackSpeed * (playbackReversed ? -1f : 1f);

                animState.wrapMode = loop ? WrapMode.Loop : WrapMode.ClampForever;
                // Reversed playback starts from the end, so the negative speed runs the clip
                // backwards.
                animState.time = playbackReversed == false ? 0f : animState.length;

                UpdateCullType(loop);

                animation.Play(animToPlay, PlayMode.StopSameLayer | PlayMode.StopAll);

                return true;
            }
        }

        return false;
    }
    public bool IsAnimationPlaying()
    {
        if (animation == null)
        {
            return false;
        }

        if (animState != null)
        {
            float playbackTime = animState.normalizedTime;
            // Looping clips always count as playing. Otherwise the clip counts as done once it is
            // within 1% of its end; for example, normalizedTime 0.995 going forward counts as
            // finished.
            return (animState.wrapMode == WrapMode.Loop || (playbackReversed == false ? playbackTime < 0.99f : playbackTime > .01f));
        }

        return false;
    }
    public float GetPlaybackTime()
    {
        return animState != null ? animState.normalizedTime * animState.length : 0f;
    }
    public float GetPlaybackTimeRemaining()
    {
        // Clip length minus the elapsed part; 0 before any clip has started.
        return animState != null ? (animState.length - animState.normalizedTime * animState.length) : 0f;
    }
    public string GetAnimationName()
    {
        return overrideAnimationName != null ? overrideAnimationName : animationName;
    }
    public void SetPlaybackSpeed(float speed)
    {
        if (animState != null)
        {
            // Skipped while an override has its own time, so scaling does not undo that timing.
            // Otherwise the new speed is speed times playbackSpeed, negated when reversed.
            if (overrideAnimationName == null || overridePlaybackTime == 0f)
            {
                animState.speed = (playbackSpeed == 1f ? speed : playbackSpeed * speed) * (playbackReversed ? -1f : 1f);
            }
        }
    }
    public void SetLoopingMode(bool loop)
    {
        if (animState != null)
        {
            animState.wrapMode = loop ? WrapMode.Loop : WrapMode.ClampForever;
            UpdateCullType(loop);
        }
    }

    private void UpdateCullType(bool loop)
    {
        // Renderer-based culling applies only to looping clips, and only when culling was allowed
        // at Init; one-shot clips always animate.
        AnimationCullingType newCull = (loop && animCulling) ? AnimationCullingType.BasedOnRenderers : AnimationCullingType.AlwaysAnimate;
        if (newCull == AnimationCullingType.AlwaysAnimate && animation.cullingType != AnimationCullingType.AlwaysAnimate)
        {
            // Disable the animation before assigning a new CullingType.
            animation.cullingType = newCull;
            animation.enabled = false;
            animation.enabled = true;
        }
        else
        {
            animation.cullingType = newCull;
        }
    }
}
