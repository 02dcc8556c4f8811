/*
 * Shows a localized loading tip and optional image, switches to the loading scene, and removes
 * itself once its ControlStateController goes inactive. Awake picks the tip from a rotating index
 * kept in PlayerPrefs. Update waits for the controller to report Active before starting the scene
 * load. Dismiss either hides the screen at once or, when WaitOnInput is set, waits for a touch or
 * key. The object survives scene loads until Update destroys it through the Loader.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    [System.Serializable]
    public class LoadingInfo
    {
        public string infoTextId = null;
        public string infoImageName = null;
    }

    public ControlStateController mainController = null;
    public UITexture infoImage = null;
    public UILabel infoText = null;
    public UILabel progressText = null;
    public LoadingInfo[] infoItems = null;
    public AudioClip musicClip = null;

    public string loadingScene = "Loading_Scene";
    public string loadingText = "Loading...";
    public string dismissText = "Touch To Dismiss";

    /// <summary>
    /// PlayerPrefs key holding the index of the next tip to show, so the rotation carries over
    /// between runs.
    /// </summary>
    private static readonly string LoadingInfoIndexPrefsKey = "loadingInfo";

    private bool waitOnInput = false;
    private bool initiatedLoading = false;
    /// <summary>
    /// Set by Dismiss when WaitOnInput is true; Update then dismisses the screen on the next touch
    /// or key press.
    /// </summary>
    private bool dismissPendingInput = false;

    private int currentInfoIndex = 0;

    public bool WaitOnInput
    {
        get { return waitOnInput; }
        set { waitOnInput = value; }
    }

    public string StatusText
    {
        get
        {
            if(progressText != null)
            {
                return progressText.text;
            }
            return null;
        }
        set
        {
            if(progressText != null)
            {
                progressText.text = value;
            }
        }
    }

    void Awake()
    {
        mainController.DismissImmediate();
        if(progressText != null)
        {
            progressText.text = Localization.instance.Get(loadingText);
        }
        
        // A stored index past the end wraps to 0, the chosen item is shown, and index plus one is
        // saved. With 3 items and a stored 2, item 2 is shown and 3 is saved; next time 3 wraps to
        // 0. With no items nothing is shown and 1 is saved.
        int count = (infoItems != null) ? infoItems.Length : 0;
        currentInfoIndex = PlayerPrefs.GetInt(LoadingInfoIndexPrefsKey);
        if (currentInfoIndex >= count)
        {
            currentInfoIndex = 0;
        }

        if(currentInfoIndex < count)
        {
            if (infoText != null)
            {
                infoText.text = Localization.instance.Get(infoItems[currentInfoIndex].infoTextId);
            }
            // On LOW_RES quality the tip image material is never loaded.
            if (infoImage != null && SingletonClass<QualityManager>.Instance.GetQuality() != QualityManager.Quality.LOW_RES)
            {
                infoImage.material = SingletonMonoBehavior<Loader>.Instance.LoadObject("LoadingScreens/" + infoItems[currentInfoIndex].infoImageName) as Material;
            }
        }

        currentInfoIndex += 1;
        PlayerPrefs.SetInt(LoadingInfoIndexPrefsKey, currentInfoIndex);

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        mainController.BringInImmediate(true);
        mainController.DismissImmediate();
        mainController.BringIn();

        if(musicClip != null && SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.PlayMusicClip(musicClip);
        }
    }

    void Update()
    {
        ControlStateController.ControlState state = mainController.State;
        if (state == ControlStateController.ControlState.Active)
        {
            // The scene load starts only once the screen is fully Active. While another level is
            // still loading it keeps waiting. If the loading scene is already current, it only
            // marks loading as started.
            if (!initiatedLoading)
            {
                if (!Application.isLoadingLevel && Application.loadedLevelName != loadingScene)
                {
                    initiatedLoading = true;
                    Application.LoadLevel(loadingScene);
                }
                else if (Application.loadedLevelName == loadingScene)
                {
                    initiatedLoading = true;
                }
            }
            else
            {
                if(dismissPendingInput)
                {
                    if(Input.touchCount > 0 || Input.anyKey)
                    {
                        mainController.Dismiss();
                    }
                }
            }
        }
        else if(state == ControlStateController.ControlState.Inactive)
        {
            // Once fully hidden, the tip material is unloaded through the Loader before the object
            // is destroyed.
            if(infoImage != null && infoImage.material != null)
            {
                SingletonMonoBehavior<Loader>.Instance.UnloadObject(infoImage.material);
            }
            SingletonMonoBehavior<Loader>.Instance.DestroyObject(this.gameObject);
        }
    }

    public void Dismiss()
    {
        if(waitOnInput == false)
        {
            mainController.Dismiss();
        }
        else
        {
            if(progressText != null)
            {
                // dismissText is shown as stored, with no Localization lookup.
                progressText.text = dismissText;
            }
            dismissPendingInput = true;
        }
    }
}
