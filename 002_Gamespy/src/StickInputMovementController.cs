/*
 * Drives an entity from a stick's movement vector each frame, taking the stick from the HUD's
 * normal controls once it exists. The vector's length sets normalized speed, and its x/y become
 * the x/z of a direction that is rotated by the main camera's PitchRotation when there is a
 * camera. Facing follows the move direction while the entity has speed and holds at FacingActual
 * otherwise. A single StickActive value is exposed to the state controller as an int, and
 * OnDisable zeroes speed only if the stick was the last thing moving the entity.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Movement/StickInputMovementController")]
public class StickInputMovementController : StateBehavior {

    protected enum MoveStickStateVariables {
        StickActive,
        VariableCount,
    }

    protected Entity entity;
    protected StickInput stickInput;

    /// <summary>
    /// True only when the last Update saw the entity with positive speed; OnDisable uses it to
    /// decide whether to clear movement.
    /// </summary>
    private bool stickActive;
    private Multiplayer multiplayer;

    public bool nonPlayerDisable;           //used for turret attack stations to disable this, check in update since multiplayer could be null at start time
    public bool updateFacing = true;

    public override int ExposedVariablesCount {
        get { return (int)MoveStickStateVariables.VariableCount; }
    }

    void Start() {
        entity = GetComponent<Entity>();
        multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
    }

    void OnEnable() {
        if (stickInput) {
            stickInput.ResetShoot();
        }
    }

    void OnDisable() {
        if (stickInput) {
            stickInput.ResetShoot();
        }

        // Speed and facing are reset only if the stick was moving the entity, so disabling this
        // controller leaves movement set by other code untouched.
        if (stickActive == true) {
            if (entity != null) {
                if (updateFacing == true) {
                    entity.Facing = entity.FacingActual;
                }
                entity.SpeedNormalized = 0;
            }
            stickActive = false;
        }
    }

    void Update() {
        if (nonPlayerDisable) {
            return;
        }

        // In gameplay before the game is running, the method returns without touching speed or
        // direction, so the entity keeps whatever values it already had.
        if (multiplayer.IsGameplay() == true && multiplayer.IsGameRunning() == false) {
            return;
        }

        // The stick is looked up again every frame until the HUD exists and returns one; until
        // then nothing is driven.
        if (stickInput == null) {

            if (SingletonMonoBehavior<HUDController>.Instance != null) {
                stickInput = SingletonMonoBehavior<HUDController>.Instance.NormalControls;
            }

            if (stickInput == null) {
                return;
            }
        }

        Vector2 movementVector = stickInput.MovementVector;
        // Full deflection (0.6, 0.8) gives 1.0, and half deflection (0.3, 0.4) gives 0.5.
        entity.SpeedNormalized = movementVector.magnitude;

        Vector3 moveDir = Vector3.zero;
        moveDir.x = movementVector.x;
        moveDir.z = movementVector.y;
        if (SingletonMonoBehavior<GameplayManager>.Instance.MainCamera != null) {
            moveDir = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera.PitchRotation * moveDir;
        }
        entity.Direction = moveDir;

        // The entity's resulting Speed, not the raw stick, decides whether facing follows the
        // input.
        if (entity.Speed > 0) {
            if (updateFacing == true) {
                entity.Facing = moveDir;
            }
            stickActive = true;
        }
        else {
            if (updateFacing == true) {
                entity.Facing = entity.FacingActual;
            }
            stickActive = false;
        }
    }

    public override string GetVariableName(int index) {
        if (index >= 0 && index < (int)MoveStickStateVariables.VariableCount) {
            return ((MoveStickStateVariables)index).ToString();
        }
        return base.GetVariableName(index);
    }

    public override int GetVariableIndex(string variableName) {
        for (int varIndex = 0; varIndex < (int)MoveStickStateVariables.VariableCount; ++varIndex) {
            if (((MoveStickStateVariables)varIndex).ToString() == variableName) {
                return varIndex;
            }
        }
        return base.GetVariableIndex(variableName);
    }

    public override System.Type GetVariableType(int index) {
        MoveStickStateVariables stateVariable = (MoveStickStateVariables)index;
        switch (stateVariable) {
        case MoveStickStateVariables.StickActive:
            return typeof(int);
        }
        return base.GetVariableType(index);
    }

    public override bool GetNumericVariableValue(int index, out float numericValue) {
        numericValue = 0.0f;
        return base.GetNumericVariableValue(index, out numericValue);
    }

    public override bool GetNumericVariableValue(int index, out int numericValue) {
        numericValue = 0;
        MoveStickStateVariables stateVariable = (MoveStickStateVariables)index;
        switch (stateVariable) {
        case MoveStickStateVariables.StickActive:
            // Reports 0 while gameplay is not running, even if the stick moves; otherwise it reads
            // the stick's own MovementActive rather than the stickActive field.
            if (multiplayer != null && multiplayer.IsGameplay() == true && multiplayer.IsGameRunning() == false) {
                numericValue = 0;
            }
            else {
                numericValue = stickInput != null && stickInput.MovementActive == true ? 1 : 0;
            }
            return true;
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }
}
