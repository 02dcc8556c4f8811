using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region EntitySpawnManager class
[AddComponentMenu("Scripts/Spawning/EntitySpawnManager")]
public class EntitySpawnManager : StateBehavior, IEnumerable
{
   #region EntitySpawnManagerEnum class
   public class EntitySpawnManagerEnum : IEnumerator
   {
      public int objectCount;
      protected EntitySpawnManager.SpawnData[] objectPool;

      protected int iteratorIndex = -1;

      public EntitySpawnManagerEnum(EntitySpawnManager.SpawnData[] objects, int count)
      {
         objectPool = objects;
         objectCount = count;
      }

      public bool MoveNext()
      {
         if(iteratorIndex < objectCount - 1)
         {
            iteratorIndex++;

            return true;
         }

         return false;
      }

      public void Reset() { iteratorIndex = -1; }

      #region Properties
      public object Current
      {
         get { return objectPool != null ? objectPool[iteratorIndex].Obj : null; }
      }
      #endregion
   }
   #endregion

   private static readonly int SimultaneousSpawnMax = 1;

   public EntitySpawnManager externalPool = null;
   public bool externalPoolAutoCreate = false;
   [HideInInspector] public Loader.BundleDetails bundleDetails = null;
   public GameObject templateObject = null;
   public int maxActiveObjects;

   public int MaxSpawnCount = -1;
   public bool TrackKills = false;
   public float SpawnDelay;
   public int SpawnMin = 1;
   public int SpawnMax = 1;
   protected float SpawnDelayTimer = 0.0f;

   public static readonly string ExternalPoolRootName = "EntityPools";

   protected static readonly Vector3 DeactiveLocation = new Vector3(0.0f, -1000.0f, 1000.0f);

   public class SpawnData
   {
      public GameObject Obj = null;
      public Entity ObjEntity = null;
      public bool RemovalPending = false;   // this is set when the entity falls victim to our iteration (ie. this spawn manager killing the Entity off)
      public float TimeOfLastSpawn = 0.0f;
      public bool Free = true;
   };

   protected SpawnData[] objectPool = null;
   protected byte activeObjectCount = 0;

   // servicing our entities
   protected int entitiesToSpawn = 0;
   protected int spawnedCount = 0;
   protected int killedCount = 0;
   protected int pendingKillCount = 0;

   // removal of stale objects
   protected bool removeOldestIfExhausted = false;
   protected int objectPoolSize = 0;

   protected List<SpawnData> removedList;

   protected enum EntitySpawnManagerStateVariables
   {
      CanSpawn,
      Finished,
      CurrentActive,
      SpawnsRemaining,

      VariableCount
   }

   private bool initStarted = false;
   private bool initComplete = false;

   #region Properties
   public bool Initialized
   {
      // A spawner that borrows a pool is not ready until that pool has finished loading as well.
      get { return initComplete && (externalPool == null || externalPool.Initialized); }
   }

   public int ObjectPoolSize
   {
      get { return objectPoolSize; }
      // Setting a smaller size is ignored, because negative growth returns early.
      set { GrowEntityPool(value - objectPoolSize); }
   }

   public bool RemoveOldestIfExhausted
   {
      get { return removeOldestIfExhausted; }
      set { removeOldestIfExhausted = value; }
   }
   #endregion

   #region Methods
   override public int ExposedVariablesCount
   {
      get { return (int)EntitySpawnManagerStateVariables.VariableCount; }
   }

   void Start()
   {
      Init();
   }

   void LateUpdate()
   {
      // attempt to remove the entities (same reference on spawndata) that was sent from OnEntityRemoved()
      if(removedList != null)
      {
         for(int index = 0, size = removedList.Count; index < size; index++)
         {
            FreeSpawnData(removedList[index]);
         }

         removedList.Clear();
      }
   }

   void OnDestroy()
   {
      Finish();
   }

