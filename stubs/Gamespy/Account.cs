// Stands in for the GameSpy SDK's Gamespy.Authentication.Account: creating a profile and signing
// in to it, each a request the caller polls until it reads Complete (see Backend.cs).
using Gamespy.Auth;
using Gamespy.Common;
using Gamespy.Net;

namespace Gamespy.Authentication
{
	public class Account
	{
		/// <summary>The results a sign-in can end with, by name.</summary>
		public static class AuthenticateResult
		{
			public const Result Success = Result.NoError;
			public const Result UserNotFound = Result.UserNotFound;
			public const Result InvalidProfile = Result.InvalidProfile;
			public const Result InvalidPassword = Result.InvalidPassword;
			public const Result InvalidGameCredentials = Result.InvalidGameCredentials;
		}

		/// <summary>The results a profile creation can end with, by name.</summary>
		public static class CreateResult
		{
			public const Result Success = Result.NoError;
		}

		readonly Requests requests = new Requests();
		string gameName;
		string secretKey;
		string accessKey;

		public Result Authenticate_Result { get; private set; }
		public int Authenticate_ProfileId { get; private set; }
		public Result Create_Result { get; private set; }
		public AuthSecurityToken SecurityToken { get; private set; }
		/// <summary>Details of the last request that failed; empty after one that succeeded.</summary>
		public string ResultMessage { get; private set; }

		public void SetGameCredentials(string gameName, int gameId, string secretKey, string accessKey)
		{
			this.gameName = gameName;
			this.secretKey = secretKey;
			this.accessKey = accessKey;
		}

		bool HasCredentials(out string message)
		{
			message = "";
			if (string.IsNullOrEmpty(gameName) || string.IsNullOrEmpty(secretKey) || string.IsNullOrEmpty(accessKey))
			{
				message = "SetGameCredentials was not given a game name, secret key and access key.";
				return false;
			}
			return true;
		}

		public RequestState Authenticate(int partnerCode, int namespaceId, string uniqueNick, string password)
		{
			string game = gameName;
			bool done = requests.Poll("Authenticate", () =>
			{
				string message;
				AuthSecurityToken token = null;
				Result result = HasCredentials(out message)
					? AccountServer.Authenticate(game, partnerCode, namespaceId, uniqueNick, password, out token, out message)
					: Result.InvalidGameCredentials;
				Authenticate_Result = result;
				SecurityToken = token;
				Authenticate_ProfileId = token == null ? 0 : token.ProfileId;
				ResultMessage = message;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}

		public RequestState Create(int partnerCode, int namespaceId, string email, string uniqueNick, string password)
		{
			bool done = requests.Poll("Create", () =>
			{
				string message;
				Create_Result = HasCredentials(out message)
					? AccountServer.Create(partnerCode, namespaceId, email, uniqueNick, password, out message)
					: Result.InvalidGameCredentials;
				ResultMessage = message;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}
	}
}
