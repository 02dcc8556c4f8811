/*
 * Turns press-and-drag input into a stepwise selection over a row of panels. Once a drag moves
 * past touchThreshold it is classed as horizontal or vertical, and only horizontal drags are
 * forwarded to the children, which follow the pointer. On release the group either moves the
 * selection one step, fires DragEvent and plays a sound, or tells the children to spring back.
 * visiblePanels lists offsets from the selection. SetSelection activates the panels at those
 * offsets, and Update deactivates the others once their spring has stopped.
 */
using UnityEngine;using System;
public class DraggablePanelGroup : MonoBehaviour
{
    public ActivePageIndicator pageIndicator;

    public AudioObject selectionChangeAudio;

    public DraggableArmoryPanel[] children;
    public delegate void OnDragged(int newSelection);
    public event OnDragged DragEvent;
    private enum ScrollMode
    {
        None,
        Horizontal,
        Vertical,
    }

    public float speedCoeff = 0.1f;
    public float touchThreshold = 40;
    public float selectionThreshold = 200;
    public int minSelection;
    public int maxSelection = 4;
    public int defaultSelection = 2;
    public int[] visiblePanels;
    

    bool press = false;
    float speedX = 0;
    Vector2 firstTouch;
    Vector2 lastTouch;
    ScrollMode scrollMode;

    /// <summary>
    /// Start overwrites this with the clamped defaultSelection.
    /// </summary>
    private int currentSelection = 2;

    void Start()
    {
        SetSelection(defaultSelection);
    }

    void Update() {
        for (int index = 0; index < children.Length; index++)
        {
            GameObject child = children[index].gameObject;
            // Example: selection 2 with visiblePanels {-1, 0, 1} keeps children 1 to 3. After a
            // move to 3, child 1 sits at offset -2 and is switched off once its slide has
            // finished.
            int relativeIndex = index - GetSelection();

            bool invisibleState =
                !Array.Exists(visiblePanels, item => item == relativeIndex)
                && child.active;
            if (invisibleState && children[index].TransitionFinished()) {
                child.SetActiveRecursively(false);
            }
        }
    }

    // Return 0 to 4... 
    public int GetSelection() { return this.currentSelection; }
    public void SetSelection( int newSelection )
    {
        // Clamped here to minSelection..maxSelection; each child then clamps again to its own
        // positions count.
        if ( newSelection > maxSelection ) newSelection = maxSelection;
        if ( newSelection < minSelection ) newSelection = minSelection;
        currentSelection = newSelection;
        foreach( DraggableArmoryPanel child in children ) 
        {   // Tell each of the highlight panels it is now in a new position
            child.SetSelection(currentSelection);
        }

        UpdateVisiblePanels();
        
        if ( this.pageIndicator != null ) 
        {
            pageIndicator.SetActivePage( currentSelection );
        }
    }
    private void IncreaseSelection() { SetSelection( GetSelection() + 1 ); }
    private void DecreaseSelection() { SetSelection( GetSelection() - 1 ); }

    private void ForwardDrag( Vector2 delta ) {
        foreach( DraggableArmoryPanel child in children )
            child.OnDrag(delta);
    }
    private void ForwardPress( bool pressed ) {
        foreach( DraggableArmoryPanel child in children )
            child.OnPress(pressed);
    }
    private void CancelDrag() { 
        foreach( DraggableArmoryPanel child in children )
            child.CancelDrag();
    }

    public void OnPress(bool pressed)
    {
        // Children receive every press, so their touch origin resets along with the group's.
        ForwardPress( pressed );
        if (pressed) {
            speedX = 0;
            firstTouch = lastTouch = UICamera.currentCamera.ScreenToWorldPoint( UICamera.lastTouchPosition );
        } else if (scrollMode == ScrollMode.Horizontal){
            // Displacement is corrected by velocity: a 150-unit drag right with speedX 600 and
            // speedCoeff 0.1 gives |0 - 150 - 60| = 210, above the default 200, so the selection
            // rises. The direction comes from displacement alone.
            if (Mathf.Abs(firstTouch.x-lastTouch.x-speedX*speedCoeff) > selectionThreshold) {
                int old = currentSelection;
                if ( firstTouch.x - lastTouch.x < 0 ) IncreaseSelection();
                if ( firstTouch.x - lastTouch.x > 0 ) DecreaseSelection();
                // At either end of the range the clamp cancels the step, so no event or sound
                // fires.
                if ( currentSelection != old ) {
                    if ( DragEvent != null )
                        DragEvent( currentSelection );
                    SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref selectionChangeAudio);
                }
            }
            else
               CancelDrag();
        }
        press = pressed;
        // Reset on both press and release, so every gesture is classified afresh.
        scrollMode = ScrollMode.None;
    }

    public void OnDrag(Vector2 delta)
    {
        Vector2 touch = UICamera.currentCamera.ScreenToWorldPoint( UICamera.lastTouchPosition );
        Vector2 dr = touch - lastTouch;
        lastTouch = touch;

        // Smoothed velocity that moves halfway toward this frame's x step divided by
        // fixedDeltaTime: a 5-unit step with fixedDeltaTime 0.02 takes speedX from 0 to 125.
        speedX = Mathf.Lerp(speedX, dr.x / Time.fixedDeltaTime, 0.5f);

        switch (scrollMode) {
            case ScrollMode.None:
                float diffX = Mathf.Abs(lastTouch.x-firstTouch.x);
                float diffY = Mathf.Abs(lastTouch.y-firstTouch.y);
                if (diffX > touchThreshold)
                    scrollMode = ScrollMode.Horizontal;
                else if (diffY > touchThreshold)
                    scrollMode = ScrollMode.Vertical;
                break;
            case ScrollMode.Horizontal:
                ForwardDrag( delta );
                break;
            // A gesture classed as vertical is ignored until release.
            case ScrollMode.Vertical:
                break;
            default:
                break;
        }
    }

    void UpdateVisiblePanels () {
        if(visiblePanels != null && visiblePanels.Length > 0)
        {
            for (int i = 0; i < children.Length; i++)
            {
                GameObject child = children[i].gameObject;
                int relativeIndex = i - GetSelection();

                bool visibilityRequired = 
                    Array.Exists(visiblePanels, item => item == relativeIndex)
                    && !child.active;
                if (visibilityRequired) {
                    child.SetActiveRecursively(true);
                }
            }
        }
    }
}
