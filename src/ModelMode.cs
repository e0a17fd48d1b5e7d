/// <summary>
/// Who owns a battle model: the authority that decides the fight (caps and floors apply), or a
/// client copy that only mirrors what the authority reports.
/// </summary>
public enum ModelMode
{
	MasterServer,
	Client
}
