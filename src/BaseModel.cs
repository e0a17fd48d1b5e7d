/// <summary>
/// What every battle model has: hit points, the id of the player it belongs to, and whether it is
/// the authority's copy or a client copy.
/// </summary>
public class BaseModel
{
	public int currentHP;
	public long owner;
	public ModelMode workingMode = ModelMode.MasterServer;
}
