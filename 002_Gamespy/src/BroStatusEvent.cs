// *********************************************************
// ************** BroStatusEvent CLASSES ***********
// *********************************************************
public class BroStatusEvent
{
    /// <summary>
    /// The profile whose status changed.
    /// </summary>
    private RemoteProfile source;
    
    public BroStatusEvent(RemoteProfile source)
    {
        // Stored as given without a null check, so Source may be null.
        this.source = source;
    }
    
    /// <summary>
    /// Read-only; the event carries nothing else.
    /// </summary>
    public RemoteProfile Source
    {
        get {return source;}
    }

}
