/*
 * Drives a tree of spawn objects in a mission. Each SpawnSequenceManager activates its listed
 * child objects one after another, all at once, one at random, or in repeating rounds, and
 * finishes when they are done. It detects completion only by a child's GameObject becoming
 * inactive in the hierarchy. Finish deactivates the sequence's own GameObject, and that is how a
 * nested sequence signals its parent. Work starts once paused is cleared, by a parent's Activate
 * or an outside caller, after Awake has cached components and hidden the children. The Get*
 * methods walk the same tree to total XP and entity counts: full, remaining, or currently active.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SpawnSequenceObjectData
{
    public GameObject target;
    public SpawnSequenceManager sequence;
    public EntitySpawnManager manager;
    public MissionStartupObjectInterface startup;
    /// <summary>
    /// Skipped entries are never activated by InitSpawn or Update and are left out of every count
    /// and XP total.
    /// </summary>
    public bool skip;  // Skip activating this object

    public void CacheComponents()
    {
        // With a null target nothing is cached, so such an entry keeps whatever component fields
        // it already had.
        if (target != null)
        {
            if (sequence == null) 
            {
                 sequence = target.GetComponent<SpawnSequenceManager>();
            }
            if (manager == null)
            {
                manager = target.GetComponent<EntitySpawnManager>();
            }
            if (startup == null)
            {
                startup = target.GetComponent<MissionStartupObjectInterface>();
            }
        }
    }
}

[AddComponentMenu("Scripts/Spawning/SpawnSequenceManager")]
public class SpawnSequenceManager : MissionStartupObjectInterface
{
    /// <summary>
    /// Raised by Finish with this sequence's GameObject as the argument.
    /// </summary>
    public delegate void OnFinish(GameObject entityOwner);

    public enum SpawnTiming
    {
        Serial,	    // Activate objects one at a time.  Each object's completion triggers the next object's activation
        Parallel,	// Activate all objects at once.  All must complete to finish
        Random,	    // Randomly activate one object
        Looping		// Activate objects one at a time. Once objects are exhausted, start with first object.
    }

    public SpawnTiming spawnMode;
    /// <summary>
    /// Defaults to an empty array, so a fresh component finishes on its first unpaused Update;
    /// entries are processed in array order.
    /// </summary>
    public SpawnSequenceObjectData[] spawnObjectsData = new SpawnSequenceObjectData[0];
    [HideInInspector]
    public bool fold; // For layout.

    /// <summary>
    /// Starts at 1 and rises each time Looping wraps back to the first entry; Finish does not reset
    /// it.
    /// </summary>
    int currentRound = 1;			// For SpawnTiming of Looping
    /// <summary>
    /// Index of the running entry in Serial, Looping and Random modes; Finish resets it to 0, and
    /// SetStartIndex can move it before activation.
    /// </summary>
    protected int currentSpawnIndex = 0;

    /// <summary>
    /// Update does nothing while this is true; it starts true, so a sequence waits until a parent's
    /// Activate or another caller unpauses it.
    /// </summary>
    public bool paused = true;
    /// <summary>
    /// True from InitSpawn until Finish or DeactivateChildren; while false, the next unpaused
    /// Update calls InitSpawn.
    /// </summary>
    protected bool activated = false;

    public event OnFinish FinishEvent;

    public void Pause(bool pause)
    {
        // Only this sequence's Update stops; children already shown keep running their own
        // components.
        paused = pause;

        // Note: Let each child sequence manage components that they own
    }

    public void SetStartIndex(int index)
    {
        // Ignored in Random and Parallel modes and for out-of-range indices. Serial and Looping
        // start InitSpawn from currentSpawnIndex, so a call made before activation chooses the
        // first entry run.
        if (spawnMode == SpawnTiming.Serial || spawnMode == SpawnTiming.Looping)
        {
            if (index >= 0 && index < spawnObjectsData.Length)
            {
                currentSpawnIndex = index;
            }
        }
    }

    public int GetCurrentActiveIndex()
    {
        return currentSpawnIndex;
    }

    public int GetCurrentRound()
    {
        return currentRound;
    }

    public override void OnMissionStart()
    {
        // Update runs only on an enabled component, so this lets the sequence start once it is
        // unpaused.
        this.enabled = true;
        foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
        {
            // The startup component may itself be a nested sequence, which then forwards the call
            // to its own children.
            if (spawnData.startup != null && !spawnData.skip)
            {
                spawnData.startup.OnMissionStart();
            }
        }
    }

    /// <summary>
    /// Recursively hides the whole subtree, then clears activated so the next unpaused Update
    /// restarts through InitSpawn.
    /// </summary>
    public void DeactivateChildren()
    {
        if (spawnObjectsData != null)
        {
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData.target != null)
                {
                    if (spawnData.sequence != null)
                    {
                        spawnData.sequence.DeactivateChildren();
                    }
                    spawnData.target.SetActive(false);
                }
            }
        }
        activated = false;
    }

    protected void Awake()
    {
        // Components must be cached first, because DeactivateChildren uses the cached sequence
        // field to recurse.
        Init();
        DeactivateChildren();
    }


    void Activate(SpawnSequenceObjectData spawnData)
    {
        // Showing the target lets its own components run; a nested sequence must also be unpaused
        // or it would stay idle.
        spawnData.target.SetActive(true);

        if (spawnData.sequence != null)
        {
            spawnData.sequence.Pause(false);   // Start the line of control
        }
    }

    void Init()
    {
        // In debug builds, entries whose target is missing are dropped before caching.
        if (Debug.isDebugBuild)
        {
            ValidateSpawnObjectList();
        }

        foreach (SpawnSequenceObjectData objectData in spawnObjectsData)
        {
            objectData.CacheComponents();
        }
    }

    void InitSpawn()
    {
        // Children are hidden and activated is set before any Finish, so a Finish here clears
        // activated again and Update stops for this frame.
        DeactivateChildren();
        activated = true;

        if (spawnObjectsData.Length == 0)
        {
            Finish();
            return;
        }

        if (spawnMode == SpawnTiming.Serial)
        {
            // Serial starts from currentSpawnIndex (0 unless SetStartIndex moved it) and steps
            // over skipped entries; if every remaining entry is skipped, the sequence finishes at
            // once.
            while (currentSpawnIndex < spawnObjectsData.Length && spawnObjectsData[currentSpawnIndex].skip)
            {
                currentSpawnIndex++;
            }

            if (currentSpawnIndex < spawnObjectsData.Length)
            {
                Activate(spawnObjectsData[currentSpawnIndex]);
            }
            else
            {
                Finish();
            }
        }
        else if (spawnMode == SpawnTiming.Random)
        {
            // Pick one of the entries not marked skip.
            int candidates = 0;
            // Counts the non-skipped entries; if none exist, the sequence finishes immediately.
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (!spawnData.skip)
                {
                    candidates++;
                }
            }

            if (candidates == 0)
            {
                Finish();
            }
            else
            {
                // Chooses the pick-th non-skipped entry; skipped entries advance the index without
                // using up pick. Example: [A skipped, B, C] with pick 1 steps 0→1 past A, 1→2 as
                // pick drops to 0, then stops at C.
                int pick = Random.Range(0, candidates);
                currentSpawnIndex = 0;
                while (spawnObjectsData[currentSpawnIndex].skip || pick-- > 0)
                {
                    currentSpawnIndex++;
                }
                Activate(spawnObjectsData[currentSpawnIndex]);
            }
        }
        else if (spawnMode == SpawnTiming.Looping)
        {
            // Looping first searches from the current index, then wraps to the start once; it
            // finishes only when every entry is skipped.
            while (currentSpawnIndex < spawnObjectsData.Length && spawnObjectsData[currentSpawnIndex].skip)
            {
                currentSpawnIndex++;
            }

            if (currentSpawnIndex < spawnObjectsData.Length)
            {
                Activate(spawnObjectsData[currentSpawnIndex]);
            }
            else
            {
                currentSpawnIndex = 0;
                while (currentSpawnIndex < spawnObjectsData.Length && spawnObjectsData[currentSpawnIndex].skip)
                {
                    currentSpawnIndex++;
                }
                if (currentSpawnIndex < spawnObjectsData.Length)
                {
                    Activate(spawnObjectsData[currentSpawnIndex]);
                }
                else
                {
                    Finish();
                }
            }
        }
        else
        {
            // Parallel activates every non-skipped entry in the same frame.
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (!spawnData.skip)
                {
                    Activate(spawnData);
                }
            }
        }

    }

    void Update()
    {
        if (paused)
        {
            return;
        }

        if (!activated)
        {
            // InitSpawn can finish at once, on an empty list or all entries skipped, leaving
            // activated false, so the frame ends here.
            InitSpawn();
            if (!activated)
            {
                return;
            }
        }

        if (spawnMode == SpawnTiming.Serial || spawnMode == SpawnTiming.Looping)
        {
            // The current child counts as done once its object is no longer active in the
            // hierarchy, for example a nested sequence that called Finish.
            if (!spawnObjectsData[currentSpawnIndex].target.activeInHierarchy)
            {
                do
                {
                    currentSpawnIndex++;
                }
                while (currentSpawnIndex < spawnObjectsData.Length && spawnObjectsData[currentSpawnIndex].skip);

                // Looping wraps to the first non-skipped entry and starts a new round; Serial
                // instead reaches Finish once the index passes the end.
                if (spawnMode == SpawnTiming.Looping && currentSpawnIndex >= spawnObjectsData.Length)
                {
                    currentSpawnIndex = 0;
                    currentRound++;
                    while (currentSpawnIndex < spawnObjectsData.Length && spawnObjectsData[currentSpawnIndex].skip)
                    {
                        currentSpawnIndex++;
                    }
                }

                if (currentSpawnIndex < spawnObjectsData.Length)
                {
                    Activate(spawnObjectsData[currentSpawnIndex]);
                }
                else
                {
                    Finish();
                }
            }
        }
        else if (spawnMode == SpawnTiming.Random)
        {
            // Random finishes as soon as its single chosen child goes inactive.
            if (!spawnObjectsData[currentSpawnIndex].target.activeInHierarchy)
            {
                Finish();
            }
        }
        else
        {
            // Parallel scans every entry, skipped ones included; those were hidden by
            // DeactivateChildren and are not activated here. It finishes when none is active.
            bool done = true;
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData.target.activeInHierarchy)
                {
                    done = false;
                    break;
                }
            }

            if (done)
            {
                Finish();
            }
        }
    }

    public void Finish()
    {
        // Listeners run before currentSpawnIndex is reset. Deactivating this GameObject stops
        // further Updates and is what a parent sequence sees as completion.
        if (FinishEvent != null)
        {
            FinishEvent(this.gameObject);
        }

        currentSpawnIndex = 0;
        this.gameObject.SetActive(false);
        activated = false;
    }

    // Validate that all game objects exist in the spawn list.
    // Useful when the game object in the spawn list has been destroyed
    // in the editor (across scene loads) and not reset in the editor
    public bool ValidateSpawnObjectList()
    {
        // Returns false only when the array is missing; otherwise it rebuilds the array in order
        // without entries whose target is null or destroyed.
        if (spawnObjectsData == null)
        {
            return false;
        }
        ArrayList dataList = new ArrayList(spawnObjectsData);

        int i = 0;
        while (i < dataList.Count)
        {
            SpawnSequenceObjectData data = (SpawnSequenceObjectData)dataList[i];
            GameObject obj = data.target;
            if (obj == null)
            {
                dataList.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        spawnObjectsData = (SpawnSequenceObjectData[])dataList.ToArray(typeof(SpawnSequenceObjectData));

        return true;
    }

    // Get the XP range of entities capable of spawn
    public void GetSpawnedXP(out int min, out int max)
    {
        // Random mode reports the smallest and largest single candidate; other modes sum every
        // non-skipped entry, so Looping counts one round. Example: children worth 10 and 30 give
        // 10..30 in Random and 40..40 otherwise.
        min = max = 0;
        if (spawnObjectsData == null)
        {
            return;
        }

        if (spawnMode == SpawnTiming.Random)
        {
            // Sentinels: if no candidate contributes, max stays -1 and both outputs are reset to
            // 0.
            min = int.MaxValue;
            max = -1;
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData == null)
                {
                    continue;
                }

                if (spawnData.target == null || spawnData.skip)
                {
                    continue;
                }

                // A candidate that has both a nested sequence and a manager is compared once for
                // each source.
                if (spawnData.sequence != null)
                {
                    int childSpawnMin, childSpawnMax;
                    spawnData.sequence.GetSpawnedXP(out childSpawnMin, out childSpawnMax);
                    if (childSpawnMax > max)
                    {
                        max = childSpawnMax;
                    }
                    if (childSpawnMin < min)
                    {
                        min = childSpawnMin;
                    }
                }

                if (spawnData.manager != null)
                {
                    int num = spawnData.manager.GetSpawnedXP();
                    if (num > max)
                    {
                        max = num;
                    }
                    if (num < min)
                    {
                        min = num;
                    }
                }
            }

            if (max == -1)
            {
                min = max = 0;
            }
        }
        else
        {
            min = max = 0;
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData == null)
                {
                    continue;
                }

                if (spawnData.target == null || spawnData.skip)
                {
                    continue;
                }

                // A nested sequence adds its own min and max, so a Random child inside a Serial
                // parent widens the parent's range.
                if (spawnData.sequence != null)
                {
                    int childSpawnMin, childSpawnMax;
                    spawnData.sequence.GetSpawnedXP(out childSpawnMin, out childSpawnMax);
                    min += childSpawnMin;
                    max += childSpawnMax;
                }

                if (spawnData.manager != null)
                {
                    min += spawnData.manager.GetSpawnedXP();
                    max += spawnData.manager.GetSpawnedXP();
                }
            }
        }
    }

    // Get the max number of entities capable of spawn
    public void GetSpawnedCount(out int min, out int max)
    {
        // Uses the same min/max scheme as GetSpawnedXP, but the non-Random total goes through
        // GetObjectSpawnCount, where a manager's count replaces a nested sequence's instead of
        // adding to it.
        min = max = 0;
        if (spawnMode == SpawnTiming.Random)
        {
            min = int.MaxValue;
            max = -1; 
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData == null)
                {
                    continue;
                }
                
                if (spawnData.target == null || spawnData.skip)
                {
                    continue;
                }

                if (spawnData.sequence != null)
                {
                    int childSpawnMin, childSpawnMax;
                    spawnData.sequence.GetSpawnedCount(out childSpawnMin, out childSpawnMax);
                    if (childSpawnMax > max)
                    {
                        max = childSpawnMax;   
                    }
                    if (childSpawnMin < min)
                    {
                        min = childSpawnMin; 
                    }  
                }

                if (spawnData.manager != null)
                {
                    int num = spawnData.manager.GetSpawnedCount();
                    if (num > max)
                    {
                        max = num;   
                    }
                    if (num < min)
                    {
                        min = num; 
                    }  
                }
            }
            if (max == -1)
			{
                min = max = 0;
			}
        }
        else
        {
            min = max = 0;
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData == null)
                {
                    continue;
                }
                
                if (spawnData.target == null || spawnData.skip)
                {
                    continue;
                }

                int childSpawnMin, childSpawnMax;
                GetObjectSpawnCount(spawnData, out childSpawnMin, out childSpawnMax);
                min += childSpawnMin;
                max += childSpawnMax;
            }
        }
    }

    // Get the maximum number of entities capable of spawning given that we're part way through the spawning
    public void GetSpawnCountLeft(out int min, out int max)
    {
        min = max = 0;

        // An inactive sequence, one not yet started or already finished, sums the remaining count
        // of every non-skipped child.
        if (!this.gameObject.activeInHierarchy)
        {
            foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
            {
                if (spawnData == null)
                {
                    continue;
                }
                
                if (spawnData.target == null || spawnData.skip)
                {
                    continue;
                }

                int childSpawnMin, childSpawnMax;
                GetObjectSpawnCountLeft(spawnData, out childSpawnMin, out childSpawnMax);
                min += childSpawnMin;
                max += childSpawnMax;
            }
        }
        else
        {
            switch (spawnMode)
            {
                case SpawnTiming.Random:
                {
                    int childSpawnMin, childSpawnMax;
                    // Random counts only the entry at currentSpawnIndex, the one InitSpawn picked.
                    GetObjectSpawnCountLeft(spawnObjectsData[currentSpawnIndex], out childSpawnMin, out childSpawnMax);
                    min += childSpawnMin;
                    max += childSpawnMax;
                    break;
				}
				case SpawnTiming.Parallel:
				{
				    foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
				    {
				        if (spawnData == null)
				        {
				            continue;
				        }
				
				        if (spawnData.target == null || spawnData.skip)
				        {
				            continue;
				        }
				
				        int childSpawnMin, childSpawnMax;
				        GetObjectSpawnCountLeft(spawnData, out childSpawnMin, out childSpawnMax);
	                    min += childSpawnMin;
	                    max += childSpawnMax;
					}
                    break;
				}
				case SpawnTiming.Serial:
				case SpawnTiming.Looping:
				{
				    for (int spawnIndex = 0; spawnIndex < spawnObjectsData.Length; ++spawnIndex)
				    {
				        if (spawnObjectsData[spawnIndex] == null || spawnObjectsData[spawnIndex].skip)
				        {
				            continue;
				        }
	
						int childSpawnMin, childSpawnMax;
						// Entries before the current index add their full count; the current and
						// later ones add their remaining count. Example: index 1, full count 5 for
						// entry 0 and remaining counts 2 and 5 for entries 1 and 2 give 12.
						if (spawnIndex < currentSpawnIndex)
						{
				            GetObjectSpawnCount(spawnObjectsData[spawnIndex], out childSpawnMin, out childSpawnMax);
						}
						else
						{
				            GetObjectSpawnCountLeft(spawnObjectsData[spawnIndex], out childSpawnMin, out childSpawnMax);
						}
						min += childSpawnMin;
						max += childSpawnMax;
	                }
                    break;
				}
			}
        }
    }

    // Get count of active entities
    public int GetSpawnCountActive()
    {
        int count = 0;
        // An inactive sequence reports 0; Serial and Looping sum every non-skipped entry, not only
        // the current one.
        if (this.gameObject.activeInHierarchy)
        {
            switch (spawnMode)
            {
                case SpawnTiming.Random:
                {
                    count += GetObjectSpawnCountActive(spawnObjectsData[currentSpawnIndex]);
                    break;
				}
				case SpawnTiming.Parallel:
				{
				    foreach (SpawnSequenceObjectData spawnData in spawnObjectsData)
				    {
				        if (spawnData == null)
				        {
				            continue;
				        }
				
				        if (spawnData.target == null || spawnData.skip)
				        {
				            continue;
				        }
				
	                    count += GetObjectSpawnCountActive(spawnData);
					}
                    break;
				}
				case SpawnTiming.Serial:
				case SpawnTiming.Looping:
				{
	                for (int spawnIndex = 0; spawnIndex < spawnObjectsData.Length; ++spawnIndex)
	                {
	                    if (spawnObjectsData[spawnIndex] == null || spawnObjectsData[spawnIndex].skip)
	                    {
	                        continue;
	                    }
	                    count += GetObjectSpawnCountActive(spawnObjectsData[spawnIndex]);
	                }
                    break;
				}
			}
        }
        return count;
    }

    void GetObjectSpawnCount(SpawnSequenceObjectData data, out int min, out int max)
    {
        // When an entry has both, the manager's values overwrite the nested sequence's.
        min = max = 0;
        if (data != null)
        {
            if (data.sequence != null)
            {
                int sequenceMin, sequenceMax;
                data.sequence.GetSpawnedCount(out sequenceMin, out sequenceMax);
                min = sequenceMin;
                max = sequenceMax;
            }
            if (data.manager != null)
            {
                min = data.manager.GetSpawnedCount();
                max = data.manager.GetSpawnedCount();
            }
        }
    }

    void GetObjectSpawnCountLeft(SpawnSequenceObjectData data, out int min, out int max)
    {
        // Same precedence as GetObjectSpawnCount: a manager's remaining count wins over a nested
        // sequence's.
        min = max = 0;

        if (data != null)
        {
            if (data.sequence != null)
            {
                int sequenceMin, sequenceMax;
                data.sequence.GetSpawnCountLeft(out sequenceMin, out sequenceMax);
                min = sequenceMin;
                max = sequenceMax;
            }
            if (data.manager != null)
            {
                min = data.manager.GetSpawnCountLeft();
                max = data.manager.GetSpawnCountLeft();
            }
        }
    }

    int GetObjectSpawnCountActive(SpawnSequenceObjectData data)
    {
        // Opposite precedence: the nested sequence is asked first, and the manager is used only
        // when there is none.
        if (data != null)
        {
            if (data.sequence != null)
            {
                return data.sequence.GetSpawnCountActive();
            }
            if (data.manager != null)
            {
                return data.manager.GetActiveObjectCount();
            }
        }

        return 0;
    }
}
