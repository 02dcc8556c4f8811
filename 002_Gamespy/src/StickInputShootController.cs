/*
 * Turns the HUD shoot stick into facing and attack commands for the entity on this object. Each
 * Update reads ShootVector and sets the entity's angular speed from its magnitude. It rotates the
 * stick direction by the camera pitch, writes it to Facing or FacingActual, and starts the attack
 * interface while the stick is held. On release it stops the attack and keeps writing the last
 * stick direction for facingReorientDelay seconds. StickActive and FacingDelayTimer are exposed to
 * the state system by index and name; other indices go to the base class.
 */
using System;
using UnityEngine;
 
 [AddComponentMenu("Scripts/Combat/StickInputShootController")]
 public class StickInputShootController : StateBehavior {
 
     /// <summary>
     /// Values 0 and 1 are the exposed variable indices; VariableCount is their count and serves as
     /// the upper bound in the lookups below.
     /// </summary>
     protected enum ShootStickStateVariables {
         StickActive,
         FacingDelayTimer,
         VariableCount
     }
 
     /// <summary>
     /// Attack started and stopped by the stick; when null, only facing is driven.
     /// </summary>
     public AttackBehaviorInterface shootingInterace;
     /// <summary>
     /// When set, stick directions are written to FacingActual instead of Facing.
     /// </summary>
     public bool forceFacing;
     /// <summary>
     /// Seconds the last stick direction is held after release; 0 turns the hold off.
     /// </summary>
     public float facingReorientDelay;
     private Entity entity;
     private StickInput stickInput;
     /// <summary>
     /// True while the stick had input on the last Update; used to detect the release frame.
     /// </summary>
     private bool stickActive;
     private Vector3 lastFacingVector;
     private float facingReorientTimer;
     Multiplayer multiplayer;
 
     public override int ExposedVariablesCount {
         get {
             return (int)ShootStickStateVariables.VariableCount;
         }
     }
 
    public bool nonPlayerDisable;
     void Start()
     {
         // Update uses entity and multiplayer without null checks, so both are expected to be
         // found here.
         entity = GetComponent<Entity>();
 
         multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
     }
 
     void OnEnable()
     {
         // Re-enabling drops any leftover facing hold.
         facingReorientTimer = 0;
 
         if (stickInput)
         {
             stickInput.ResetShoot();
         }
     }
 
     void OnDisable()
     {
         if (stickInput)
         {
             stickInput.ResetShoot();
         }
         if (stickActive)
         {
             if (entity != null)
             {
                 // Disabling mid-aim returns facing to the entity's actual facing so the stick
                 // direction is not left as the target.
                 entity.Facing = entity.FacingActual;
             }
             stickActive = false;
         }
         if (shootingInterace != null && shootingInterace.Attacking)
         {
             shootingInterace.StopAttacking();
         }
     }
 
     void Update()
     {
         // nonPlayerDisable switches off all stick handling while the component stays enabled.
         if (nonPlayerDisable == true){
             return;
         }
 
         // Outside gameplay the stick is always read; during gameplay it is read only while the
         // game runs.
         if (multiplayer.IsGameplay () && !multiplayer.IsGameRunning ()) {
             return;
         }
 
         // The HUD may not exist yet, so the lookup is retried each frame until NormalControls is
         // available.
         if (stickInput == null)
         {
             if (SingletonMonoBehavior <HUDController>.Instance != null) {
                 stickInput = SingletonMonoBehavior <HUDController>.Instance.NormalControls;
             }
 
             if (stickInput == null)
             {
                 return;
             }
         }
 
 
         Vector2 input = stickInput.ShootVector;
         float inputMag = input.magnitude;
         // Full stick deflection gives 1 and a released stick gives 0.
         entity.SpeedAngularNormalized = inputMag;
 
         if (inputMag > 0)
         {
             // Stick x and y map to world x and z; y is copied from the current facing before the
             // camera rotation.
             Vector3 facingVector = Vector3.zero; 
             facingVector.x = input.x;
             facingVector.y = entity.Facing.y;
             facingVector.z = input.y;
             
             // Apply the angle offset from the camera.
             if (GameplayManager.Instance.MainCamera != null) {
                 facingVector = GameplayManager.Instance.MainCamera.PitchRotation * facingVector;
             }
 
             if (forceFacing)
             {
                 entity.FacingActual = facingVector;
             }
             else
             {
                 entity.Facing = facingVector;
             }
             lastFacingVector = facingVector; // Record this for the delayed facing reorientation
 
             // The attack starts only when idle, so holding the stick does not restart it each
             // frame.
             if (shootingInterace != null && !shootingInterace.Attacking)
             {
                 
                 shootingInterace.StartAttacking();
             }
             stickActive = true;
         }
         else
         {
             if (stickActive) // Just went inactive
             {
                 if (shootingInterace != null)
                 {
                     shootingInterace.StopAttacking();
                 }
                 // When facingReorientDelay is above 0, the hold block below overrides the Facing
                 // reset on the next line in this same frame.
                 facingReorientTimer = facingReorientDelay; // Only for a short time do we keep the old facing vector
                 entity.Facing = entity.FacingActual;
                 stickActive = false;
             }
         }
 
         // Example: a delay of 0.5 s at 0.1 s frames holds the last direction for about five
         // frames, then the timer is clamped to 0.
         if (!stickActive && facingReorientTimer > 0) // Only delay facing reset if stick isn't in use
         {
             if (forceFacing)
             {
                 entity.FacingActual = lastFacingVector;
             }
             else
             {
                 entity.Facing = lastFacingVector;
             }
             facingReorientTimer -= Time.deltaTime;
             if (facingReorientTimer < 0)
             {
                 facingReorientTimer = 0;
             }
         }
     }
 
     public override string GetVariableName(int index) {
         // Local indices map to enum names; any other index goes to the base class.
         if (index >= 0 && index < (int)ShootStickStateVariables.VariableCount) {
             return ((ShootStickStateVariables)index).ToString();
         } else {
             return base.GetVariableName(index);
         }
     }
 
     public override int GetVariableIndex(string variableName) {
 
         // Linear search over the two local names; unknown names fall back to the base class.
         for (int i=0; i<(int)ShootStickStateVariables.VariableCount; i++) {
             if (((ShootStickStateVariables)i).ToString() == variableName) {
                 return i;
             }
         }
         return base.GetVariableIndex (variableName);
 
     }
     public override Type GetVariableType(int index) {
 
         // Only StickActive is typed here; FacingDelayTimer falls through to the base type.
         switch ((ShootStickStateVariables)index) { 
         case ShootStickStateVariables.StickActive:
             return typeof(int);
         case ShootStickStateVariables.FacingDelayTimer:
         default:
             break;
         }
 
         return base.GetVariableType (index);
     }
     public override bool GetNumericVariableValue(int index, out float numericValue) {
         numericValue = 0;
         ShootStickStateVariables varIndex = (ShootStickStateVariables)index;
         switch (varIndex) {
         case ShootStickStateVariables.FacingDelayTimer:
             // Reports the configured facingReorientDelay rather than the running
             // facingReorientTimer.
             numericValue = facingReorientDelay;
             return true;
         default:
             break;
         }
         return base.GetNumericVariableValue (index, out numericValue);
     }
     public override bool GetNumericVariableValue(int index, out int numericValue) {
         numericValue = 0;
         ShootStickStateVariables varIndex = (ShootStickStateVariables)index;
         switch (varIndex) {
         case ShootStickStateVariables.StickActive:
             // Reads the stick's ShootActive, not the stickActive field, and gives 0 before the
             // stick is found.
             numericValue = stickInput!=null && stickInput.ShootActive? 1 : 0;
             return true;
         default:
             break;
         }
         return base.GetNumericVariableValue (index, out numericValue);
     }
 }