   protected void UpdateSpawning()
   {
      if(!Initialized)
      {
         return;
      }

      // if we track kills (using maxspawncount as max total kills for the level portion) and we have hit the threshold, shut down.
      // NOTE: this could prevent additional spawns (from another spawn manager) from occurring if they rely on this spawn manager to complete (unlikely)
      if(TrackKills)
      {
         // With TrackKills, MaxSpawnCount is a kill limit and -1 means unlimited. Kills still
         // pending removal already count, so the limit can be reached before their removal
         // finishes.
         if(killedCount + pendingKillCount >= MaxSpawnCount && MaxSpawnCount != -1)
         {
            Finish();
            return;
         }

         // The kill limit has not been reached yet, but no more may be spawned. The spawner waits
         // here until the outstanding entities die and the check above finishes it.
         if(spawnedCount >= MaxSpawnCount && MaxSpawnCount != -1)
         {
            return;
         }
      }

      // update entities to be spawned
      int free = (int)(objectPoolSize - activeObjectCount);
      if(free > 0)
      {
         SpawnDelayTimer += Time.deltaTime;
         if(SpawnDelayTimer > SpawnDelay)
         {
            // Subtracting keeps the overshoot, so intervals do not drift with frame time. For
            // example, with SpawnDelay 2.0 and the timer at 2.1, the next interval starts from
            // 0.1.
            SpawnDelayTimer -= SpawnDelay;

            // try to get the right amount
            int spawnCount = SpawnMax;
            if(spawnCount > free)
            {
               spawnCount = free;
            }

            // if we are not going to hit our min, ignore this spawn max and add whats left
            if(spawnCount >= SpawnMin || (MaxSpawnCount != -1 && MaxSpawnCount - spawnedCount < SpawnMin))
            {
               entitiesToSpawn = spawnCount;
            }
         }
      }

      // spawn entities
      if(entitiesToSpawn > 0)
      {
         // allowing for the possibility to spawn more than one (or less) at a time
         for(int index = 0; index < SimultaneousSpawnMax && entitiesToSpawn > 0; index++)
         {
            SpawnEntity();
            // Without kill tracking, MaxSpawnCount limits spawns directly. The spawner finishes as
            // soon as the last allowed spawn is made.
            if(!TrackKills && spawnedCount >= MaxSpawnCount && MaxSpawnCount != -1)
            {
               Finish();
            }
            entitiesToSpawn--;
         }
      }
   }

   // clean up anything now that we are completely done - CleanUp to sweep
   protected virtual void Finish()
   {
      // disable all spawning, if the map triggered it off it may turn back on.  Leaving out pooled objects and such.
      gameObject.active = false;

      // dispose of our stuff
      CleanUp();

      // reset variables used
      killedCount = 0;
      pendingKillCount = 0;
      spawnedCount = 0;
      entitiesToSpawn = 0;
   }

   /// <summary>
   /// We were not pooling before if we did not have an external source, so lets make sure to actually cleanup these objects.
   /// </summary>
   protected void CleanUp()
   {
      // dispose of our stuff
      if(objectPool != null)
      {
         for(int index = 0; index < objectPool.Length; index++)
         {
            if(objectPool[index].ObjEntity != null)
            {
               objectPool[index].ObjEntity.RemovedEvent -= OnEntityRemoved;
               objectPool[index].ObjEntity.RemovePendingEvent -= OnEntityRemovePending;

               // Only a spawner that owns its objects destroys them. Borrowed entities are merely
               // unhooked.
               if(externalPool == null)
               {
                  objectPool[index].ObjEntity.DestroyEntity();
               }

               objectPool[index].ObjEntity = null;
            }
            objectPool[index].Obj = null;
         }

         objectPool = null;

         if(removedList != null)
         {
            removedList.Clear();
            removedList = null;
         }
      }
   }

