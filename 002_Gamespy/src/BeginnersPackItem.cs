/*
 * Shows the beginner's pack tile: it appears at once if a control is assigned, refreshes its
 * countdown every frame while the pack is available, and on press opens the pack popup through
 * ShellManager when both the manager and its popup manager exist.
 */
using UnityEngine;

public class BeginnersPackItem : MonoBehaviour 
{
	public UILabel timerLabel;

	public ControlStateController control;
	public GameObject mainRoot;


    private PopupsQueueManager popupsManager;
    private SpecialsManager specialsManager;

    private void Awake()
    {
        specialsManager = GameApp.Instance.SpecialsManager;
        if (control != null)
        {
            control.BringInImmediate();
        }
    }

    private void Update()
    {
        if (specialsManager.beginnersPackAvailable && timerLabel != null)
        {
            timerLabel.text = specialsManager.GetTimeString(specialsManager.GetBeginnersPackRemainingSec());
        }
    }

	private void ItemPressed() 
	{
		if (SingletonMonoBehavior<ShellManager>.Instance != null
			&& SingletonMonoBehavior<ShellManager>.Instance.popupManager != null) 
		{
			SingletonMonoBehavior<ShellManager>.Instance.popupManager.ShowBeginnersPackPopup();
		}
	}
}
