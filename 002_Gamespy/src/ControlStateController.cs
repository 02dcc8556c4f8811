using UnityEngine;

/// <summary>
/// The control state controller controls the inactive/bring in/active/dismiss states
/// in most menu items. I extracted the implementation of the states from the
/// UIControl class so that the states could be reused with non-window style menus.
/// 
/// ControlStateController assumes that the tweeners for bringing in the control
/// should use tweenGroup = 2 and the tweeners for dismissing the control
/// should use tweenGroup = 1.  There are settable params to alter this behavior.
/// </summary>
[AddComponentMenu("Scripts/UI/ControlStateController")]
public class ControlStateController : MonoBehaviour
{
	public enum ControlState
	{
		Inactive = 0,
		BringIn = 1,
		Active = 2,
		Dismiss = 3
	}

	/// <summary>
	/// These two properties control which tween groups are active;
	/// a tweenGroup consists of a collection of UITweener components, some which may be
	/// on the same game object and others that may be on child game objects (like a
	/// group of tweeners that control a GUI motion)
	/// </summary>
	public int bringInTweenGroup = 2;
	public int dismissTweenGroup = 1;

	/// <summary>
	/// the ControlStateController can be used with modifyActiveState turned off for 
	/// non-menu control, (ie. showing/hiding 3D sprites used for GUI) Whether or not the
	/// active state is modified of the tweeners is modified. When set, the ControlStateController
	/// will activate/disable the tween groups when appropriate. When a tween is not used, such
	/// as when turning a control off immediate, the tweeners are
	/// disabled to minimize unneccessary checking in Update()
	/// </summary>
	public bool modifyActiveStateOfTweeners = true;

	/// <summary>
	/// Whither to search the child objects for UITweener components
	/// </summary>
	public bool findTweenersInChildren = false;

	/// <summary>
	/// should ControlStateController snap all active tween group during inits/immediate transitions?
	/// </summary>
	public bool snapTweenersOnImmediate = false;

	/// <summary>
	/// ControlStateController manages the active state of the UIAnchor components
	/// </summary>
	private UITweener[] tweens;
	private UIAnchor[] anchors;

	public bool modifyActiveStateOfColliders = false;
	private Collider[] colliders;


	private ControlState state = ControlState.Inactive;

	/// <summary>
	/// we need to poll the tweens to see if they are done animating so that
	/// we may activate various pieces of functionality (like mouse interaction)
	/// as soon as the tweens are done. When we are going away, we do the opposite,
	/// turning off functionality as soon as the tweene start.
	/// </summary>
	void Update()
	{
		//query the tweens to see if we are done transitioning
		if (tweens != null)
		{
            // Despite its name, isDone is true while any once-style tween is still running; the
            // state only advances when none are.
            bool isDone = false;
			foreach (UITweener tween in tweens)
			{
				// Loop and ping-pong tweens never finish, so they are left out of the done check.
				if (tween != null && tween.style == UITweener.Style.Once &&  //currently only supports "once" style tweens
					tween.enabled && tween.gameObject.active)
				{
					isDone = true;
					break;
				}
			}

			if (isDone == false)
			{
				if (state == ControlState.Dismiss)
				{
					// Setting Inactive here lets LateUpdate deactivate the object one step later.
					state = ControlState.Inactive;
					//disabling the game object is handled by LateUpdate()
				}
				else if (state == ControlState.BringIn)
				{
					SetAnchorsActive(true);
					state = ControlState.Active;
				}
			}
		}
	}

	/// <summary>
	/// Immediately disabling the game object causes the tweens to not get notified about the end of the tween (ie.
	/// not to call back their OnFinished delegates to let their owners know they are done tweening)
	/// So we disable the object in the late-update (allowing the tweens to notify interested parties)
	/// </summary>
	void LateUpdate()
	{
		if (state == ControlState.Inactive)
		{
			if (modifyActiveStateOfTweeners)
				gameObject.SetActiveRecursively(false);
			// Turning the component off stops the polling until a later call turns it back on.
			enabled = false;
		}
	}

	void Awake()
	{
		UITweener[] parentTweens = GetComponents<UITweener>();
		UITweener[] childTweens = null;
		if (findTweenersInChildren == true)
		{
			childTweens = GetComponentsInChildren<UITweener>(true);
		}
		//copy all of the references to the same tweeners to 1 array
		tweens = new UITweener[(parentTweens != null ? parentTweens.Length : 0) +
						      (childTweens != null ? childTweens.Length : 0)];
		int index = 0;
		if (parentTweens != null)
		{
			for (int i = 0; i < parentTweens.Length; i++, index++)
				tweens[index] = parentTweens[i];
		}
		if (childTweens != null)
		{
			for (int i = 0; i < childTweens.Length; i++, index++)
				tweens[index] = childTweens[i];
		}

		//if we have tweens, and if we are in the in-active state
		//look for bringIn tween groups and set them to inactive,
		//if any are found
		if (tweens != null && state == ControlState.Inactive)
		{
			foreach (UITweener tween in tweens)
			{
				// Both bring-in and dismiss groups are switched off at start, so no transition
				// plays before it is requested.
				if ((tween != null && tween.tweenGroup == bringInTweenGroup) ||
					tween.tweenGroup == dismissTweenGroup)
				{
					tween.enabled = false;
				}
			}
		}
		// Anchors and colliders are gathered from inactive children as well, so parts hidden right
		// now are still managed.
		anchors = GetComponentsInChildren<UIAnchor>(true);
		if (modifyActiveStateOfColliders)
			colliders = GetComponentsInChildren<Collider>(true);
	}

