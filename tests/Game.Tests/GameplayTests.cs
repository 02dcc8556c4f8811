using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The gameplay jobs in a mission started as the game starts one: the game and the player's
/// profile first, then a mission scene's camera and GameplayManager, which runs the mission's
/// collisions and score each frame: a wave's end, and the state controller's checks. The fight
/// itself, as a player plays it from the start, is in MissionPlayTests.
/// </summary>
public class GameplayTests : World
{
	static readonly int PlayerLayer = LayerMask.NameToLayer("Player");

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
