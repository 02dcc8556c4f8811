using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The GameSpy SDK sample scripts, run as Unity runs them, against the GameSpy stand-in: what they
/// report through Debug.Log. A sample's placeholder values are replaced, as its comments ask, only
/// where it names an account or id that a test has to make first.
/// </summary>
public class GamespyTests : World
{
	readonly List<string> log = new List<string>();

	public GamespyTests()
	{
		UnityEngine.Debug.Writer = log.Add;
	}

	public override void Dispose()
	{
		UnityEngine.Debug.Writer = Console.WriteLine;
		base.Dispose();
	}

	bool Logged(string text)
	{
		return log.Exists(line => line.Contains(text));
	}

	/// <summary>Runs a sample until it logs the text.</summary>
	T Run<T>(string expected, Action<T> setup = null) where T : MonoBehaviour
	{
		log.Clear();
		T sample = Spawn<T>(typeof(T).Name, setup);
		Assert.True(Engine.RunUntil(() => Logged(expected), 300), typeof(T).Name + " logged:\n" + string.Join("\n", log));
		return sample;
	}

	/// <summary>Runs a sample whose id a test gives it once its Start has set the placeholder.</summary>
	T Run<T>(string expected, string field, object value) where T : MonoBehaviour
	{
		log.Clear();
		T sample = Spawn<T>(typeof(T).Name);
		Engine.Step();
		Set(sample, field, value);
		Assert.True(Engine.RunUntil(() => Logged(expected), 300), typeof(T).Name + " logged:\n" + string.Join("\n", log));
		return sample;
	}

	static void Set(object sample, string field, object value)
	{
		sample.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);
	}

	/// <summary>The CreateUser sample, with the nick put in its field.</summary>
	void CreateAccount(string nick)
	{
		Run<CreateUser>("Success - user has been created.", c => Set(c, "uniqueNick", nick));
	}

	[Fact]
	public void AccountSignsInOnlyOnceCreated()
	{
		Run<AuthenticateUser>("Authentication Failed: UserNotFound");
		CreateAccount("sampleuser");
		Run<AuthenticateUser>("Success - user authenticated. ProfileId = 1");
		Run<CreateUser>("Create User Failed: UniqueNickInUse", c => Set(c, "uniqueNick", "sampleuser"));
	}

	[Fact]
	public void RecordIsCreatedFoundByFilterUpdatedAndDeleted()
	{
		CreateAccount("sakecreatedelete");
		CreateAccount("sampleplayer");
		CreateDeleteSakeRecord creator = Run<CreateDeleteSakeRecord>("Success - Record Created. RecordId = 1");
		creator.enabled = false;

		Run<SearchForSakeRecords>("Success - Records retrieved:");
		Assert.True(Logged("PlayerName: sakecreatedelete\nLevel: 10\nClass: Paladin\nLocation: Riften\n"));
		Run<UpdateSakeRecord>("Update Record Failed: RecordNotFound");
		Run<UpdateSakeRecord>("Success - Record Updated.", "updateRecordId", 1);
		Run<SearchForSakeRecords>("Success - Records retrieved:");
		Assert.True(Logged("PlayerName: sakecreatedelete\nLevel: 3\nClass: Rogue\nLocation: Winterhold\n"));

		log.Clear();
		creator.enabled = true;
		Assert.True(Engine.RunUntil(() => Logged("Success - Record deleted."), 30));
		Run<SearchForSakeRecords>("Success - Records retrieved:");
		Assert.False(Logged("PlayerName:"));
	}

	[Fact]
	public void UploadedFileDownloadsAgain()
	{
		CreateAccount("sampleplayer");
		CreateAccount("saketest");
		Run<UploadFile>("File ID: 1");
		Run<DownloadFile>("Download File Failed: FileNotFound");
		Run<DownloadFile>("Success - file downloaded!", "fileID", "1");
		Assert.True(Logged("Byte Array: " + string.Concat(System.Linq.Enumerable.Repeat("BAADD00DDEADBEEF", 8))));
	}

	[Fact]
	public void ListedHostIsFoundBySearch()
	{
		CreateAccount("saketest");
		CreateAccount("sampleplayer");
		Run<HostMatchmakingSession>("We are now listed on the GameSpy matchmaking backend");
		Run<SearchMatchmakingHosts>("Done Searching.");
		Assert.True(Logged("  1: C# GameSpy Sample\n"));
		Assert.True(Logged("    Mapname: towermap\n"));
	}
}
