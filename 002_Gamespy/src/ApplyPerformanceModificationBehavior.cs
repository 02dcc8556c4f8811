using UnityEngine;

/// <summary>
/// Applies its modifications when enabled and removes persistent ones when disabled, so enabling
/// and disabling must stay paired.
/// </summary>
[AddComponentMenu("Scripts/Character/ApplyPerformanceModificationBehavior")]
public class ApplyPerformanceModificationBehavior : StateBehavior
{
	public PerformanceModification performanceModifications = null;

	private PerformanceModificationAggregator performanceMods = null;
	public PerformanceModificationAggregator PerformanceMods
	{
		set { performanceMods = value; }
		get { return performanceMods; }
	}
	
	public void OnEnable()
	{
		// An assigned aggregator takes precedence here and in OnDisable over the one on
		// this GameObject.
		PerformanceModificationAggregator mods = PerformanceMods ? PerformanceMods : GetComponent<PerformanceModificationAggregator>();
		if (mods != null)
		{
			mods.ApplyPerformanceModification(performanceModifications);

			// Since we disabled modifications on disable and nothing changes modifications since we applied it, we don't need the rest of our lifetime.
			if (performanceModifications.persistentModifications.Length == 0)
			{
				// Disabling here runs OnDisable at once, which removes persistent modifications;
				// there are none in this case.
				this.enabled = false;
			}
		}
	}
	
	public void OnDisable()
	{
		PerformanceModificationAggregator mods = PerformanceMods ? PerformanceMods : GetComponent<PerformanceModificationAggregator>();
		if (mods != null)
		{
			mods.RemovePersistentModifications(performanceModifications);
		}
	}
}
