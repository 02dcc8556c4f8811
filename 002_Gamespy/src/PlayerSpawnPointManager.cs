using UnityEngine;

/// <summary>
/// Where a mission's bros come in. The bros the BroLoader brought are spawned at the spawn points,
/// slot for slot: the local player at the first, the AI partner or the remote players after it.
/// </summary>
[AddComponentMenu("Scripts/Spawning/PlayerSpawnPointManager")]
public class PlayerSpawnPointManager : MonoBehaviour
{
	/// <summary>
	/// The name GameplayManager finds this object by.
	/// </summary>
	public static readonly string PlayerSpawnObjectName = "PlayerSpawnPoints";

	/// <summary>
	/// One point a bro slot; slots past the end reuse the points from the first.
	/// </summary>
	public Transform[] spawnPoints = new Transform[0];

	protected Actor[] bros;

	/// <summary>
	/// The bros are taken from the loader the first time they are asked for.
	/// </summary>
	protected Actor[] Bros
	{
		get
		{
			if (bros == null)
			{
				GameObject loaderObject = GameObject.Find(BroLoader.LoaderObjectName);
				BroLoader loader = loaderObject != null ? loaderObject.GetComponent<BroLoader>() : null;
				if (loader == null || !loader.BroLoadComplete())
				{
					return new Actor[0];
				}
				bros = loader.broActor;
			}
			return bros;
		}
	}

	public Actor GetLocalPlayer()
	{
		return Bros.Length > 0 ? Bros[0] : null;
	}

	/// <summary>
	/// The AI partner; in a co-op match slot 1 holds a remote player, so there is none.
	/// </summary>
	public Actor GetAiPlayer()
	{
		return (Bros.Length > 1 && !SingletonMonoBehavior<Multiplayer>.Instance.IsReady()) ? Bros[1] : null;
	}

	/// <summary>
	/// Spawns every bro that is not alive in the mission. With inPlace set they come back where
	/// they stand (a restored position, a revive); otherwise at their spawn point.
	/// </summary>
	public void Spawn(bool inPlace)
	{
		Actor[] actors = Bros;
		for (int i = 0; i < actors.Length; ++i)
		{
			Actor actor = actors[i];
			if (actor == null || (actor.Spawned && !actor.IsDead && actor.gameObject.active))
			{
				continue;
			}

			Vector3 location = actor.transform.position;
			Vector3 direction = actor.FacingActual;
			if (!inPlace && spawnPoints.Length > 0)
			{
				Transform point = spawnPoints[i % spawnPoints.Length];
				location = point.position;
				direction = point.forward;
			}

			// A dead bro is still one of the mission's entities until it is removed.
			if (actor.Spawned)
			{
				actor.RemoveEntity();
			}

			// Bros wait parented under the loader, inactive.
			actor.transform.parent = null;
			actor.gameObject.active = true;
			actor.SpawnEntity(location, direction);
		}
	}
}
