/*
 * Static helpers that fill two-row leaderboard previews, pick the player's display alias, format
 * scores with a localized thousand separator, and render alias text into textures that stand in
 * for NGUI labels. The two Init methods order friends through BroListManager and find the friend
 * to show next to the player. They fall back to local-only rows when Game Center is unavailable,
 * the player is not logged in through Facebook or Game Center, or no friend has a score.
 * SetAliasTexture draws text with the shared system font, CreateMenuTexture wraps it in a
 * UITexture, and ReplaceLabel swaps that texture in for a label.
 */
using UnityEngine;

public class LeaderboardUtilities {
	
	/// <summary>
	/// Shared by every SetAliasTexture call. Each result is fetched with GetTextTexture before
	/// ReleaseTextTexture is called.
	/// </summary>
	private static CSystemFont gserveFont = new CSystemFont("Arial", 25, false);
	
	/// <summary>
	/// Fills the two rows shown on the revive screen, comparing friends against the current run's
	/// mission score rather than the stored best score. Does nothing if either row is null.
	/// </summary>
	public static void InitReviveLeaderboard(LeaderboardItem leaderboardItem1, LeaderboardItem leaderboardItem2) {

		if(leaderboardItem1 != null && leaderboardItem2 != null) {
			
			leaderboardItem1.ShaderName = "Unlit/Transparent Colored";
			leaderboardItem2.ShaderName = "Unlit/Transparent Colored";
			
			ProfileManager profileManager = GameApp.Instance.ProfileManager;
			LocalProfile localProfile = profileManager.PlayerProfile;
			int planet = SingletonClass<GameSettings>.Instance.Planet;
			int mission = SingletonClass<GameSettings>.Instance.Mission;
			long localScore = localProfile.EndlessModeScore( planet, mission );
			long missionScore = localProfile.MissionProgress.ScoreManager.MissionScore;
			int count = 0;
			Texture2D profilePic = localProfile.GetProfilePic();
		
			if( GameCenterBinding.isGameCenterAvailable() )
			{
				string bestAlias = LeaderboardUtilities.GetBestAlias();
				
			    GServeManager gserveManager = GameApp.Instance.GServeManager;
			    if( gserveManager.IsLoggedInWithFacebook() || gserveManager.IsLoggedInWithGameCenter() )
				{
					GameApp.Instance.BroListManager.OrderFriends(planet, mission);
					count = GameApp.Instance.BroListManager.GetOrderedFriendList.Count;
				    if (count > 0)
				    {
					    bool higherThanFriend = false;
					    int index = -1;
					    // The loop keeps the last friend index whose score beats missionScore.
					    // Example: friends listed 900, 600, 200 with missionScore 500 give index
					    // 1, shown as rank 2, with the player as rank 3.
					    for (int i = 0; i < count; i++) {
						    RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[i];
							long score = profile.EndlessModeScore(planet, mission);
						    if (score > missionScore) {
							    higherThanFriend = true;
							    index = i;
						    }
					    }
					
					    // When no friend beats the run, the player is rank 1 above the first
					    // listed friend. If that friend has no score, count is reset to 0 so the
					    // local rows are used instead.
					    if( !higherThanFriend ) {
							RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[0];
							long score = profile.EndlessModeScore(planet, mission);
							if( score > 0) {
								leaderboardItem1.Init("1", profilePic, localProfile.BroCharacter, bestAlias, LeaderboardUtilities.FormatScore( missionScore ), Color.green, true);
	                        	leaderboardItem2.Init("2", profile.GetProfilePic(), profile.BroCharacter, profile.GetAlias(), LeaderboardUtilities.FormatScore(score), Color.white, false);
							}
							else {
								count = 0;
							}
	                       
					    }
					    else
					    {
						    RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[index];
						    int rank = index + 1;
						    leaderboardItem1.Init(rank.ToString(), profile.GetProfilePic(), profile.BroCharacter, profile.GetAlias(), LeaderboardUtilities.FormatScore(profile.EndlessModeScore(planet, mission)), Color.white, true);
						    rank++;
						    leaderboardItem2.Init(rank.ToString(), profilePic, localProfile.BroCharacter, bestAlias, LeaderboardUtilities.FormatScore( missionScore ), Color.green, false);
					    }
				    }
			    }
			}
			
			// The local rows show the stored best score under the undefined alias, then the
			// current mission score under the HUD score label, both without a rank.
			if (count == 0)
			{
				//No facebook results, display local
				leaderboardItem1.Init(string.Empty, profilePic, localProfile.BroCharacter, Localization.instance.Get( "Arcade_UndefinedAlias" ), LeaderboardUtilities.FormatScore(localScore), Color.green, true);
				leaderboardItem2.Init(string.Empty, profilePic, localProfile.BroCharacter, Localization.instance.Get( "HUD_Score" ), LeaderboardUtilities.FormatScore( missionScore ), Color.green, false);

				
			}
	
		}
	}

	
	/// <summary>
	/// Uses the same selection as the revive version but compares against the stored best score,
	/// shows no ranks or stripes, and scales name textures to 0.75.
	/// </summary>
	public static void InitPlanetInfoLeaderboard(int planet, int mission, LeaderboardItem leaderboardItem1, LeaderboardItem leaderboardItem2) {
		
		if(leaderboardItem1 != null && leaderboardItem2 != null) {
			
			leaderboardItem1.ShaderName = "Unlit/Transparent Colored";
			leaderboardItem2.ShaderName = "Unlit/Transparent Colored";
			
			leaderboardItem1.systemFontScale = 0.75f;
			leaderboardItem2.systemFontScale = 0.75f;
			
			ProfileManager profileManager = GameApp.Instance.ProfileManager;
			LocalProfile localProfile = profileManager.PlayerProfile;
			long localScore = localProfile.EndlessModeScore( planet, mission );
			int count = 0;
			Texture2D profilePic = localProfile.GetProfilePic();
	
			if( GameCenterBinding.isGameCenterAvailable() )
			{
				string bestAlias = LeaderboardUtilities.GetBestAlias();
				
			    GServeManager gserveManager = GameApp.Instance.GServeManager;
			    if( gserveManager.IsLoggedInWithFacebook() || gserveManager.IsLoggedInWithGameCenter() )
				{
					GameApp.Instance.BroListManager.OrderFriends(planet, mission);
					count = GameApp.Instance.BroListManager.GetOrderedFriendList.Count;
				    if (count > 0)
				    {
					    bool higherThanFriend = false;
					    int index = -1;
					    for (int i = 0; i < count; i++) {
						    RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[i];
							long score = profile.EndlessModeScore(planet, mission);
						    if (score > localScore) {
							    higherThanFriend = true;
							    index = i;
						    }
					    }
					
					    if( !higherThanFriend ) {
							RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[0];
							long score = profile.EndlessModeScore(planet, mission);
							if( score > 0) {
								leaderboardItem1.Init(null, profilePic, localProfile.BroCharacter, bestAlias, 
									LeaderboardUtilities.FormatScore( localScore ), Color.green, false);
	                        	leaderboardItem2.Init(null, profile.GetProfilePic(), profile.BroCharacter,
									profile.GetAlias(), LeaderboardUtilities.FormatScore(score), Color.white, false);
							}
							else {
								// An empty first row keeps the player in the second slot, as in
								// the friend case.
								leaderboardItem1.Init(null, null, BroCharacterType.None,
									string.Empty, string.Empty, Color.white, false);
								leaderboardItem2.Init(null, profilePic, localProfile.BroCharacter,
									bestAlias, LeaderboardUtilities.FormatScore( localScore ) , Color.green, false);
							}
					    }
					    else
					    {
						    RemoteProfile profile = GameApp.Instance.BroListManager.GetOrderedFriendList[index];
							leaderboardItem1.Init(null, profile.GetProfilePic(), 
								profile.BroCharacter, 
								profile.GetAlias(), 
								LeaderboardUtilities.FormatScore(profile.EndlessModeScore(planet, mission)), 
								Color.white, false);
						    leaderboardItem2.Init(null, profilePic, localProfile.BroCharacter,
								bestAlias, LeaderboardUtilities.FormatScore(localScore), Color.green, false);
					    }
				    }
			    }
			}
			
			if (count == 0)
			{
				//No social results, display local
				leaderboardItem1.Init(null, null, BroCharacterType.None, string.Empty, string.Empty, Color.white, false);
				leaderboardItem2.Init(null, profilePic, localProfile.BroCharacter, 
					Localization.instance.Get( "Arcade_UndefinedAlias" ),
					LeaderboardUtilities.FormatScore(localScore), Color.green, false);
			}
	
		}
	} // InitPlanetInfoLeaderboard()
	
