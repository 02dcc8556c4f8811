using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The test harness scripts, run alone on one object as Unity runs a script placed in a scene, and
/// pressed as a tester presses their IMGUI controls.
/// </summary>
public class HarnessTests : World
{
	[Fact]
	public void TheGiftTabListsAGiftSentToTheUserAndAcksIt()
	{
		Spawn<TESTGServer>("TESTGServer");
		GUI.Press("Login GameCenter");
		Assert.True(Engine.RunUntil(() => WELBELIX.LocalUser.GetMessageQueue() != null, 30));
		WELBELIX.LocalUser.SendSoftCurrency("Test Gift", 100, 24 * 3600, null);

		// The queue's next poll, every 10 seconds, brings it; the tab shows it as a row of the
		// sender's nick and the text, which the tester presses to accept it.
		WELBELIXMessageQueue queue = WELBELIX.LocalUser.GetMessageQueue();
		Assert.True(Engine.RunUntil(() => queue.GetNumMessagesToProcess() == 1, 30 * 11));
		GUI.Press("Gift/Message");
		GUI.Press("[" + queue.GetMessageByIndex(0).GetSender().GetNickName() + "]Test Gift");
		Assert.True(Engine.RunUntil(() => queue.GetNumMessagesToProcess() == 0, 5));
	}

	/// <summary>
	/// The Friends tab's load of the selected friends' data ends with the alert of its completion
	/// delegate, on the list that loads, after which the button loads again.
	/// </summary>
	[Fact]
	public void TheFriendsTabsLoadOfTheSelectedFriendsDataReportsItsEnd()
	{
		Spawn<TESTGServer>("TESTGServer");
		GUI.Press("Login GameCenter");
		Assert.True(Engine.RunUntil(() => WELBELIX.LocalUser.GetMessageQueue() != null, 30));
		List<string> log = new List<string>();
		Action<string> writer = UnityEngine.Debug.Writer;
		UnityEngine.Debug.Writer = line => { log.Add(line); writer(line); };
		try
		{
			GUI.Press("Friends");
			for (int load = 1; load <= 2; load++)
			{
				GUI.Press("Load All Selected Friends Data");
				Assert.True(Engine.RunUntil(() => log.Count(line => line.StartsWith(" ***In notification delegate method***")) == load, 5));
			}
		}
		finally
		{
			UnityEngine.Debug.Writer = writer;
		}
	}
}
