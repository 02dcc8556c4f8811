using System;
using UnityEngine;

/// <summary>
/// Popup for entering a nickname; Yes passes the typed nickname to the yes callback, No passes the
/// userData given to Init.
/// </summary>
[AddComponentMenu("Scripts/UI/NickNamePopUp")]
public class NickNamePopUp : MonoBehaviour
{

/// <summary>
/// Occurs when on yes pressed.
/// </summary>
    protected event OnYesPressed yesPressed;

/// <summary>
/// The message label.
/// </summary>
    public UILabel messageLabel;

/// <summary>
/// The button colliders.
/// </summary>
    public Collider[] buttonColliders;

/// <summary>
/// Occurs when on no pressed.
/// </summary>
    protected event OnNoPressed noPressed;

/// <summary>
/// The gui skin.
/// </summary>
    public GUISkin guiSkin;

/// <summary>
/// Gets or sets the message label.
/// </summary>
/// <value>
/// The message label.
/// </value>
    public string MessageLabel
    {
        get
        {
            return this.messageLabel.text;
        }
        set
        {
            this.messageLabel.text = value;
        }
    }

    /// <summary>
    /// fired makes sure only the first Yes or No press counts; it is never reset here.
    /// </summary>
    protected ControlStateController control;
    protected object data;
    protected bool fired = false;

    #region TextField Variables
    public string textFieldNickName = string.Empty;
    
    public bool limitInput = true;
    #endregion

    #region TextField
    /// <summary>
    /// Cleans the nickname every frame before drawing the text field, so whatever is typed is
    /// filtered on the next frame.
    /// </summary>
    public void OnGUI()
    {
        GUI.skin = guiSkin;
        // Layout is designed for 800x480 and scaled to the real screen.
        float scaleX = (Screen.width / 800f);
        float scaleY = (Screen.height / 480f);

        // An empty nickname skips the filtering; the field is always drawn.
        if (!string.IsNullOrEmpty(textFieldNickName))
        {
            // Remove Space Character
            textFieldNickName = textFieldNickName.Replace(" ", string.Empty);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in textFieldNickName)
            {
                // Only printable ASCII 0x20 to 0x7E is kept, except backslash and comma; '#', '+'
                // and ':' are dropped only as the first kept character; '@' is dropped while
                // limitInput is on.
                int k = (int)c;

                // '#', '+', ':' does not allow to use for first character.
                if (sb.Length == 0 && (k == 0x2B || k == 0x23 || k == 0x3A))
                    continue;

                // '@' does not allow use to.
                if (limitInput && k == 0x40)
                    continue;

                // ASCII 32 ~ 126 except('\', ',' Not allowed of Desired.)
                if ((k < 0x20 || k > 0x7E) || k == 0x5C || k == 0x2C)
                    continue;
                else
                    sb.Append(c);
            }
            textFieldNickName = sb.ToString();

            // Over 15 characters is cut to 14, e.g. a 16-character name becomes 14 characters.
            if ((textFieldNickName.Length > 15) && limitInput)
                textFieldNickName = textFieldNickName.Substring(0, 14);
        }

        // Centered box 400x120 in design units, top edge 60 units above screen center.
        textFieldNickName = GUI.TextField(new Rect(
                Screen.width / 2 - 400.0f * scaleX / 2, Screen.height / 2 - 60.0f * scaleY, 400.0f * scaleX, 120f * scaleY), textFieldNickName);
    }
    #endregion

    // Use this for initialization
    void Awake()
    {
        this.control = base.GetComponent<ControlStateController>();

        if (string.IsNullOrEmpty(Gamespy_Authenticate.UniqueNick))
        {
            // With no unique nick, uses the part of the email before '@'; the email must contain
            // '@' or Substring throws.
            textFieldNickName = Gamespy_Authenticate.PlayerEmail.Substring(0, Gamespy_Authenticate.PlayerEmail.IndexOf("@"));
        }
        else
        {
            textFieldNickName = Gamespy_Authenticate.UniqueNick;
        }
    }

    /// <summary>
    /// Inits the specified yes event.
    /// </summary>
    /// <param name='yesEvent'>
    /// Yes event.
    /// </param>
    /// <param name='noEvent'>
    /// No event.
    /// </param>
    public void Init(OnYesPressed yesEvent, OnNoPressed noEvent, object userData)
    {
        this.messageLabel.text = Localization.instance.Get("Gamespy_NickName_Input");
        limitInput = true;
        this.AssignPressDelegates(yesEvent, noEvent, userData);
        // Resets the controller's state right away before the buttons are turned back on.
        this.control.DismissImmediate();
        this.EnableColliders(true);
    }

