using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The gameplay AI's state controller, as a prefab brings it into a mission. The fight itself, its
/// waves and their end, as a player plays it from the start, is in MissionPlayTests.
/// </summary>
public class GameplayTests : World
{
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
