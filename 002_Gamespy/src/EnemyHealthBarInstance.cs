using UnityEngine;

/// <summary>
/// This behavior is the main information interface used to display a 
/// bit about the health and shield of visible ships (that is, if they aren't
/// cloaked or kilometers away.).
/// </summary>
[AddComponentMenu("Scripts/HUD/EnemyHealthBarInstance")]
public class EnemyHealthBarInstance : MonoBehaviour 
{
	/// <summary>
	/// Matched by index with healthBars: slot 0 is health and the rest are shield segments.
	/// </summary>
	public Transform[] healthBarObjects;
	public UISlider[] healthBars; 
	public UILabel healthText;
	public UILabel nameText;
}
