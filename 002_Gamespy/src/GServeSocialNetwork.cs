/// <summary>
/// One social network that GServeManager logs the local user into through WELBELIX: anonymous,
/// GameSpy, Game Center or Facebook.
/// </summary>
public interface GServeSocialNetwork
{
	int GetNetworkId();
	bool HasNetworkId(int snType);
	void Destroy();
	bool IsLoggedIn();
	bool IsAssociatedWithLocalUser();
	string GetAlias();
	string GetAliasForConflict();
	void Login(bool ignoreState);
	void Logout();
	void ReceiveNotifyUserLogin(bool success);
	bool Relogin();
	bool OkToShowAds();
}
