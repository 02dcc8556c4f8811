/// <summary>
/// Where the BroListManager is in building its list: not yet given a profile manager, ready, loading
/// friends, or holding a loaded list.
/// </summary>
public enum BroListState
{
	NotInitialized,
	Initialized,
	Loading,
	Loaded
}
