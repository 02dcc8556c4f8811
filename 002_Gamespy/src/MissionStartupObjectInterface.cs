using System;
using System.IO;
using System.Xml.Serialization;

using Random = UnityEngine.Random;

using ZipMemoryStream = System.IO.MemoryStream;

using Error = MissionLoadError.Error;
using Warning = MissionLoadError.Warning;

using ProcessMethod = MissionLootTable.ProcessMethod;
using DropMethod = MissionLootTable.LootTable.DropMethod;

/// <summary>
/// Base for scene components that need a call when a mission starts. Each subclass supplies
/// OnMissionStart.
/// </summary>
[UnityEngine.AddComponentMenu("")] // Hide this class from the AddComponent menu
public abstract class MissionStartupObjectInterface : UnityEngine.MonoBehaviour
{
    public abstract void OnMissionStart();
}
