// Stands in for GameSpy's account servers: profiles with a unique nick in a partner's namespace,
// an e-mail and a password (kept as a salted hash), created on request and signed in with the
// password they were created with.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Gamespy.Auth;
using Gamespy.Common;

namespace Gamespy.Net
{
	internal static class AccountServer
	{
		internal const int MaxNickLength = 20;
		internal const int MaxPasswordLength = 25;
		const string File = "accounts.json";

		internal sealed class Profile
		{
			public int ProfileId;
			public int PartnerCode;
			public int NamespaceId;
			public string UniqueNick;
			public string Email;
			public string Salt;
			public string PasswordHash;
		}

		internal sealed class Data
		{
			public int NextProfileId = 1;
			public List<Profile> Profiles = new List<Profile>();
		}

		/// <summary>
		/// A nick is 1 to 20 printable ASCII characters (space included) with no backslash or comma,
		/// and does not start with '@', '+', '#' or ':'.
		/// </summary>
		internal static bool IsValidNick(string nick)
		{
			if (string.IsNullOrEmpty(nick) || nick.Length > MaxNickLength || "@+#:".IndexOf(nick[0]) >= 0)
				return false;
			foreach (char c in nick)
				if (c < 32 || c > 126 || c == '\\' || c == ',')
					return false;
			return true;
		}

		static Profile Find(Data data, int partnerCode, int namespaceId, string nick)
		{
			return data.Profiles.Find(p => p.PartnerCode == partnerCode && p.NamespaceId == namespaceId
				&& string.Equals(p.UniqueNick, nick, StringComparison.OrdinalIgnoreCase));
		}

		static string Hash(string salt, string password)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));
		}

		internal static Result Create(int partnerCode, int namespaceId, string email, string nick, string password, out string message)
		{
			message = "";
			if (string.IsNullOrEmpty(email) || email.IndexOf('@') <= 0)
			{
				message = "The e-mail address '" + email + "' is not valid.";
				return Result.InvalidEmail;
			}
			if (!IsValidNick(nick))
			{
				message = "The nick '" + nick + "' is not valid.";
				return Result.InvalidProfile;
			}
			if (string.IsNullOrEmpty(password) || password.Length > MaxPasswordLength)
			{
				message = "A password must have 1 to " + MaxPasswordLength + " characters.";
				return Result.InvalidPassword;
			}
			string taken = null;
			Result result = Backend.Change<Data, Result>(File, data =>
			{
				if (Find(data, partnerCode, namespaceId, nick) != null)
				{
					taken = "The nick '" + nick + "' is already in use.";
					return Result.UniqueNickInUse;
				}
				string salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
				data.Profiles.Add(new Profile
				{
					ProfileId = data.NextProfileId++,
					PartnerCode = partnerCode,
					NamespaceId = namespaceId,
					UniqueNick = nick,
					Email = email,
					Salt = salt,
					PasswordHash = Hash(salt, password),
				});
				return Result.NoError;
			});
			if (taken != null)
				message = taken;
			return result;
		}

		internal static Result Authenticate(string gameName, int partnerCode, int namespaceId, string nick, string password, out AuthSecurityToken token, out string message)
		{
			token = null;
			message = "";
			if (!IsValidNick(nick))
			{
				message = "The nick '" + nick + "' is not valid.";
				return Result.InvalidProfile;
			}
			Profile profile = Backend.Read<Data, Profile>(File, data => Find(data, partnerCode, namespaceId, nick));
			if (profile == null)
			{
				message = "No profile has the nick '" + nick + "' in namespace " + namespaceId + ".";
				return Result.UserNotFound;
			}
			if (password == null || Hash(profile.Salt, password) != profile.PasswordHash)
			{
				message = "The password is not the one of '" + nick + "'.";
				return Result.InvalidPassword;
			}
			token = new AuthSecurityToken(gameName, profile.ProfileId, profile.UniqueNick);
			return Result.NoError;
		}
	}
}