   // initialize our entity pool - if we have an external pool we are going to join onto it.  Otherwise we are going to spawn our own (using mods).
   protected virtual void Init()
   {
      if(!initStarted)
      {
         initStarted = true;

         // test if we want to build up and join an external pool
         if(externalPool == null)
         {
            if(externalPoolAutoCreate)
            {
               // Spawners whose template (or bundle asset) has the same name build the same pool
               // name. That is how they find and share one pool GameObject.
               string poolName = "Pool_" + (templateObject != null ? templateObject.name : bundleDetails.assetName);
               GameObject newPool = GameObject.Find(poolName);
               EntitySpawnManager poolController = newPool != null ? newPool.GetComponent<EntitySpawnManager>() : null;
               if(newPool == null)
               {
                  newPool = new GameObject(poolName);
                  GameObject poolRoot = GameObject.Find(ExternalPoolRootName);
                  if(poolRoot != null)
                  {
                     newPool.transform.parent = poolRoot.transform;
                  }

                  poolController = newPool.AddComponent<EntitySpawnManager>();
                  poolController.templateObject = templateObject;
                  poolController.bundleDetails = new Loader.BundleDetails();
                  poolController.bundleDetails.Assign(bundleDetails);
               }

               if(poolController != null)
               {
                  // Every spawner that joins a shared pool enlarges it by its own
                  // maxActiveObjects. Before the pool finishes loading, this only raises its
                  // maxActiveObjects.
                  poolController.ObjectPoolSize += maxActiveObjects;
                  externalPool = poolController;
               }

            }
            else
            {
               // The load completes asynchronously and calls InitComplete. Until then initComplete
               // stays false and UpdateSpawning does nothing.
               SingletonMonoBehavior<Loader>.Instance.LoadObject(bundleDetails, new Loader.DownloadObjectCompleteDelegate(InitComplete), false);
            }
         }

         if(externalPool != null)
         {
            externalPool.Init();
            // With an external pool, the local array holds only references to borrowed objects,
            // sized by maxActiveObjects. An empty slot has Obj == null.
            objectPoolSize = maxActiveObjects;//for self iteration
            objectPool = AllocateSpawnDataPool(objectPoolSize);
            for(int index = 0; index < objectPoolSize; index++)
            {
               objectPool[index] = new SpawnData();
            }

            // only declare valid once
            initComplete = true;
         }

      }
   }

   // finish building our own entity pool once the template object has been loaded
   protected virtual void InitComplete(GameObject instance, object notUsed)
   {
      GameObject prefab = instance;

      // When a template object is set, it replaces the prefab if nothing was loaded or the loaded
      // instance already has an Entity.
      if((prefab == null || prefab.GetComponent<Entity>() != null) && templateObject != null)
      {
         prefab = templateObject;
      }

      // only declare valid once
      initComplete = true;

      // Any previous pool is released before it is rebuilt, so old entities lose this spawner's
      // event handlers.
      CleanUp();

      objectPoolSize = maxActiveObjects;
      Entity entity = prefab.GetComponent<Entity>();
      if(entity.instancePoolMaximum > 0)
      {
         // instancePoolMaximum above zero caps the pool. For example, with maxActiveObjects 8 and
         // a cap of 5, the pool holds 5.
         objectPoolSize = Mathf.Min(objectPoolSize, entity.instancePoolMaximum);
      }
      objectPool = AllocateSpawnDataPool(objectPoolSize);
      int index = 0;
      // Slot 0 takes the loaded instance itself when there is one, and the other slots are cloned
      // from it. FindInitialEntity and GrowEntityPool rely on slot 0 as the clone source.
      objectPool[index] = new SpawnData();

      if(instance == null)
      {
         objectPool[index].Obj = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(prefab) as GameObject;
      }
      else
      {
         prefab = instance;
         objectPool[index].Obj = prefab;
      }

      SingletonClass<QualityManager>.Instance.Process(objectPool[index].Obj);

      // fix up our objects
      ConfigureSpawnData(objectPool[index]);

      // do innewly created objects
      index = 1;
      for(; index < objectPoolSize; index++)
      {
         objectPool[index] = new SpawnData();
         objectPool[index].Obj = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(prefab) as GameObject;

         // fix up our objects
         ConfigureSpawnData(objectPool[index]);
      }

      // finally deactivate our objects
      index = 0;
      for(; index < objectPoolSize; index++)
      {
         // Init is broadcast before deactivation, because an inactive GameObject does not receive
         // BroadcastMessage.
         objectPool[index].Obj.BroadcastMessage("Init");
         objectPool[index].Obj.active = false;
      }
   }

