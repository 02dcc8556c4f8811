using UnityEngine;

/// <summary>
/// This script describes an extra attack that can be attached to a gun.
/// </summary>
[UnityEngine.AddComponentMenu("Scripts/Combat/GunAttachment")]
public class GunAttachment : MonoBehaviour
{
    // This defines how long the object should be active
    public float activationDuration = 1.0f;

    // This defines how long to exclude other bonus abilities after activation
    public float exclusiveDuration = 1.0f;

    // This defined the time that must pass before the bonus may be used again
    public float coolDownTime = 1.0f;

    // For instances that are specifically to clear bullets, the attack range should be defined here.
    public bool areaOfEffect = false;

    // Defines whether this attachment will be activated by the player or AI.
    public bool playerActivated = true;

    // Running times for the attachment
    protected float activationTimer;
    protected float coolDownTimer;

    // Shared references
    protected AttackBehaviorInterface attackInterface;
    public AttackBehaviorInterface AttackInterface
    {
        get { return attackInterface; }
    }

    /// <summary>
    /// Remaining time before reuse: activation and cooldown both left. Cooldown only counts down
    /// after activation ends, so e.g. 1 s active plus 1 s cooldown reports 2 s right after
    /// activation.
    /// </summary>
    public float CoolDownTime
    {
        get { return activationTimer + coolDownTimer; }
    }

    private Actor owner;
    public Actor Owner
    {
        set
        {
            owner = value;
            // Skipped if the object has no AttackBehaviorInterface.
            if (attackInterface != null)
            {
                attackInterface.Owner = value;
            }
        }
        get { return owner; }
    }

    // Perform the setup work for this object.
    private void Awake()
    {
        attackInterface = GetComponent<AttackBehaviorInterface>();

        LevelController levelController = GetComponent<LevelController>();
        // Attachments always start at level 0, whatever level the prefab was saved with.
        if (levelController)
        {
            // start out at level 0.
            levelController.level = 0;

            // Apply the level.
            levelController.ApplyLevel();
        }
    }

    // Update the gun's functionality.
    private void Update()
    {
        if (activationTimer > 0.0f)
        {
            activationTimer -= Time.deltaTime;
            // Attacking stops once the activation time has passed.
            if (activationTimer < 0.0f)
            {
                if (attackInterface != null)
                {
                    attackInterface.StopAttacking();
                }
                activationTimer = 0.0f;
            }
        }
        else if (coolDownTimer > 0.0f)
        {
            // Cooldown runs only after activation has ended.
            coolDownTimer -= Time.deltaTime;
            if (coolDownTimer < 0.0f)
            {
                coolDownTimer = 0.0f;
            }
        }
    }

    // This function launcges the special attach for this gun.
    public bool Activate()
    {
        // Reusable only once the cooldown reaches exactly zero; Update clamps it to 0, so it
        // cannot stay slightly above or below.
        if (coolDownTimer == 0.0f)
        {
            if (attackInterface != null)
            {
                attackInterface.StartAttacking();
            }
            activationTimer = activationDuration;
            coolDownTimer = coolDownTime;


            // Reads the current player from EntityManager, so activating with no player present
            // would throw here.
            AnalyticsWrapper.LogEvent
            (
                "Game_Attachment_Used",
                gameObject.name,
                string.Empty,
                SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),
                SingletonClass<EntityManager>.Instance.Player.Health.ToString(),
                GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString()
            );
            GameApp.Instance.PostFlurryEvent("Game_Attachment_Used");

            return true;
        }

        return false;
    }

}
