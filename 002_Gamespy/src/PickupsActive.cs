/*
 * Deactivates its own game object once a check, run every queryDelay seconds, finds no entity in
 * the entity manager that carries a Pickup component.
 */
using UnityEngine;

public class PickupsActive : MonoBehaviour {

	private float queryTimer			= 0.0f;
	public float queryDelay				= 0.5f;
	
	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	void Start() {
	}
	
	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	void Update() {

		queryTimer += Time.deltaTime;
		if (queryTimer > queryDelay) {
			queryTimer = 0.0f;

			foreach (Entity e in SingletonClass<EntityManager>.Instance.Entities) {
				Pickup p = e.GetComponent<Pickup>();
				// One pickup is enough to stop the scan and keep the object active until the next
				// check.
				if (p != null)
					return;
			}
			gameObject.active = false;
		}
	}
}