   // growe our object pool, adding X new elements
   protected void GrowEntityPool(int newElementCount)
   {
      // Only growth is supported, so a negative count changes nothing.
      if(newElementCount < 0)
      {
         return;
      }

      // are we in the midst of loading a template(s)?
      if(!initComplete)
      {
         // While the template is still loading, the extra size goes into maxActiveObjects and is
         // created when InitComplete runs.
         maxActiveObjects += newElementCount;
      }
      // otherwise we are already setup so grow our pools capacity
      else
      {
         SpawnData initial = FindInitialEntity();

         // Growth happens only while slot 0 exists and is free, since its object is cloned for the
         // new slots.
         if(initial != null && initial.ObjEntity != null && initial.Free)
         {
            objectPoolSize += newElementCount;
            
            // are we limited in our capacity?
            if(initial.ObjEntity.instancePoolMaximum > 0)
            {
               objectPoolSize = Mathf.Min(objectPoolSize, initial.ObjEntity.instancePoolMaximum);
            }

            // verify that we did not hit our maximum and truly need a bigger pool
            if(objectPoolSize > objectPool.Length)
            {
               SpawnData[] newObjectPool = AllocateSpawnDataPool(objectPoolSize);

               for(int index = 0; index < objectPoolSize; index++)
               {
                  // existing elements, we can just copy them from our data over to the new one
                  if(index < objectPool.Length)
                  {
                     newObjectPool[index] = objectPool[index];
                  }
                  // add new elements
                  else
                  {
                     newObjectPool[index] = new SpawnData();
                     newObjectPool[index].Obj = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(initial.Obj) as GameObject;

                     // fix up our objects
                     ConfigureSpawnData(newObjectPool[index]);
                  }
               }

               // finally deactivate our new objects
               for(int index = objectPool.Length; index < objectPoolSize; index++)
               {
                  newObjectPool[index].Obj.BroadcastMessage("Init");
                  newObjectPool[index].Obj.active = false;
               }

               // move over to the new pool
               objectPool = newObjectPool;
            }
         }
      }
   }

   protected SpawnData[] AllocateSpawnDataPool(int count)
   {
      // we are going to grow our removal list just big enough for completion
      if(removedList == null)
      {
         removedList = new List<SpawnData>(count);
      }
      else
      {
         // The removal list gets one entry of capacity per pool slot, so even if every slot is
         // removed in one frame the list never has to grow.
         removedList.Capacity = count;
      }

      return new SpawnData[count];
   }

   protected void ConfigureSpawnData(SpawnData data)
   {
      data.Obj.transform.parent = gameObject.transform;
      // Pooled objects wait parented under the spawner, far from the play area at
      // DeactiveLocation.
      data.Obj.transform.localPosition = DeactiveLocation;

      data.ObjEntity = data.Obj.GetComponent<Entity>();
      data.ObjEntity.RemovedEvent += OnEntityRemoved;
      data.ObjEntity.RemovePendingEvent += OnEntityRemovePending;
      data.Free = true;

      data.ObjEntity.Init();
      // Entity.Init runs before instanced is cleared, so the cleared value is the one that
      // remains.
      data.ObjEntity.instanced = false;
   }

   public IEnumerator GetEnumerator()
   {
      // Only the first objectPoolSize entries are enumerated. With an external pool, Current
      // yields null for empty slots.
      return new EntitySpawnManagerEnum(objectPool, objectPoolSize);
   }

