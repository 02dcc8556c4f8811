/*
 * Shows a level-up popup with the level number and rank, the health change from the previous
 * level, the hard currency bonus and the level of the next new gun. Init registers the level's
 * currency bonus and level-up with ItemPopupsQueue, and ClosePressed removes the same amounts, so
 * the queue totals cover only popups still open. Init must run first, because OnEnable and Start
 * do nothing while level is -1.
 */
using System;
using UnityEngine;

[AddComponentMenu("")]
public class LevelUpPopup : MonoBehaviour {
	public UILabel levelNumberLabel;
	public UILabel rankLabel;
	
	public UILabel statNameLabel;
	public UILabel statBeforeLabel;
	public UILabel statAfterLabel;

	public UISprite bonusIconSprite;
	public UILabel bonusLabel;
	
	public UILabel nextNewItemLabel;
	
	public ControlStateController control;
	private Action closeEvent;
	
	private ProfileManager profileManager;
	
	/// <summary>
	/// Zero-based level, where -1 means Init has not run.
	/// </summary>
	private int level = -1;
	private bool closed = false;
	
	public void Init( int level, Action closeEvent ) {
		this.level = level;
		this.closeEvent = closeEvent;
		this.closed = false;

		profileManager = GameApp.Instance.ProfileManager;

		LevelData levelData = LevelData.Instance;
		if( levelData != null && 0 == levelData.GetLevelCount() ) {
			Debug.LogError( "Must call LevelData.Read once in game." );
		}
		
		if( levelNumberLabel != null ) {
			// level is zero-based, so level 4 is shown as level 5.
			levelNumberLabel.text = string.Format( Localization.instance.Get( "LevelUp_Level" ), level + 1 );
		}
		if( rankLabel != null ) {
			rankLabel.text = Localization.instance.Get( levelData.GetRankId( level ) );
		}
		
		ItemPopupsQueue queue = ItemPopupsQueue.Instance;
		if( queue != null ) {
			queue.AddToQueuedCurrency( levelData.GetCurrencyBonus( level ) );
			queue.AddToQueuedLevelUps( level -1, level );
		}
		
		UpdateHealthBonus();

		if( bonusLabel != null ) {
			bonusLabel.text = "+" + levelData.GetCurrencyBonus( level ).Hard;
		}
		
		if( nextNewItemLabel != null ) {
			int nextIndex = profileManager.PlayerProfile.GetNextNewItemLevel( "GUNS" );
			// The next-gun hint is left empty unless the next gun level is below the last level
			// index.
			if( nextIndex < levelData.GetLevelCount() - 1 ) {
				nextNewItemLabel.text = string.Format( Localization.instance.Get( "LevelUp_NextNewItem" ), nextIndex + 1 );
			}
			else {
				nextNewItemLabel.text = string.Empty;
			}
		}
		
	} // Init()
	
	void OnEnable() {
		if( level == -1 ) {
			return;
		}
		
		UpdateHealthBonus();
	}
	
	void Start() {
		if( level == -1 ) {
			return;
		}
		
		UpdateHealthBonus();
	}
	
	void UpdateHealthBonus() {
		
		LevelData levelData = LevelData.Instance;
		if( levelData == null || 0 == levelData.GetLevelCount() ) {
			return;
		}
		
		string stat = "HPB";
		// The before label shows the collected HPB minus what the queue still holds, and the after
		// label adds the HP gained from the previous level. Example: collected 130, queued 10 and
		// a gain of 10 show 120, then 130.
		float statChange = levelData.GetHPForLevel( level ) - levelData.GetHPForLevel( level -1 );
		
		float statValue = profileManager.PlayerProfile.GetCollectedStat( stat );
		ItemPopupsQueue queue = ItemPopupsQueue.Instance;
		if( queue != null ) { statValue -= queue.QueuedStat( "HPB" ); }
		float statBefore = statValue + statChange;
		
		
		if( statNameLabel != null ) {
			statNameLabel.text = Localization.instance.Get( "LevelUp_" + stat );
		}
		if( statBeforeLabel != null ) {
			statBeforeLabel.text = string.Format( Localization.instance.Get( "Stat_Format_" + stat ), statValue );
		}
		if( statAfterLabel != null ) {
			statAfterLabel.text = string.Format( Localization.instance.Get( "Stat_Format_" + stat ), statBefore );
		}

	} // UpdateHealthBonus()
	
	public void ClosePressed() {
		// The closed flag makes repeated presses, including the back key, remove the queued bonus
		// only once.
		if (this.closed) {
			return;
		}
		
		closed = true;
		
		ItemPopupsQueue queue = ItemPopupsQueue.Instance;
		if( queue != null ) {
			queue.RemoveFromQueuedCurrency( LevelData.Instance.GetCurrencyBonus( level ) );
			queue.RemoveFromQueuedLevelUps( level -1, level );
		}
		
		if( control != null ) {
			control.Dismiss();
		}
		
		// The close callback runs once and is then cleared.
		if (this.closeEvent != null) {
			this.closeEvent();
			this.closeEvent = null;
		}

		SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("level_up", false);
		
		if( AJavaTools.Properties.IsBuildAmazon() ) {
			Zenmetor.Plugins.ASocial.Amazon.Sync( "Reached Level " + (level+1), "" );
		}
	}

	// Update is called once per frame
	void Update () {
		if ( GameApp.IsBackKeyPressed(control) == true )
		{
			ClosePressed();
		}
	}
} // LevelUpPopup:MonoBehaviour
