// Stands in for the GameSpy SDK's Gamespy.MetricsAndRankings namespace (the stats service): a game
// session a host creates, that each player joins for a connection id, and to which a player
// submits the match's keys and the players' keys. Sessions and their reports are kept in the
// server's data files (see Backend.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gamespy.Auth;
using Gamespy.Common;
using Gamespy.Net;

namespace Gamespy.MetricsAndRankings
{
	public class GameSession
	{
		public enum DataType
		{
			String,
			Int64,
			Int32,
			Int16,
		}

		public enum MatchResult
		{
			None,
		}

		/// <summary>A stat, by the id the game's ruleset gives it.</summary>
		public class Key
		{
			public Key(int id, DataType type, string value)
			{
				this.id = id;
				this.type = type;
				this.value = value;
			}

			public int id;
			public DataType type;
			public string value;
		}

		/// <summary>One player's stats in a report; connectionId is the one the player's Join got.</summary>
		public class PlayerData
		{
			public PlayerData(List<Key> keys, MatchResult result, string name)
			{
				this.keys = keys;
				this.result = result;
				this.name = name;
			}

			public List<Key> keys;
			public MatchResult result;
			public string name;
			public string connectionId;
		}

		readonly AuthSecurityToken token;
		readonly int rulesetVersion;
		readonly Requests requests = new Requests();
		string joinedSession;

		public GameSession(AuthSecurityToken token, int rulesetVersion)
		{
			this.token = token;
			this.rulesetVersion = rulesetVersion;
		}

		public Result Result { get; private set; }
		public string ResultMessage { get; private set; }
		public string Create_SessionId { get; private set; }
		public string Join_ConnectionId { get; private set; }

		public RequestState Create()
		{
			bool done = requests.Poll("Create", () =>
			{
				string id, message;
				Result = SessionServer.Create(token, rulesetVersion, out id, out message);
				ResultMessage = message;
				Create_SessionId = id;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}

		public RequestState Join(string sessionId)
		{
			bool done = requests.Poll("Join", () =>
			{
				string id, message;
				Result = SessionServer.Join(token, sessionId, out id, out message);
				ResultMessage = message;
				Join_ConnectionId = id;
				if (Result == Result.NoError)
					joinedSession = sessionId;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}

		/// <summary>Reports the match to the session this player joined.</summary>
		public RequestState Submit(List<Key> keys, List<PlayerData> players)
		{
			bool done = requests.Poll("Submit", () =>
			{
				string message;
				Result = SessionServer.Submit(token, joinedSession, Join_ConnectionId, keys, players, out message);
				ResultMessage = message;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}
	}
}

namespace Gamespy.Net
{
	using Gamespy.MetricsAndRankings;

	internal static class SessionServer
	{
		internal sealed class StoredKey
		{
			public int Id;
			public GameSession.DataType Type;
			public string Value;
		}

		internal sealed class StoredPlayer
		{
			public string ConnectionId;
			public GameSession.MatchResult Result;
			public string Name;
			public List<StoredKey> Keys = new List<StoredKey>();
		}

		internal sealed class Report
		{
			public int ByProfileId;
			public string ConnectionId;
			public List<StoredKey> Keys = new List<StoredKey>();
			public List<StoredPlayer> Players = new List<StoredPlayer>();
		}

		internal sealed class Connection
		{
			public string Id;
			public int ProfileId;
		}

		internal sealed class Session
		{
			public string Id;
			public int HostProfileId;
			public int RulesetVersion;
			public List<Connection> Connections = new List<Connection>();
			public List<Report> Reports = new List<Report>();
		}

		internal sealed class Sessions
		{
			public List<Session> List = new List<Session>();
		}

		static string FileOf(AuthSecurityToken token)
		{
			return Path.Combine("sessions", Backend.SafeName(token.GameName) + ".json");
		}

		static bool Check(AuthSecurityToken token, out Result result, out string message)
		{
			result = Result.NoError;
			message = "";
			if (token == null)
			{
				result = Result.NotAuthenticated;
				message = "The request was made without a security token; sign in first.";
			}
			return result == Result.NoError;
		}

		static List<StoredKey> Keys(List<GameSession.Key> keys)
		{
			return keys == null ? new List<StoredKey>() : keys.Where(k => k != null).Select(k => new StoredKey { Id = k.id, Type = k.type, Value = k.value }).ToList();
		}

		internal static Result Create(AuthSecurityToken token, int rulesetVersion, out string sessionId, out string message)
		{
			sessionId = null;
			Result result;
			if (!Check(token, out result, out message))
				return result;
			string id = Guid.NewGuid().ToString("N");
			Backend.Change<Sessions, bool>(FileOf(token), s =>
			{
				s.List.Add(new Session { Id = id, HostProfileId = token.ProfileId, RulesetVersion = rulesetVersion });
				return true;
			});
			sessionId = id;
			return Result.NoError;
		}

		internal static Result Join(AuthSecurityToken token, string sessionId, out string connectionId, out string message)
		{
			connectionId = null;
			Result result;
			if (!Check(token, out result, out message))
				return result;
			string id = Guid.NewGuid().ToString("N");
			bool found = Backend.Change<Sessions, bool>(FileOf(token), s =>
			{
				Session session = s.List.Find(x => x.Id == sessionId);
				if (session == null)
					return false;
				session.Connections.Add(new Connection { Id = id, ProfileId = token.ProfileId });
				return true;
			});
			if (!found)
			{
				message = "No game session has the id '" + sessionId + "'.";
				return Result.SessionNotFound;
			}
			connectionId = id;
			return Result.NoError;
		}

		internal static Result Submit(AuthSecurityToken token, string sessionId, string connectionId, List<GameSession.Key> keys, List<GameSession.PlayerData> players, out string message)
		{
			Result result;
			if (!Check(token, out result, out message))
				return result;
			if (string.IsNullOrEmpty(sessionId))
			{
				message = "This player has joined no game session.";
				return Result.SessionNotJoined;
			}
			Report report = new Report { ByProfileId = token.ProfileId, ConnectionId = connectionId, Keys = Keys(keys) };
			if (players != null)
				foreach (GameSession.PlayerData p in players)
					if (p != null)
						report.Players.Add(new StoredPlayer { ConnectionId = p.connectionId, Result = p.result, Name = p.name, Keys = Keys(p.keys) });
			bool found = Backend.Change<Sessions, bool>(FileOf(token), s =>
			{
				Session session = s.List.Find(x => x.Id == sessionId);
				if (session == null)
					return false;
				session.Reports.Add(report);
				return true;
			});
			if (!found)
			{
				message = "No game session has the id '" + sessionId + "'.";
				return Result.SessionNotFound;
			}
			return Result.NoError;
		}
	}
}
