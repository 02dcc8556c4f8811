/*
 * Drives a turret's attack and its shoot and idle states from a stick found by GameObject name,
 * without changing facing. Start looks up both state indices on an optional StateController.
 * Update finds the StickInput on the object named inputPadName when needed, starts the attack and
 * activates the shoot state when ShootActive turns on, and on release stops the attack,
 * deactivates shoot and activates idle.
 */
using UnityEngine;
 
 // Similar to a shootstickcontroller, but this version manages turret states, and also does not set forward direction based on stick input
 [AddComponentMenu("Scripts/Combat/StickInputTurreShootController")]
 public class StickInputTurretShootController : MonoBehaviour {
 
     public string inputPadName = "TurretInputPad"; // Set this to the input pad name expected by this turret
     public string shootStateName = "TurretShoot";
     public string idleStateName = "TurretIdle";
     public AttackBehaviorInterface shootingInterace;
     /// <summary>
     /// Optional; without it only the attack is driven and every state call is skipped.
     /// </summary>
     StateController stateController;
     int stateIndexShoot;
     int stateIndexIdle;
     protected StickInput stickInput;
 
     void Start ()
     {
         stateController = GetComponent<StateController> ();
         if (stateController == null) {
             return;
         }
 
         // The state indices stay 0 without a StateController, but they are used only behind null
         // checks.
         stateIndexShoot = stateController.GetStateIndexWithWarning (shootStateName, "StickInputTurretShootController", true);
         stateIndexIdle = stateController.GetStateIndexWithWarning (idleStateName, "StickInputTurretShootController", true);
     }
     void Update () {
         if (stickInput == null) {
             // GameObject.Find searches by name every frame until the pad exists.
             GameObject go = GameObject.Find (inputPadName);
             if (go != null) {
                 stickInput = go.GetComponent<StickInput> ();
             } else {
                 return;
             }
         }
         
         if (stickInput.ShootActive) {
             // shootingInterace is used without a null check, so it must be assigned; the attack
             // starts only from idle, so holding the button keeps one attack going.
             if (!shootingInterace.Attacking) {
 
                 shootingInterace.StartAttacking ();
                 if (stateController != null) {
                     stateController.SetStateActive (stateIndexShoot);
                 }
             }
         } else {
             if (shootingInterace.Attacking) {
                 shootingInterace.StopAttacking ();
                 if (stateController != null) {
                     stateController.SetStateInactive (stateIndexShoot);
                     stateController.SetStateActive (stateIndexIdle);
                 }
             } else {
                 // Idle is kept active while nothing is firing, which also sets it on the frames
                 // before any shot.
                 if (stateController != null && !stateController.IsStateActive (stateIndexIdle)) {
                     stateController.SetStateActive (stateIndexIdle);
                 }
             }
         }
     }
 }
