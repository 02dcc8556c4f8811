using UnityEngine;

[AddComponentMenu("Scripts/Environment/MeteorManager")]
public class MeteorManager : MonoBehaviour {

	public float frequencyMin;
	public float frequencyMax;

	public float showerDurationMin;
	public float showerDurationMax;

	public float spawnAreaSize;
	public Vector3 spawnAreaOffset;
	public float targetAreaSize;

	public float targetPlayerProbability;		// This is the probability of a meteor impacting the target player
	public float meteorFrequencyMin;
	public float meteorFrequencyMax;
	public float meteorScaleMin;
	public float meteorScaleMax;

	private Vector3 spawnOffset;
	private float timer;
	private float meteorTimer;
	private bool showerOn;

	private MeteorFireBehavior fireBehavior;	// This is the attack behavior that determines the spawn of the meteor bullets

	private Multiplayer multiplayer;
	
	private Actor target;						// This is the primary target of the meteor shower


	//-------------------------------------------------------------------------
	// Awake
	//-------------------------------------------------------------------------
	public void Awake() {
		showerOn = false;
		timer = Random.Range(frequencyMin, frequencyMax);
		fireBehavior = GetComponent<MeteorFireBehavior>();
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
	}


	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	public void Update() {

		if (AppConfigData.CheatsEnabled && DebugMenu.Instance && !DebugMenu.Instance.hazards) {
			return;
		}

		if (showerOn) {
			UpdateShower();
		}
		else {

			// Have only the host determine whether or not to trigger a meteor shower and where to target them
			bool isMultiplayer = multiplayer.IsGameplay();
			// Clients never start showers themselves; they wait for the host's meteor start
			// packet.
			if (isMultiplayer && !multiplayer.IsHost)
				return;

			timer -= Time.deltaTime;
			if (timer <= 0.0f) {

				Vector3 offset;
				// spawnAreaOffset's x and z are full ranges centred on zero, while y is a fixed
				// height. With x = 20 the offset is between -10 and 10.
				offset.x	= Random.Range(-spawnAreaOffset.x * 0.5f, spawnAreaOffset.x * 0.5f);
				offset.y	= spawnAreaOffset.y;
				offset.z	= Random.Range(-spawnAreaOffset.z * 0.5f, spawnAreaOffset.z * 0.5f);

				float duration = Random.Range(showerDurationMin, showerDurationMax);
				
				int hashId = 0;

				// If multiplayer, target some player
				if (isMultiplayer) {
				
					// May pick any player index, including 0, which StartShower treats as the
					// local player.
					int index = Random.Range(0, multiplayer.GetNumberPlayers());
					hashId = multiplayer.GetPlayerHashId(index);

					// Let everyone know that this will occur
					SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendMeteorStartPacket(offset, duration, hashId);
				}

				StartShower(offset, duration, hashId);
			}
		}
	}


	//-------------------------------------------------------------------------
	// StartShower
	//-------------------------------------------------------------------------
	public void StartShower(Vector3 offset, float duration, int targetHashId) {

		showerOn = true;
		timer = duration;
		meteorTimer = 0.0f;

		spawnOffset = offset;

		// Determine the target of the meteor shower - 0 implies use single game player, otherwise in multiplayer, scan for a specific target
		int targetIndex = (targetHashId != 0) ? multiplayer.GetPlayerIndexFromHashId(targetHashId) : 0;
		target = (targetIndex > 0) ? SingletonClass<EntityManager>.Instance.GetRemotePlayer(targetIndex) : SingletonClass<EntityManager>.Instance.Player;
	}


	//-------------------------------------------------------------------------
	// UpdateShower
	//-------------------------------------------------------------------------
	private void UpdateShower() {

		meteorTimer -= Time.deltaTime;
		if (meteorTimer <= 0.0f) {

			// Rain down another meteor at the target's location
			meteorTimer = Random.Range(meteorFrequencyMin, meteorFrequencyMax);
			if (fireBehavior == null) {
				fireBehavior = GetComponent<MeteorFireBehavior>();
			}
			if (fireBehavior) {

				// Determine the spawn location
				Vector3 spawnPos;
				// Position is relative to the current target's Center, so meteors follow a moving
				// target.
				spawnPos.x = target.Center.x + spawnOffset.x + Random.Range(-spawnAreaSize * 0.5f, spawnAreaSize * 0.5f);
				spawnPos.y = target.Center.y + spawnOffset.y;
				spawnPos.z = target.Center.z + spawnOffset.z + Random.Range(-spawnAreaSize * 0.5f, spawnAreaSize * 0.5f);
				// Moves this object to the spawn point, since the direction below is taken from
				// transform.position.
				transform.position = spawnPos;

				// Pick a random scale for this meteor
				float scale = Random.Range(meteorScaleMin, meteorScaleMax);

				// Find a random target player or spot
				Vector3 targetPos = spawnPos;
				Vector3 targetNormal = Vector3.zero;
				if (Random.value <= targetPlayerProbability) {
					targetPos = target.Center;
				}
				else {
					targetPos.x = target.Center.x + Random.Range(-targetAreaSize * 0.5f, targetAreaSize * 0.5f);
					targetPos.z = target.Center.z + Random.Range(-targetAreaSize * 0.5f, targetAreaSize * 0.5f);

					NavMeshHit hit;
					// Snaps the random spot to walkable ground within 10 units; if none is found
					// it keeps the target's height.
					NavMesh.SamplePosition(targetPos, out hit, 10.0f, SingletonClass<EnvironmentManager>.Instance.WalkableMask);
					if (hit.hit) {
						targetPos = hit.position;
						targetNormal = hit.normal;
					}
					else
						targetPos.y = target.Center.y;
				}
				
				// Fire a missile or something that will target the location
				Vector3 direction = targetPos - this.transform.position;
				Bullet bullet = fireBehavior.FireBullet(this.transform.position, direction, scale);
				if (bullet) {
			
					// If there is a shadow on the bullet, initialize it
					MeteorShadow shadow = bullet.GetComponent<MeteorShadow>();
					if (shadow) {
						shadow.VerifyInit();

						GameObject shadowObject = shadow.GetShadow;
						if (shadowObject == null)
							return;

						shadowObject.transform.position = targetPos;
						// Lays the shadow flat along the ground normal. The normal is zero when
						// the target is the player or when no navmesh hit was found.
						shadowObject.transform.rotation = Quaternion.LookRotation(Vector3.left, targetNormal);
						shadow.StaticPos = targetPos;
						shadow.StaticRot = shadowObject.transform.rotation;
					}
				}
			}
		}

		timer -= Time.deltaTime;
		if (timer <= 0.0f) {
			showerOn = false;
			// Rolls a new wait until the next shower.
			timer = Random.Range(frequencyMin, frequencyMax);
		}
	}
}
