/*
 * Turns a power-up into an attack. Starting enables an ApplyPerformanceModificationBehavior bound
 * to the owner's performance modifiers and plays the fire audio, and it cannot start again until
 * StopAttacking. Start keeps the modification disabled until the first attack. Stopping halts the
 * audio and clears the flag, but it leaves the modification component enabled.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Combat/PowerUpFireBehavior")]
public class PowerUpFireBehavior : AttackBehaviorInterface {

	public ApplyPerformanceModificationBehavior performanceModification;
	public MultiAudioObject fireAudio;
	
	private bool shooting = false;
	
	public override bool Attacking { get { return shooting; } }
	
	// Use this for initialization
	void Start () {
		
		if(performanceModification != null) {
			performanceModification.enabled = false;
			
			// Fills in PerformanceMods only when none is set; UsePowerUp overwrites it from Owner
			// on every use.
			if(Owner && !performanceModification.PerformanceMods) {
				performanceModification.PerformanceMods = Owner.PerformanceMods;
			}
			
			// Audio is registered, and in UsePowerUp played, only when a modification is assigned.
			if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
			}
		}
	}
	
	void OnDisable() {
		
		StopAttacking();
	}
	
	public override void FindOwner ()
	{
		GunAttachment attachment = GetComponent<GunAttachment>();
		
		// Only gun attachments will ever have an owner.  If the owner is NULL, then just force it to be the player.
		if(attachment != null) {
			owner = attachment.Owner;
			
			if(owner != null) {
				return;
			}
		}
		
		owner = SingletonClass<EntityManager>.Instance.Player;
	}
	
	public override bool CanAttack ()
	{
		// Blocks re-triggering while shooting.
		return !shooting;
	}
	
	public override void StartAttacking ()
	{
		if(!shooting) {
			shooting = true;
			
			UsePowerUp();
		}
	}
	
	public override void StopAttacking ()
	{
		if(shooting) {
			if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
				SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref fireAudio);
			}
			shooting = false;
		}
	}
	
	private void UsePowerUp() {
		
		if(performanceModification != null) {
			
			if(Owner != null) {
				performanceModification.PerformanceMods = Owner.PerformanceMods;
			}
			
			performanceModification.enabled = true;
			
			if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref fireAudio);
			}
		}
	}
}