   public bool CanSpawn()
   {
      bool canSpawn = false;
      SpawnData newData = FindFreeData();

      if(newData != null)
      {
         // this scenario applies when this entity spawn manager is assigned off an external source (ie. another entity spawn manager)
         if(externalPool != null)
         {
            // when using a pool (pool already spawned and not all taken)
            if(objectPool != null && objectPool.Length == objectPoolSize)
            {
               // find a free space
               for(int index = 0; index < objectPoolSize; index++)
               {
                  if(objectPool[index].Obj == null)
                  {
                     canSpawn = true;
                     break;
                  }
               }
            }
         }
         // this scenario applies when this entity spawn manager is handling its own objects
         else
         {
            canSpawn = true;
         }
      }

      return canSpawn;
   }

   protected virtual void SpawnEntity()
   {
      SpawnEntity(gameObject.transform.position);
   }

   public Entity SpawnEntity(Vector3 location)
   {
      return SpawnEntity(location, Vector3.zero);
   }

   public Entity SpawnEntity(Vector3 location, Vector3 direction)
   {
      Entity retVal = null;
      SpawnData newData = FindFreeData();

      // if we are told to remove the oldest (you know the one under the bridge staring at you weird) and examine oldest
      if(newData == null && removeOldestIfExhausted)
      {
         newData = FindOldestData();
         if(newData != null)
         {
            // RemoveEntity may free the slot through OnEntityRemoved straight away. If the slot is
            // still not Free afterwards, nothing is spawned this time.
            newData.ObjEntity.RemoveEntity();
            if(!newData.Free)
            {
               newData = null;
            }
         }
      }

      // try to spawn entity
      if(newData != null)
      {
         // activate the object in the entity's pool
         newData.Obj.active = true;
         // Detaching means the live entity no longer follows the spawner's transform.
         newData.Obj.transform.parent = null;

         // based on if we are direction driven or not things spawn differently
         if(direction == Vector3.zero)
         {
            retVal = newData.ObjEntity.SpawnEntity(location);
         }
         else
         {
            retVal = newData.ObjEntity.SpawnEntity(location, direction);
         }

         // preserve as used in our own pool
         newData.Free = false;
         newData.TimeOfLastSpawn = Time.time;
         activeObjectCount++;
         spawnedCount++;

         // when a external pool we have to continue to track the object
         if(externalPool != null)
         {
            // When the pool is borrowed, the owning pool's counters are advanced too, so its
            // free-slot count stays correct for every spawner sharing it.
            externalPool.activeObjectCount++;
            externalPool.spawnedCount++;

            // The spawned object is recorded in the first empty local slot. This lets FindData
            // match it in the removal callbacks and lets this spawner enumerate it.
            for(int index = 0; index < objectPoolSize; index++)
            {
               if(objectPool[index].Obj == null)
               {
                  objectPool[index].Obj = retVal.gameObject;
                  objectPool[index].ObjEntity = retVal;
                  objectPool[index].ObjEntity.RemovedEvent += OnEntityRemoved;
                  objectPool[index].ObjEntity.RemovePendingEvent += OnEntityRemovePending;

                  objectPool[index].Free = false;
                  objectPool[index].TimeOfLastSpawn = Time.time;

                  break;
               }
            }
         }
      }

      return retVal;
   }

   // callback for first phase of removal for an entity, allows access to the entity being destroyed(get health) before the components are torn away
   protected virtual void OnEntityRemovePending(GameObject entityOwner)
   {
      // A destroyed Unity object compares equal to null. Callbacks still registered on entities
      // can arrive after this component is gone.
      if(this == null)
      {
         return;
      }

      SpawnData data = FindData(entityOwner);
      // RemovalPending guards against counting one entity twice when the pending event repeats.
      if(data != null && !data.RemovalPending)
      {
         data.RemovalPending = true;
         pendingKillCount++;
      }
   }

