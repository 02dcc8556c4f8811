/*
 * Plays a celebration on a character. StartCelebration records an animation index and a
 * splash-damage value. On the next Update the celebration becomes active, state-machine listeners
 * are hooked for the hide-weapon and show-weapon states, and a Player starts a temporary zoom on a
 * standard camera. When the hide-weapon state completes, the gun is hidden and, if a radius is
 * set, a timer starts. Update counts the timer down and then deals splash damage to the Enemy
 * layer around the actor. A show-weapon state beginning, or disabling the component, ends the
 * celebration and resets the index and timer. The index is exposed to the state machine as the
 * Celebration variable.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/Celebration")]
public class Celebration : StateBehavior
{
	// -------------------------------------------------------------------------
	// Public
	// -------------------------------------------------------------------------
	
	// ---------------------------------------------
	// Variables
	// ---------------------------------------------
	public string showWeaponStateName1 = "ShowWeapon";
	/// <summary>
	/// Both show-weapon states end the celebration through the same listener.
	/// </summary>
	public string showWeaponStateName2 = "Celebration_ShowWeapon";
	public string hideWeaponStateName = "Celebration_HideWeapon";
	/// <summary>
	/// Seconds from the hide-weapon state completing to the splash damage; zero or less falls back
	/// to 1 second.
	/// </summary>
	public float splashDamageDelay = 0.5f;
	
	/// <summary>
	/// Zero turns splash damage off entirely.
	/// </summary>
	public float splashDamageRadius = 0.0f;
	public float knockBackVelocity = 0.0f;
	
	/// <summary>
	/// This field and the next two are passed to TemporaryZoom as distance, duration and total
	/// time.
	/// </summary>
	public float cameraZoomDistance = 7.0f;
	public float cameraZoomDuration = 3.0f;
	public float cameraZoomTotalTime = 7.0f;

	// ---------------------------------------------
	// Properties
	// ---------------------------------------------
	public bool Active
	{
		get { return active; }
	}
	
	
	// -------------------------------------------------------------------------
	// Private
	// -------------------------------------------------------------------------
	
	// ---------------------------------------------
	// Variables
	// ---------------------------------------------
	private Actor actor = null;
	private float splashDamageValue = 0.0f;
	/// <summary>
	/// Counts down in Update; zero means no damage is pending.
	/// </summary>
	private float splashDamageTimer = 0.0f;
	private bool active = false;
	
	/// <summary>
	/// Nonzero means a celebration was requested; the following Update turns it into the active
	/// state.
	/// </summary>
	private int animIndex = 0;
	
	private int stateIndexHideWeapon = 0;
	private int stateIndexShowWeapon1 = 0;
	private int stateIndexShowWeapon2 = 0;

	
	// -------------------------------------------------------------------------
	// MonoBehaviour functions
	// -------------------------------------------------------------------------
	void Start()
	{
		actor = GetComponent<Actor>();
		
		if( ownerSM != null )
		{
			// Indices are resolved once, here; AddListeners and RemoveListeners reuse them, so the
			// state names must be set before Start.
			stateIndexHideWeapon = ownerSM.GetStateIndexWithWarning( hideWeaponStateName, "Celebration", true );
			stateIndexShowWeapon1 = ownerSM.GetStateIndexWithWarning( showWeaponStateName1, "Celebration", true );
			stateIndexShowWeapon2 = ownerSM.GetStateIndexWithWarning( showWeaponStateName2, "Celebration", true ); 
		}
	}
	
	/// <summary>
	/// VariableCount follows the last entry, so it equals the number of exposed variables, here 1.
	/// </summary>
	protected enum CelebrationStateVariables
	{
		Celebration = 0,
		VariableCount
	}
	
	//called when active state gets disabled
	void OnDisable()
	{
		// Listeners were added only while active, so they are removed only then.
		if( active )
		{
			RemoveListeners();
			animIndex = 0;
			splashDamageTimer = 0.0f;
			active = false;
		}
	}

	void Update()
	{
		// Example: StartCelebration(2, 50) sets animIndex to 2; the next Update finds it inactive
		// with index 2, adds listeners and sets active, so this branch runs once per celebration.
		// An index of 0 or less never starts one.
		if( !active && animIndex > 0 )
		{
			AddListeners();
			active = true;
			if( actor is Player )
			{
				float duration = actor.OwnerStateMachine.ActiveState.duration;
				
				GameplayCamera currCamera = SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera;
				StandardGameplayCamera standCamera = currCamera as StandardGameplayCamera;
				RotatingGameplayCamera rotateCamera = currCamera as RotatingGameplayCamera;
				// The zoom goes only to a standard camera that is not also a rotating one.
				if( standCamera != null && rotateCamera == null )
				{
					standCamera.TemporaryZoom( cameraZoomDistance, cameraZoomDuration, cameraZoomTotalTime );
				}
			}
		}
		
		// update timer for splash damage
		if( splashDamageTimer > 0.0f )
		{
			splashDamageTimer -= Time.deltaTime;
			// Fires once when the timer crosses zero; resetting to zero stops it from repeating.
			if( splashDamageTimer <= 0.0f )
			{
				// A mask with only the Enemy layer's bit set, so only actors on that layer are
				// hit.
				LayerMask killZoneMask = (1 << LayerMask.NameToLayer( "Enemy" ));
				SplashDamageBehavior.CreateSplashDamage( actor.transform.position, splashDamageValue, true, knockBackVelocity, killZoneMask, splashDamageRadius, ShieldRingLayerType.None, actor );
				splashDamageTimer = 0.0f;
			}
		}
	}
	
	// -------------------------------------------------------------------------
	// Private functions
	// -------------------------------------------------------------------------
	private void AddListeners()
	{
		if( ownerSM != null )
		{
			ownerSM.AddStateCompleteListener( stateIndexHideWeapon, OnHideGunCompleteListener );
			ownerSM.AddStateBeginListener( stateIndexShowWeapon1, OnShowGunBeginListener );
			ownerSM.AddStateBeginListener( stateIndexShowWeapon2, OnShowGunBeginListener );
		}
	}

	private void RemoveListeners()
	{
		if( ownerSM != null )
		{
			ownerSM.RemoveStateCompleteListener( stateIndexHideWeapon, OnHideGunCompleteListener );
			ownerSM.RemoveStateBeginListener( stateIndexShowWeapon1, OnShowGunBeginListener );
			ownerSM.RemoveStateBeginListener( stateIndexShowWeapon2, OnShowGunBeginListener );
		}
	}
	
	private void OnHideGunCompleteListener()
	{
		GunManager gm = GetComponent<GunManager>();
		if( gm != null )
		{
			gm.SetGunVisibility( false );
		}

		// if we have splash damage, set up delay for when to trigger it
		if( splashDamageRadius > 0.0f )
		{
			// Starting the timer here ties the damage to the end of the hide-weapon animation
			// rather than to the call of StartCelebration.
			splashDamageTimer = ( splashDamageDelay > 0.0f ? splashDamageDelay : 1.0f );
		}
	}
	
	private void OnShowGunBeginListener()
	{
		GunManager gm = GetComponent<GunManager>();
		if( gm != null )
		{
			bool makeVisible = true;
			
			ArmorManager am = GetComponent<ArmorManager>();
			if( am != null )
			{
				// The gun is shown only when the armor's renderers are visible, so a hidden
				// character stays hidden.
				makeVisible = am.RendererMgr.Visible;
			}
			
			gm.SetGunVisibility( makeVisible );
		}
		
		GameplayCamera currCamera = SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera;
		StandardGameplayCamera standCamera = currCamera as StandardGameplayCamera;
		RotatingGameplayCamera rotateCamera = currCamera as RotatingGameplayCamera;
		if( standCamera != null && rotateCamera == null )
		{
			standCamera.CancelTemporaryZoom();
		}

		// Ends the celebration with the same reset as OnDisable.
		RemoveListeners();
		animIndex = 0;
		splashDamageTimer = 0.0f;
		active = false;
	}

	public bool StartCelebration( int animIndex, float splashDamageValue )
	{
		// Needs a living actor with no parent; before Start runs actor is null, so this returns
		// false. Calling it while already active overwrites the index and damage value without
		// re-adding listeners.
		if( actor != null && actor.Health>0 && actor.Parent==null )
		{
			this.animIndex = animIndex;
			this.splashDamageValue = splashDamageValue;
			return true;
		}

		return false;
	}


	// -------------------------------------------------------------------------
	// Exposed variables
	// -------------------------------------------------------------------------

	public override int ExposedVariablesCount
	{
		get { return (int)Celebration.CelebrationStateVariables.VariableCount; }
	}

	  //! Returns the name of an exposed variable from its index.
	public override string GetVariableName(int index)
	{
		if( index >= 0 && index < (int)Celebration.CelebrationStateVariables.VariableCount )
		{
			// Example: index 0 returns "Celebration".
			return ((CelebrationStateVariables)index).ToString();
		}
		return base.GetVariableName( index );
	}


	  //! Returns the index of an exposed variable from its name;
	  //! returns -1 if the variable has not been found.
	  public override int GetVariableIndex( string variableName )
	{
		if( variableName != null )
		{
			for( int i = 0; i < (int)Celebration.CelebrationStateVariables.VariableCount; ++i )
			{
				// Names are compared by the enum's ToString, so "Celebration" gives 0; any other
				// name falls through to the base class.
				if( ((CelebrationStateVariables)i).ToString() == variableName )
				{
					return i;
				}
			}
		}

		return base.GetVariableIndex( variableName );
	}


	  //! Returns the type of an exposed variable from its index; be sure to
	  //! use valid indices (such as those returned by getVariableIndex)
	  public override System.Type GetVariableType(int index)
	{
		switch( (CelebrationStateVariables)index )
		{
			case CelebrationStateVariables.Celebration:
			{
				// The index is reported as an int, matching the int overload of
				// GetNumericVariableValue.
				return typeof(int);
			}
		}

		return base.GetVariableType( index );
	}


	  //! Convenience method that gets the value of an exposed variable;
	  //! returns false if the variable is not found or doesn't have a numeric
	  //! type (int or float).
	  public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0.0f;

		// Celebration has no float variables of its own, so every index goes to the base class.
		return base.GetNumericVariableValue( index, out numericValue );
	}


	  public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;

		switch( (CelebrationStateVariables)index )
		{
			case CelebrationStateVariables.Celebration:
			{
				// Example: active with animIndex 3 gives 3; requested but not yet active gives 0.
				numericValue = (active ? this.animIndex : 0);
				return true;
			}
		}

		return base.GetNumericVariableValue( index, out numericValue );
	}
}
