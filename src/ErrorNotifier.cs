using UnityEngine;

/// <summary>
/// Reports content errors found while playing (customizer changes for unknown definitions, jumps
/// without an event type) to the log.
/// </summary>
public class ErrorNotifier
{
	public void Customizer_NoDefinitionFound(string _definitionId)
	{
		Debug.LogError("[ErrorNotifier] Customizer: no definition " + _definitionId);
	}

	public void Customizer_NoAttributeFound(string _definitionId, string _attributeId)
	{
		Debug.LogError("[ErrorNotifier] Customizer: definition " + _definitionId + " has no attribute " + _attributeId);
	}

	public void Pve_onJumpEventTypeIsNull(string _nodeFromSku, string _nodeToSku)
	{
		Debug.LogError("[ErrorNotifier] PvE: jump from " + _nodeFromSku + " to " + _nodeToSku + " has no event type");
	}

	/// <summary>
	/// Whether play goes on past a reported error with a stand-in value; always, so the player is
	/// not stuck.
	/// </summary>
	public bool CanAnErrorBeCorrected()
	{
		return true;
	}
}
