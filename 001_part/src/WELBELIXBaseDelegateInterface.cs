/// <summary>
/// Marks a general notification handler of the game, such as CNotificationHandler; the handler
/// methods are the deriving class's own.
/// </summary>
public interface WELBELIXBaseDelegateInterface
{
}
