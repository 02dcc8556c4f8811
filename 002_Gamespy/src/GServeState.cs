/// <summary>
/// GServeManager's state: Normal lets queued logins run; the others hold them while a conflict or a
/// user change waits to be resolved.
/// </summary>
public enum GServeState
{
	Normal,
	HasAvatarConflict,
	ResolvingAvatarConflict,
	HasSessionConflict,
	ResolvingSessionConflict,
	UserChanged,
}
