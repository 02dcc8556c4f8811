using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The menus ask their questions through the popups queue: one popup on screen at a time, each answer reaching its handler.</summary>
public class MenuTests : World
{
	[Fact]
	public void QueuedQuestionsShowOneAtATimeAndEachAnswerReachesItsHandler()
	{
		PopupsQueueManager popups = Spawn<PopupsQueueManager>("PopupsQueueManager", m =>
			m.yesNoPopupPrefab = (GameObject)Resources.Load("Prefabs/Popups/YesNoPopup"));
		List<string> answers = new List<string>();
		YesNoPopup buy = popups.ShowYesNoPopup("Buy the rifle?", id => answers.Add("yes " + id), id => answers.Add("no " + id), "GUN_rifle_005");
		YesNoPopup sell = popups.ShowYesNoPopup("Sell the armor?", id => answers.Add("yes " + id), id => answers.Add("no " + id), "Armor_001");

		Engine.Run(3);
		Assert.Same(buy.GetComponent<ControlStateController>(), popups.GetActivePopup());
		Assert.Equal("Buy the rifle?", buy.MessageLabel);
		Assert.False(sell.gameObject.activeSelf);

		buy.transform.Find("Main/YesButton").gameObject.SendMessage("OnClick");
		Assert.True(Engine.RunUntil(() => buy == null && sell.gameObject.activeSelf, 30));
		Assert.Equal(new[] { "yes GUN_rifle_005" }, answers);

		// The back key answers No, for the popup on screen only.
		Input.QueueKeyUp(KeyCode.Escape);
		Assert.True(Engine.RunUntil(() => popups.IsEmpty(), 30));
		Assert.Equal(new[] { "yes GUN_rifle_005", "no Armor_001" }, answers);
	}
}
