/// <summary>
/// A button of the game's newer screens (upgrade panel, leagues); it works as a VALLARAButton.
/// </summary>
public class UBIButton : VALLARAButton
{
}
