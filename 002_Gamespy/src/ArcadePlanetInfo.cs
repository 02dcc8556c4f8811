/*
 * Shows one planet's entry in the arcade selection. SetPlanetInfo fills the name and thumbnail,
 * stores the planet, mission, scene and shell manager that the later handlers need, and keeps one
 * random background from each background set, so it must run before those handlers. The single
 * player handler passes the choice to the shell manager. The multiplayer and invite handlers
 * instead write planet, mission and arcade mode into the shared GameSettings, reset arcade mission
 * progress and flag InitiateMultiplayer. UpdateLayout builds an invite button once and shows
 * either that button alone or the original pair, while Update hides the multiplayer button
 * whenever the device reports no email.
 */
using UnityEngine;
using System;

/// <summary>
/// Class that handles displaying the planet selection popping in Arcade mode.
/// </summary>
public class ArcadePlanetInfo : MonoBehaviour
{
    #region Public Properties
    public UILabel regionName;                          // The name of the region.
    public UISprite regionThumbnail;                    // The 3d model to use for the region.
    public UILabel currentMatchesLabel;                 // Label to display the number of current matching users.
    public LeaderboardItem leaderboardItem1;            // Leaderboard 1.
    public LeaderboardItem leaderboardItem2;            // Leaderboard 2.
    public GameObject[] singleButtonBackground;         // pictures to be shown as background of the planet presentation (only 1 will survive)
    public GameObject[] multiButtonBackground;          // pictures to be shown as background of the planet presentation (only 1 will survive)
    public Transform tutorialArrowPos;
    public AudioClip stingerClip;
    public float stingerFadeDuration;
    #endregion Public Properties

    #region Private Members
    private string sceneName;
    private ShellManager shellManager;
    /// <summary>
    /// Set by SetPlanetInfo and read by the leaderboard setup and every selection handler.
    /// </summary>
    public int planetIdx;
    public int missionIdx;

    /// <summary>
    /// Built once by ChangeLayout; while this holds a value the clone is not built again.
    /// </summary>
    private GameObject btnSendInvite;   // samsung chrod

    private static bool m_calledOnceAlready = false;
    private static DateTime m_calledAt = DateTime.Now;
    #endregion Private Members
    
    /// <summary>
    /// One-time setup of all the information to show on this panel for a particular planet.
    /// </summary>
    /// <param name="regionId">Text Id of the name of the planet/region.</param>
    /// <param name="regionThumbnailId">Name of the sprite to use as the planet thumbnail.</param>
    /// <param name="sceneName">Scene name that we will load when the user clicks a button.</param>
    /// <param name="shellManager">Shell manager in the shell scene.  Needed for handling the on-click operation.</param>
    public void SetPlanetInfo( string regionId, string regionThumbnailId, int planetIdx, int missionIdx, string sceneName, ShellManager shellManager )
    {
        ProfileManager profileManager = GameApp.Instance.ProfileManager;
        // The name label is optional here, while the thumbnail sprite is always written.
        if (regionName != null)
        {
            regionName.text = Localization.instance.Get(regionId);
        }

        regionThumbnail.spriteName = regionThumbnailId;

        this.planetIdx = planetIdx;
        this.missionIdx = missionIdx;
        this.sceneName = sceneName;
        this.shellManager = shellManager;

        int tmpSingleChoice = singleButtonBackground.Length;
        int tmpMultiChoice = multiButtonBackground.Length;
        // For three single backgrounds this yields 0, 1 or 2, and every other entry is destroyed.
        int tmpForSingle = UnityEngine.Random.Range(0, tmpSingleChoice);        // [min, max)
        for (int i = 0; i < tmpSingleChoice; ++i) {
            if (i!=tmpForSingle && singleButtonBackground[i] != null) {
                Destroy(singleButtonBackground[i]);
            }
        }

        // The multiplayer pick is redrawn until it differs from the single pick, so the two panels
        // show different art. With two entries in each set and a single pick of 1, the multi pick
        // can only end as 0. With exactly one multi entry it is 0 even if that matches, and with
        // none the loop below destroys nothing.
        int tmpForMulti = tmpForSingle;
        if (tmpMultiChoice > 1) {
            while (tmpForMulti == tmpForSingle) {
            tmpForMulti = UnityEngine.Random.Range(0, tmpMultiChoice);
            }
        }
        else if (tmpMultiChoice == 1) {
            tmpForMulti = 0;
        }
        for (int i = 0; i < tmpMultiChoice; ++i) {
            if (i != tmpForMulti && multiButtonBackground[i] != null) {
                Destroy(multiButtonBackground[i]);
            }
        }
    }

    /// <summary>
    /// Initializes leaderboard.
    /// </summary>
    public void InitPlanetInfoLeaderboard()
    {
        // Reads the indices stored by SetPlanetInfo, so call it after that method.
        LeaderboardUtilities.InitPlanetInfoLeaderboard(planetIdx, missionIdx, leaderboardItem1, leaderboardItem2);
    }