	/// <summary>
	/// Prefers the Facebook alias, then the Game Center alias, then the localized placeholder. An
	/// empty alias from one source falls through to the next.
	/// </summary>
	public static string GetBestAlias()
	{
		string bestAlias = string.Empty;
		
		GServeManager gserveManager = GameApp.Instance.GServeManager;
        if( gserveManager.IsLoggedInWithFacebook() ) {
			bestAlias = gserveManager.GetFacebookAlias();
		}
		if (bestAlias.Length == 0 && 
            gserveManager.IsLoggedInWithGameCenter() ) {
			bestAlias = gserveManager.GetGameCenterAlias();
		}

		if (bestAlias.Length == 0)
		{
			bestAlias = Localization.instance.Get( "Arcade_UndefinedAlias" );
		}
		
		return bestAlias;
	}

	public static string FormatScore( long score ) {
		// N0 groups digits under the current culture, and only commas are replaced. For example,
		// 1234567 becomes "1,234,567", and with "." as the localized separator it becomes
		// "1.234.567".
		string retVal = score.ToString( "N0" );
		string inString = ",";
		string outString = Localization.instance.Get( "Arcade_Score_Thousand_Separator" );
		if( outString != inString ) {
			retVal = retVal.Replace( inString, outString );
		}
		return retVal;
	}
	
