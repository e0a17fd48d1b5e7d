using UnityEngine;

/// <summary>
/// A message that tells how to unlock what the hangar shows; only the latest one stays, and
/// changing ship removes it.
/// </summary>
public class MessageToUnlock : MonoBehaviour
{
	private static MessageToUnlock previousMessage;

	void Awake()
	{
		RemovePreviousMessage();
		previousMessage = this;
	}

	public static void RemovePreviousMessage()
	{
		if(previousMessage != null)
		{
			Destroy(previousMessage.gameObject);
		}
		previousMessage = null;
	}
}