    /// <summary>
    /// Transition to the scene associated with this planet.
    /// </summary>
    public void SingleplayerSelected()
    {
        ProfileManager profileManager = GameApp.Instance.ProfileManager;
        // The stinger below plays only when an AudioPlayer instance exists and a clip is assigned.
        shellManager.MissionRecommendationPressed(planetIdx, missionIdx, PlanetGameMode.Arcade);

        if (SingletonMonoBehavior<AudioPlayer>.Instance != null && stingerClip != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration);
        }
    }

    /// <summary>
    /// Transition to the scene associated with this planet.
    /// </summary>
    public void MultiplayerSelected()
    {
        // The multiplayer type is set before the availability check, so it stays switched even
        // when the failure popup is shown instead.
        SingletonMonoBehavior<Multiplayer>.Instance.multiplayerType = Multiplayer.MultiplayerType.Gamespy;

        if (SingletonMonoBehavior<Multiplayer>.Instance.IsAvailable() && SingletonMonoBehavior<Multiplayer>.Instance.IsAuthenticated())
        {
            ProfileManager profileManager = GameApp.Instance.ProfileManager;

            // The shared GameSettings carry planet, mission and arcade mode onward.
            // MissionProgress is cleared only after the switch to arcade progress, so the clear
            // acts on whatever MissionProgress returns after that switch.
            SingletonClass<GameSettings>.Instance.Planet = planetIdx;
            SingletonClass<GameSettings>.Instance.Mission = missionIdx;
            SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Arcade;
            profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
            profileManager.PlayerProfile.MissionProgress.Clear();
            SingletonClass<GameSettings>.Instance.InitiateMultiplayer = true;

            if (SingletonMonoBehavior<AudioPlayer>.Instance != null && stingerClip != null)
            {
                SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration);
            }

            // The wrapper state is changed only when chord support is enabled; otherwise this path
            // leaves it alone.
            if (GameApp.Instance.IsChordEnabled())
            {
                SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state = AndroidMagnetWrapper.MagnetGameState.OnlineMP;
            }
        }
        else
        {
            // On failure nothing in GameSettings or the profile changes; only an OK popup is
            // shown.
            shellManager.popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_NotAvailable_GameCenter"), null);
        }
    }

    /// Samsung chord invite button clicked
    public void SendInvite()
    {
        Debug.Log("SendInvite  clicked!!", null);

        // This mirrors MultiplayerSelected, but it checks the magnet wrapper's availability
        // instead of authentication and never touches the wrapper's state.
        SingletonMonoBehavior<Multiplayer>.Instance.multiplayerType = Multiplayer.MultiplayerType.SamsungMagnet;

        Debug.Log(" send : enter game with the player you selected!", null);
        if (!SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.IsAvailable())
        {
            shellManager.popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_NotAvailable_GameCenter"), null);
        }
        else
        {
            ProfileManager profileManager = GameApp.Instance.ProfileManager;

            SingletonClass<GameSettings>.Instance.Planet = planetIdx;
            SingletonClass<GameSettings>.Instance.Mission = missionIdx;
            SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Arcade;
            profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
            profileManager.PlayerProfile.MissionProgress.Clear();
            SingletonClass<GameSettings>.Instance.InitiateMultiplayer = true;

            if (SingletonMonoBehavior<AudioPlayer>.Instance != null && stingerClip != null)
            {
                SingletonMonoBehavior<AudioPlayer>.Instance.PlayStingerClip(stingerClip, stingerFadeDuration);
            }
        }
    }

    /// <summary>
    /// layout change based on whether lan is used or not
    /// </summary>
    public void UpdateLayout()
    {
        if (GameApp.Instance.IsChordEnabled())
        {
            // Without chord support the layout is left as built in the scene.
            this.ChangeLayout(MultiPlayerNotification.Instance.CurNoteType);
        }
    }

    /// <summary>
    /// private method , hack!
    /// </summary>
    private void ChangeLayout(MultiPlayerNotification.MULTI_NOTE_TYPE type)
    {
        // Both named child buttons must exist. If either is missing, no invite button is built and
        // every visibility change below is skipped.
        bool isOneSinglePlayerButton = true;        // as long as there's one singleplayerbutton, assume that other assests are ready in tree structrue
        if (this.transform.FindChild("SingleplayerButton") == null || this.transform.FindChild("MultiplayerButton") == null)
        {
            isOneSinglePlayerButton = false;
        }

        if (isOneSinglePlayerButton && btnSendInvite == null)
        {
            Debug.Log("create new button at " + DateTime.Now.Ticks, null);
            Debug.Log("btnSendInvite setting", null);

            GameObject srcSinglePlayBtn = this.gameObject.transform.FindChild( "SingleplayerButton").gameObject;
            GameObject srcMultiPlayBtn = this.gameObject.transform.FindChild( "MultiplayerButton").gameObject;

            // The clone keeps the single player button's y and z and sits halfway between the two
            // buttons on x, so buttons at x -120 and 120 place it at 0.
            btnSendInvite = (GameObject)Instantiate(srcSinglePlayBtn);
            btnSendInvite.transform.parent = this.transform;
            btnSendInvite.transform.localPosition = new Vector3((srcSinglePlayBtn.transform.localPosition.x + srcMultiPlayBtn.transform.localPosition.x) / 2, srcSinglePlayBtn.transform.localPosition.y, srcSinglePlayBtn.transform.localPosition.z);
            btnSendInvite.name = "SendInviteButton";

            // The clone's click handler is retargeted so that it calls SendInvite on this object
            // rather than the single player action.
            UIButtonMessageWithParam sendInvitaionButton = btnSendInvite.transform.FindChild("Image Button").gameObject.GetComponent<UIButtonMessageWithParam>();
            sendInvitaionButton.functionName = "SendInvite";
            sendInvitaionButton.target = this.gameObject;

            // change button name
            sendInvitaionButton.transform.FindChild("Play").GetComponent<UILocalize>().enabled = false;
            // The label's UILocalize was disabled just above, and the invitation text is then
            // written directly.
            UILabel labelInvitionButton = sendInvitaionButton.transform.FindChild("Play").GetComponent<UILabel>();
            labelInvitionButton.text = Localization.instance.Get("SamsungChord_Notification_SendInvitation");
        }

        switch (type)
        {
            // One-button mode hides the single and multiplayer buttons and shows only the invite
            // button.
            case MultiPlayerNotification.MULTI_NOTE_TYPE.ENUM_ONE_BUTTON:
                {
                    if (isOneSinglePlayerButton)
                    {
                        if (this.transform.FindChild("SingleplayerButton") != null)
                        {
                            this.transform.FindChild("SingleplayerButton").gameObject.SetActiveRecursively(false);
                        }
                        if (this.transform.FindChild("MultiplayerButton") != null)
                        {
                            this.transform.FindChild("MultiplayerButton").gameObject.SetActiveRecursively(false);
                        }
                        if (this.transform.FindChild("SendInviteButton") != null)
                        {
                            this.transform.FindChild("SendInviteButton").gameObject.SetActiveRecursively(true);
                        }
                    }
                }
                break;
            // Two-button mode and any other type restore the original pair and hide the invite
            // button.
            case MultiPlayerNotification.MULTI_NOTE_TYPE.ENUM_TWO_BUTTON:
                {
                    if (isOneSinglePlayerButton)
                    {
                        if (this.transform.FindChild("SingleplayerButton") != null)
                        {
                            this.transform.FindChild("SingleplayerButton").gameObject.SetActiveRecursively(true);
                        }
                        if (this.transform.FindChild("MultiplayerButton") != null)
                        {
                            this.transform.FindChild("MultiplayerButton").gameObject.SetActiveRecursively(true);
                        }
                        if (this.transform.FindChild("SendInviteButton") != null)
                        {
                            this.transform.FindChild("SendInviteButton").gameObject.SetActiveRecursively(false);
                        }
                    }
                }
                break;
            default:
                {
                    if (isOneSinglePlayerButton)
                    {
                        if (this.transform.FindChild("SingleplayerButton") != null)
                        {
                            this.transform.FindChild("SingleplayerButton").gameObject.SetActiveRecursively(true);
                        }
                        if (this.transform.FindChild("MultiplayerButton") != null)
                        {
                            this.transform.FindChild("MultiplayerButton").gameObject.SetActiveRecursively(true);
                        }
                        if (this.transform.FindChild("SendInviteButton") != null)
                        {
                            this.transform.FindChild("SendInviteButton").gameObject.SetActiveRecursively(false);
                        }
                    }
                   
                }
                break;
        }
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
    }
    private void Update()
    {
        // Hide the multiplayer button if the device has no email address.
        if (string.IsNullOrEmpty(GameApp.Instance.GetDeviceEmail()))
        {
            // The check runs every frame, so if ChangeLayout shows the button again, the next
            // frame hides it while the email stays empty.
            GameObject mpButton = GameApp.FindChildObject(this.gameObject, "MultiplayerButton");
            if (mpButton != null)
            {
                // Only hide as needed.
                if (mpButton.active)
                {
                    mpButton.SetActiveRecursively(false);
                }
            }
        }
    }

    private void OnLoginSuccess()
    {
        // Both login callbacks stop the progress indicator. Success then re-runs
        // MultiplayerSelected, which repeats its availability and authentication check.
        AJavaTools.UI.StopIndeterminateProgress();
        MultiplayerSelected();
    }

    private void OnLoginError(object data)
    {
        AJavaTools.UI.StopIndeterminateProgress();
    }
}
