/*
 * Fills one leaderboard row: rank, score and name labels in the given color, a character icon or a
 * profile picture, and an optional stripe background.
 */
using UnityEngine;

public class LeaderboardItem : MonoBehaviour {
	public UILabel rankLabel;
	public UISprite iconPercy;
	public UISprite iconFrancis;
	public UILabel nameLabel;
	public UILabel scoreLabel;
	public UISprite backgroundSprite;
	
	private UITexture gserveUserPic = null;
	private UITexture gserveAliasLabel = null;

	private string shaderName = "Unlit/Transparent Colored (SoftClip)";
	/// <summary>
	/// Must be set before Init, since Init uses it for every texture it creates.
	/// </summary>
	public string ShaderName { set { shaderName = value; } }

	
	public float systemFontScale = 1.0f;
	
	public void Init(string rank, Texture2D profilePic, BroCharacterType broCharacterType, string name, string score, Color32 color, bool stripe) 
	{
		if (rankLabel != null)
		{
			rankLabel.text = rank;
			rankLabel.color = color;
		}
		
		if( profilePic != null )
		{
			if( iconPercy != null ) {
				
				// The picture is fit inside a 40 by 46 box while keeping its aspect. An 80x40
				// picture gets height 40*40/80 = 20, and a 30x60 picture gets width 46*30/60 = 23.
				float tw = 40.0f;
				float th = 46.0f;
				
				if( profilePic.width > profilePic.height )
				{
					th = tw * profilePic.height / profilePic.width;
				}
				else
				{
					tw = th * profilePic.width / profilePic.height;
				}

				gserveUserPic = LeaderboardUtilities.CreateMenuTexture( iconPercy.cachedTransform.parent.gameObject, profilePic, tw, th, shaderName );
				Vector3 pos = iconPercy.cachedTransform.localPosition;
				pos.z = -1.0f;
				gserveUserPic.cachedTransform.localPosition = pos;
				gserveUserPic.depth = 0;
			}
			
			// A profile picture replaces the character icons, so clearing the type hides both
			// icons below.
			broCharacterType = BroCharacterType.None;
		}
		
		if( iconPercy != null ) {
			iconPercy.enabled = broCharacterType == BroCharacterType.Percy;
		}
		
		if( iconFrancis != null ) {
			iconFrancis.enabled = broCharacterType == BroCharacterType.Francis;
		}
		
		if (nameLabel != null)
		{
			// The name is rendered to a texture with the system font. When that fails,
			// ReplaceLabel returns false and the plain label shows the text instead.
			name = StringUtils.Truncate( name, 12 );
			
			gserveAliasLabel = LeaderboardUtilities.SetAliasTexture( nameLabel.cachedTransform.parent.gameObject, name, color, shaderName );
			if( ! LeaderboardUtilities.ReplaceLabel( nameLabel, gserveAliasLabel, systemFontScale ) )
			{
				nameLabel.text = name;
				nameLabel.color = color;
			}
		}
		
		if (scoreLabel != null)
		{
			scoreLabel.text = score;
			scoreLabel.color = color;
		}
		
		if( !stripe && backgroundSprite != null ) {
		    backgroundSprite.enabled = false;
		}
	}
} // Class:LeaderboardItem
