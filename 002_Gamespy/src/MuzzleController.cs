/*
 * Times and fires a weapon's muzzles. Each MuzzleDetails holds its settings plus a runtime delay
 * countdown, and muzzles fire either one after another in turn or independently. Start applies
 * each angleOffset, creates a hidden flash per muzzle and resets the delays. UpdateShooting counts
 * down the warm-up and then the delays, rewinding any that dropped below zero by whole fire
 * periods. Fire succeeds only when the chosen muzzle's delay is at or below zero and warm-up is
 * over, then plays its flash. UpdateTimers and ResetMuzzles manage a separate readyToFire flag.
 */
using UnityEngine;

/// <summary>
/// Inspector settings for one muzzle plus NonSerialized runtime state filled in by
/// MuzzleController.Start.
/// </summary>
[System.Serializable]
public class MuzzleDetails
{	
	public float initialFireDelay;
	public float fireRate;
	/// <summary>
	/// Euler degrees, applied once in Start with Transform.Rotate to both muzzleNode and
	/// muzzleFlashNode.
	/// </summary>
	public Vector3 angleOffset = Vector3.zero;

    public Transform muzzleNode;

    public GameObject muzzleFlashEffect;
	public Transform muzzleFlashNode;
		
	/// <summary>
	/// Countdown in seconds; zero or below means this muzzle may fire.
	/// </summary>
	[System.NonSerialized]
	public float delay;
	[System.NonSerialized]
	public GameObject muzzleFlash;
	[System.NonSerialized]
	public ParticleSystem[] particleSystems;
	[System.NonSerialized]
	public ParticleRenderer particleRenderer;
}

[AddComponentMenu("Scripts/Combat/MuzzleController")]
public class MuzzleController : MonoBehaviour 
{
	public bool sequentialFire = false;
	public float warmUpDelay = 0.0f;
	public MuzzleDetails[] muzzles;
	
	private float warmUpTimer;
	private int currentMuzzle;
	private bool readyToFire;
	
