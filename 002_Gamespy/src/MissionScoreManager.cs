/*
 * Tracks the local player's mission score with a kill-streak bonus, adds the scores reported for
 * remote players to give the shown total, and sends the streak-free local score at intervals
 * during multiplayer gameplay. OnMissionStart caches the multiplayer singletons and resets the
 * state. Update must run every frame to expire streaks and send packets, while OnKill and OnDamage
 * feed it game events. The streak bonus builds up apart in currentStreakScore and joins
 * missionScore only when the streak ends, by timeout or by the player being hit.
 */
using UnityEngine;

public class MissionScoreManager
{
    /// <summary>
    /// Kill-count thresholds that UpdateStreakMultiplier scans in ascending order; they must stay
    /// sorted for its early break to give the right index.
    /// </summary>
    private int[] streakKills = new int[] { 0, 5, 20, 40 };
    private int[] streakMultipliers = new int[] { 1, 2, 4, 8 };
    private const bool ShouldAIPlayerContributeToPlayersKillStreak = false;

    private int missionScore;
    private int currentStreak;
    private int currentMultiplierIndex;
    /// <summary>
    /// Bonus earned during the running streak that is not yet part of missionScore.
    /// </summary>
    private int currentStreakScore;
    private int lastStreakScore;
    private float streakBreakTimeSec = 100;
    private float previousKillTime;
    /// <summary>
    /// Base kill points only, without any streak bonus; this is the value sent to other players.
    /// </summary>
    private int missionScoreNoStreak;

    /// <summary>
    /// One slot per remote player, filled by SetRemotePlayerScore and zeroed by Reset.
    /// </summary>
    private int[] remotePlayerScore = new int[4];

    private float multiplayerScorePacketTimer;
    private float multiplayerScorePacketDelay = 0.5f;

    private Multiplayer multiplayer;
    private MultiplayerPacketManager multiplayerPacketManager;

    /// <summary>
    /// Local score plus every remote slot; the pending bonus of a running streak is not included
    /// until that streak ends.
    /// </summary>
    public int MissionScore
    {
        get 
        {
            int score = missionScore;
            for (int i = 0; i < remotePlayerScore.Length; ++i)
			{
                score += remotePlayerScore[i];
			}
            return score;
        }
    }

    public int KillStreak
    {
        get { return currentStreak; }
    }

    public int Multiplier
    {
        // Equals the streak length clamped to 1..10000, so streaks of 0 and 1 both give 1 and a
        // streak of 3 gives 3.
        get { return Mathf.Min(Mathf.Max(1,currentStreak), 10000); }
    }

    public float StreakTimeLeft
    {
        get
        {
            // Example: with a 100 s window, a last kill at 40 s and Time.time at 70 s, 70 s
            // remain; once the window has passed the result clamps to 0.
            float result = streakBreakTimeSec - (Time.time - previousKillTime);
            if(result < 0) result = 0.0f;
            return result;
        }
    }

    public float StreakTimeLeftPercent
    {
        get
        {
            float timeLeft = streakBreakTimeSec - (Time.time - previousKillTime);
            if(timeLeft < 0) timeLeft = 0.0f;
            // Gives a 0..1 fraction of the window; with the numbers above it is 70 / 100 = 0.7.
            return timeLeft / streakBreakTimeSec;
        }
    }

    public int LastStreakBonus
    {
        get { return lastStreakScore; }
    }

    public void SetRemotePlayerScore(int score, int remotePlayerIndex)
    {
        // Out-of-range indices are ignored instead of throwing.
        if(remotePlayerIndex < 0 || remotePlayerIndex >= remotePlayerScore.Length) return;
        remotePlayerScore[remotePlayerIndex] = score;
    }

    public void OnMissionStart()
    {
        multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
        multiplayerPacketManager = SingletonMonoBehavior<MultiplayerPacketManager>.Instance;

        Reset();
    }

    public void OnMissionFinish()
    {

    }

