/*
 * Replays the named animation at normal speed whenever this component becomes enabled.
 */
using UnityEngine;

public class AnimateSpringBoard : MonoBehaviour 
{
	public GameObject myObject;
	public string AnimName;
	
	void OnEnable()
	{		
		myObject.animation[AnimName].speed = 1;
		myObject.animation.Play(AnimName);
	} 

}