	/// <summary>
	/// One full cycle: the sum of fire rates when sequential, otherwise the largest; rates 0.2, 0.3
	/// and 0.5 give 1.0 or 0.5.
	/// </summary>
	public float FiringCycleTime
	{
		get
		{
			float timer = 0.0f;
			
			foreach(MuzzleDetails details in muzzles) {
				
				if(sequentialFire) {
					timer += details.fireRate;
				}
				else if(details.fireRate > timer) {
					timer = details.fireRate;
				}
			}
			
			return timer;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		foreach(MuzzleDetails muzzle in muzzles) {
			muzzle.delay = muzzle.initialFireDelay;

            if(muzzle.muzzleNode){
				muzzle.muzzleNode.transform.Rotate(muzzle.angleOffset);
			}
			if(muzzle.muzzleFlashNode){
				muzzle.muzzleFlashNode.transform.Rotate(muzzle.angleOffset);
			}
			
			if(muzzle.muzzleFlashEffect != null){
				GameObject flash = (GameObject)SingletonMonoBehavior<Loader>.Instance.InstantiateObject(muzzle.muzzleFlashEffect);

                SingletonClass<QualityManager>.Instance.Process(flash);

                // The flash attaches to muzzleFlashNode when set, else to muzzleNode, at zero
                // local offset.
                flash.transform.parent = muzzle.muzzleFlashNode ? muzzle.muzzleFlashNode : muzzle.muzzleNode;
				flash.transform.localPosition = Vector3.zero;
				flash.transform.localRotation = Quaternion.identity;
				
				muzzle.particleSystems = flash.GetComponentsInChildren<ParticleSystem>();
				muzzle.particleRenderer = flash.GetComponentInChildren<ParticleRenderer>();
				
				flash.active = false;
				
				muzzle.muzzleFlash = flash;
			}
		}
		
		warmUpTimer = warmUpDelay;
		currentMuzzle = 0;
		
		// Also sets readyToFire, so UpdateTimers reports ready until ResetMuzzles(true) clears it.
		ResetMuzzles(false);
	}
	
	void OnDestroy()
	{
		foreach(MuzzleDetails muzzle in muzzles) {
			
			if(muzzle.muzzleFlash != null) {
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(muzzle.muzzleFlash);
			}
		}
	}
	
	void OnDisable()
	{
		foreach(MuzzleDetails muzzle in muzzles) {
			
			if(muzzle.muzzleFlash) {
				muzzle.muzzleFlash.active = false;
			}
		}
	}
	
	public bool UpdateTimers () 
	{
		// Once ready it stays ready; only ResetMuzzles(true) starts a new count.
		if(!readyToFire) {
			
			if(sequentialFire) {
				if(muzzles.Length > 0) {
					
					muzzles[currentMuzzle].delay -= Time.deltaTime;
					
					if(muzzles[currentMuzzle].delay <= 0.0f) {
						
						foreach(MuzzleDetails muzzle in muzzles) {
							
							// When the current muzzle's delay runs out, it and every muzzle with a
							// positive initialFireDelay restart from initialFireDelay, while the
							// others wait one fireRate.
							muzzle.delay = muzzle.initialFireDelay <= 0.0f && muzzle != muzzles[currentMuzzle] ? muzzle.fireRate : muzzle.initialFireDelay;
						}
						
						readyToFire = true;
					}
				}
			}
			else {
				// Ready only when every delay reaches zero or below in the same call, and each
				// that does restarts: initial delays 0.1 and 0.3 at 0.1 s per call become ready on
				// the third call.
				readyToFire = true;
				
				foreach(MuzzleDetails muzzle in muzzles) {
					
					muzzle.delay -= Time.deltaTime;
					
					if(muzzle.delay <= 0.0f) {
						muzzle.delay = muzzle.initialFireDelay;
					}
					else {
						readyToFire = false;
					}
				}
			}
		}
		
		return readyToFire;
	}
	
	public void UpdateShooting () 
	{
		// Warm-up must finish before any delay moves.
		if(warmUpTimer > 0.0f) {
			warmUpTimer -= Time.deltaTime;
			return;
		}
		
		if(sequentialFire) {
			if(muzzles.Length > 0) {
				if(muzzles[currentMuzzle].delay < 0.0f ) {
					
					// Adds whole fire periods to bring the delay back into [0, fireRate) while
					// keeping the overshoot: with fireRate 0.2, -0.05 and -0.45 both become 0.15.
					// A delay of exactly 0 is not rewound, so that muzzle keeps its turn for one
					// more call.
					muzzles[currentMuzzle].delay += muzzles[currentMuzzle].fireRate * Mathf.Ceil(-muzzles[currentMuzzle].delay / muzzles[currentMuzzle].fireRate);
					
					if(++currentMuzzle >= muzzles.Length) {
						currentMuzzle = 0;
					}
					
					muzzles[currentMuzzle].delay -= Time.deltaTime;
				}
				else {
					
					muzzles[currentMuzzle].delay -= Time.deltaTime;
				}
			}
		}
		else {
		
			foreach(MuzzleDetails muzzle in muzzles) {
				if(muzzle.delay < 0.0f ){
					
					// The same rewind per muzzle, with no turn order.
					muzzle.delay += muzzle.fireRate * Mathf.Ceil(-muzzle.delay / muzzle.fireRate);
					muzzle.delay -= Time.deltaTime;
				}
				else {
					
					muzzle.delay -= Time.deltaTime;
				}
			}
		}
	}
	
	/// <summary>
	/// With false, delays return to initialFireDelay and readyToFire is set; with true, negative
	/// delays are only rewound into [0, fireRate) and readyToFire is cleared. Both restart the
	/// warm-up.
	/// </summary>
	public void ResetMuzzles(bool waitForFireRate) {
		
		warmUpTimer = warmUpDelay;
		readyToFire = !waitForFireRate;
        
		foreach (MuzzleDetails muzzle in muzzles) {
			
			if(!waitForFireRate) {
				muzzle.delay = muzzle.initialFireDelay;
			}
			else if(muzzle.delay < 0.0f) {
				muzzle.delay += muzzle.fireRate * Mathf.Ceil(-muzzle.delay / muzzle.fireRate);
			}
			
			if(muzzle.particleRenderer) {
				muzzle.particleRenderer.enabled = false;
			}
			
			if(muzzle.muzzleFlash && muzzle.muzzleFlash.active) { // Make sure we turn off any looped muzzle flashes
				
				foreach(ParticleSystem particleSystem in muzzle.particleSystems) {
					
					if(particleSystem.loop) {
						muzzle.muzzleFlash.active = false;
						break;
					}
				}
			}
		}
	}

	public bool Fire() 
	{
		return Fire(currentMuzzle);
	}
	
	public bool Fire(int index) 
	{
		// Only indices at or past the end are rejected here.
		if(index >= muzzles.Length) {
			return false;
		}
		
		// Fire does not rearm the delay; UpdateShooting rewinds it once it drops below zero.
		if(muzzles[index].delay > 0.0f || warmUpTimer > 0.0f) {
			return false;
		}
		
		if(muzzles[index].muzzleFlash) {
			
			if(!muzzles[index].muzzleFlash.active) {
				muzzles[index].muzzleFlash.active = true;
			}
			
			foreach(ParticleSystem particleSystem in muzzles[index].particleSystems) {
				particleSystem.Play();
			}
			
			if(muzzles[index].particleRenderer) {
				muzzles[index].particleRenderer.enabled = true;
			}
		}
		
		// Succeeds even when the muzzle has no flash effect.
		return true;
	}
	
	public bool CanFire() {
		
		// Unlike Fire, ignores the warm-up timer.
		if(sequentialFire) {
			return muzzles[currentMuzzle].delay <= 0.0f;
		}
		else {
			foreach(MuzzleDetails muzzle in muzzles) {
				if(muzzle.delay <= 0.0f) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	public Transform GetMuzzleNode() {
		return muzzles[currentMuzzle].muzzleNode;
	}
	
	public Transform GetMuzzleNode(int index) {
		
		if(index >= muzzles.Length){
			return null;
		}
		
		return muzzles[index].muzzleNode;
	}
	
	public Vector3 GetMuzzleDirection() {
		// Falls back to the flash node when muzzleNode is unset.
		if(muzzles[currentMuzzle].muzzleNode){
			return muzzles[currentMuzzle].muzzleNode.transform.forward;
		}
		return muzzles[currentMuzzle].muzzleFlashNode.transform.forward;
	}
	
	public Vector3 GetMuzzleDirection(int index) {
		if(index >= muzzles.Length){
			return Vector3.zero;
		}
		if(muzzles[index].muzzleNode){
			return muzzles[index].muzzleNode.transform.forward;
		}
		return muzzles[index].muzzleFlashNode.transform.forward;
	}
	
	public Vector3 GetMuzzlePosition() {
		return muzzles[currentMuzzle].muzzleNode ? muzzles[currentMuzzle].muzzleNode.position : muzzles[currentMuzzle].muzzleFlashNode.position;
	}
	
	public Vector3 GetMuzzlePosition(int index) {
		
		if(index >= muzzles.Length) {
			return Vector3.zero;
		}
		
		return muzzles[index].muzzleNode ? muzzles[index].muzzleNode.position : muzzles[index].muzzleFlashNode.position;
	}
	
	public GameObject GetMuzzleFlash(int index) {
		
		if(index >= muzzles.Length){
			return null;
		}
		
		return muzzles[index].muzzleFlash;
	}
	
	public void DoMuzzleFlash() 
	{
		DoMuzzleFlash(currentMuzzle);
	}
	
	public void DoMuzzleFlash(int index) 
	{
		if(index >= muzzles.Length) {
			return;
		}
		
		// Unlike Fire, skips the delay and warm-up checks and activates the flash with
		// SetActiveRecursively.
		if(muzzles[index].muzzleFlash) {
			
			if(!muzzles[index].muzzleFlash.active) {
				muzzles[index].muzzleFlash.SetActiveRecursively(true);
			}
			
			foreach(ParticleSystem particleSystem in muzzles[index].particleSystems) {
				particleSystem.Play();
			}
			
			if(muzzles[index].particleRenderer) {
				muzzles[index].particleRenderer.enabled = true;
			}
		}
	}
	
	void OnDrawGizmos() {
		
		Gizmos.color = Color.magenta;
		
		if(!enabled || muzzles == null) {
			return;
		}
		
		foreach(MuzzleDetails muzzle in muzzles) {
			
			if(muzzle.muzzleNode == null) {
				continue;
			}
			
			Vector3 direction = muzzle.muzzleNode.transform.forward;
			
			// Outside play mode Start has not applied angleOffset yet, so the preview applies it
			// to show the final aim.
			if(!Application.isPlaying) {
				direction = Quaternion.Euler(muzzle.angleOffset) * direction;
			}
			
			Ray laser = new Ray(muzzle.muzzleNode.transform.position, direction);
			
			Gizmos.DrawRay(laser);
		}
	}
}
