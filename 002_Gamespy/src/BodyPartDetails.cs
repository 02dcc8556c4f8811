/*
 * Holds one body part's animation settings within a state and drives the Animation component on
 * that body part's transform. Init caches the component and must run before any playback call,
 * since every other method does nothing when it is missing. PlayAnimation and the speed and loop
 * setters act on the override name when one is set, otherwise the configured name. BackPeddle only
 * stores a sign, which is applied the next time a speed is written.
 */
using UnityEngine;

[System.Serializable()]
public class BodyPartDetails {
	public Transform bodyPart;
	public string animationName;
	public int priority;
	public float playbackSpeed = 1.0f;
	public bool canBackPeddle;
	[System.NonSerialized()]
	Animation animation;
	
	[System.NonSerialized()]
	public float duration;
	
	[System.NonSerialized()]
	public string overrideAnimationName;
	[System.NonSerialized()]
	public float overridePlaybackTime;
	
	/// <summary>
	/// 1 plays forward and -1 backward; every speed this class writes is multiplied by it.
	/// </summary>
	float playBackDirection = 1.0f;

	public bool BackPeddle
	{
		set
		{
			playBackDirection = value ? -1.0f : 1.0f;
		}
	}

	public void Init ()
	{
		animation = bodyPart.GetComponent<Animation>();
	
		if (animation == null)
		{
			return;
		}
		
		animation.Stop();
	}
	
	public bool PlayAnimation(bool loop)
	{
		if (animation == null)
		{
			return false;
		}
		
		string animationToPlay = overrideAnimationName != null ? overrideAnimationName : animationName;
		if (animationToPlay != null)
		{
			AnimationState animationState = animation[animationToPlay];
			if (animationState != null)
			{
				// Clip length in seconds, recorded on each successful play.
				duration = animationState.length;
				
				if(overrideAnimationName != null)
				{
					// The override speed is a normalized speed, so 0.5 plays half the clip per
					// second, meaning two seconds for the full clip. A value of 0 falls back to a
					// plain speed of 1.
					if(overridePlaybackTime != 0)
					{
						animationState.normalizedSpeed = overridePlaybackTime * playBackDirection;
					}
					else
					{
						animationState.speed = 1.0f * playBackDirection;
					}
				}
				else
				{
					animationState.speed = playbackSpeed * playBackDirection;
				}
				
				animationState.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
				
				// Start the new animation.
				animation.Stop ();
				animation.Play(animationToPlay);
			
				return true;
			}				
		}
		
		return false;
	}
	
	public bool IsAnimationPlaying()
	{
		if (animation != null)
		{
			string animationToCheck = overrideAnimationName != null ? overrideAnimationName : animationName;
			if (animationToCheck != null)
			{
				return animation.IsPlaying(animationToCheck);
			}
		}
		
		return false;
	}
	
	public void SetPlaybackSpeed( float speed ) {
		if (animation == null) return;
		AnimationState animationState = animation[overrideAnimationName != null ? overrideAnimationName : animationName];
		if (animationState != null) {
			
			// A non-zero override speed keeps its normalized speed, so state speed changes skip
			// it.
			if(overrideAnimationName == null || overridePlaybackTime == 0)
			{
				// A playbackSpeed of one means animate at the speed set by the state controller
				animationState.speed = (playbackSpeed == 1 ? speed : playbackSpeed * speed) * playBackDirection;
			}
		}
	}
	
	public void SetLoopingMode(bool looping) {
		if (animation == null) return;
		AnimationState animationState = animation[overrideAnimationName != null ? overrideAnimationName : animationName];
		
		if (animationState != null) {
			animationState.wrapMode = looping ? WrapMode.Loop : WrapMode.Once;
		}
	}
}
