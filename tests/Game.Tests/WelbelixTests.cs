using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The WELBELIX wrappers over the native library's stand-in, called as the game calls them: the
/// profile's attributes saved, and loaded again once the library starts anew.
/// </summary>
public class WelbelixTests : World
{
	/// <summary>Drives the library and forwards its notifications, as GServeManager does.</summary>
	class Receiver : MonoBehaviour
	{
		void Update() { WELBELIX.Update(Time.deltaTime); }
		void HandleGeneralGserveMessage(string msg) { WELBELIXServerObject.ForwardNotification(msg); }
	}

	public WelbelixTests()
	{
		Spawn<Receiver>("GServeManager");
		Start();
	}

	public override void Dispose()
	{
		WELBELIX.Destroy();
		base.Dispose();
	}

	/// <summary>As GServeManager.Init and GServeUtil.RegisterCollections.</summary>
	static void Start()
	{
		WELBELIX.Init();
		WELBELIX.SetKey("com.zenmetor.gb2");
		WELBELIX.RegisterSummaryCollection("summary");
		WELBELIX.RegisterPrivateCollection("mission_progress");
		WELBELIX.CreateLocalUser();
		WELBELIX.SetDefaultNotificationReceiver("GServeManager");
	}

	[Fact]
	public void AttributesSavedAreThereAgainAfterTheLibraryIsStartedAnew()
	{
		WELBELIXLocalUser user = WELBELIX.LocalUser;
		Assert.False(user.IsAuthenticated());
		Assert.Equal(WELBELIXAttribute.ErrorCode.None, user.SetIntegerAttributeValue("Level", 12, "summary"));
		user.SetStringAttributeValue("BroCharacter", "Percy", "summary");

		// GServeManager.HandleReboot: Destroy, then Init again.
		WELBELIX.Destroy();
		Start();

		Assert.True(WELBELIX.LocalUser.InitializeAttributesFromStorage());
		long level = 0;
		Assert.Equal(WELBELIXAttribute.ErrorCode.None, WELBELIX.LocalUser.GetIntegerAttributeValue("Level", ref level, "summary"));
		Assert.Equal(12, level);
		Assert.Equal("Percy", WELBELIX.LocalUser.GetAttribute("BroCharacter", "summary").getVal_string());
		Assert.Equal(2u, WELBELIX.LocalUser.GetCollection("summary").GetAttributeCount());
	}
}
