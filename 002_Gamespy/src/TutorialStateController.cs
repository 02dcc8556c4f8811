using UnityEngine;

/// <summary>
/// A menu's tutorial hint. Each time the menu is entered the hint is brought in while the player
/// has still to complete the step it teaches, as the profile's tutorial flags tell, and put away
/// once they have.
/// </summary>
[AddComponentMenu("Scripts/UI/TutorialStateController")]
public class TutorialStateController : MonoBehaviour
{
	/// <summary>
	/// The tutorial steps the player data keeps a completed flag for.
	/// </summary>
	public enum TutorialStep
	{
		Mod,
		SwitchWeapon,
		FreeCrate,
		MissionBriefingBrotherhood,
		BrotherhoodHire,
		NextMission
	}

	public TutorialStep step;
	public ControlStateController hint;

	public void OnEnter()
	{
		if (hint == null)
		{
			return;
		}
		if (IsStepComplete())
		{
			hint.DismissImmediate();
		}
		else
		{
			hint.BringIn();
		}
	}

	private bool IsStepComplete()
	{
		PlayerData playerData = GameApp.Instance.ProfileManager.PlayerProfile.PlayerData;
		switch (step)
		{
		case TutorialStep.Mod:
			return playerData.TutorialCompleteMod;
		case TutorialStep.SwitchWeapon:
			return playerData.TutorialCompleteSwitchWeapon;
		case TutorialStep.FreeCrate:
			return playerData.TutorialCompleteFreeCrate;
		case TutorialStep.MissionBriefingBrotherhood:
			return playerData.TutorialCompleteMissionBriefingBrotherhood;
		case TutorialStep.BrotherhoodHire:
			return playerData.TutorialCompleteBrotherhoodHire;
		default:
			return playerData.TutorialCompleteNextMission;
		}
	}
}
