/*
 * Checks StateController behaviour: states ending on their timeout, completion actions and
 * listeners, unknown state names, and body-part priority between states. The Instantiate helper
 * builds an inactive template with Legs and Muzzle children and clones it the way a prefab is
 * instantiated. It binds each BodyPartDetails on the clone to the child named by its
 * animationName, then activates the clone.
 */
using UnityEngine;
using Xunit;

/// <summary>The animation state controller that enemies and props run their states through.</summary>
public class StateControllerTests : World
{
	/// <summary>Instantiates a controller as a prefab brings it in, its unset fields filled by serialization.</summary>
	static StateController Instantiate(params StateDetails[] states)
	{
		GameObject template = new GameObject("Enemy");
		// Unity runs no start-up callbacks on inactive objects, so the controller only starts on
		// the clone, after its parts are bound.
		template.SetActive(false);
		new GameObject("Legs").transform.parent = template.transform;
		new GameObject("Muzzle").transform.parent = template.transform;
		template.AddComponent<StateController>().state = states;
		GameObject enemy = (GameObject)Object.Instantiate(template);
		// Parts are bound on the clone, not the template, so they point at the clone's own
		// children.
		foreach (StateDetails s in enemy.GetComponent<StateController>().state)
			foreach (BodyPartDetails part in s.bodyPart)
				part.bodyPart = enemy.transform.Find(part.animationName);
		enemy.SetActive(true);
		return enemy.GetComponent<StateController>();
	}

	[Fact]
	public void TimedStateEndsAfterItsTimeoutAndRunsItsCompleteAction()
	{
		StateController controller = Instantiate(new StateDetails { stateName = "Attack", stateTimeOut = 1f });
		GameObject muzzle = controller.transform.Find("Muzzle").gameObject;
		muzzle.SetActive(false);
		// The muzzle starts off, so its being active afterwards shows the complete action ran.
		controller.state[0].stateComplete.activateObject = new[] { muzzle };
		int completed = 0;
		controller.AddStateCompleteListener("Attack", () => completed++);

		Assert.Equal(StateController.ReturnState.Success, controller.SetStateActive("Attack"));
		// Twenty frames must still fall inside the one-second timeout.
		Engine.Run(20);
		Assert.True(controller.IsStateActive("Attack"));
		Assert.True(Engine.RunUntil(() => !controller.IsStateActive("Attack"), 30));
		Assert.Equal(1, completed);
		Assert.True(muzzle.activeSelf);
		// An unknown name returns StateNotFound instead of throwing.
		Assert.Equal(StateController.ReturnState.StateNotFound, controller.SetStateActive("Dance"));
	}

	[Fact]
	public void StateNeedingAllPartsWaitsWhileAHigherPriorityStateHoldsOne()
	{
		StateController controller = Instantiate(
			new StateDetails { stateName = "Stun", stateTimeOut = 0.5f, bodyPart = new[] { new BodyPartDetails { animationName = "Legs", priority = 5 } } },
			new StateDetails { stateName = "Walk", stateTimeOut = 5f, requiresAllBodyParts = true, bodyPart = new[] { new BodyPartDetails { animationName = "Legs", priority = 1 } } });

		controller.SetStateActive("Stun");
		// Walk needs all its parts, and Stun holds Legs at priority 5 against Walk's 1, so Walk is
		// refused.
		Assert.Equal(StateController.ReturnState.HigherPriorityActive, controller.SetStateActive("Walk"));
		Assert.True(Engine.RunUntil(() => !controller.IsStateActive("Stun"), 30));
		// Once Stun times out after half a second, Legs is free and Walk succeeds.
		Assert.Equal(StateController.ReturnState.Success, controller.SetStateActive("Walk"));
	}
}
