/*
 * Applies a list of animation replacements to one body part of a StateController or StateMachine,
 * forwarding each entry's original name, replacement name and speed. Entries marked synchronize
 * first get the passed duration written into their own speed field, so that value stays stored on
 * the entry and is reused by later calls.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Animation/AnimationOverride")]
public class AnimationOverride : MonoBehaviour {
	[System.Serializable()]
	public class AnimationOverrideInfo {
		public string originalAnim;
		public string anim;
		public bool synchronize;
		public float speed = 1.0f;
	}
	
	public string bodyPart;
	
	public AnimationOverrideInfo[] overrideInfo;
	
	public void Apply( StateController controller, float duration ) {
		if (controller == null) {
			return;	
		}
		
		AnimationOverrideInfo info = null;
		
		for (int i = 0; i < overrideInfo.Length; ++i) {
			info = overrideInfo[i];
			
			// The duration overwrites the configured speed permanently, not just for this call.
			if (info.synchronize) {
				info.speed = duration;
			}
			
			controller.OverrideAnimationForBodyPart(bodyPart, info.originalAnim, info.anim, info.speed);
		}
	}
	
	public void Apply( StateMachine stateMachine, float duration ) {
		if (stateMachine == null) {
			return;	
		}
		
		AnimationOverrideInfo info = null;
		
		for (int i = 0; i < overrideInfo.Length; ++i) {
			info = overrideInfo[i];
			
			if (info.synchronize) {
				info.speed = duration;
			}
			
			stateMachine.OverrideAnimationForBodyPart(bodyPart, info.originalAnim, info.anim, info.speed);
		}
	}
}
