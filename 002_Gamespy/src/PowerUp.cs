/*
 * When collected, applies its performance modifications to the actor's aggregator if one exists.
 * It then logs an analytics event with the power-up name, progress string, player health and
 * profile level.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/PowerUp")]
public class PowerUp : MonoBehaviour {

	public PerformanceModification performanceModifications;

	public void OnCollect(Actor actor) {

		PerformanceModificationAggregator pma = actor.GetComponent<PerformanceModificationAggregator>();
		if (pma != null) {
			pma.ApplyPerformanceModification(performanceModifications);
		}

		AnalyticsWrapper.LogEvent("Game_PowerUp_Used", new object[] {
			name, string.Empty, SingletonClass <GameSettings>.Instance.GetProgressFlurryString(), 
			SingletonClass<EntityManager>.Instance.Player.Health.ToString(),
			GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString()
		});

		GameApp.Instance.PostFlurryEvent("Game_PowerUp_Used");
	}
}
