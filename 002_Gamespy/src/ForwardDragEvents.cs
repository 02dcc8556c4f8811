/*
 * Relays press and drag messages to the object in to, doing nothing when none is set and
 * tolerating targets without handlers.
 */
using UnityEngine;

public class ForwardDragEvents : MonoBehaviour
{
    public GameObject to;

    public void OnPress(bool pressed) {
        if ( this.to )
            to.SendMessage( "OnPress", pressed, SendMessageOptions.DontRequireReceiver );
    }
    public void OnDrag( Vector2 delta )
    {
        if ( this.to )
            to.SendMessage( "OnDrag", delta, SendMessageOptions.DontRequireReceiver );
    }
}
