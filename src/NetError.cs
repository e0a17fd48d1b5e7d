/// <summary>
/// A network error: UISceneController shows it in a popup that reloads the game when closed.
/// Out-of-sync errors carry the server's response code (banned, other device, new rules...).
/// </summary>
public class NetError : CustomEvent
{
	public string error_msg;
	public bool isOutOfSync;
	public int response_code;

	public NetError()
	{
		type = EventManager.EventName.NetError;
		error_msg = string.Empty;
	}
}
