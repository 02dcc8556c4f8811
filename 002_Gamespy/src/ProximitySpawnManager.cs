/*
 * Picks spawn positions on a random ring around a chosen player for the mission spawner it
 * extends. InitFinal runs once and looks at the first pooled entity to decide whether candidates
 * must be snapped onto the navigation mesh and which area mask applies. FindSpawnPoint then uses
 * those flags and a reused path object on every call. It tries up to 99 candidates and rejects any
 * that cannot reach the target on the mesh or that lie too near a player; the accepted point faces
 * the target.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Spawning/ProximitySpawnManager")]
public class ProximitySpawnManager : MissionSpawnManager
{
    /// <summary>
    /// Ring radii around the target player; minDistance is also the half-width of the square around
    /// every player inside which a candidate is rejected.
    /// </summary>
    public float minDistance;
    public float maxDistance;

    bool hasAgent;
	bool isFlying;
	NavMeshPath path;

    protected override void InitFinal()
    {
        base.InitFinal();

        // The first entity comes from the external pool when one is set, else from slot 0 of the
        // local pool; if the external pool yields none, temp stays null and both flags stay false.
        GameObject temp = null;
        if (externalPool != null)
        {
            EntitySpawnManager.SpawnData d = externalPool.FindInitialEntity();
            if (d != null)
            {
                temp = d.Obj;
            }
        }
        else
        {
            temp = objectPool[0].Obj;
        }
        if (temp && temp.GetComponent<NavMeshAgent>() != null)
        {
            // FindSpawnPoint reads hasAgent and isFlying to decide whether to snap to the mesh and
            // which mask to use.
            hasAgent = true;
            if (temp.GetComponent<FlyingBehavior>() != null)
            {
                isFlying = true;
            }
        }
        // Allocated once here and reused by every CalculatePath call in FindSpawnPoint.
        path = new NavMeshPath();
    }

    protected override bool FindSpawnPoint(
            uint targetIndex,
            ref Vector3 spawnLocation,
            ref Vector3 spawnDirection)
    {
        if (player != null && player[targetIndex] != null)
        {
            for (int trial = 0; trial < 99; ++trial)
            {
                bool validPoint = true;

                // The radius lies in [minDistance, maxDistance], and the angle range spans two
                // full turns, so any direction can come up. Example: r 4 and a 0 put the point 4
                // units along +x from the target, at its height.
                float r = Random.Range(minDistance, maxDistance);
                float a = Random.Range(-Mathf.PI * 2f, Mathf.PI * 2f);
                spawnLocation.x = player[targetIndex].transform.position.x + Mathf.Cos(a) * r;
                spawnLocation.z = player[targetIndex].transform.position.z + Mathf.Sin(a) * r;
                spawnLocation.y = player[targetIndex].transform.position.y;
                if (hasAgent)
                {
					int navMask = 0;
					if (isFlying)
					{
						navMask = SingletonClass<EnvironmentManager>.Instance.GetFlyable();						
					}
					else
					{
						navMask = SingletonClass<EnvironmentManager>.Instance.GetWalkable(true);
					}

                    NavMeshHit navHit;

					// spawnLocation is a reference variable
					if (NavMesh.SamplePosition(spawnLocation, out navHit, 10f, navMask))
					{
						spawnLocation = navHit.position;

						if (!isFlying && (!NavMesh.CalculatePath(spawnLocation, ((Component)player[targetIndex]).transform.position, navMask, path) || path.status != NavMeshPathStatus.PathComplete))
						{
							validPoint = false;
						}
					}
					else
					{
						validPoint = false;
					}
                }

                if (validPoint)
                {
                    // The test is per axis and covers every player. With minDistance 5, a point 3
                    // off in x and 8 off in z passes, while one 3 and 4 off fails.
                    for (int index = 0; index < player.Length; ++index)
                    {
                        float dx = player[index].transform.position.x - spawnLocation.x;
                        float dz = player[index].transform.position.z - spawnLocation.z;
                        if (Mathf.Abs(dx) < minDistance && Mathf.Abs(dz) < minDistance)
                        {
                            validPoint = false;
                            break;
                        }
                    }
                }
                if (validPoint)
                {
                    // The direction is flattened to the horizontal plane before normalizing.
                    spawnDirection.x = player[targetIndex].transform.position.x - spawnLocation.x;
                    spawnDirection.y = 0f;
                    spawnDirection.z = player[targetIndex].transform.position.z - spawnLocation.z;
                    spawnDirection.Normalize();
                    return true;
                }
            }
        }
        // Reached when there is no target player or after 99 rejected candidates; spawnLocation
        // then holds the last point tried.
        return false;
    }
}
