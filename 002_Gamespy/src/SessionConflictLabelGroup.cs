using System;
using UnityEngine;

/// <summary>
/// The labels of one account's column on the session conflict screen.
/// </summary>
[Serializable]
public class SessionConflictLabelGroup
{
	public UILabel playerLevelLabel;
	public UILabel warbucksLabel;
	public UILabel xplodiumLabel;
	public UILabel deviceNameLabel;
	public UILabel lastPlayedLabel;
}