   // callback for the entity removal from our entity pool.  Set to preserved(used) at the slot on the pool
   protected virtual void OnEntityRemoved(GameObject entityOwner)
   {
      if(this == null)
      {
         return;
      }

      SpawnData data = FindData(entityOwner);
      if(data != null)
      {
         if(enabled && gameObject.active)
         {
            // While this spawner is active, freeing is deferred to LateUpdate and not done inside
            // the entity's own removal callback. A disabled or inactive spawner gets no
            // LateUpdate, so it frees at once.
            removedList.Add(data);
         }
         else
         {
            FreeSpawnData(data);
         }
      }
   }

   protected void FreeSpawnData(SpawnData data)
   {
      if(data != null)
      {
         // Counters change only on the transition from used to free. Freeing a slot that is
         // already free leaves activeObjectCount and killedCount alone.
         if(!data.Free)
         {
            activeObjectCount--;

            if(data.RemovalPending)
            {
               data.RemovalPending = false;
               pendingKillCount--;
            }

            killedCount++;
         }

         data.Free = true;

         // locally we are responsible for putting our object back in its place for deactivation
         if(externalPool != null)
         {
            if(data.ObjEntity != null)
            {
               data.ObjEntity.RemovedEvent -= OnEntityRemoved;
               data.ObjEntity.RemovePendingEvent -= OnEntityRemovePending;
            }

            data.ObjEntity = null;
            data.Obj = null;
         }
         // otherwise just redo our location in our pool, it can manage its own deactivation
         else
         {
            // The object is parked under this spawner at DeactiveLocation and deactivated so it
            // can be reused.
            data.Obj.transform.parent = gameObject.transform;
            data.Obj.transform.localPosition = DeactiveLocation;
            data.Obj.active = false;
         }
      }
   }

   protected SpawnData FindFreeData()
   {
      // when we use an external source it becomes our proxy to monitor and such
      if(externalPool != null)
      {
         // With an external pool, free slots are always searched in the owning pool.
         return externalPool.FindFreeData();
      }

      if(objectPool == null)
      {
         return null;
      }

      // iterate and search for free object
      for(int index = 0; index < objectPool.Length; index++)
      {
         if(objectPool[index].Free)
         {
            return objectPool[index];
         }
      }

      return null;
   }

   protected SpawnData FindData(GameObject entityOwner)
   {
      // iterate and search for free object
      for(int index = 0; index < objectPool.Length; index++)
      {
         if(objectPool[index].Obj == entityOwner)
         {
            return objectPool[index];
         }
      }

      return null;
   }


   // there was no free space to use, so lets find the oldest data element that way we can start to replace stale entries (wicked orphan kids!)
   protected SpawnData FindOldestData()
   {
      if(externalPool != null)
      {
         return externalPool.FindOldestData();
      }

      SpawnData retVal = null;
      float lowest = float.MaxValue;

      for(int index = 0; index < objectPool.Length; index++)
      {
         // The lowest TimeOfLastSpawn wins. On ties the earliest slot is kept because the
         // comparison is strict.
         if(objectPool[index].TimeOfLastSpawn < lowest)
         {
            lowest = objectPool[index].TimeOfLastSpawn;
            retVal = objectPool[index];
         }
      }

      return retVal;

   }

   public SpawnData FindInitialEntity()
   {
      // when we use an external source it becomes our proxy to monitor and such
      if(externalPool != null)
      {
         return externalPool.FindInitialEntity();
      }

      // this should/would always return the first entity
      if(objectPool.Length > 0)
      {
         return objectPool[0];
      }

      return null;
   }
   #endregion

   public IEnumerator WaitForInitializationToComplete()
   {
      while(!Initialized)
      {
         // Poll every 0.2 seconds until this spawner, and any pool it borrows, is ready.
         yield return new WaitForSeconds(0.2f);
      }
   }

