/// <summary>
/// The authority that decides a fight: it receives the rooms players want to activate and tells
/// the scene manager what happened. RealTimeAuthorizationService asks the game server;
/// OfflineAuthorizationService decides locally.
/// </summary>
public abstract class AuthorizationService
{
	protected SceneManager sceneManager;

	public void SetSceneManager(SceneManager _sceneManager)
	{
		sceneManager = _sceneManager;
	}

	public abstract void StartService();
	public abstract void StopService();
	public abstract void Update(float deltaTime);

	/// <summary>
	/// The scene has both ships and waits for the fight to start.
	/// </summary>
	public abstract void SceneReady();
	public abstract void ActivateRoom(long owner, int index);
	public abstract void ActivateRoomOn(long owner, int index, long otherOwner, int otherIndex);
	public abstract void AuthEndGame(long winner);
	public abstract void Retreat(long owner);
	public abstract void SendError(long owner);

	/// <summary>
	/// Debug: ends the fight with the given winner. Only a local authority can do it.
	/// </summary>
	public virtual void CheatWin(long owner)
	{
	}

	/// <summary>
	/// Tells the authority how a player's ship starts the fight. A remote authority already knows.
	/// </summary>
	public virtual void ComunicateConfiguration(long owner, ShipModel ship)
	{
	}
}
