/*
 * Chooses a spawn point from a fixed list of transforms, either in order or at random, and steps
 * past inactive ones. It returns that point's position with a small x/z jitter and its forward
 * axis as the facing. currentSpawnPoint persists between calls, so sequential mode walks the list.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Spawning/SpawnPointSpawnManager")]
public class SpawnPointSpawnManager : MissionSpawnManager
{
    public Transform[] SpawnPoints;
    public SpawnPointSelectMode spawnPointSelectMode;
    public float spawnPositionRandom = 0.01f;

    int currentSpawnPoint = 0;

    protected override bool FindSpawnPoint(
            uint targetIndex,
            ref Vector3 spawnLocation,
            ref Vector3 spawnDirection)
    {
        if (SpawnPoints.Length > 0)
        {
            int nextSpawnPoint = 0;
            switch (spawnPointSelectMode)
            {
                case SpawnPointSelectMode.Sequential:
                    // currentSpawnPoint starts at 0, so the first sequential call tries index 1.
                    nextSpawnPoint = (currentSpawnPoint + 1) % SpawnPoints.Length;
                    break;
                case SpawnPointSelectMode.Random:
                    nextSpawnPoint = Random.Range(0, SpawnPoints.Length);
                    break;
            }

            // Walks forward past inactive points; if the walk wraps back to the current index, the
            // current point is reused even when inactive. Example with 3 points and current 0: 1
            // inactive, 2 inactive, wrap to 0, stop. A random pick equal to the current index
            // skips the walk.
            while (nextSpawnPoint != currentSpawnPoint)
            {
                if (SpawnPoints[nextSpawnPoint].gameObject.active)
                {
                    currentSpawnPoint = nextSpawnPoint;
                    break;
                }
                nextSpawnPoint = ++nextSpawnPoint % SpawnPoints.Length;
            }

            spawnLocation = SpawnPoints[currentSpawnPoint].position;
            spawnDirection = SpawnPoints[currentSpawnPoint].forward;

            // The jitter applies to x and z only; height comes straight from the transform.
            spawnLocation.x += Random.Range(-spawnPositionRandom, spawnPositionRandom);
            spawnLocation.z += Random.Range(-spawnPositionRandom, spawnPositionRandom);

        }
        // An empty list returns false and leaves both outputs untouched.
        return SpawnPoints.Length > 0;
    }

    public enum SpawnPointSelectMode
    {
        Sequential,
        Random
    }
}
