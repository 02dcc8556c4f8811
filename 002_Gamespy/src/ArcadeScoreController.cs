/*
 * Keeps the arcade score HUD in step with the current mission's score manager once Init has run.
 * Init caches the score, streak, multiplier and stored high score so that the first Update finds
 * no change. Each frame, Update compares live values against those caches and only rewrites
 * labels, plays sounds or restarts fly-ins when something differs. UpdateMultiplier runs first
 * each frame and handles the multiplier fly-ins and break sounds.
 */
using UnityEngine;

/// <summary>
/// Controls the values displayed by the score labels.
/// </summary>
public class ArcadeScoreController : MonoBehaviour 
{
	public PanelGroupController scoreUI = null;
	public ControlStateController multiplierFlyin = null;
	public ControlStateController streakFlyin = null;
	public ControlStateController scoreFlyin = null;
	public ControlStateController bonusFlyin = null;
	public UILabel scoreLabel = null;
	public UILabel streakLabel = null;
	public UILabel multiplierLabel = null;
	public UILabel bonusLabel = null;
	public UILabel highScoreLabel = null;
	public UILabel xplodiumLabel = null;
	public AudioObject scoreIncreaseSound = null;
	public AudioObject multiplierIncreaseSound = null;
	public AudioObject[] multiplierBreakSound = null;

	private int prevScore = 0;
	private int prevStreak = 0;
	private int prevMultiplier = 0;
	private int prevHighScore = 0;
    private int missionHighScore = 0;
	/// <summary>
	/// Update does nothing until Init sets this.
	/// </summary>
	private bool scoresActive = false;
	
	private ProfileManager profileManager = null;
	
	// Called on creation
	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}
	
	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Init()
	{
		scoresActive = true;
		
		multiplierFlyin.DismissImmediate();
		bonusFlyin.DismissImmediate();
		// Seeding these caches stops Init's values from triggering sounds or fly-ins on the first
		// frame.
		prevScore = profileManager.PlayerProfile.MissionProgress.ScoreManager.MissionScore;
		prevStreak = profileManager.PlayerProfile.MissionProgress.ScoreManager.KillStreak;
		prevMultiplier = profileManager.PlayerProfile.MissionProgress.ScoreManager.Multiplier;
		prevHighScore = profileManager.PlayerProfile.PlayerStatistics.GetMissionHighscore
			(
				SingletonClass<GameSettings>.Instance.Planet,
				SingletonClass<GameSettings>.Instance.Mission,
				PlanetGameMode.Arcade
			);
        missionHighScore = prevHighScore;
		
		if (scoreLabel != null)
			scoreLabel.text = prevScore.ToString();
		
		if (streakLabel != null)
			streakLabel.text = prevStreak.ToString();
		
		if (multiplierLabel != null)
			multiplierLabel.text = prevMultiplier.ToString();
		
		if (highScoreLabel != null)
			highScoreLabel.text = prevHighScore.ToString();
	}

	void Update()
	{
		if (scoresActive)
		{
			MissionScoreManager scoreManager = profileManager.PlayerProfile.MissionProgress.ScoreManager;
			
			UpdateMultiplier();
			
			int currScore = scoreManager.MissionScore;
			
			// Don't show the streak bonus until it flies in from the bottom
			if (bonusFlyin != null && bonusFlyin.State != ControlStateController.ControlState.Inactive)
				currScore -= scoreManager.LastStreakBonus;
			
			// When the bonus fly-in becomes Inactive, the bonus is added back into the shown
			// score, which registers as a change and plays the increase sound.
			if (prevScore != currScore)
			{
				if (scoreLabel != null)
					scoreLabel.text = currScore.ToString();
				
				if (scoreIncreaseSound != null)
					SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref scoreIncreaseSound);
				
				prevScore = currScore;
			}
			
			if (prevStreak != scoreManager.KillStreak)
			{
				if (streakLabel != null)
					streakLabel.text = scoreManager.KillStreak.ToString();
				
				if (streakFlyin != null)
				{
					// Dismissing immediately before BringIn restarts the fly-in animation on every
					// streak change.
					streakFlyin.DismissImmediate();
					streakFlyin.BringIn();
				}
				
				prevStreak = scoreManager.KillStreak;
			}
			
			// The streak label fades as the streak timer runs out.
			if (streakLabel != null)
				streakLabel.alpha = scoreManager.StreakTimeLeftPercent;
			
			if (highScoreLabel != null)
			{
				// This is compared with the value captured in Init, so once the mission score
				// passes the stored high score the label is rewritten every frame.
				int maxScore = Mathf.Max(missionHighScore, prevScore);
				if (maxScore != prevHighScore)
					highScoreLabel.text = maxScore.ToString();
			}
			
			if (xplodiumLabel != null)
				xplodiumLabel.text = profileManager.PlayerProfile.MissionProgress.CollectedSC.ToString();
		}
	}
	
	/// <summary>
	/// Updates the multiplier and handles label animation.
	/// </summary>
	void UpdateMultiplier()
	{
		MissionScoreManager scoreManager = profileManager.PlayerProfile.MissionProgress.ScoreManager;
		
		if (prevMultiplier != scoreManager.Multiplier)
		{
			if (multiplierFlyin != null)
			{
				// A multiplier above 1 shows the multiplier fly-in. Falling back to 1 or lower
				// hides it, flashes the score and bonus fly-ins in and straight out, and shows the
				// last streak bonus.
				if (scoreManager.Multiplier > 1)
				{
					multiplierFlyin.BringIn();
					if (scoreFlyin.Dismissed())
						scoreFlyin.BringIn();
				}
				else
				{
					if (!multiplierFlyin.Dismissed())
						multiplierFlyin.Dismiss();
					
					scoreFlyin.BringInImmediate();
					scoreFlyin.Dismiss();
					
					if (bonusFlyin != null)
					{
						bonusFlyin.BringInImmediate();
						bonusFlyin.Dismiss();
					}
					
					if (bonusLabel != null)
						bonusLabel.text = scoreManager.LastStreakBonus.ToString();
				}
			}
			
			if (multiplierLabel != null)
				multiplierLabel.text = scoreManager.Multiplier.ToString();
			
			// The increase sound plays only when the multiplier rises, not on every change.
			if (multiplierIncreaseSound != null && prevMultiplier < scoreManager.Multiplier)
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref multiplierIncreaseSound);
			
			if (multiplierBreakSound != null && scoreManager.Multiplier == 1)
			{
				// The break sound scales with the multiplier lost. Previous 2 gives index 0, and
				// previous 6 with three clips gives 4, which is clamped to 2. Previous 1 gives -1,
				// so no sound plays.
				int sound = prevMultiplier - 2;
				if (sound >= multiplierBreakSound.Length)
					sound = multiplierBreakSound.Length - 1;
					
				if (sound >= 0 && multiplierBreakSound[sound] != null)
					SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref multiplierBreakSound[sound]);
			}
			
			// This is updated last so that the sound checks above compare against the old
			// multiplier.
			prevMultiplier = scoreManager.Multiplier;
		}
	}
	
	/// <summary>
	/// This is used by the various curtains to show the score UI
	/// </summary>
	public void EnableGroup(bool skipAnims)
	{
		scoreUI.EnableGroup(skipAnims);
	}
	
	/// <summary>
	/// This is used by the various curtains to hide the score UI
	/// </summary>
	public void DisableGroup(bool skipAnims)
	{
		scoreUI.DisableGroup(skipAnims);
	}
}
