using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a mission's enemies from its pool, each at a point a subclass finds for one of the
/// players, with the enemy's shield raised and its targeting set on that player. In a co-op match
/// only the host picks spawns and tells the other players, whose spawners spawn what the packets
/// say.
/// </summary>
[AddComponentMenu("")]
public class MissionSpawnManager : EntitySpawnManager
{
	/// <summary>
	/// The spawner's number in co-op packets, handed out by MultiplayerPacketManager.
	/// </summary>
	[HideInInspector]
	public uint id;

	/// <summary>
	/// The local player first, then the remote players in their match slots, with no gaps.
	/// </summary>
	protected Actor[] player;

	private bool initFinalized = false;

	void Update()
	{
		// Waits for the pool, which may still be loading.
		if (!Initialized)
		{
			return;
		}

		if (!initFinalized)
		{
			initFinalized = true;
			InitFinal();
		}

		Multiplayer multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		if (multiplayer.IsGameplay() && !multiplayer.IsHost)
		{
			return;
		}

		UpdateSpawning();
	}

	/// <summary>
	/// Runs once, when the pool is ready.
	/// </summary>
	protected virtual void InitFinal()
	{
		FindPlayers(false);
	}

	/// <summary>
	/// Gathers the players to spawn around. Once found they are kept unless force is set, as after
	/// a host migration.
	/// </summary>
	public void FindPlayers(bool force)
	{
		if (player != null && player.Length > 0 && !force)
		{
			return;
		}

		EntityManager entityManager = SingletonClass<EntityManager>.Instance;
		List<Actor> players = new List<Actor>();
		if (entityManager.Player != null)
		{
			players.Add(entityManager.Player);
			for (int i = 1; i < Multiplayer.maximumPlayers && entityManager.GetRemotePlayer(i) != null; ++i)
			{
				players.Add(entityManager.GetRemotePlayer(i));
			}
		}
		player = players.ToArray();
	}

	/// <summary>
	/// Spawns at the point found for a randomly picked player, and in a co-op match tells the
	/// other players.
	/// </summary>
	protected override void SpawnEntity()
	{
		FindPlayers(false);
		if (player.Length == 0)
		{
			return;
		}

		uint targetIndex = (uint)Random.Range(0, player.Length);
		Vector3 spawnLocation = transform.position;
		Vector3 spawnDirection = Vector3.zero;
		if (!FindSpawnPoint(targetIndex, ref spawnLocation, ref spawnDirection))
		{
			return;
		}

		bool isMultiplayerGameplay = SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay();
		MultiplayerPacketManager packetManager = SingletonMonoBehavior<MultiplayerPacketManager>.Instance;
		int entityId = isMultiplayerGameplay ? packetManager.GetEnemyId(true) : 0;

		Entity entity = SpawnEntityAndShield(entityId, targetIndex, spawnLocation, spawnDirection);
		if (entity != null && isMultiplayerGameplay)
		{
			packetManager.SendEnemySpawnPacket(id, entityId, player[targetIndex].multiplayerHashId, spawnLocation, spawnDirection);
		}
	}

	/// <summary>
	/// The base spawns at the spawner itself, facing its forward; subclasses pick points near
	/// player[targetIndex]. False means no point was found and nothing spawns.
	/// </summary>
	protected virtual bool FindSpawnPoint(uint targetIndex, ref Vector3 spawnLocation, ref Vector3 spawnDirection)
	{
		spawnLocation = transform.position;
		spawnDirection = transform.forward;
		return true;
	}

	/// <summary>
	/// Spawns one enemy as the co-op packets name it: entityId is its id in the match and
	/// targetIndex the player its targeting starts on.
	/// </summary>
	public Entity SpawnEntityAndShield(int entityId, uint targetIndex, Vector3 spawnLocation, Vector3 spawnDirection)
	{
		Entity entity = SpawnEntity(spawnLocation, spawnDirection);
		if (entity == null)
		{
			return null;
		}

		entity.multiplayerId = entityId;
		entity.multiplayerChannel = (uint)MultiplayerPacketManager.GamePacketChannel.ENEMY;

		Actor actor = entity as Actor;
		if (actor != null && actor.ShieldRing != null)
		{
			actor.ShieldRing.SpawnEntity();
		}

		FindPlayers(false);
		TargetingBehaviorInterface targeting = entity.GetComponent<TargetingBehaviorInterface>();
		if (targeting != null && targetIndex < player.Length)
		{
			targeting.SetTarget(player[targetIndex]);
		}

		return entity;
	}
}
