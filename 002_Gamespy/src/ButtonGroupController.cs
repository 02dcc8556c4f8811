/*
 * Exposes group disable and enable calls, each taking a skipAnim flag.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/ButtonGroupController")]
public class ButtonGroupController : MonoBehaviour 
{
	public void DisableGroup(bool skipAnim) {}
	
	public void EnableGroup(bool skipAnim) {}
}