    public void Update()
    {
        // Update time based streak
        if (currentStreak > 0)
        {
            // A streak runs out once more than streakBreakTimeSec has passed since the last kill;
            // it then ends as on a hit: its bonus is added and kept for LastStreakBonus.
            if (previousKillTime + streakBreakTimeSec < Time.time)
            {
                currentStreak = 0;
                missionScore += currentStreakScore;
                lastStreakScore = currentStreakScore;
                currentStreakScore = 0;
                UpdateStreakMultiplier();
            }
        }

        // Packets go out only while multiplayer gameplay is active, at most once per 0.5 s of
        // summed frame time.
        if(multiplayer != null && multiplayer.IsGameplay())
        {
            multiplayerScorePacketTimer += Time.deltaTime;
            if(multiplayerScorePacketTimer >= multiplayerScorePacketDelay)
            {
                multiplayerPacketManager.SendScorePacket(missionScoreNoStreak);
                multiplayerScorePacketTimer = 0f;
            }
        }
    }

    public void OnDamage(Actor killer, Actor victim, DamagePayload damage)
    {
        if (SingletonClass<EntityManager>.Instance.Player != null)
        {
            // A hit on the player or on its parent actor counts; the next check leaves out
            // self-inflicted damage.
            if (victim == SingletonClass<EntityManager>.Instance.Player ||
                victim == SingletonClass<EntityManager>.Instance.Player.Parent)
            {
                if (killer != victim)
                {
                    // End streak when player is hit.
                    currentStreak = 0;
                    missionScore += currentStreakScore;
                    lastStreakScore = currentStreakScore;
                    currentStreakScore = 0;
                    UpdateStreakMultiplier();
                }
            }
        }
    }

    public void OnKill(Actor killer, Actor victim)
    {
        if (SingletonClass<EntityManager>.Instance.Player != null)
        {
            if (killer == SingletonClass<EntityManager>.Instance.Player ||
                killer == SingletonClass<EntityManager>.Instance.Player.Parent)
            {
                // Multiplier is read before currentStreak++, so the streak as it stood before this
                // kill applies. Example: victim score 100 with streak 3 adds 100 to missionScore
                // and the no-streak score and 200 to currentStreakScore, which is added to
                // missionScore when the streak ends.
                missionScore += (int)victim.score;
                missionScoreNoStreak += (int)victim.score;
                currentStreakScore += (int)(victim.score * (Multiplier - 1));
                currentStreak++;
                UpdateStreakMultiplier();
                previousKillTime = Time.time;
            }
        }

        // Because the constant is false, this block runs on every call: kills by the AI player or
        // its parent add base points to both totals but do not change the streak or its timer.
        if (ShouldAIPlayerContributeToPlayersKillStreak == false)
        {
            // Don't contribute to player's kill streak
            if (SingletonClass<EntityManager>.Instance.AIPlayer != null)
            {
                if (killer == SingletonClass<EntityManager>.Instance.AIPlayer ||
                    killer == SingletonClass<EntityManager>.Instance.AIPlayer.Parent)
                {
                    missionScore += (int)victim.score;
                    missionScoreNoStreak += (int)victim.score;
                }
            }
        }
    }

    private void UpdateStreakMultiplier()
    {
        // Picks the highest threshold index the streak has reached; example: a streak of 25 passes
        // 0, 5 and 20 but not 40, which gives index 2.
        currentMultiplierIndex = 0;

        for (int i = 0; i < streakKills.Length; ++i)
        {
            if (currentStreak >= streakKills[i])
            {
                currentMultiplierIndex = i;
            }
            else
            {
                break;
            }
        }
    }

    public void Reset()
    {
        missionScore = 0;
        currentStreak = 0;
        currentMultiplierIndex = 0;
        missionScoreNoStreak = 0;

		for(int i = 0; i < remotePlayerScore.Length; ++i)
		{
			remotePlayerScore[i] = 0;
		}

        multiplayerScorePacketTimer = 0f;
    }
}
