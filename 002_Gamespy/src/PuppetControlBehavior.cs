/*
 * Spawns a single puppet Actor at the current target position and holds it until the attack stops.
 * Stopping deals the puppet float.MaxValue damage and stops the audio. Attacking reports whether a
 * puppet is held.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Combat/PuppetControlBehavior")]
public class PuppetControlBehavior : AttackBehaviorInterface
{	
	public MultiAudioObject fireAudio;
	
	public EntitySpawnManager puppetManager;
	protected Actor puppet;

    public TargetingBehaviorInterface targetingInterface;

    public override TargetingBehaviorInterface TargetingInterface {
        get { return targetingInterface; }
        set { targetingInterface = value; }
    }

	public override bool Attacking { get { return puppet != null; } }
	
	void Start()
	{
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
		}
	}
	
	void OnDisable()
	{
		OnStopAttacking();
	}
	
	public void OnDestroy() 
	{
		
	}
	
	public override bool CanAttack()
	{
		return true;
	}
	
	public override void StartAttacking ()
	{
        if (puppet != null) {
            return;
        }

        // A spawn that is not an Actor yields null, leaving Attacking false so the next
        // StartAttacking tries again.
        puppet = puppetManager.SpawnEntity(targetingInterface.GetTargetPosition()) as Actor;
			
		if(puppet != null) {
			puppet.SetDamageOwner(Owner);
		}
	}
	
	public override void StopAttacking ()
	{
		OnStopAttacking();
	}
	
	private void OnStopAttacking()
	{
		if(puppet != null) {
			
			// Dropping the reference after the lethal damage lets StartAttacking spawn a new
			// puppet.
			puppet.HandleDamage(float.MaxValue);
			
			puppet = null;
			
			if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
				SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref fireAudio);
			}
		}
	}
}
