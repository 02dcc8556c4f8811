using System;
using System.IO;
using System.Xml.Serialization;

using Random = UnityEngine.Random;

using ZipMemoryStream = System.IO.MemoryStream;



/// <summary>
/// Base for scene components that need a call when a mission starts. Each subclass supplies
/// OnMissionStart.
/// </summary>
[UnityEngine.AddComponentMenu("")] // Hide this class from the AddComponent menu
public abstract class MissionStartupObjectInterface : UnityEngine.MonoBehaviour
{
    public abstract void OnMissionStart();
}
