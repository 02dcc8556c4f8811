/*
 * Switches the left and right weapon effect objects on and off through methods named for animation
 * events, and hides both at start and whenever this component is disabled.
 */
using UnityEngine;

public class WeaponTrailControl : MonoBehaviour {
    
    public GameObject WeapFX_Left, WeapFX_Right;
    
	// Use this for initialization
	void Start () {
        WeapFX_Left.active = false;
        WeapFX_Right.active = false;
	}
    
        void OnDisable()
        {
            // The null checks skip effect objects that are unassigned or already destroyed.
            if (WeapFX_Left != null)
                WeapFX_Left.active = false;
            
                 if (WeapFX_Right != null)
                WeapFX_Right.active = false;
        }
    
    
    void Anim_EnableLeftFX()
    {
        WeapFX_Left.active = true;
    }
    
    void Anim_DisableLeftFX()
    {
        WeapFX_Left.active = false;
    }
    
       void Anim_EnableRightFX()
    {
        WeapFX_Right.active = true;
    }
    
    void Anim_DisableRightFX()
    {
        WeapFX_Right.active = false;
    }
}
