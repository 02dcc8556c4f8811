using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects the performance modifications applied to an actor (armor, guns, power-ups) and
/// answers how much they change one of its values.
/// </summary>
[AddComponentMenu("Scripts/Character/PerformanceModificationAggregator")]
public class PerformanceModificationAggregator : MonoBehaviour
{
	/// <summary>
	/// A temporary modification still running, with the set it came from so it can be removed with
	/// that set.
	/// </summary>
	protected class TimedModification
	{
		public PerformanceModification source;
		public PerformanceModification.PerformanceModificationInfo info;
		public float timeRemaining;
	}

	protected List<PerformanceModification> persistent = new List<PerformanceModification>();
	protected List<TimedModification> temporary = new List<TimedModification>();

	void Update()
	{
		// Counted down from the end so expired entries can be removed in the same pass.
		for (int i = temporary.Count - 1; i >= 0; --i)
		{
			temporary[i].timeRemaining -= Time.deltaTime;
			if (temporary[i].timeRemaining <= 0.0f)
			{
				temporary.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Persistent entries are kept by reference, so a change made to them later is seen at once;
	/// each temporary entry starts its own timer. Applying the same set twice counts it twice.
	/// </summary>
	public void ApplyPerformanceModification(PerformanceModification modification)
	{
		if (modification == null)
		{
			return;
		}

		if (modification.persistentModifications != null && modification.persistentModifications.Length > 0)
		{
			persistent.Add(modification);
		}

		if (modification.temporaryModifications != null)
		{
			foreach (PerformanceModification.PerformanceModificationInfo info in modification.temporaryModifications)
			{
				TimedModification timed = new TimedModification();
				timed.source = modification;
				timed.info = info;
				timed.timeRemaining = info.duration;
				temporary.Add(timed);
			}
		}
	}

	/// <summary>
	/// Removes both the persistent and the still running temporary entries of the set.
	/// </summary>
	public void RemovePerformanceModification(PerformanceModification modification)
	{
		RemovePersistentModifications(modification);
		temporary.RemoveAll(timed => timed.source == modification);
	}

	/// <summary>
	/// Removes one application of the set's persistent entries; its temporary ones run on.
	/// </summary>
	public void RemovePersistentModifications(PerformanceModification modification)
	{
		persistent.Remove(modification);
	}

	public void RemoveTemporaryModifications()
	{
		temporary.Clear();
	}

	/// <summary>
	/// Returns the amount the modifications of category add to value, not the modified value: 0
	/// when nothing applies. For example, speed 5 with +20% and -10% returns 0.5.
	/// </summary>
	public float GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory category, float value)
	{
		float amount = 0.0f;

		foreach (PerformanceModification modification in persistent)
		{
			foreach (PerformanceModification.PerformanceModificationInfo info in modification.persistentModifications)
			{
				if (info.category == category)
				{
					amount += GetAmount(info, value);
				}
			}
		}

		foreach (TimedModification timed in temporary)
		{
			if (timed.info.category == category)
			{
				amount += GetAmount(timed.info, value);
			}
		}

		return amount;
	}

	/// <summary>
	/// The amount one modification adds to value; negative amounts take away.
	/// </summary>
	static float GetAmount(PerformanceModification.PerformanceModificationInfo info, float value)
	{
		return info.type == PerformanceModification.PerformanceModificationType.Percentage ? value * info.modification : info.modification;
	}
}
