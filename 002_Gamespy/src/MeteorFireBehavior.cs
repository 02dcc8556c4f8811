/*
 * Attack behavior that spawns one bullet per FireBullet call from a spawn manager; the meteor
 * shower supplies position, direction and scale. StartAttacking and StopAttacking do nothing, so
 * it fires only when called directly. Each spawned bullet takes this behavior's owner and shield
 * ring type, plus its hit points and speed when those are positive. Any splash damage component
 * gets the same owner and ring type.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/MeteorFireBehavior")]
public class MeteorFireBehavior : AttackBehaviorInterface {

	public MultiAudioObject fireAudio;

	public EntitySpawnManager bulletManager;
	/// <summary>
	/// The default of -1 keeps the bullet's own speed, because only positive values override it.
	/// </summary>
	public float bulletSpeed = -1;
	
	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	private void Start() {

		if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
		}
	}
	
	//-------------------------------------------------------------------------
	// StartAttacking
	//-------------------------------------------------------------------------
	public override void StartAttacking() {}
	
	//-------------------------------------------------------------------------
	// StopAttacking
	//-------------------------------------------------------------------------
	public override void StopAttacking() {}
	
	//-------------------------------------------------------------------------
	// FireBullet
	//-------------------------------------------------------------------------
	public Bullet FireBullet(Vector3 position, Vector3 direction, float scale) {

		// The spawn may yield null, which skips all setup below.
		Bullet bullet = (Bullet)bulletManager.SpawnEntity(position, direction);

		if (bullet) {
			
			// A zero or negative scale leaves the prefab scale unchanged.
			if (scale > 0.0f) {
				Vector3 v = new Vector3(scale, scale, scale);
				bullet.transform.localScale = v;
			}

			bullet.Owner = owner;
			bullet.damageInfo.shieldRingType = this.damageInfo.shieldRingType;
			if (damageInfo.hitPoints > 0) bullet.damageInfo.hitPoints = damageInfo.hitPoints;
			if (bulletSpeed > 0.0f) {
				bullet.speedMax = bulletSpeed;
				bullet.Speed = bulletSpeed;
			}
			SplashDamageBehavior splashDamage = bullet.GetComponent<SplashDamageBehavior>();
			if (splashDamage) {
				splashDamage.Owner = owner;
				splashDamage.damageInfo.shieldRingType = this.damageInfo.shieldRingType;
			}
		}

		// The fire sound plays even when no bullet was spawned.
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref fireAudio);
		}

		return bullet;
	}
}
