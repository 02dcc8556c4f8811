/*
 * One panel of a sliding row that follows drags by shifting its local x with the pointer's
 * world-space motion, and otherwise springs to the positions entry at the selected index. Dragging
 * switches the spring off, while SetSelection or CancelDrag starts a new one.
 */
using System;
using UnityEngine;

public class DraggableArmoryPanel : MonoBehaviour
{

    public Transform[] positions = null;

    SpringPosition springPosition = null;

    Vector2 firstTouch;
    Vector2 lastTouch;

    Transform cachedTransform;

    private int selectedPos = 0;
    void Start()
    {
        this.cachedTransform = transform;
    }

    /// <summary>
    /// Clamps to the positions array: with five positions, 7 becomes 4 and -1 becomes 0.
    /// </summary>
    public void SetSelection( int newSelection ) 
    {
        if ( newSelection < 0) newSelection = 0;
        if ( newSelection >= positions.Length) newSelection = positions.Length - 1;
        this.selectedPos = newSelection;
        SlideToCurrentPosition();
    }

    public void OnPress(bool pressed)
    {   
        if (pressed) {
            firstTouch = lastTouch = UICamera.currentCamera.ScreenToWorldPoint( UICamera.lastTouchPosition );
		}
    }
    public void OnDrag(Vector2 delta)
    {
        // Movement comes from successive world-space touch points, not from delta, so OnPress must
        // have set lastTouch first.
        Vector2 touch = UICamera.currentCamera.ScreenToWorldPoint( UICamera.lastTouchPosition );
		Vector2 dr = touch - lastTouch;		
		lastTouch = touch;
		Vector3 pos = cachedTransform.localPosition;
		pos.x += dr.x;
        cachedTransform.localPosition = pos;
        if ( springPosition == null )
            springPosition = GetComponent<SpringPosition>();
        if ( springPosition != null )
            springPosition.enabled = false;
    }
    public void CancelDrag()
    {
        SlideToCurrentPosition();
    }
    // This function sets up the spring to move to the current postion
    private void SlideToCurrentPosition() {
        springPosition = SpringPosition.Begin(gameObject, positions[selectedPos].position, 13f);     // parts/perk panel speed
    }
    // Reports to the caller that spring has connected to its endpoint.
    public Boolean TransitionFinished() {
         // False until a spring exists. True once it is disabled, whether it stopped on its own or
         // OnDrag switched it off.
         if (null != springPosition)
             if (!springPosition.enabled)
                 return true;
         return false;     
     }
}
