using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The gameplay jobs in a mission started as the game starts one: the game and the player's
/// profile first, then a mission scene's camera and GameplayManager, which runs the mission's
/// collisions and score each frame. The actors are built in code, as a mission's prefabs hold
/// them.
/// </summary>
public class GameplayTests : World
{
	static readonly int PlayerLayer = LayerMask.NameToLayer("Player");
	static readonly int EnemyLayer = LayerMask.NameToLayer("Enemy");

	/// <summary>A pool of prefab's copies, as the mission's spawners and guns draw from.</summary>
	static EntitySpawnManager Pool(string prefab, int size)
	{
		GameObject template = Prefab(prefab);
		return Spawn<EntitySpawnManager>(prefab + "Pool", pool =>
		{
			pool.templateObject = template;
			pool.maxActiveObjects = size;
		});
	}

	/// <summary>A body that bullets and pickups meet, on the actor's own layer.</summary>
	static SimpleSphereColliderBehavior Body(GameObject owner, float radius, int collideWith)
	{
		SimpleSphereColliderBehavior body = owner.AddComponent<SimpleSphereColliderBehavior>();
		SphereCollisionObject sphere = new SphereCollisionObject();
		sphere.radius = radius;
		sphere.active = true;
		body.sphereCollisionObjects = new[] { sphere };
		body.testAgainstObjects = collideWith != 0;
		body.collisionLayerObject = collideWith;
		return body;
	}

