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
	public void AGiftSentArrivesInTheQueueAndIsAcknowledged()
	{
		WELBELIXLocalUser user = WELBELIX.LocalUser;
		int network = WELBELIXPlatform.addSocialInterface(WELBELIXPlatform.createSocialInterface("ZENMETOR_ANONYMOUS", true));
		bool loggedIn = false;
		user.RegisterDelegateForNotification((WELBELIXLocalUser u, WELBELIXServerObject.ErrorCode code, int snType) => loggedIn = code == WELBELIXServerObject.ErrorCode.SUCCESS, "ReceiveNotifyUserLogin");
		Assert.Equal(WELBELIXServerObject.ErrorCode.Pending, user.Login(network));
		Assert.True(Engine.RunUntil(() => loggedIn, 5));

		WELBELIXMessageQueue queue = WELBELIX.CreateMessageQueue("Game", 43, "Avatar", user.GetAvatarID());
		user.SetMessageQueue(queue);
		int received = 0, sent = 0;
		queue.RegisterDelegateForNotification((q, n) => received = n, "ReceiveNotifyMessagesReceived");
		queue.RegisterDelegateForNotification((q, n) => sent = n, "ReceiveNotifyOutgoingMessagesSent");
		WELBELIX.SetMessagePollPeriod(1000);
		user.SendSoftCurrency("A gift", 100, 3600, null);
		Assert.True(Engine.RunUntil(() => received == 1, 100));

		// As ProfileManager.ProcessGServeMessage.
		WELBELIXMessage message = user.GetMessageQueue().GetMessageByIndex(0);
		Assert.Equal(WELBELIXMessage.TargetLayerType.PluginOnly, message.GetTargetLayer());
		Assert.Equal(100, ((WELBELIXMessageAward)message).GetAward().GetSoftCurrency());
		message.Ack();
		Assert.Equal(0, queue.GetNumMessagesToProcess());
		Assert.True(Engine.RunUntil(() => sent == 1, 100));
		Assert.Null(queue.GetMessageByIndex(0));
	}

	[Fact]
	public void ATournamentManagerListsWhatItsQualificationParameterAllows()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		File.WriteAllLines(Path.Combine(Application.persistentDataPath, "ngserv", "ngserv_tournaments.txt"), new[]
		{
			"Veterans|x|10|99|" + (now - 60000) + "|" + (now + 3600000) + "|" + (now - 60000) + "|" + (now + 7200000) + "|1|2|8",
			"Rookies|x|1|9|" + (now - 60000) + "|" + (now + 3600000) + "|" + (now - 60000) + "|" + (now + 7200000) + "|1|2|8",
		});

		// As ProfileManager.LoadProfile, with the player's level.
		WELBELIXTournamentManager manager = WELBELIXTournamentManager.Create(WELBELIX.LocalUser);
		manager.SetQualificationParameter("x", 12);
		manager.UpdateTournamentListFromServer();
		bool read = false;
		manager.RegisterDelegateForNotification(delegate(WELBELIXServerObject srcObject)
		{
			read = ((WELBELIXTournamentManager)srcObject).GetLastReadStatus() == WELBELIXServerObject.ErrorCode.SUCCESS;
		}, "ReceiveNotifyObjectFinishedGetFromServer");
		Assert.True(Engine.RunUntil(() => read, 5));

		Assert.Equal(1, manager.GetNumAvailableTournaments());
		Assert.Equal("Veterans", manager.GetAvailableTournament(0).GetName());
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
