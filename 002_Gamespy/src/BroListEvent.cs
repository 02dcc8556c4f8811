/// <summary>
/// A read-only pair of the BroListManager that raised an event and the RemoteProfile the event
/// concerns.
/// </summary>
public class BroListEvent
{
	private BroListManager source;
	private RemoteProfile remoteProfile;
	
	public BroListEvent( BroListManager source, RemoteProfile remoteProfile ) {
		this.source = source;
		this.remoteProfile = remoteProfile;
	}
	
	public BroListManager Source {
		get { return source; }
	}
	
	public RemoteProfile RemoteProfile {
		get { return remoteProfile; }
	}
}