	/// <summary>An actor placed in the mission, which spawns itself when it starts.</summary>
	static T Place<T>(string name, int layer, Vector3 position, float health, Action<T> setup = null) where T : Actor
	{
		T actor = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject(name);
			go.layer = layer;
			go.transform.position = position;
			actor = go.AddComponent<T>();
			actor.healthMax = health;
			if (setup != null)
				setup(actor);
		});
		return actor;
	}

	/// <summary>The local player, wearing the profile's loadout, with a body on the Player layer.</summary>
	static Player PlacePlayer(Vector3 position)
	{
		return Place<Player>("Player", PlayerLayer, position, 100f, p =>
		{
			p.gameObject.AddComponent<PerformanceModificationAggregator>();
			Body(p.gameObject, 0.5f, 0);
		});
	}

	[Fact]
	public void EnemyStateMachineRunsAtItsTargetThenAttacksIt()
	{
		StartMission();
		Actor bro = Place<Actor>("Bro", PlayerLayer, Vector3.zero, 100f);

		Actor grunt = Place<Actor>("Grunt", EnemyLayer, new Vector3(10f, 0f, 0f), 50f, a =>
		{
			a.speedMax = 5f;
			ClosestTargetingBehavior targeting = a.gameObject.AddComponent<ClosestTargetingBehavior>();
			targeting.targetLayers = 1 << PlayerLayer;
			FollowTargetMovementController follow = a.gameObject.AddComponent<FollowTargetMovementController>();
			follow.targetingInterface = targeting;
			follow.distanceMax = 1.5f;
			follow.rangeSpeedScale = new AnimationCurve();
			SplashDamageBehavior swipe = a.gameObject.AddComponent<SplashDamageBehavior>();
			swipe.radius = 2.5f;
			swipe.layerObject = 1 << PlayerLayer;
			swipe.damageInfo = new DamagePayload { hitPoints = 10f };
			AttackController attack = a.gameObject.AddComponent<AttackController>();
			attack.distance = 2f;
			attack.attackDuration = 0.5f;
			attack.coolDownDuration = 5f;
			attack.attackBehavior = swipe;
			attack.targetingInterface = targeting;

			// Run, with the follow controller on, until the target is within reach; then Attack,
			// with the attack controller on, while it stays there.
			StateMachine machine = a.gameObject.AddComponent<StateMachine>();
			machine.initialStateName = "Run";
			machine.availableComponents = new Behaviour[] { follow, attack };
			machine.availableComponentsReadOnly = new bool[2];
			machine.availableGameObjects = new GameObject[0];
			machine.state = new[] { State("Run", true, false, "Attack", follow, 1), State("Attack", false, true, "Run", follow, 0) };
		});
		StateMachine brain = grunt.GetComponent<StateMachine>();

		Engine.Run(5);
		Assert.Equal("Run", brain.ActiveState.stateName);

		Assert.True(Engine.RunUntil(() => bro.Health < 100f, 150));
		Assert.Equal("Attack", brain.ActiveState.stateName);
		Assert.True((grunt.transform.position - bro.transform.position).magnitude <= 2f);
		Assert.Equal(90f, bro.Health);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GunFiresBulletsThatHitAnActorUntilItDies()
	{
		StartMission();
		int bulletLayer = LayerMask.NameToLayer("Default");
		EntitySpawnManager bulletPool = Pool("Bullet", 4);

		Actor shooter = Place<Actor>("Shooter", PlayerLayer, Vector3.zero, 100f, a =>
		{
			Transform muzzle = new GameObject("Muzzle").transform;
			muzzle.parent = a.transform;
			muzzle.localRotation = Quaternion.LookRotation(Vector3.right);
			MuzzleController muzzles = a.gameObject.AddComponent<MuzzleController>();
			muzzles.muzzles = new[] { new MuzzleDetails { muzzleNode = muzzle, fireRate = 0.5f } };
			BulletFireBehavior gun = a.gameObject.AddComponent<BulletFireBehavior>();
			gun.muzzleController = muzzles;
			gun.bulletManager = bulletPool;
		});
		Actor target = Place<Actor>("Target", EnemyLayer, new Vector3(6f, 0f, 0f), 20f, a =>
		{
			a.damageCollider = Body(a.gameObject, 0.5f, 1 << bulletLayer);
		});
		bool removalPending = false;
		target.RemovePendingEvent += owner => removalPending = true;
		Engine.Run(2);

		shooter.GetComponent<BulletFireBehavior>().StartAttacking();
		Assert.True(Engine.RunUntil(() => target.Health < 20f, 60));
		Assert.Equal(10f, target.Health);
		Assert.False(target.IsDead);

		Assert.True(Engine.RunUntil(() => target.IsDead, 60));
		Assert.Equal(0f, target.Health);
		Assert.True(removalPending);
		// Each bullet ends its flight where it hits, so none flies on past the target.
		foreach (Entity entity in EntityManager.Instance.Entities)
			Assert.False(entity is Bullet && entity.transform.position.x > 7f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PickupTouchedByThePlayerIsCollectedIntoTheMissionProgress()
	{
		MissionProgressManager progress = StartMission();
		EntitySpawnManager coins = Pool("Coin", 1);
		Player player = PlacePlayer(Vector3.zero);
		Engine.Run(2);
		int soft = progress.CollectedSC;

		Pickup pickup = (Pickup)coins.SpawnEntity(new Vector3(3f, 0f, 0f));
		Engine.Run(5);
		Assert.False(pickup.Collected);

		player.transform.position = new Vector3(2.8f, 0f, 0f);
		Assert.True(Engine.RunUntil(() => pickup.Collected, 30));
		Assert.Equal(soft + 25, progress.CollectedSC);
		Assert.True(Engine.RunUntil(() => coins.GetActiveObjectCount() == 0, 10));
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// A state that turns the two controllers on or off and leaves for next when the follow
	/// controller's WithinDistanceThreshold equals within.
	/// </summary>
	static StateMachineDetails State(string name, bool following, bool attacking, string next, StateBehavior follow, int within)
	{
		StateLogicTransition.NumericConditionInt condition = new StateLogicTransition.NumericConditionInt();
		condition.ownerBehavior = follow;
		condition.variableName = "WithinDistanceThreshold";
		condition.constant = within;
		StateLogicTransition transition = new StateLogicTransition();
		transition.numericConditionsInt.Add(condition);
		transition.destinationStates.Add(new StateLogicTransition.DestinationState(new StateMachineDetails { stateName = next }, 1f));
		return new StateMachineDetails
		{
			stateName = name,
			bodyPart = new StateMachineBodyPartDetails[0],
			activeStatusComponents = new[] { following, attacking },
			delayComponents = new float[2],
			activeStatusGameObjects = new bool[0],
			delayGameObjects = new float[0],
			logicTransitions = new[] { transition },
		};
	}

	[Fact]
	public void WaveSpawnsItsEnemiesAtTheSpawnPointsAndEndsWhenTheyAreKilled()
	{
		GameObject grunt = Prefab("Grunt");
		SpawnSequenceManager wave = null;
		SpawnPointSpawnManager spawner = null;
		// The mission's one wave, which the level loader hands on and the mission's start runs.
		StartMission(() =>
		{
			spawner = new GameObject("Spawner").AddComponent<SpawnPointSpawnManager>();
			spawner.templateObject = grunt;
			spawner.maxActiveObjects = 3;
			spawner.MaxSpawnCount = 3;
			spawner.TrackKills = true;
			spawner.SpawnDelay = 0.1f;
			spawner.SpawnPoints = new Transform[2];
			for (int i = 0; i < 2; ++i)
			{
				spawner.SpawnPoints[i] = new GameObject("Point" + i).transform;
				spawner.SpawnPoints[i].position = new Vector3(20f, 0f, 10f * i);
			}
			spawner.spawnPositionRandom = 0f;
			wave = Scenes.Sequence("Wave1", spawner.gameObject);
			return Scenes.Sequence("MainSequence", Scenes.Sequence("MissionSequence", wave.gameObject).gameObject);
		});
		Player player = PlacePlayer(Vector3.zero);
		bool waveFinished = false;
		wave.FinishEvent += owner => waveFinished = true;

		Assert.True(Engine.RunUntil(() => spawner.GetActiveObjectCount() == 3, 120));
		List<Actor> grunts = new List<Actor>();
		foreach (GameObject spawned in spawner)
			grunts.Add(spawned.GetComponent<Actor>());
		Engine.Run(10);
		Assert.Equal(3, spawner.GetActiveObjectCount());
		foreach (Actor spawned in grunts)
		{
			Assert.Equal(20f, spawned.transform.position.x);
			Assert.Equal(player.gameObject, spawned.GetComponent<TargetingBehaviorInterface>().GetTargetObject());
		}
		Assert.False(waveFinished);

		// As the debug menu's skip wave does: every enemy is told to die.
		EntityManager.Instance.BroadcastEvent(Actor.EventId_KillAllEnemies);
		Assert.True(Engine.RunUntil(() => waveFinished, 30));
		Assert.False(spawner.gameObject.activeSelf);
		Assert.True(GameplayManager.Instance.MissionCompleted);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MissionLeftAfterItsFirstWaveResumesAtItsSecondAtTheNextStart()
	{
		// Two waves of one grunt each.
		GameObject grunt = Prefab("Grunt");
		SpawnPointSpawnManager[] spawners = new SpawnPointSpawnManager[2];
		Func<SpawnSequenceManager> level = () =>
		{
			GameObject[] waves = new GameObject[2];
			for (int i = 0; i < 2; ++i)
			{
				spawners[i] = new GameObject("Spawner" + i).AddComponent<SpawnPointSpawnManager>();
				spawners[i].templateObject = grunt;
				spawners[i].maxActiveObjects = spawners[i].MaxSpawnCount = 1;
				spawners[i].TrackKills = true;
				spawners[i].SpawnPoints = new[] { spawners[i].transform };
				waves[i] = Scenes.Sequence("Wave" + i, spawners[i].gameObject).gameObject;
			}
			return Scenes.Sequence("MainSequence", Scenes.Sequence("MissionSequence", waves).gameObject);
		};
		StartMission(level);
		Assert.True(Engine.RunUntil(() => spawners[0].GetActiveObjectCount() == 1, 120));
		EntityManager.Instance.BroadcastEvent(Actor.EventId_KillAllEnemies);
		Assert.True(Engine.RunUntil(() => spawners[1].GetActiveObjectCount() == 1, 120));

		RestartGame();
		MissionProgressManager progress = BeginMission(level);
		Assert.Equal(1, progress.Wave);
		// A resumed mission waits in the HUD's pause menu until the player resumes it.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Scenes.Press("ResumePressed"));
		Assert.True(Engine.RunUntil(() => spawners[1].GetActiveObjectCount() == 1, 120));
		Assert.Equal(0, spawners[0].GetActiveObjectCount());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void KillByThePlayerScoresAndPaysTheEnemysRewards()
	{
		MissionProgressManager progress = StartMission();
		Player player = PlacePlayer(Vector3.zero);
		Actor grunt = Place<Actor>("Grunt", EnemyLayer, new Vector3(2f, 0f, 0f), 30f, a =>
		{
			a.score = 150f;
			a.XP = 20f;
			a.softCurrency = 5f;
		});
		// A blast on the player, as an attachment's splash goes off when switched on.
		SplashDamageBehavior blast = null;
		Engine.Build(() =>
		{
			blast = player.gameObject.AddComponent<SplashDamageBehavior>();
			blast.enabled = false;
			blast.radius = 5f;
			blast.layerObject = 1 << EnemyLayer;
			blast.damageInfo.hitPoints = 50f;
		});
		Engine.Run(2);
		int soft = progress.CollectedSC;

		blast.enabled = true;
		Engine.Run(2);

		Assert.True(grunt.IsDead);
		Assert.Equal(150, progress.ScoreManager.MissionScore);
		Assert.Equal(1, progress.CollectedKills);
		Assert.Equal(soft + 5, progress.CollectedSC);
		Assert.Equal(20, progress.TotalMissionXP);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TransitionToAStateTheControllerLacksIsReportedAndTurnsItselfOff()
	{
		List<string> log = new List<string>();
		Action<string> writer = UnityEngine.Debug.Writer;
		UnityEngine.Debug.Writer = line => log.Add(line);
		try
		{
			// Instantiated from a template, as a prefab brings it in, so serialization fills the
			// states' unset fields.
			GameObject template = Template<StateController>("Door", c => c.state = new[] { new StateDetails { stateName = "Open", stateTimeOut = 0.2f } });
			StateTransition origin = template.AddComponent<StateTransition>();
			origin.originStateName = "Open";
			origin.destinationStateName = "Slam";
			GameObject door = (GameObject)UnityEngine.Object.Instantiate(template);
			door.SetActive(true);
			StateTransition transition = door.GetComponent<StateTransition>();
			Engine.Run(2);

			transition.GetComponent<StateController>().SetStateActive("Open");
			Assert.True(Engine.RunUntil(() => !transition.enabled, 30));
			// GameDebug's warnings reach the device log by way of the game's own Debug.
			Assert.Contains(log, line => line.EndsWith("StateTransition failed! State is invalid index = -1"));
			Assert.False(transition.GetComponent<StateController>().IsStateActive("Slam"));
		}
		finally
		{
			UnityEngine.Debug.Writer = writer;
		}
	}
}