   virtual public int GetSpawnedXP()
   {
      return 0;
   }

   virtual public int GetSpawnedCount()
   {
      return MaxSpawnCount;
   }

   virtual public int GetSpawnCountLeft()
   {
      // With kill tracking this returns kills including pending ones, otherwise the spawns made so
      // far.
      return TrackKills ? killedCount + pendingKillCount : spawnedCount;
   }

   virtual public int GetActiveObjectCount()
   {
      return activeObjectCount;
   }

   public int GetEntitiesPendingRemoval(out List<Entity> entityList)
   {
      entityList = new List<Entity>();

      if(externalPool != null)
      {
         // A borrowing spawner reports the owning pool's list. The list created above is replaced
         // by the one from the out parameter.
         externalPool.GetEntitiesPendingRemoval(out entityList);
      }
      else if(objectPool != null)
      {
         for(int index = 0; index < objectPool.Length; index++)
         {
            if(objectPool[index].RemovalPending && objectPool[index].ObjEntity != null)
            {
               entityList.Add(objectPool[index].ObjEntity);
            }
         }
      }

      return entityList.Count;
   }

   public int GetEntitiesToBeRemoved(out List<Entity> entityList)
   {
      entityList = new List<Entity>();

      if(externalPool != null)
      {
         externalPool.GetEntitiesToBeRemoved(out entityList);
      }
      else if(removedList != null)
      {
         for(int index = 0, size = removedList.Count; index < size; index++)
         {
            if(removedList[index].ObjEntity != null)
            {
               entityList.Add(removedList[index].ObjEntity);
            }
         }
      }

      return entityList.Count;
   }

   #region State Methods

   override public string GetVariableName(int index)
   {
      if(index >= 0 && index < (int)EntitySpawnManagerStateVariables.VariableCount)
      {
         return ((EntitySpawnManagerStateVariables)index).ToString();
      }

      return base.GetVariableName(index);
   }

   override public int GetVariableIndex(string variableName)
   {
      for(int index = 0; index < (int)EntitySpawnManagerStateVariables.VariableCount; index++)
      {
         if(((EntitySpawnManagerStateVariables)index).ToString() == variableName)
         {
            return index;
         }
      }

      return base.GetVariableIndex(variableName);
   }

   // call to get variable type
   override public System.Type GetVariableType(int index)
   {
      switch((EntitySpawnManagerStateVariables)index)
      {
         case EntitySpawnManagerStateVariables.CanSpawn:
         case EntitySpawnManagerStateVariables.Finished:
         case EntitySpawnManagerStateVariables.CurrentActive:
         case EntitySpawnManagerStateVariables.SpawnsRemaining:
            // All exposed variables are read as integers, and the boolean ones are reported as 0
            // or 1.
            return typeof(int);
      }

      return base.GetVariableType(index);
   }

   // return numeric value of variable (if it is numeric)
   override public bool GetNumericVariableValue(int index, out int numericValue)
   {
      numericValue = 0;

      switch((EntitySpawnManagerStateVariables)index)
      {
         case EntitySpawnManagerStateVariables.CanSpawn:
            numericValue = CanSpawn() ? 1 : 0;
            return true;
         case EntitySpawnManagerStateVariables.CurrentActive:
            numericValue = activeObjectCount;
            return true;
         case EntitySpawnManagerStateVariables.Finished:
            // After Finish or CleanUp the pool is null, and that null is what reports Finished.
            numericValue = objectPool == null ? 1 : 0;
            return true;
         case EntitySpawnManagerStateVariables.SpawnsRemaining:
            // -1 means unlimited. Otherwise the result is the spawns left before MaxSpawnCount.
            numericValue = MaxSpawnCount != -1 ? MaxSpawnCount - spawnedCount : -1;
            return true;
      }

      return base.GetNumericVariableValue(index, out numericValue);
   }
   #endregion
}
#endregion
