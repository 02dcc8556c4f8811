/*
 * Deactivates its own game object once a watched player is found riding a vehicle, optionally
 * after a delay. Every testDelay seconds Update checks the local player first. In multiplayer
 * gameplay it then checks each remote player, otherwise it checks the AI player. Once inVehicle is
 * set it is never cleared, and on later frames disableTimer accumulates until it passes
 * disableDelay.
 */
using UnityEngine;

public class IsBroInVehicle : MonoBehaviour {

	public float disableDelay;

	private EntityManager entityManager;
	private Multiplayer multiplayer;
	private bool inVehicle;
	private float testTimer;
	public float testDelay = 0.5f;
	private float disableTimer;
	
	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	void Start() {

		entityManager = SingletonClass<EntityManager>.Instance;
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
	}
	
	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	void Update() {

		if (inVehicle) {
			// A zero or negative delay deactivates the object on the first frame after detection.
			if (disableDelay > 0.0f) {
				disableTimer += Time.deltaTime;
				if (disableTimer > disableDelay)
					gameObject.active = false;
			}
			else {
				gameObject.active = false;
			}
		}

		testTimer += Time.deltaTime;
		if (testTimer > testDelay) {
			if (HasVehicularParent(entityManager.Player)) {
				inVehicle = true;
			}
			else if (multiplayer.IsGameplay()) {
				int numPlayers = multiplayer.GetNumberPlayers();
				// Remote players are checked from index 1 up to numPlayers - 1.
				for (int i = 1; i < numPlayers; ++i) {
					if (HasVehicularParent(entityManager.GetRemotePlayer(i)))
						inVehicle = true;
				}
			}
			else if (HasVehicularParent(SingletonClass<EntityManager>.Instance.AIPlayer)) {
				inVehicle = true;
			}
			testTimer = 0.0f;
		}
	}
	
	//-------------------------------------------------------------------------
	// HasVehicularParent
	//-------------------------------------------------------------------------
	private bool HasVehicularParent(Actor actor) {
		// A null actor or an actor without a parent counts as not in a vehicle.
		if (actor != null && actor.Parent != null) {
			Vehicle v = actor.Parent as Vehicle;
			if (v != null)
				return true;
		}
		return false;
	}
}
