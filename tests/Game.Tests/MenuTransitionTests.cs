/*
 * Checks that ControlStateController menus tween in and out, and that TimedCounter writes its
 * rising value into a UILabel. Each test spawns a component and steps the engine once so it
 * starts. It then drives frames with Engine.Run or RunUntil and checks state, position and label
 * text.
 */
using UnityEngine;
using Xunit;

/// <summary>Menus come in and go away through their ControlStateController and tweens; wrap-up counters count up on labels.</summary>
public class MenuTransitionTests : World
{
	[Fact]
	public void MenuBroughtInBecomesActiveAndDismissedOneIsSwitchedOff()
	{
		ControlStateController menu = Spawn<ControlStateController>("Menu", m =>
		{
			// The test expects this group-2 tween to play on BringIn, moving the menu from y -500
			// to the origin.
			TweenPosition bringIn = m.gameObject.AddComponent<TweenPosition>();
			bringIn.tweenGroup = 2;
			bringIn.from = new Vector3(0f, -500f, 0f);
			bringIn.duration = 0.5f;
			// The test expects this group-1 tween to play on Dismiss, leaving the menu at y 500.
			TweenPosition dismiss = m.gameObject.AddComponent<TweenPosition>();
			dismiss.tweenGroup = 1;
			dismiss.to = new Vector3(0f, 500f, 0f);
			dismiss.duration = 0.5f;
		});
		// After its first frame the controller is expected to have switched the menu off until it
		// is brought in.
		Engine.Step();
		Assert.False(menu.gameObject.activeSelf);

		menu.BringIn();
		Assert.Equal(ControlStateController.ControlState.BringIn, menu.State);
		Assert.True(Engine.RunUntil(() => menu.State == ControlStateController.ControlState.Active, 30));
		Assert.Equal(Vector3.zero, menu.transform.localPosition);

		menu.Dismiss();
		Assert.True(Engine.RunUntil(() => !menu.gameObject.activeSelf, 30));
		Assert.Equal(ControlStateController.ControlState.Inactive, menu.State);
		Assert.Equal(500f, menu.transform.localPosition.y);
	}

	[Fact]
	public void WrapUpCounterCountsUpOnItsLabelAndReportsDone()
	{
		TimedCounter counter = Spawn<TimedCounter>("KillsCounter", c => c.counterText = c.gameObject.AddComponent<UILabel>());
		Engine.Step();
		int done = 0;
		counter.InitCounter(0, 120, 1f, "{0} kills", c => done++);

		Engine.Run(15);
		// Partway through the one-second count, the value must be strictly between the ends, and
		// the label must show it through the format.
		Assert.InRange(counter.CurrentValue, 40, 80);
		Assert.Equal(counter.CurrentValue + " kills", counter.counterText.text);
		Assert.True(Engine.RunUntil(() => counter.Done, 30));
		// One more frame after Done, so the final value is on the label.
		Engine.Step();
		Assert.Equal("120 kills", counter.counterText.text);
		// The completion callback must run exactly once.
		Assert.Equal(1, done);
	}
}
