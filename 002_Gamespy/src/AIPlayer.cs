using UnityEngine;

/// <summary>
/// A bro nobody controls on this device: the AI partner in a single player mission, or another
/// player in a co-op match. It wears the loadout of that bro's profile, and the state machine
/// and behaviors on its object drive it.
/// </summary>
public class AIPlayer : Actor
{
	protected GunManager gunManager = null;
	protected BroCharacterType broCharacterType = BroCharacterType.None;

	public GunManager GunManager
	{
		get { return gunManager; }
	}

	public BroCharacterType BroCharacterType
	{
		get { return broCharacterType; }
	}

	/// <summary>
	/// A bro in slot 1 or above of a ready co-op match stands for a remote player.
	/// </summary>
	public bool IsRemote
	{
		get { return multiplayerIndex > 0 && SingletonMonoBehavior<Multiplayer>.Instance.IsReady(); }
	}

	public override void Init()
	{
		// Guarded like Player.Init, so the loadout and guns are set up once.
		if (initialized)
		{
			return;
		}

		base.Init();

		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		Profile profile = IsRemote ? profileManager.GetRemoteProfile(multiplayerIndex) : profileManager.AiProfile;
		if (profile != null)
		{
			profile.EquipBroLoadout(gameObject);
			broCharacterType = profile.BroCharacter;

			// Same rule as the player: the "HPB" stat replaces healthMax only when above 0.
			float healthBonus = profile.GetCollectedStat("HPB");
			if (healthBonus > 0)
			{
				healthMax = healthBonus;
			}
		}

		gunManager = GetComponent<GunManager>();
		if (gunManager != null)
		{
			gunManager.Load();
		}

		if (IsRemote)
		{
			SingletonClass<EntityManager>.Instance.SetRemotePlayer(multiplayerIndex, this);
		}
		else
		{
			SingletonClass<EntityManager>.Instance.AIPlayer = this;
		}
	}

	public override Entity SpawnEntity(Vector3 location)
	{
		Entity entity = base.SpawnEntity(location);

		if (gunManager != null)
		{
			gunManager.SetGunsActive(true);
		}

		return entity;
	}

	public override void DestroyEntity()
	{
		// Deregistered first, so nothing keeps using a bro that is going away.
		EntityManager entityManager = SingletonClass<EntityManager>.Instance;
		if (entityManager.AIPlayer == this)
		{
			entityManager.AIPlayer = null;
		}
		else if (multiplayerIndex > 0 && multiplayerIndex < Multiplayer.maximumPlayers && entityManager.GetRemotePlayer(multiplayerIndex) == this)
		{
			entityManager.SetRemotePlayer(multiplayerIndex, null);
		}

		base.DestroyEntity();
	}
}
