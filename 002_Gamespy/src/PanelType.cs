/// <summary>
/// The tab the armory menu is showing.
/// </summary>
public enum PanelType
{
	GunsTab,
	ArmorTab,
	AttachmentsTab,
	StoreTab
}
