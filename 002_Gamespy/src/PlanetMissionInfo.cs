/*
 * Each instance is one mission entry in a planet's mission list: SetupMissionInfo stores the
 * LoadParams and picks a status icon, and the UI's MissionSelected handler later starts the
 * mission from those stored values. Campaign missions go straight to the ShellManager given by
 * SetShell. Every other mode first makes sure the Gamespy_Authenticate sign-in has succeeded, then
 * continues in OnLoginSuccess, either directly or as the sign-in's callback. OnLoginSuccess either
 * prepares GameSettings for a multiplayer start or falls back to the ShellManager path, and plays
 * the confirm sounds.
 */
using UnityEngine;
using ZenmetorMobile;

[AddComponentMenu("")]
public class PlanetMissionInfo : MonoBehaviour {
    /// <summary>
    /// Stored whole by SetupMissionInfo; every later decision (icon, locked check, mode branch,
    /// what is passed on) reads only this copy.
    /// </summary>
    public struct LoadParams
    {
        public int planetIdx;
        public int missionIdx;
        public MissionStatus.Status status;
        public PlanetGameMode gameMode;
        public string sceneToLoad;
    };
    
    public UILabel missionName;
    public UISprite missionStatusIcon;

    /// <summary>
    /// Indexed by the mission status cast to int, so slot order has to follow the
    /// MissionStatus.Status values.
    /// </summary>
    public string[] singlePlayerIconNames = new string[6];
    public string[] cooperativeIconNames = new string[6];

    public AudioObject positiveClickSfx;
    public AudioObject negativeClickSfx;

    public AudioClip stingerClip;
    public float stingerFadeDuration;

    private PlanetMissionInfo.LoadParams loadParams;

    private ShellManager shellManager;

    // Use this for initialization
    void Start() 
    {
        if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref positiveClickSfx);
            SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref negativeClickSfx);
        }
    }

    /// <summary>
    /// Must be called before the entry is selected, because the campaign path and the offline
    /// fallback both call into shellManager.
    /// </summary>
    public void SetShell(ShellManager shellManager) {
        this.shellManager = shellManager;
    }

    public void SetupMissionInfo(string name, PlanetMissionInfo.LoadParams param )
    {
        loadParams = param;
        missionName.text = name;
        missionStatusIcon.spriteName = GetMissionIcon();
    }

    /// <summary>
    /// Campaign uses the status as an index only when it fits the array, else keeps
    /// "Mission_Locked"; Arcade clamps instead, so status 7 with six names shows slot 5; Tournament
    /// and any other mode keep "Mission_Locked".
    /// </summary>
    private string GetMissionIcon()
    {
        string name = "Mission_Locked";
        if (loadParams.gameMode == PlanetGameMode.Campaign)
        {
            if ((int)loadParams.status < singlePlayerIconNames.Length)
            {
                name = singlePlayerIconNames[(int)loadParams.status];
            }
        }
        else if (loadParams.gameMode == PlanetGameMode.Arcade)
        {
            int idx = Mathf.Min((int)loadParams.status,cooperativeIconNames.Length-1);

            name = cooperativeIconNames[idx];
        }
        else if (loadParams.gameMode == PlanetGameMode.Tournament)
        {
            // tournament missions don't have icons
        }
        return name;
    }

    void MissionSelected()
    {
        // Locked entries only give negative feedback and never reach the load or sign-in paths.
        if ( loadParams.status == MissionStatus.Status.Locked ) 
        {
            if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
            {
                SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref negativeClickSfx);
            }
            return;
        }
      
        ProfileManager profileManager = GameApp.Instance.ProfileManager;
        bool generateMatchmakingId = false;
        if (loadParams.gameMode == PlanetGameMode.Campaign)
        {
            GameApp.Instance.RateGameManager.SetRecentNumMissions(SingletonClass<PlanetDataManager>.Instance.
              GetNumMissions(loadParams.planetIdx, PlanetGameMode.Campaign));
            shellManager.MissionRecommendationPressed(loadParams.planetIdx, loadParams.missionIdx, loadParams.gameMode);
        }
        else
        {
            // Sign-in is asynchronous: a busy indicator is shown and the flow resumes in
            // OnLoginSuccess, which also plays the confirm sounds.
            if (!Gamespy_Authenticate.Instance.AuthenticationSucessful)
            {
                Gamespy_Authenticate.Instance.Authenticate(OnLoginSuccess);
                AJavaTools.UI.StartIndeterminateProgress(17);
                return;
            }
            // Already signed in: go on as the sign-in's callback does.
            OnLoginSuccess();
            return;
        }

        // Only the campaign branch gets here; the other modes play these sounds from
        // OnLoginSuccess.
        if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref positiveClickSfx);

            if (stingerClip != null)
            {
                SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration);
            }
        }
    }

    void OnLoginSuccess()
    {
        ProfileManager profileManager = GameApp.Instance.ProfileManager;
        bool generateMatchmakingId = false;
        // Also runs when the user was already signed in and no indicator was started.
        AJavaTools.UI.StopIndeterminateProgress();
        if (SingletonMonoBehavior<Multiplayer>.Instance.IsAvailable() &&
            SingletonMonoBehavior<Multiplayer>.Instance.IsAuthenticated())
        {
            // After we changed to use Player Profile everywhere of arcade data progress
            // we need to switch to arcade mission progress here to use for multiplayer
            profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
            // Cleared after the switch so the multiplayer start begins with empty arcade progress.
            profileManager.PlayerProfile.MissionProgress.Clear();

            // Only records the request and the mission; nothing here starts the multiplayer
            // session itself.
            SingletonClass<GameSettings>.Instance.InitiateMultiplayer = true;
            SingletonClass<GameSettings>.Instance.Planet = loadParams.planetIdx;
            SingletonClass<GameSettings>.Instance.Mission = loadParams.missionIdx;
            SingletonClass<GameSettings>.Instance.GameMode = loadParams.gameMode;
        }
        else
        {
            // Without an available, authenticated multiplayer service the mission loads the same
            // way a campaign one does.
            shellManager.MissionRecommendationPressed(loadParams.planetIdx, loadParams.missionIdx, loadParams.gameMode);
        }

        if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref positiveClickSfx);

            if (stingerClip != null)
            {
                SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration);
            }
        }
    }
}