/// <summary>
/// Sets the yes label.
/// </summary>
/// <param name='text'>
/// Text.
/// </param>
    public void SetYesLabel(string text)
    {
        // Turning off UILocalize stops it overwriting the custom text.
        Transform label = transform.Find("Main/YesButton/Label");
        if (label != null)
        {
            UILocalize localizeComp = label.gameObject.GetComponent<UILocalize>();
            if (localizeComp != null)
                localizeComp.enabled = false;

            UILabel uiLabel = label.gameObject.GetComponent<UILabel>();
            if (uiLabel != null)
                uiLabel.text = text;
        }
    }

/// <summary>
/// Sets the no label.
/// </summary>
/// <param name='text'>
/// Text.
/// </param>
    public void SetNoLabel(string text)
    {
        Transform label = transform.Find("Main/NoButton/Label");
        if (label != null)
        {
            UILocalize localizeComp = label.gameObject.GetComponent<UILocalize>();
            if (localizeComp != null)
                localizeComp.enabled = false;

            UILabel uiLabel = label.gameObject.GetComponent<UILabel>();
            if (uiLabel != null)
                uiLabel.text = text;
        }
    }

    /// <summary>
    /// Dismiss the NickName PopUp
    /// </summary>
    public void DismissNickNamePopUp(bool yes)
    {
        // Only Yes is handled here; a false value does nothing.
        if (yes)
            YesPressed();
    }

/// <summary>
/// Assigns the press delegates.
/// </summary>
/// <param name='yesEvent'>
/// Yes event.
/// </param>
/// <param name='noEvent'>
/// No event.
/// </param>
/// <param name='userData'>
/// User data.
/// </param>
    protected void AssignPressDelegates(OnYesPressed yesEvent, OnNoPressed noEvent, object userData)
    {
        this.yesPressed = yesEvent;
        this.noPressed = noEvent;
        this.data = userData;
    }

/// <summary>
/// Yess the pressed.
/// </summary>
    protected virtual void YesPressed()
    {
        if (fired)
            return;
        this.fired = true;
        this.EnableColliders(false);
        if (null != this.yesPressed)
        {
            // The yes callback gets the nickname, not the userData.
            this.yesPressed(textFieldNickName);
        }
        this.control.Dismiss();
    }

/// <summary>
/// Nos the pressed.
/// </summary>
    protected virtual void NoPressed()
    {
        if (fired)
            return;
        this.fired = true;
        this.EnableColliders(false);
        if (null != this.noPressed)
        {
            this.noPressed(this.data);
        }
        this.control.Dismiss();
    }

/// <summary>
/// Enables the colliders.
/// </summary>
/// <param name='enable'>
/// Enable.
/// </param>
    private void EnableColliders(bool enable)
    {
        // Every entry in buttonColliders must be assigned.
        for (int i = 0; i < this.buttonColliders.Length; i++)
        {
            this.buttonColliders[i].enabled = enable;
        }
    }

/// <summary>
/// Called when [yes pressed].
/// </summary>
/// <param name='userData'>
/// User dat.
/// </param>
    public delegate void OnYesPressed(object userData);

/// <summary>
/// Called when [no pressed].
/// </summary>
/// <param name='userData'>
/// User dat.
/// </param>
    public delegate void OnNoPressed(object userData);
}
