// Stands in for GameSpy's cloud-file servers: each game's files, numbered in the order they were
// uploaded, and downloaded again by that number.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Gamespy.Auth;
using Gamespy.Common;

namespace Gamespy.Net
{
	internal static class FileServer
	{
		internal sealed class StoredFile
		{
			public int Id;
			public int OwnerId;
			public int Size;
		}

		internal sealed class Index
		{
			public int NextId = 1;
			public List<StoredFile> Files = new List<StoredFile>();
		}

		static string FolderOf(AuthSecurityToken token)
		{
			return Path.Combine("files", Backend.SafeName(token.GameName));
		}

		internal static Result Upload(AuthSecurityToken token, byte[] data, out string fileId, out string message)
		{
			fileId = null;
			message = "";
			if (token == null)
			{
				message = "The request was made without a security token; sign in first.";
				return Result.NotAuthenticated;
			}
			if (data == null)
			{
				message = "No file data was given.";
				return Result.InvalidParameters;
			}
			string folder = FolderOf(token);
			int id = Backend.Change<Index, int>(Path.Combine(folder, "index.json"), index =>
			{
				StoredFile file = new StoredFile { Id = index.NextId++, OwnerId = token.ProfileId, Size = data.Length };
				Directory.CreateDirectory(Path.Combine(Backend.Folder, folder));
				File.WriteAllBytes(Path.Combine(Backend.Folder, folder, file.Id + ".bin"), data);
				index.Files.Add(file);
				return file.Id;
			});
			fileId = id.ToString(CultureInfo.InvariantCulture);
			return Result.NoError;
		}

		internal static Result Download(AuthSecurityToken token, string fileId, out byte[] data, out string message)
		{
			data = null;
			message = "";
			if (token == null)
			{
				message = "The request was made without a security token; sign in first.";
				return Result.NotAuthenticated;
			}
			int id;
			string folder = FolderOf(token);
			byte[] read = null;
			if (int.TryParse(fileId, NumberStyles.None, CultureInfo.InvariantCulture, out id))
				read = Backend.Read<Index, byte[]>(Path.Combine(folder, "index.json"), index =>
					index.Files.Exists(f => f.Id == id) ? File.ReadAllBytes(Path.Combine(Backend.Folder, folder, id + ".bin")) : null);
			if (read == null)
			{
				message = "No file has the id '" + fileId + "'.";
				return Result.FileNotFound;
			}
			data = read;
			return Result.NoError;
		}
	}
}
