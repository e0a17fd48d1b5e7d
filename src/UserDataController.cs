/// <summary>
/// Holds the player's UserData for InstanceManager, which creates both together; reading UserData
/// here never creates one. Destroy lets it go.
/// </summary>
public class UserDataController
{
	private UserData userData;

	public UserData UserData
	{
		get
		{
			return userData;
		}
		set
		{
			userData = value;
		}
	}

	public void Destroy()
	{
		userData = null;
	}
}