	/// <summary>
	/// If the shader is not found, the widget is still added and returned, but with no material and
	/// its scale left unchanged.
	/// </summary>
	public static UITexture CreateMenuTexture( GameObject parent, Texture2D tex, float w, float h, string shaderName) {
		
		UITexture textureLabel = NGUITools.AddWidget<UITexture> ( parent );

        Shader shader = Shader.Find( shaderName );	
        if( shader != null ) {
            textureLabel.material = new Material( shader );
            textureLabel.material.mainTexture = tex;
        
		    Vector3 scale = textureLabel.cachedTransform.localScale;
		    // Size is applied through localScale, using the width and height the caller passes,
		    // such as the picture box or the text texture's pixel size.
		    scale.x = w;
		    scale.y = h;
		    scale.z = 1.0f;
		    textureLabel.cachedTransform.localScale = scale;
        }
		
		return textureLabel;
	}
	
	public static UITexture SetAliasTexture( GameObject parent, string text, Color32 color ) {
		return SetAliasTexture( parent, text, color, "Unlit/Transparent Colored (SoftClip)");
	}
	
	public static UITexture SetAliasTexture( GameObject parent, string text, Color32 color, string shaderName ) {
		
		UITexture texture = null;
		// Only green and yellow map to their ARGB values, and any other color renders white. The
		// 0x00000000 background is fully transparent.
		uint hexColor = 0xFFFFFFFF;
		if( color == Color.green ) {
			hexColor = 0xFF00FF00;
		}
		else if( color == Color.yellow ) {
			hexColor = 0xFFFFFF00;
		}
		
		if( gserveFont.CreateTextTexture( text, hexColor, 0x00000000 ) ) {
			
			Texture2D textTexture = gserveFont.GetTextTexture();
			gserveFont.ReleaseTextTexture();
			
			// Returns null when rendering fails, which ReplaceLabel treats as the signal to keep
			// the plain label.
			if( textTexture != null ) {
				texture = CreateMenuTexture( parent, textTexture, textTexture.width, textTexture.height, shaderName );
			}
		}
		
		return texture;
	}
	
	public static bool ReplaceLabel( UILabel label, UITexture textureLabel ) {
	    return ReplaceLabel( label, textureLabel, 1.0f );
	}

	/// <summary>
	/// The texture is placed at the label's position with z -1, scaled by systemFontScale (0.75
	/// turns 200x30 into 150x22.5), and given the label's pivot, and then the label is hidden. With
	/// no texture the label is re-enabled and false is returned. A null label also returns false.
	/// </summary>
	public static bool ReplaceLabel( UILabel label, UITexture textureLabel, float systemFontScale) {
		if( label != null ) {
			if( textureLabel != null ) {
				Vector3 pos = label.cachedTransform.localPosition;
				pos.z = -1.0f;
				textureLabel.cachedTransform.localPosition = pos;
				
				if( systemFontScale != 1.0f ) {
				    Vector3 baseScale = new Vector3( textureLabel.cachedTransform.localScale.x * systemFontScale, 
				        textureLabel.cachedTransform.localScale.y * systemFontScale, textureLabel.cachedTransform.localScale.z);
				    textureLabel.cachedTransform.localScale = baseScale;
				}

				textureLabel.pivot = label.pivot;
				textureLabel.depth = 0;
				label.enabled = false;
				return true;
			}
			
			label.enabled = true;
		}
		
		return false;
	}
}
