/*
 * Keeps a multiplayer match in step between peers. Local events are turned into small byte
 * packets, and received packets are applied to local copies of remote players, enemies, props and
 * drops. To send, a method calls WritePacket and then a run of Write calls that fill the shared
 * bytes buffer at offset, and hands the result to Multiplayer.SendPacket with a channel and a
 * type. Incoming data arrives through the PacketEvent handler and goes to ProcessPacket, which
 * dispatches on channel and then type; each handler calls ReadPacket and reads fields in exactly
 * the order the matching sender wrote them. A handler that returns false leaves its packet queued,
 * and Update retries the queue. Reset clears per-mission state, and FinishedLoading must run
 * before gameplay updates because Update reads localPlayer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerPacketManager : SingletonMonoBehavior<MultiplayerPacketManager> {
    /// <summary>
    /// Seconds between retries of queued packets. Update adds elapsed time to queueTimer and walks
    /// the whole queue once the total passes 0.1.
    /// </summary>
    private const float queueRetryPeriod = 0.1f;
	/// <summary>
	/// Channel number that ProcessPacket treats as system traffic. The switch casts it into
	/// GamePacketChannel even though the enum has no member with this value.
	/// </summary>
	private const uint systemChannel = 255;
	/// <summary>
	/// Packet types understood on the system channel: a peer leaving, and a change of host.
	/// </summary>
	private const uint systemPacketPlayerDisconnect = 3;
	private const uint systemPacketHostMigration = 4;
	public static byte instantiateOnAccess;
	/// <summary>
	/// Seconds between location packets for the local player or its vehicle. Update sends once
	/// playerTimer exceeds this value.
	/// </summary>
	public float playerStatePeriod = 0.1f;
	
	/// <summary>
	/// These values are both the channel numbers passed to SendPacket and the channel argument
	/// given to EntityManager.FindMultiplayerEntity when looking up entities.
	/// </summary>
	public enum GamePacketChannel {
		PLAYER = 1,
		ENEMY = 2,
		PROP = 3,
		DROP = 4,
	}
	
	/// <summary>
	/// Packet types on the PLAYER channel. The numeric values travel in every packet, so every peer
	/// must use the same numbering.
	/// </summary>
	private enum BrotherPacketType {
		PLAYER_LOCATION = 0,
		KNOCKBACK_STUN = 1,
		REVIVE = 2,
		ATTACHMENT = 3,
		VEHICLE_LOCATION = 4,
		VEHICLE_ACTION = 5,
		STATISTICS = 6,
		SCORE_SIMPLE = 7,
		SCORE_DETAILED = 8,
		MISSION_COUNTDOWN = 9
	}
	
	private enum EnemyPacketType {
		SPAWN = 0,
		HEALTH = 1,
		SHIELD = 2,
		KNOCKBACK = 3,
		TARGET = 4,
		METEOR_START = 5
	}
	
	private enum PropPacketType {
		HEALTH = 0
	}
	
	private enum DropPacketType {
		AIRDROP_SPAWN = 0,
		AIRDROP_LAUNCH = 1,
		LOOT_SPAWN = 2,
		PICKUP_COLLISION = 3
	}
	
	/// <summary>
	/// initialized stays false until Update first sees the player active. Location packets are only
	/// sent after that.
	/// </summary>
	private class LocalPlayerInfo {
		public Player player;
		public Vehicle vehicle;
		public bool initialized;		
	}
	
	/// <summary>
	/// Indexed by player index. The code here treats index 0 as the local player, and the
	/// compaction after a disconnect only touches slots from 1 upward. A null slot means no remote
	/// player is present there.
	/// </summary>
	private RemotePlayerInfo[] remotePlayer = new RemotePlayerInfo[Multiplayer.maximumPlayers];
	private Multiplayer multiplayer;
	private LocalPlayerInfo localPlayer;
	/// <summary>
	/// Entry i holds the spawner whose id is i + 1. FinishedLoading assigns these ids, and
	/// ProcessEnemySpawnPacket subtracts 1 from a received id to index this list.
	/// </summary>
	protected List<ProximitySpawnManager> proximitySpawner = new List<ProximitySpawnManager>();
	private float playerTimer = 0;
	private float queueTimer = 0;
	/// <summary>
	/// Received packets whose handler returned false. They are retried in arrival order until a
	/// handler accepts them or Reset clears the list.
	/// </summary>
	private List<byte[]> packetQueue = new List<byte[]>();
	/// <summary>
	/// Next enemy id. It starts at 1, is moved past any id received in a spawn packet, and lets
	/// ProcessEnemyHealthPacket tell an enemy that is already gone from one that has not spawned
	/// yet.
	/// </summary>
	private int enemyId = 1;
	/// <summary>
	/// bytes and offset form one cursor shared by writing and reading. WritePacket and ReadPacket
	/// both reset it, so one Write sequence and one Read sequence must never interleave.
	/// </summary>
	private byte[] bytes;
	private int offset;
	
	/// <summary>
	/// lastLocationTimestamp of 0 means no location packet has arrived yet. The stat and score
	/// fields hold the latest values from STATISTICS and SCORE packets.
	/// </summary>
	private class RemotePlayerInfo {
		public AIPlayer aiPlayer;
		public Vehicle vehicle;
		public FollowTargetMovementController followTargetMovementController;
		public AngleThresholdTargetingBehavior angleThresholdTargetingBehavior;
		public ClosestTargetingBehavior closestTargetingBehavior;
		public float lastLocationTimestamp = 0;
		public int statKills;
		public int statExperience;
		public int statXplodium;
		public int score;
		public int streak;
		public int multiplier;
	}
	
	/// <summary>
	/// Tracks a pickup that several players claimed. hashId is the pickup's multiplayerId. The
	/// claim with the oldest timestamp wins, once every player has submitted or the timeout has run
	/// out.
	/// </summary>
	private class PendingCollision {
		public int hashId;
		public float oldestTimeStamp;
		public int actorHashId;
		public int numSubmissions;
		public float timeout;
	}
	
	private ProfileManager profileManager;
	private float timeStart;
	private DamagePayload damagePayload = new DamagePayload();
	private List<PendingCollision> pendingCollision = new List<PendingCollision>();
	private int planet = -1;
	private int mission = -1;
	private bool missionCountdownPressed = false;
	
	public int Planet {
		get { return planet; }
		set { planet = value; }
	}
	
	public int Mission {
		get { return mission; }
		set { mission = value; }
	}
	
	public bool MissionCountdownPressed {
		get { return missionCountdownPressed; }
		set { missionCountdownPressed = value; }
	}

	/// <summary>
	/// Only when InitInstance returns true does this object subscribe to PacketEvent and survive
	/// scene loads. timeStart seeds the time delta that Update measures on its first frame.
	/// </summary>
	void Awake() {
		if (InitInstance()) {
			profileManager = GameApp.Instance.ProfileManager;
			multiplayer = Multiplayer.Instance;
			multiplayer.PacketEvent += OnReceivedPacket;
			DontDestroyOnLoad(objectInstance);
			timeStart = Time.realtimeSinceStartup;
		}
	}
	
	void OnDestroy() {
		multiplayer.PacketEvent -= OnReceivedPacket;
	}
	
	/// <summary>
	/// Clears per-mission state but keeps the packet subscription. enemyId returns to 1 so enemy
	/// ids restart for the next mission.
	/// </summary>
	public void Reset() {
		enemyId = 1;
		playerTimer = 0;
		queueTimer = 0;
		localPlayer = null;
		for(int i = 0; i < Multiplayer.maximumPlayers; i++) {
			remotePlayer[i] = null;
		}
		proximitySpawner.Clear();
		packetQueue.Clear();
		pendingCollision.Clear();
		missionCountdownPressed = false;
	}
	
	/// <summary>
	/// Must run after EntityManager has created the local player and the remote avatars. Each
	/// remote AI avatar is set up to be driven purely by packets: manual movement target, manual
	/// targeting, manual attacks and a harmless gun. The method then gives spawners their shared
	/// numeric ids.
	/// </summary>
	public void FinishedLoading() {
		localPlayer = new LocalPlayerInfo();
		localPlayer.player = EntityManager.Instance.Player;
		localPlayer.initialized = false;
		int playerLevel = profileManager.PlayerProfile.Level;
		// GetTargetingWeight scales with level. For example, level 10 gives 0.35 + (10 / 50) *
		// 0.65 = 0.48.
		localPlayer.player.targetingWeight = GetTargetingWeight(playerLevel);
		for(int i = 0; i < Multiplayer.maximumPlayers; i++) {
			AIPlayer remote = EntityManager.Instance.GetRemotePlayer(i);
			if(remote != null) {
				remotePlayer[i] = new RemotePlayerInfo();
				remotePlayer[i].aiPlayer = remote;
				// Obstacle avoidance is switched off so the copy follows received positions rather
				// than being steered around others.
				UnityEngine.NavMeshAgent navMeshAgent = remotePlayer[i].aiPlayer.GetComponent<UnityEngine.NavMeshAgent>();
				navMeshAgent.obstacleAvoidanceType = UnityEngine.ObstacleAvoidanceType.NoObstacleAvoidance;
				remotePlayer[i].followTargetMovementController = remotePlayer[i].aiPlayer.GetComponent<FollowTargetMovementController>();
				remotePlayer[i].followTargetMovementController.manuallySetTarget = true;
				remotePlayer[i].followTargetMovementController.distanceMax = 0.5f;
				// The starting target is the avatar's current position, so it stays put until the
				// first location packet arrives.
				remotePlayer[i].followTargetMovementController.targetPosition = remotePlayer[i].aiPlayer.transform.position;
				remotePlayer[i].angleThresholdTargetingBehavior = remotePlayer[i].aiPlayer.GetComponent<AngleThresholdTargetingBehavior>();
				remotePlayer[i].angleThresholdTargetingBehavior.manuallySetTarget = true;
				remotePlayer[i].closestTargetingBehavior = remotePlayer[i].aiPlayer.GetComponent<ClosestTargetingBehavior>();
				remotePlayer[i].closestTargetingBehavior.manuallySetTarget = true;
				// Shots fired by a remote copy are made harmless here. Damage to enemies arrives
				// separately through enemy health packets.
				remotePlayer[i].aiPlayer.GunManager.SetHarmless(true);
				remotePlayer[i].lastLocationTimestamp = 0;
				AttackController attackController = remotePlayer[i].aiPlayer.GetComponent<AttackController>();
				attackController.manual = true;
				playerLevel = profileManager.GetRemoteProfile(i).Level;
				remotePlayer[i].aiPlayer.targetingWeight = GetTargetingWeight(playerLevel);
			}
		}
		
		// Ids start at 1 and are handed out in a fixed walk order: continuous spawners first, then
		// spawners nested in the main sequence. Every peer must walk the same mission data in the
		// same order, so that an id in an enemy SPAWN packet picks out the same spawner
		// everywhere.
		uint id = 1;
		if(GameplayManager.Instance.MissionSettings.continiousSpawners != null) {
			int count = GameplayManager.Instance.MissionSettings.continiousSpawners.Length;
			for(int j = 0; j < count; j++) {
				ProximitySpawnManager proximitySpawn = GameplayManager.Instance.MissionSettings.continiousSpawners[j].spawnManager as ProximitySpawnManager;
				if(proximitySpawn != null) {
					proximitySpawner.Add(proximitySpawn);
					proximitySpawn.id = id;
					id++;
				}
			}
		}
		
		if(GameplayManager.Instance.MainSequence != null) {
			// Only the first entry of MainSequence is walked. A sub-sequence's children are
			// visited only when it reports clones (clonesCount > 0).
			SpawnSequenceManager spawnSequence = GameplayManager.Instance.MainSequence.spawnObjectsData[0].sequence;
			for(int k = 0; k < spawnSequence.spawnObjectsData.Length; k++) {
				SpawnSequenceManager subSequence = spawnSequence.spawnObjectsData[k].sequence;
				if(subSequence != null) {
					int originalsCount, clonesCount;
					subSequence.GetSpawnedCount(out originalsCount, out clonesCount);
					if(clonesCount > 0) {
						for(int l = 0; l < subSequence.spawnObjectsData.Length; l++) {
							SpawnSequenceManager subSubSequence = subSequence.spawnObjectsData[l].sequence;
							if(subSubSequence != null) {
								for(int n = 0; n < subSubSequence.spawnObjectsData.Length; n++) {
									ProximitySpawnManager proximitySpawn = subSubSequence.spawnObjectsData[n].manager as ProximitySpawnManager;
									if(proximitySpawn != null) {
										proximitySpawner.Add(proximitySpawn);
										proximitySpawn.id = id;
										id++;
									}
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true once every present remote player has had at least one location packet. It also
	/// returns true when no remote players exist.
	/// </summary>
	public bool ArePlayersInitialized() {
		for(int i = 0; i < Multiplayer.maximumPlayers; i++) {
			if(remotePlayer[i] != null && remotePlayer[i].lastLocationTimestamp == 0) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Elapsed time comes from realtimeSinceStartup, not Time.deltaTime, so it ignores Unity's time
	/// scale. The delta is clamped so it is never negative.
	/// </summary>
	void Update() {
		if(multiplayer.IsGameplay()) {
			float timeCurrent = Time.realtimeSinceStartup;
			float timeDelta = Mathf.Max(0, timeCurrent - timeStart);
			timeStart = timeCurrent;
			// On the first frame the local player is active, this only sets initialized; sending
			// starts on later frames.
			if(localPlayer.initialized) {
				playerTimer += timeDelta;
				if (playerTimer > playerStatePeriod) {
					if(localPlayer.player != null) {
						// While the local player is in a vehicle, vehicle location packets replace
						// player location packets.
						if (localPlayer.vehicle == null) {
							SendPlayerLocationPacket();
						} else {
							SendVehicleLocationPacket();
						}
					}
					// The timer is reset to 0 instead of having the period subtracted, so the gap
					// between packets is at least playerStatePeriod plus part of a frame.
					playerTimer = 0;
				}
			} else if(localPlayer.player.active) {
				localPlayer.initialized = true;
			}
			queueTimer += timeDelta;
			if(queueTimer > queueRetryPeriod) {
				if(packetQueue.Count > 0) {
					int index = 0;
					// index advances only when a packet stays in the queue, because RemoveAt moves
					// the next packet into the same index.
					while(index < packetQueue.Count) {
						if(ProcessPacket(packetQueue[index], true)) {
							packetQueue.RemoveAt(index);
						} else {
							index++;
						}
					}
				}
				queueTimer = 0;
			}
			// Walks backwards so that RemoveAt does not skip the following entry.
			for(int index = (pendingCollision.Count-1); index >= 0; index--) {
				if(pendingCollision[index].timeout > 0) {
					// When every player has submitted a claim, the collision resolves at once.
					// Otherwise the 0.5 second timeout counts down by the frame delta.
					if(pendingCollision[index].numSubmissions == multiplayer.GetNumberPlayers()) {
						pendingCollision[index].timeout = 0;
					} else {
						pendingCollision[index].timeout -= timeDelta;
					}
					if(pendingCollision[index].timeout <= 0) {
						Entity entity = EntityManager.Instance.FindMultiplayerEntity(pendingCollision[index].hashId, (uint)GamePacketChannel.DROP);
						if(entity != null) {
							// The winning claimant's hash maps to a player index. Index 0 means
							// the local player; any other index is looked up in remotePlayer.
							int playerIndex = multiplayer.GetPlayerIndexFromHashId(pendingCollision[index].actorHashId);
							Pickup pickup = entity as Pickup;
							if(pickup != null) {
								if(playerIndex == 0) {
									pickup.ActorCollide(localPlayer.player);
								} else {
									pickup.ActorCollide(remotePlayer[playerIndex].aiPlayer);
								}
							}
							Vehicle vehicle = entity as Vehicle;
							if(vehicle != null) {
								if(playerIndex == 0) {
									vehicle.ActorCollide(localPlayer.player);
								} else {
									vehicle.ActorCollide(remotePlayer[playerIndex].aiPlayer);
								}
							}
						}
						pendingCollision.RemoveAt(index);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Called with updateLoop false, so attachment and vehicle-action packets always fail here and
	/// are applied later from the queue in Update.
	/// </summary>
	protected void OnReceivedPacket(byte[] bytes) {
		if(!ProcessPacket(bytes, false)) {
			packetQueue.Add(bytes);
		}
	}
	
	/// <summary>
	/// Returns false when a packet should be kept and retried. Unknown channels and types fall
	/// through with success true, so they are dropped.
	/// </summary>
	private bool ProcessPacket(byte[] bytes, bool updateLoop) {
		bool success = true;
		uint packetChannel = Multiplayer.GetPacketChannel(bytes);
		uint packetType = Multiplayer.GetPacketType(bytes);
		switch((GamePacketChannel)packetChannel) {
		case (GamePacketChannel)systemChannel:
			if(packetType == systemPacketPlayerDisconnect) {
				ReadPacket(Multiplayer.GetPacketData(bytes));
				// The leaving player's index is sent as a uint and cast to int; the range check
				// below drops anything outside the player array.
				int disconnectedIndex = (int)ReadUInt();
				if(disconnectedIndex < 0 || disconnectedIndex >= Multiplayer.maximumPlayers) {
					break;
				}
				if(HUDController.Instance != null) {
					string alias = StringUtils.Truncate(multiplayer.GetPlayerAlias(disconnectedIndex), 12);
					string message = string.Format(Localization.instance.Get("Multiplayer_PlayerDisconnect"), alias);
					HUDController.Instance.DisplayMessage(message);
				}
				// The leaving player's vehicle and avatar are destroyed locally by dealing each
				// its full current health as damage.
				if(remotePlayer[disconnectedIndex] != null) {
					if(remotePlayer[disconnectedIndex].vehicle != null) {
						remotePlayer[disconnectedIndex].vehicle.HandleDamage(remotePlayer[disconnectedIndex].vehicle.Health);
					}
					if(remotePlayer[disconnectedIndex].aiPlayer != null) {
						remotePlayer[disconnectedIndex].aiPlayer.HandleDamage(remotePlayer[disconnectedIndex].aiPlayer.Health);
					}
				}
				EntityManager.Instance.RemoveRemotePlayer(disconnectedIndex);
				profileManager.RemoveRemoteProfile(disconnectedIndex);
				remotePlayer[disconnectedIndex] = null;
				// Shifts remaining remote players down to fill gaps, updating each moved avatar's
				// multiplayerIndex. With four slots, if slot 1 is empty, slot 2 holds A and slot 3
				// holds B, then at i=1 A moves to 1, and at i=2 B moves to 2.
				for(int i = 1; i < Multiplayer.maximumPlayers - 1; i++) {
					if(remotePlayer[i] == null) {
						remotePlayer[i] = remotePlayer[i + 1];
						remotePlayer[i + 1] = null;
						if(remotePlayer[i] != null) {
							remotePlayer[i].aiPlayer.multiplayerIndex = i;
						}
					}
				}
			} else if(packetType == systemPacketHostMigration) {
				// On a change of host, every spawner searches for players again. If this peer is
				// now host, its enemies take over their own targeting and start sending target
				// packets.
				for(int i = 0; i < proximitySpawner.Count; i++) {
					if(proximitySpawner[i] != null) {
						proximitySpawner[i].FindPlayers(true);
					}
				}
				if(multiplayer.IsHost) {
					foreach(Entity entity in EntityManager.Instance.Entities) {
						if(entity.multiplayerChannel == (uint)GamePacketChannel.ENEMY) {
							AngleThresholdTargetingBehavior targeting = entity.GetComponent<AngleThresholdTargetingBehavior>();
							if(targeting != null) {
								targeting.sendTargetPackets = true;
								targeting.manuallySetTarget = false;
							}
						}
					}
				}
			}
			break;
		case GamePacketChannel.PLAYER:
			switch((BrotherPacketType)packetType) {
			case BrotherPacketType.PLAYER_LOCATION:
				ProcessPlayerLocationPacket(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes), Multiplayer.GetPacketTime(bytes));
				break;
			case BrotherPacketType.KNOCKBACK_STUN:
				ProcessPlayerKnockbackStunPacket(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes));
				break;
			case BrotherPacketType.REVIVE:
				ProcessPlayerRevivePacket(Multiplayer.GetPacketPlayerHashId(bytes));
				break;
			case BrotherPacketType.ATTACHMENT:
				// Attachment and vehicle-action packets are applied only from the update loop. A
				// false result keeps them queued.
				if(updateLoop) {
					success = ProcessPlayerAttachmentPacket(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes));
				} else {
					success = false;
				}
				break;
			case BrotherPacketType.VEHICLE_LOCATION:
				ProcessVehicleLocationPacket(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes), Multiplayer.GetPacketTime(bytes));
				break;
			case BrotherPacketType.VEHICLE_ACTION:	
				if(updateLoop) {
					success = ProcessVehicleActiveAction(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes));
				} else {
					success = false;
				}
				break;
			case BrotherPacketType.STATISTICS:
				ProcessMissionStatsPacket( Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes));
				break;
			case BrotherPacketType.SCORE_SIMPLE:
				ProcessScorePacket( Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes), false);
				break;
			case BrotherPacketType.SCORE_DETAILED:
				ProcessScorePacket( Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes), true);
				break;
			case BrotherPacketType.MISSION_COUNTDOWN:
				ProcessMissionCountdownPacket();
				break;
			}
			break;
		case GamePacketChannel.ENEMY:
			switch((EnemyPacketType)packetType) {
			case EnemyPacketType.SPAWN:
				success = ProcessEnemySpawnPacket( Multiplayer.GetPacketData(bytes));
				break;
			case EnemyPacketType.HEALTH:
				success = ProcessEnemyHealthPacket( Multiplayer.GetPacketData(bytes), false);
				break;
			case EnemyPacketType.KNOCKBACK:
				success = ProcessEnemyHealthPacket( Multiplayer.GetPacketData(bytes), true);
				break;
			case EnemyPacketType.SHIELD:
				success = ProcessEnemyShieldPacket( Multiplayer.GetPacketData(bytes));
				break;
			case EnemyPacketType.TARGET:
				success = ProcessEnemyTargetPacket( Multiplayer.GetPacketData(bytes));
				break;
			case EnemyPacketType.METEOR_START:
				ProcessMeteorStartPacket( Multiplayer.GetPacketData(bytes));
				break;
			}
			break;
		case GamePacketChannel.PROP:
			switch((PropPacketType)packetType) {
			case PropPacketType.HEALTH:
				ProcessPropHealthPacket(Multiplayer.GetPacketData(bytes));
				break;
			}
			break;
		case GamePacketChannel.DROP:
			switch((DropPacketType)packetType) {
			case DropPacketType.AIRDROP_SPAWN:
				ProcessAirDropSpawnPacket(Multiplayer.GetPacketData(bytes));
				break;
			case DropPacketType.AIRDROP_LAUNCH:
				ProcessAirDropLaunchPacket(Multiplayer.GetPacketData(bytes));
				break;
			case DropPacketType.LOOT_SPAWN:
				ProcessLootSpawnPacket(Multiplayer.GetPacketData(bytes));
				break;
			case DropPacketType.PICKUP_COLLISION:
				ProcessPickupCollisionPacket(Multiplayer.GetPacketData(bytes), Multiplayer.GetPacketPlayerHashId(bytes), Multiplayer.GetPacketTime(bytes));
				break;
			}
			break;
		}
		return success;
	}
	
	private void SendPlayerLocationPacket() {
		// 37 bytes: health 4, healthMax 4, gun index 4, attacking 1, position 12, facing 12.
		int length = 37;
		WritePacket(length);
		WriteFloat(localPlayer.player.Health);
		WriteFloat(localPlayer.player.healthMax);
		WriteUInt((uint)localPlayer.player.GunManager.GetCurrentGunIndex());
		WriteBool(localPlayer.player.GunManager.Attacking);
		WriteVector3(localPlayer.player.transform.position);
		WriteVector3(localPlayer.player.Facing);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.PLAYER_LOCATION, bytes, false);
	}
	
	/// <summary>
	/// Drops a packet whose time is not newer than the last one applied, so late arrivals never
	/// move an avatar backwards.
	/// </summary>
	private void ProcessPlayerLocationPacket(byte[] bytes, int hashId, float time) {
		ReadPacket(bytes);
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		if(index >= 0 && index < Multiplayer.maximumPlayers && remotePlayer[index] != null && time > remotePlayer[index].lastLocationTimestamp && remotePlayer[index].aiPlayer != null) {
			float health = ReadFloat();
			float healthMax = ReadFloat();
			uint gunInddex = ReadUInt();
			bool attacking = ReadBool();
			Vector3 position = ReadVector3();
			Vector3 facing = ReadVector3();
			// When the maximum health changes, health is set directly (only if above 0). Otherwise
			// the gap is applied as damage: local 80 and packet 60 gives HandleDamage(20).
			if(remotePlayer[index].aiPlayer.healthMax != healthMax) {
				remotePlayer[index].aiPlayer.healthMax = healthMax;
				if(health > 0) {
					remotePlayer[index].aiPlayer.Health = health;
				}
				damagePayload.Reset();
				remotePlayer[index].aiPlayer.SendHandleDamageEvent(damagePayload);
			} else {
				float healthDifference = remotePlayer[index].aiPlayer.Health - health;
				if(healthDifference != 0) {
					remotePlayer[index].aiPlayer.HandleDamage(healthDifference, true);
					damagePayload.Reset();
					remotePlayer[index].aiPlayer.SendHandleDamageEvent(damagePayload);
				}
			}
			// SwitchGun takes no index. It is called once per packet whenever the copy's current
			// gun index differs from the reported one.
			if(remotePlayer[index].aiPlayer.GunManager.GetCurrentGunIndex() != gunInddex) {
				remotePlayer[index].aiPlayer.GunManager.SwitchGun();
			}
			if(attacking) {
				if(!remotePlayer[index].aiPlayer.GunManager.Attacking) {
					remotePlayer[index].aiPlayer.GunManager.StartAttacking();
				}
			} else if(remotePlayer[index].aiPlayer.GunManager.Attacking) {
				remotePlayer[index].aiPlayer.GunManager.StopAttacking();
			}
			remotePlayer[index].aiPlayer.FacingActual = facing;
			// The received position becomes the movement controller's target, so the avatar moves
			// toward it instead of jumping there.
			remotePlayer[index].followTargetMovementController.targetPosition = position;
			remotePlayer[index].lastLocationTimestamp = time;
		}
	}
	
	public void EnterVehicle(Vehicle vehicle, Actor actor) {
		SetVehicle(vehicle, actor);
	}
	
	/// <summary>
	/// A final vehicle location packet goes out before the vehicle is cleared, so peers get its
	/// last state.
	/// </summary>
	public void ExitVehicle(Actor actor) {
		if(localPlayer.player == actor) {
			SendVehicleLocationPacket();
		}
		SetVehicle(null, actor);
	}
	
	/// <summary>
	/// Stores the vehicle for the local player or for the matching remote avatar; passing null
	/// clears it. Remote slots are searched from 1.
	/// </summary>
	private void SetVehicle(Vehicle vehicle, Actor actor) {
		if(localPlayer.player == actor) {
			localPlayer.vehicle = vehicle;
		} else {
			for(int i=1; i<Multiplayer.maximumPlayers; i++) {
				if(remotePlayer[i] != null && remotePlayer[i].aiPlayer == actor) {
					remotePlayer[i].vehicle = vehicle;
					break;
				}
			}
		}
	}
	
	private void SendVehicleLocationPacket() {
		// 53 bytes: health 4, healthMax 4, position 12, facing 12, direction 12, speed 4, angular
		// speed 4, attacking 1.
		int length = 53;
		WritePacket(length);
		float health = localPlayer.vehicle.Health;
		WriteFloat(health);
		WriteFloat(localPlayer.vehicle.healthMax);
		WriteVector3(localPlayer.vehicle.transform.position);
		WriteVector3(localPlayer.vehicle.FacingActual);
		WriteVector3(localPlayer.vehicle.Direction);
		WriteFloat(localPlayer.vehicle.SpeedNormalized);
		WriteFloat(localPlayer.vehicle.SpeedAngularNormalized);
		WriteBool(localPlayer.vehicle.GunManager != null ? localPlayer.vehicle.GunManager.Attacking : false);
		// The last SendPacket argument is true only when the vehicle's health is 0.
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.VEHICLE_LOCATION, bytes, health == 0);
	}
	
	private void ProcessVehicleLocationPacket(byte[] bytes, int hashId, float time) {
		ReadPacket(bytes);
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		// The packet is accepted only if this peer has already recorded a vehicle for that remote
		// player through EnterVehicle. Otherwise it is ignored, not queued.
		if(index >= 0 && index < Multiplayer.maximumPlayers && remotePlayer[index] != null && time > remotePlayer[index].lastLocationTimestamp && remotePlayer[index].vehicle != null) {
			float health = ReadFloat();
			float healthMax = ReadFloat();
			Vector3 position = ReadVector3();
			Vector3 facing = ReadVector3();
			Vector3 direction = ReadVector3();
			float speed = ReadFloat();
			float speedAngular = ReadFloat();
			bool gunAttacking = ReadBool();
			// The health change is applied as damage before the other fields. This matters because
			// the next check re-reads vehicle after that damage call.
			float healthDifference = remotePlayer[index].vehicle.Health - health;
			if(healthDifference != 0) {
				remotePlayer[index].vehicle.HandleDamage(healthDifference, false);
			}
			if(remotePlayer[index].vehicle != null) {
				if(remotePlayer[index].vehicle.healthMax != healthMax) {
					remotePlayer[index].vehicle.healthMax = healthMax;
				}
				remotePlayer[index].vehicle.Facing = facing;
				remotePlayer[index].vehicle.followTargetMovementController.targetPosition = position;
				remotePlayer[index].vehicle.Direction = direction;
				remotePlayer[index].vehicle.SpeedNormalized = speed;
				remotePlayer[index].vehicle.SpeedAngularNormalized = speedAngular;
				remotePlayer[index].lastLocationTimestamp = time;
				if(remotePlayer[index].vehicle.GunManager != null) {
					if(gunAttacking) {
						if(!remotePlayer[index].vehicle.GunManager.Attacking) {
							remotePlayer[index].vehicle.GunManager.StartAttacking();
						}
					} else if(remotePlayer[index].vehicle.GunManager.Attacking) {
						remotePlayer[index].vehicle.GunManager.StopAttacking();
					}
				}
			}
		}
	}	
	
	public void SendVehicleActiveActionPacket(int action) {
		int length = 4;
		WritePacket(length);
		WriteInt(action);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.VEHICLE_ACTION, bytes, true);
	}
	
	/// <summary>
	/// Returns false when the remote player has no vehicle yet, so the action waits in the queue
	/// until EnterVehicle records one. An unknown player returns true and the packet is dropped.
	/// </summary>
	private bool ProcessVehicleActiveAction(byte[] bytes, int hashId) {
		ReadPacket(bytes);
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		int vehicleAction = ReadInt();
		if(index < 0 || index >= Multiplayer.maximumPlayers || remotePlayer[index] == null) {
			return true;
		}
		if(remotePlayer[index].vehicle != null) {
			remotePlayer[index].vehicle.SetActiveAction((Vehicle.AuxiliaryAction)vehicleAction);
			return true;
		}
		return false;
	}	
	
	public void SendPlayerKnockbackStunPacket(float knockBackVelocity, Vector3 location, float stunDuration) {
		// 20 bytes: knockback velocity 4, location 12, stun duration 4.
		int length = 20;
		WritePacket(length);
		WriteFloat(knockBackVelocity);
		WriteVector3(location);
		WriteFloat(stunDuration);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.KNOCKBACK_STUN, bytes, true);
	}
	
	/// <summary>
	/// Fills the shared damagePayload from the packet, then applies knockback and stun to the
	/// sender's avatar if one exists.
	/// </summary>
	private void ProcessPlayerKnockbackStunPacket(byte[] bytes, int hashId) {
		ReadPacket(bytes);
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		float knockBackVelocity = ReadFloat();
		Vector3 location = ReadVector3();
		float stunDuration = ReadFloat();
		damagePayload.Reset();
		damagePayload.knockBackVelocity = knockBackVelocity;
		damagePayload.stunDuration = stunDuration;
		damagePayload.location = location;
		if(index >= 0 && index < Multiplayer.maximumPlayers && remotePlayer[index] != null && remotePlayer[index].aiPlayer != null) {
			remotePlayer[index].aiPlayer.ApplyKnockBack(damagePayload);
			remotePlayer[index].aiPlayer.ApplyStun(damagePayload);
		}
	}
	
	public void SendPlayerRevivePacket() {
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.REVIVE, null, true);
	}
	
	/// <summary>
	/// Ignores which player sent it. The local player is healed to full, or respawned if inactive,
	/// and every inactive remote avatar is respawned.
	/// </summary>
	private void ProcessPlayerRevivePacket(int hashId) {
		if(localPlayer.player.active) {
			localPlayer.player.Health = localPlayer.player.healthMax;
		} else {
			localPlayer.player.RespawnActor();
			localPlayer.player.active = true;
		}
		for(int i=0; i<Multiplayer.maximumPlayers; i++) {
			if(remotePlayer[i] != null && remotePlayer[i].aiPlayer != null && !remotePlayer[i].aiPlayer.active) {
				remotePlayer[i].aiPlayer.RespawnActor();
				remotePlayer[i].aiPlayer.active = true;
			}
		}
		HUDController.Instance.PlayerDeathMultiplayerRevive();
	}
	
	public void SendPlayerAttachmentPacket(int gunIndex, int attachmentSlot) {
		int length = 8;
		WritePacket(length);
		WriteInt(gunIndex);
		WriteInt(attachmentSlot);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.ATTACHMENT, bytes, true);
	}
	
	/// <summary>
	/// Returns false while the copy is on a different gun or cannot activate the attachment yet, so
	/// the packet is retried from the queue.
	/// </summary>
	private bool ProcessPlayerAttachmentPacket(byte[] bytes, int hashId) {
		ReadPacket(bytes);
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		int paramGunIndex = ReadInt();
		int attachmentSlot = ReadInt();
		if(index < 0 || index >= Multiplayer.maximumPlayers || remotePlayer[index] == null) {
			return true;
		}
		if(remotePlayer[index].aiPlayer != null) {
			GunManager gunManager = remotePlayer[index].aiPlayer.GunManager;
			if(gunManager.GetCurrentGunIndex() == paramGunIndex && gunManager.CanActivateGunAttachment((Gun.AttachmentIndexes)attachmentSlot)) {
				gunManager.ActivateGunAttachment((Gun.AttachmentIndexes)attachmentSlot);
				return true;
			}
		}
		return false;
	}
	
	public void SendEnemySpawnPacket(uint spawnerId, int entityId, int targetHashId, Vector3 spawnLocation, Vector3 spawnDirection) {
		// 36 bytes: spawner id 4, entity id 4, target hash 4, location 12, direction 12.
		int length = 36;
		WritePacket(length);
		WriteUInt(spawnerId);
		WriteInt(entityId);
		WriteInt(targetHashId);
		WriteVector3(spawnLocation);
		WriteVector3(spawnDirection);
		multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.SPAWN, bytes, true);
	}
	
	private bool ProcessEnemySpawnPacket(byte[] bytes) {
		ReadPacket(bytes);
		uint spawnerId = ReadUInt();
		int paramEntityId = ReadInt();
		int targethashId = ReadInt();
		
		UnityEngine.Vector3 spawnLocation = ReadVector3();
		UnityEngine.Vector3 spawnDirection = ReadVector3();
		// Spawner ids are 1-based, so id 3 selects proximitySpawner[2]. An id out of range returns
		// true and is dropped; a spawner that is not ready returns false and is retried.
		int spawnerIndex = (int)spawnerId-1;
		if(spawnerIndex >= 0 && spawnerIndex < proximitySpawner.Count) {
			if(proximitySpawner[spawnerIndex].Initialized && proximitySpawner[spawnerIndex].CanSpawn()) {
				int targetIndex = multiplayer.GetPlayerIndexFromHashId(targethashId);
				proximitySpawner[spawnerIndex].SpawnEntityAndShield(paramEntityId, (uint)targetIndex, spawnLocation, spawnDirection);
				// Moves enemyId past the received id, so local ids continue after it. Receiving id
				// 7 sets enemyId to 8.
				enemyId = (int)(paramEntityId+1);
				return true;
			}
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Returns the current id and increments it afterwards only when asked. With enemyId 5,
	/// GetEnemyId(true) returns 5 and leaves 6.
	/// </summary>
	public int GetEnemyId(bool increment) {
		int output = enemyId;
		if(increment) {
			enemyId++;
		}
		return output;
	}
	
	public void SendEnemyHealthPacket(int id, float health, bool canGib, float stunDuration, float knockBackVelocity, Vector3 location) {
		// 13 bytes: id 4, health 4, canGib 1, stun 4. Knockback adds 16 bytes (velocity 4,
		// location 12) and changes the packet type to KNOCKBACK.
		int length = 13;
		if(knockBackVelocity > 0) {
			length += 16;
		}
		WritePacket(length);
		WriteInt(id);
		WriteFloat(health);
		WriteBool(canGib);
		WriteFloat(stunDuration);
		if(knockBackVelocity > 0) {
			WriteFloat(knockBackVelocity);
			WriteVector3(location);
			multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.KNOCKBACK, bytes, true);
		} else {
			// For a plain health packet, the last SendPacket argument is true only on a kill or a
			// stun.
			multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.HEALTH, bytes, health == 0 || stunDuration > 0);
		}
	}
	
	/// <summary>
	/// Only health decreases are applied: an actor at 100 receiving 70 takes 30 damage. If the
	/// actor is missing but its id is below enemyId, it has already come and gone, so the packet is
	/// dropped; otherwise false keeps it queued until the spawn arrives.
	/// </summary>
	private bool ProcessEnemyHealthPacket(byte[] bytes, bool knockback) {
		ReadPacket(bytes);
		int paramID = ReadInt();
		float health = ReadFloat();
		bool canGib = ReadBool();
		float stunDuration = ReadFloat();
		Actor actor = EntityManager.Instance.FindMultiplayerEntity(paramID, (uint)GamePacketChannel.ENEMY) as Actor;
		if(actor != null) {
			float healthDifference = actor.Health - health;
			if(healthDifference > 0) {
				actor.HandleDamage(healthDifference, true);
				if(health == 0 && canGib) {
					damagePayload.Reset();
					damagePayload.canGib = canGib;
					damagePayload.hitPoints = healthDifference;
					DamagePayload damagePayloadActor = actor.DamagePayload;
					if(damagePayloadActor != null) {
						damagePayloadActor.Assign(damagePayload);
					}
				}
			}
			if(stunDuration > 0) {
				damagePayload.stunDuration = stunDuration;
				actor.ApplyStun(damagePayload);
			}
			// The knockback fields follow stunDuration in the packet and are read only for
			// KNOCKBACK packets.
			if(knockback) {
				float knockbackVelocity = ReadFloat();
				Vector3 location = ReadVector3();
				damagePayload.Reset();
				damagePayload.knockBackVelocity = knockbackVelocity;
				damagePayload.location = location;
				actor.ApplyKnockBack(damagePayload);
			}
			return true;
		} else if(enemyId > paramID) {
			return true;
		}
		return false;
	}
	
	public void SendEnemyShieldPacket(int id, float damagePoints, ShieldRingLayerType shieldRingType, Vector3 location) {
		// 24 bytes: id 4, damage 4, ring layer type 4, location 12.
		int length = 24;
		WritePacket(length);
		WriteInt(id);
		WriteFloat(damagePoints);
		WriteUInt((uint)shieldRingType);
		WriteVector3(location);
		multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.SHIELD, bytes, true);
	}
	
	/// <summary>
	/// Returns false while the enemy or its shield ring is missing, so the packet is retried.
	/// </summary>
	private bool ProcessEnemyShieldPacket(byte[] bytes) {
		ReadPacket(bytes);
		int paramID = ReadInt();
		float damagePoints = ReadFloat();
		ShieldRingLayerType shieldRingType = (ShieldRingLayerType)ReadUInt();
		Vector3 location = ReadVector3();
		Actor actor = EntityManager.Instance.FindMultiplayerEntity(paramID, (uint)GamePacketChannel.ENEMY) as Actor;
		if(actor != null && actor.ShieldRing != null) {
			actor.ShieldRing.ApplyDamage(damagePoints, shieldRingType, location);
			return true;
		}
		return false;
	}
	
	public void SendEnemyTargetPacket(int id, int targetHashId) {
		int length = 8;
		WritePacket(length);
		WriteInt(id);
		WriteInt(targetHashId);
		multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.TARGET, bytes, true);
	}
	
	/// <summary>
	/// Resolves the target hash: index 0 is the local player, any other known index is a remote
	/// avatar, and -1 falls back to an entity on the PLAYER channel with that id. The result is
	/// true whenever the enemy has an AngleThresholdTargetingBehavior, even if no target was found.
	/// </summary>
	private bool ProcessEnemyTargetPacket(byte[] bytes) {
		ReadPacket(bytes);
		int paramID = ReadInt();
		int targethashId = ReadInt();
		Actor actorSource = EntityManager.Instance.FindMultiplayerEntity(paramID, (uint)GamePacketChannel.ENEMY) as Actor;
		if(actorSource != null) {
			AngleThresholdTargetingBehavior targeting = actorSource.GetComponent<AngleThresholdTargetingBehavior>();
			if(targeting) {
				int targetIndex = multiplayer.GetPlayerIndexFromHashId(targethashId);
				if(targetIndex == 0) {
					targeting.SetTarget(localPlayer.player);
				} else if(targetIndex != -1) {
					targeting.SetTarget(remotePlayer[targetIndex].aiPlayer);
				} else {
					Actor actorTarget = EntityManager.Instance.FindMultiplayerEntity(targethashId, (uint)GamePacketChannel.PLAYER) as Actor;
					if(actorTarget != null) {
						targeting.SetTarget(actorTarget);
					}
				}
				return true;
			}
		}
		return false;
	}	
	
	public void SendPropHealthPacket(int id, float health) {
		int length = 8;
		WritePacket(length);
		WriteInt(id);
		WriteFloat(health);
		// The last SendPacket argument is true only when the prop's health is 0.
		multiplayer.SendPacket((uint)GamePacketChannel.PROP, (uint)PropPacketType.HEALTH, bytes, health == 0);
	}
	
	/// <summary>
	/// Only decreases are applied, as damage. A prop that cannot be found is skipped without retry.
	/// </summary>
	private void ProcessPropHealthPacket(byte[] bytes) {
		ReadPacket(bytes);
		int paramID = ReadInt();
		float health = ReadFloat();
		InteractiveProp prop = EntityManager.Instance.FindMultiplayerEntity(paramID, (uint)GamePacketChannel.PROP) as InteractiveProp;
		if(prop != null) {
			float healthDifference = prop.Health - health;
			if(healthDifference > 0) {
				damagePayload.Reset();
				damagePayload.hitPoints = healthDifference;
				prop.HandleDamage(damagePayload, null);
			}
		}
	}
	
	public void SendAirDropSpawnPacket(Vector3 spawnLocation, Vector3 spawnDirection, int entityIndex) {
		// 28 bytes: location 12, direction 12, entity index 4.
		int length = 28;
		WritePacket(length);
		WriteVector3(spawnLocation);
		WriteVector3(spawnDirection);
		WriteInt(entityIndex);
		multiplayer.SendPacket((uint)GamePacketChannel.DROP, (uint)DropPacketType.AIRDROP_SPAWN, bytes, true);
	}
	
	private void ProcessAirDropSpawnPacket(byte[] bytes) {
		ReadPacket(bytes);
		Vector3 spawnLocation = ReadVector3();
		Vector3 spawnDirection = ReadVector3();
		int index = ReadInt();
		// The air-drop manager is found by GameObject name on each packet. Without that object the
		// packet has no effect.
		GameObject airdropManagerGO = GameObject.Find("AirDropManager");
		if(airdropManagerGO != null) {
			AirDropManager drops = airdropManagerGO.GetComponent<AirDropManager>();
			drops.SpawnEntity(spawnLocation, spawnDirection, index);
		}
	}
	
	public void SendAirDropLaunchPacket(int dropIndex) {
		int length = 4;
		WritePacket(length);
		WriteInt(dropIndex);
		multiplayer.SendPacket((uint)GamePacketChannel.DROP, (uint)DropPacketType.AIRDROP_LAUNCH, bytes, true);
	}
	
	private void ProcessAirDropLaunchPacket(byte[] bytes) {
		ReadPacket(bytes);
		int dropIndex = ReadInt();
		GameObject airdropManagerGO = GameObject.Find("AirDropManager");
		if(airdropManagerGO != null) {
			AirDropManager drops = airdropManagerGO.GetComponent<AirDropManager>();
			drops.LaunchDrop(dropIndex);
		}
	}
	
	public void SendLootSpawnPacket(int lootIndex, int tierIndex, int rarityIndex, int groupIndex, Vector3 spawnLocation, int multiplayerId, bool multiplayerExclusive) {
		// 33 bytes: four indices of 4 bytes each, location 12, multiplayer id 4, exclusive flag 1.
		int length = 33;
		WritePacket(length);
		WriteInt(lootIndex);
		WriteInt(tierIndex);
		WriteInt(rarityIndex);
		WriteInt(groupIndex);
		WriteVector3(spawnLocation);
		WriteInt(multiplayerId);
		WriteBool(multiplayerExclusive);
		multiplayer.SendPacket((uint)GamePacketChannel.DROP, (uint)DropPacketType.LOOT_SPAWN, bytes, true);
	}
	
	private void ProcessLootSpawnPacket(byte[] bytes) {
		ReadPacket(bytes);
		int lootIndex = ReadInt();
		int tierIndex = ReadInt();
		int rarityIndex = ReadInt();
		int groupIndex = ReadInt();
		Vector3 spawnLocation = ReadVector3();
		int multiplayerId = ReadInt();
		bool multiplayerExclusive = ReadBool();
		// The received multiplayer id is copied onto the spawned pickup, so later collision
		// packets can find it through FindMultiplayerEntity on the DROP channel.
		Pickup pickup = LootManager.Instance.SpawnPickup(lootIndex, tierIndex, rarityIndex, groupIndex, spawnLocation);
		pickup.multiplayerId = multiplayerId;
		pickup.multiplayerExclusive = multiplayerExclusive;
	}
	
	public void SendPickupCollisionPacket(Entity entity, bool multiplayerExlusive) {
		// For an exclusive pickup, the local claim is recorded first with the local timestamp and
		// the hash of player 0. A second claim for a pickup already pending returns before any
		// packet is sent.
		if(multiplayerExlusive) {
			for(int index = 0; index < pendingCollision.Count; index++) {
				if(pendingCollision[index].hashId == entity.multiplayerId) {
					return;
				}
			}
			PendingCollision pending = new PendingCollision();
			pending.hashId = entity.multiplayerId;
			pending.oldestTimeStamp = multiplayer.TimeStamp;
			pending.actorHashId = multiplayer.GetPlayerHashId(0);
			pending.numSubmissions = 1;
			pending.timeout = 0.5f;
			pendingCollision.Add(pending);
		}
		// 9 bytes: pickup id 4, exclusive flag 1.
		int length = 9;
		WritePacket(length);
		WriteInt(entity.multiplayerId);
		WriteBool(multiplayerExlusive);
		multiplayer.SendPacket((uint)GamePacketChannel.DROP, (uint)DropPacketType.PICKUP_COLLISION, bytes, true);
	}
	
	/// <summary>
	/// For an exclusive pickup, each claim adds a submission, and the earliest packet time wins; on
	/// a tie the existing claimant is kept. Non-exclusive pickups are applied to the local player
	/// right away, whichever peer sent the packet.
	/// </summary>
	private void ProcessPickupCollisionPacket(byte[] bytes, int hashId, float packetTime) {
		ReadPacket(bytes);
		int hashIdPickup = ReadInt();
		bool multiplayerExlusive = ReadBool();
		if(multiplayerExlusive) {
			bool foundPickup = false;
			for(int pickups = 0; pickups < pendingCollision.Count; pickups++) {
				if(pendingCollision[pickups].hashId == hashIdPickup) {
					if(pendingCollision[pickups].oldestTimeStamp > packetTime) {
						pendingCollision[pickups].oldestTimeStamp = packetTime;
						pendingCollision[pickups].actorHashId = hashId;
					}
					pendingCollision[pickups].numSubmissions++;
					foundPickup = true;
					break;
				}
			}
			if(!foundPickup) {
				PendingCollision pending = new PendingCollision();
				pending.hashId = hashIdPickup;
				pending.oldestTimeStamp = packetTime;
				pending.actorHashId = hashId;
				pending.numSubmissions = 1;
				pending.timeout = 0.5f;
				pendingCollision.Add(pending);
			}
		} else {
			Entity entity = EntityManager.Instance.FindMultiplayerEntity(hashIdPickup, (uint)GamePacketChannel.DROP);
			if(entity != null) {
				Pickup pickup = entity as Pickup;
				if(pickup != null) {
					pickup.ActorCollide(localPlayer.player);
				}
			}
		}
	}
	
	public void SendMeteorStartPacket(Vector3 offset, float duration, int targetHashId) {
		// 20 bytes: offset 12, duration 4, target hash 4.
		int length = 20;
		WritePacket(length);
		WriteVector3(offset);
		WriteFloat(duration);
		WriteInt(targetHashId);
		multiplayer.SendPacket((uint)GamePacketChannel.ENEMY, (uint)EnemyPacketType.METEOR_START, bytes, true);
	}
	
	private void ProcessMeteorStartPacket(byte[] bytes) {
		ReadPacket(bytes);
		Vector3 offset = ReadVector3();
		float duration = ReadFloat();
		int hashId = ReadInt();
		GameObject meteorManagerGO = GameObject.Find("MeteorManager");
		if(meteorManagerGO != null) {
			MeteorManager meteorManager = meteorManagerGO.GetComponent<MeteorManager>();
			meteorManager.StartShower(offset, duration, hashId);
		}
	}
	
	public void SendMissionStatsPacket(int kills, int experience, int xplodium) {
		// 12 bytes: kills, experience and xplodium, 4 bytes each.
		int length = 12;
		WritePacket(length);
		WriteInt(kills);
		WriteInt(experience);
		WriteInt(xplodium);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.STATISTICS, bytes, true);
	}
	
	/// <summary>
	/// Stores the sender's mission totals for the getters below. A sender with an unknown index is
	/// ignored.
	/// </summary>
	private void ProcessMissionStatsPacket(byte[] bytes, int hashId) {
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		ReadPacket(bytes);
		int kills = ReadInt();
		int experience = ReadInt();
		int xplodium = ReadInt();
		if(index >= 0 && index < Multiplayer.maximumPlayers && remotePlayer[index] != null) {
			remotePlayer[index].statKills = kills;
			remotePlayer[index].statExperience = experience;
			remotePlayer[index].statXplodium = xplodium;
		}
	}
	
	public void SendScorePacket(int score) {
		int length = 4;
		WritePacket(length);
		WriteInt(score);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.SCORE_SIMPLE, bytes, false);
	}

	public void SendScorePacket(int score, int streak, int multiplier) {
		int length = 12;
		WritePacket(length);
		WriteInt(score);
		WriteInt(streak);
		WriteInt(multiplier);
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.SCORE_DETAILED, bytes, false);
	}
	
	/// <summary>
	/// A simple score packet carries only the score, so the stored streak and multiplier are reset
	/// to 0. The score manager is updated even when the index is outside the remote player array.
	/// </summary>
	private void ProcessScorePacket(byte[] bytes, int hashId, bool detailed) {
		int index = multiplayer.GetPlayerIndexFromHashId(hashId);
		ReadPacket(bytes);
		int score = ReadInt();
		int streak = detailed ? ReadInt() : 0;
		int multiplier = detailed ? ReadInt() : 0;
		if(index >= 0 && index < Multiplayer.maximumPlayers && remotePlayer[index] != null) {
			remotePlayer[index].score = score;
			remotePlayer[index].streak = streak;
			remotePlayer[index].multiplier = multiplier;
		}
		profileManager.PlayerProfile.MissionProgress.ScoreManager.SetRemotePlayerScore((int)score, index);
	}
	
	public void SendMissionCountdownPacket() {
		// Carries no data; receiving it only sets MissionCountdownPressed.
		multiplayer.SendPacket((uint)GamePacketChannel.PLAYER, (uint)BrotherPacketType.MISSION_COUNTDOWN, null, true);
	}
	
	private void ProcessMissionCountdownPacket() {
		missionCountdownPressed = true;
	}
	
	/// <summary>
	/// These getters do not check the index range. An empty slot returns 0.
	/// </summary>
	public int GetStatKills(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].statKills;
		}
		return 0;
	}
		
	public int GetStatExperience(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].statExperience;
		}
		return 0;
	}

	public int GetStatXplodium(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].statXplodium;
		}
		return 0;
	}
	
	public int GetScore(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].score;
		}
		return 0;
	}

	public int GetStreak(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].streak;
		}
		return 0;
	}

	public int GetMultiplier(int index) {
		if(remotePlayer[index] != null) {
			return remotePlayer[index].multiplier;
		}
		return 0;
	}
	
	/// <summary>
	/// The level is capped at 50, so the weight runs from 0.35 at level 0 up to 1.0 at level 50 or
	/// higher. Level 25 gives 0.675.
	/// </summary>
	private float GetTargetingWeight(int level) {
		float scoreLevel = (float) Mathf.Min(50, level); 
		return 0.35f + ((scoreLevel / 50f) * 0.65f);
	}
	
	// Write Methods
	
	private void WritePacket(int packetLength) {
		// A new array is allocated for every packet, so a buffer already given to SendPacket is
		// not overwritten by the next write. packetLength must equal the sum of the writes: too
		// small makes CopyTo throw, too large leaves trailing zero bytes.
		bytes = new byte[packetLength];
		offset = 0;
	}
	
	private void WriteInt(int data) {
		// BitConverter uses the machine's byte order, so all peers must share it for values to
		// decode correctly.
		BitConverter.GetBytes(data).CopyTo(bytes, offset);
		offset += 4;
	}
	
	private void WriteUInt(uint data) {
		BitConverter.GetBytes(data).CopyTo(bytes, offset);
		offset += 4;
	}	
	
	private void WriteBool(bool data) {
		// A bool takes exactly one byte here, matching ReadBool.
		BitConverter.GetBytes(data).CopyTo(bytes, offset);
		offset += 1;
	}
	
	private void WriteFloat(float data) {
		BitConverter.GetBytes(data).CopyTo(bytes, offset);
		offset += 4;
	}
	
	/// <summary>
	/// Components are written as x, y, z, 12 bytes in total, which is the order ReadVector3
	/// expects.
	/// </summary>
	private void WriteVector3(Vector3 data) {
		BitConverter.GetBytes(data.x).CopyTo(bytes, offset);
		offset += 4;
		BitConverter.GetBytes(data.y).CopyTo(bytes, offset);
		offset += 4;
		BitConverter.GetBytes(data.z).CopyTo(bytes, offset);
		offset += 4;
	}
	
	// Read Methods
	
	private void ReadPacket(byte[] bytes) {
		// Points the cursor at the received data. A read past its end throws from BitConverter, so
		// handlers must read no more fields than the sender wrote.
		this.bytes = bytes;
		offset = 0;
	}
	
	private int ReadInt() {
		int output = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		return output;
	}
	
	private uint ReadUInt() {
		uint output = BitConverter.ToUInt32(bytes, offset);
		offset += 4;
		return output;
	}	
	
	private bool ReadBool() {
		// Any nonzero byte decodes as true.
		bool output = BitConverter.ToBoolean(bytes, offset);
		offset += 1;
		return output;
	}
	
	private float ReadFloat() {
		float output = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		return output;
	}
	
	private Vector3 ReadVector3() {
		Vector3 output = new Vector3();
		output.x = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		output.y = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		output.z = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		return output;
	}
}
