using UnityEngine;

/// <summary>
/// A set of changes to an actor's performance (speed, defense, knockback), applied through its
/// PerformanceModificationAggregator. Persistent changes last until removed; temporary ones run
/// out after their duration.
/// </summary>
[System.Serializable]
public class PerformanceModification
{
	public enum PerformanceModificationCategory
	{
		Speed,
		Defense,
		KnockBackDamping,
	}

	public enum PerformanceModificationType
	{
		/// <summary>
		/// The modification is a fraction of the value it changes: 0.2 adds a fifth of it.
		/// </summary>
		Percentage,
		/// <summary>
		/// The modification is added as it stands, whatever the value.
		/// </summary>
		Absolute,
	}

	[System.Serializable]
	public class PerformanceModificationInfo
	{
		public PerformanceModificationCategory category;
		public PerformanceModificationType type;
		public float modification;
		/// <summary>
		/// Seconds a temporary modification lasts; persistent ones ignore it.
		/// </summary>
		public float duration;
	}

	public PerformanceModificationInfo[] persistentModifications = new PerformanceModificationInfo[0];
	public PerformanceModificationInfo[] temporaryModifications = new PerformanceModificationInfo[0];
}
