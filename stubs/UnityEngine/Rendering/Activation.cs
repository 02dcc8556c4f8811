// Stand-in for the OnEnable that Unity's built-in components get: tells an engine component when its object has become active.
namespace UnityEngine
{
	// An AudioSource plays on awake, a ParticleSystem too, an Animation plays its clip automatically:
	// the component asks Woke() whenever it is used and each frame it is simulated, and Woke() is true
	// the first time it is asked while the component is active after having been inactive (or new).
	// A copy made by Instantiate shares the original's tracker reference (it is no UnityEngine.Object),
	// so For() gives the copy a tracker of its own.
	internal sealed class Activation
	{
		readonly Component component;
		int lastFrame = int.MinValue;

		Activation(Component component) { this.component = component; }

		internal static Activation For(Component component, ref Activation tracker)
		{
			if (tracker == null || !ReferenceEquals(tracker.component, component))
				tracker = new Activation(component);
			return tracker;
		}

		internal bool Active
		{
			get
			{
				GameObject go = component.gameObject;
				Behaviour b = component as Behaviour;
				return !ReferenceEquals(go, null) && go.inScene && !component.destroyed && go.activeInHierarchy && (b == null || b.enabledFlag);
			}
		}

		internal bool Woke()
		{
			if (!Active)
			{
				lastFrame = int.MinValue;
				return false;
			}
			int frame = Time.frameCount;
			bool woke = lastFrame == int.MinValue || lastFrame < frame - 1;
			lastFrame = frame;
			return woke;
		}
	}
}