	/// <summary>
	/// You call this if modifyActiveState is turned off to initialize
	/// the state controller w/o any tweening
	/// </summary>
	public void Init()
	{
		enabled = true;
		if (modifyActiveStateOfTweeners)
		{
			gameObject.SetActiveRecursively(true);
		}
		// Any entry point may run before Awake, for instance on an object that was never active,
		// so the arrays are built on demand.
		if (tweens == null)
			Awake();

		SetAnchorsActive(true);
		// Runs Update on every script on this object right away instead of waiting a frame.
		SendMessage("Update", SendMessageOptions.DontRequireReceiver); // Catch and update any dynamic atlas animations
	}

	public bool Dismissed()
	{
		return state == ControlState.Dismiss || state == ControlState.Inactive;
	}
	
	/// <summary>
	/// is used by any member class when the control needs to be
	/// made active without any motion effects
	/// </summary>
	public void BringInImmediate()
	{
		BringInImmediate(false);
	}

	public void BringInImmediate(bool refreshAnchors)
	{
		enabled = true;
		if (modifyActiveStateOfTweeners)
		{
			gameObject.SetActiveRecursively(true);
		}
		
		if (tweens == null)
			Awake();
	
		if (snapTweenersOnImmediate)
			SnapTweenGroup(bringInTweenGroup);
		
		SetAnchorsActive(true);

		SetCollidersActive(true);
		
		if (refreshAnchors)
			RefreshAnchors();
		
		// Left at BringIn rather than Active so the next Update sets Active once no tween is
		// running.
		state = ControlState.BringIn;
	}

	/// <summary>
	/// is used by any member class when the control needs to be
	/// made inactive without any motion effects
	/// </summary>
	public void DismissImmediate()
	{
		enabled = true;

		if (tweens == null)
			Awake();
	
		if (snapTweenersOnImmediate)
			SnapTweenGroup(dismissTweenGroup);

		SetAnchorsActive(false);

		SetCollidersActive(false);
		
		// Leaving the object active here relies on LateUpdate to deactivate it, when tweener state
		// is managed.
		state = ControlState.Inactive;
	}

	/// <summary>
	/// use when you need to bring in the control on the screen with controlled animation
	/// </summary>
	public void BringIn()
	{
		enabled = true;
		if (modifyActiveStateOfTweeners)
		{
			gameObject.SetActiveRecursively(true);
		}
		
		if (tweens == null)
			Awake();

		StartTweenGroup(bringInTweenGroup);
		
		// Anchors stay off during the animation so they do not fight the tweened position; Update
		// turns them back on when the tweens end.
		SetAnchorsActive(false);

		SetCollidersActive(true);
		
		state = ControlState.BringIn;
	}

	/// <summary>
	/// use whenever you need to dismiss a controlled GUI
	/// </summary>
	public void Dismiss()
	{
		enabled = true;

		if (tweens == null)
			Awake();
	
		// Stops a bring-in still in progress so both groups never drive the same properties
		// together.
		if (state == ControlState.BringIn)
		{
			DisableTweenGroup(bringInTweenGroup);
		}

		StartTweenGroup(dismissTweenGroup);
		
		SetAnchorsActive(false);

		SetCollidersActive(false);
		
		state = ControlState.Dismiss;
	}

	/// <summary>
	/// A tweenGroup consists of a collection of UITweener components, some which may be
	/// on the same game object and others that may be on child game objects (like a
	/// group of tweeners that control a GUI motion)
	/// </summary>
	/// <param name="group"></param>
	private void StartTweenGroup(int group)
	{
		foreach (UITweener tween in tweens)
		{
			if (tween != null && tween.tweenGroup == group)
			{
				// Plays forward from the start, so a repeated call restarts the motion.
				tween.Play(true);
				tween.Reset();
			}
		}
	}

	private void SnapTweenGroup(int group)
	{
		foreach (UITweener tween in tweens)
		{
			if (tween != null && tween.tweenGroup == group)
			{
				tween.Play(false);
				tween.Reset();
				// Jumps to the end pose and stops, as if the transition had already played out.
				tween.Sample(1f, true);
				tween.enabled = false;
			}
		}
	}

	/// <summary>
	/// A tweenGroup consists of a collection of UITweener components, some which may be
	/// on the same game object and others that may be on child game objects (like a
	/// group of tweeners that control a GUI motion)
	/// </summary>
	/// <param name="tweenGroup"></param>
	public void DisableTweenGroup(int tweenGroup)
	{
		for (int i = 0; i < tweens.Length; ++i)
		{
			if (tweens[i] != null && tweens[i].tweenGroup == tweenGroup)
			{
				if (tweens[i] != null)
					tweens[i].Reset();
				if (tweens[i] != null)
					tweens[i].enabled = false;
			}
		}
	}

	private void SetAnchorsActive(bool active)
	{
		foreach (UIAnchor anchor in anchors)
		{
			if (anchor != null)
				anchor.enabled = active;
		}
	}

	private void RefreshAnchors()
	{
		foreach (UIAnchor anchor in anchors)
		{
			if (anchor != null)
				anchor.SendMessage("Update");
		}
	}

	private void SetCollidersActive(bool active)
	{
		//should items be disabled?
		if (colliders != null)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i] != null)
					colliders[i].enabled = active;
			}
		}
	}

	/// <summary>
	/// Call after adding or removing children so the tweener, anchor and collider lists are
	/// rebuilt.
	/// </summary>
	public void ReInitChildren()
	{
		Awake();
	}

	 public ControlState State
	 {
		get { return state; }
	 }
}
