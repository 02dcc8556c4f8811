using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The WELBELIX wrappers over the native library's stand-in, called as the game calls them: the
/// platform calls the game makes, and the profile saved and loaded locally and to the cloud.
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

	[Fact]
	public void ADigestTestsTrueForTheSameDataAndFalseForChangedData()
	{
		// As BundleVersioning.SaveToDisk, then LoadFromDisk on a later run.
		string path = Path.Combine(Application.temporaryCachePath, "VersionDigest.txt");
		bool existed = false, valid = false;
		byte[] data = Encoding.ASCII.GetBytes("{\"Data\":{\"source\":\"remote\",\"version\":3}}");
		WELBELIXTamperPrevention store = WELBELIXTamperPrevention.Create(path, ref existed, ref valid);
		store.SetDigestForKey("BundleVersionIntegrity", data, data.Length);
		Assert.True(store.Persist());

		store = WELBELIXTamperPrevention.Create(path, ref existed, ref valid);
		Assert.True(existed && valid);
		Assert.True(store.TestDigestForKey("BundleVersionIntegrity", data, data.Length));
		byte[] changed = Encoding.ASCII.GetBytes("{\"Data\":{\"source\":\"remote\",\"version\":4}}");
		Assert.False(store.TestDigestForKey("BundleVersionIntegrity", changed, changed.Length));
	}

	[Fact]
	public void AnAttributeThatIsNotThereIsReportedAsNotFound()
	{
		WELBELIXLocalUser user = WELBELIX.LocalUser;
		user.SetIntegerAttributeValue("Level", 3, "summary");
		long value = 7;
		Assert.Equal(WELBELIXAttribute.ErrorCode.AttributeNotFound, user.GetIntegerAttributeValue("Version", ref value, "summary"));
		Assert.Equal(7, value);
		Assert.Null(user.GetAttribute("Version", "summary"));
		Assert.Null(user.GetCollection("mission_progress"));
	}
}
