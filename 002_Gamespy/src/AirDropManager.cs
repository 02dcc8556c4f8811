using UnityEngine;

/// <summary>
/// Drops air drop crates from its pool at its drop points, one every SpawnDelay as the spawn
/// settings allow. In a co-op match the host picks the drops and tells the other players, whose
/// managers drop what the packets say.
/// </summary>
[AddComponentMenu("Scripts/Spawning/AirDropManager")]
public class AirDropManager : EntitySpawnManager
{
	/// <summary>
	/// Where drops come down; LaunchDrop is given an index into these.
	/// </summary>
	public Transform[] dropPoints = new Transform[0];

	private int nextDropPoint = 0;

	void Update()
	{
		Multiplayer multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		if (multiplayer.IsGameplay() && !multiplayer.IsHost)
		{
			return;
		}

		UpdateSpawning();
	}

	/// <summary>
	/// Launches at the drop points in turn, telling the other players in a co-op match.
	/// </summary>
	protected override void SpawnEntity()
	{
		if (dropPoints.Length == 0)
		{
			return;
		}

		int dropIndex = nextDropPoint;
		nextDropPoint = (nextDropPoint + 1) % dropPoints.Length;

		if (LaunchDrop(dropIndex) != null && SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
		{
			SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendAirDropLaunchPacket(dropIndex);
		}
	}

	/// <summary>
	/// Drops a crate at drop point dropIndex. Returns null when the index names no point or the
	/// pool has no crate free.
	/// </summary>
	public Entity LaunchDrop(int dropIndex)
	{
		if (dropIndex < 0 || dropIndex >= dropPoints.Length || dropPoints[dropIndex] == null)
		{
			return null;
		}

		Transform point = dropPoints[dropIndex];
		return SpawnEntity(point.position, point.forward, dropIndex);
	}

	/// <summary>
	/// Drops a crate at location; entityIndex is its id in co-op packets.
	/// </summary>
	public Entity SpawnEntity(Vector3 location, Vector3 direction, int entityIndex)
	{
		Entity entity = SpawnEntity(location, direction);
		if (entity != null)
		{
			entity.multiplayerId = entityIndex;
			entity.multiplayerChannel = (uint)MultiplayerPacketManager.GamePacketChannel.DROP;
		}
		return entity;
	}
}
