/// <summary>
/// The co-op packet channels an entity is known under, by the names entities use, with the
/// numbers MultiplayerPacketManager sends and looks entities up by.
/// </summary>
public static class PacketManager
{
	public enum MultiplayerChannel
	{
		Player = MultiplayerPacketManager.GamePacketChannel.PLAYER,
		Enemy = MultiplayerPacketManager.GamePacketChannel.ENEMY,
		Prop = MultiplayerPacketManager.GamePacketChannel.PROP,
		/// <summary>
		/// Entities the players collide with and share, such as pickups and empty vehicles.
		/// </summary>
		Entity = MultiplayerPacketManager.GamePacketChannel.DROP,
	}
}
