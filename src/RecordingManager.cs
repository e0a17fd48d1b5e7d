/*
 * A single shared instance is created the first time the class is used, and it ties screen
 * recording to the fight lifecycle. When it is created, it registers for five fight events and for
 * the recorder's ready callback. The ready callback is the only place that turns recording on.
 * While sharing is enabled in config, a fight start sets a thumbnail target texture and starts
 * recording. A fight end takes a thumbnail and stops recording four seconds later through a
 * coroutine. A network error stops any recording at once.
 */
using UnityEngine;
using System.Collections;

public sealed class RecordingManager : EventListener
{
	/// <summary>
	/// Built once by the static constructor, so the event subscriptions in Initialize happen the
	/// first time any member of the class is touched.
	/// </summary>
	private static readonly RecordingManager instance;
	
	private bool isRecordingEnabled;
	private Texture2D thumbnailTexture;
	
	private RecordingManager()
	{
		isRecordingEnabled = false;
		Initialize();
	}

	static RecordingManager()
	{
		instance = new RecordingManager();
	}

	
	public bool IsRecordingEnabled
	{	get{ return isRecordingEnabled; } 
	}
	
	public static RecordingManager Instance
	{
		get { return instance; }
	}

	private void Initialize()
	{
		Debug.Log("[EveryPlay] EveryPlay is supported: " + Everyplay.IsSupported());
		Debug.Log("[EveryPlay] EveryPlay is RECORDING supported: " + Everyplay.IsRecordingSupported());
		
		EventManager e = EventManager.Instance;
		if (e != null)
		{
			e.AddEventListener(EventManager.EventName.StartFight, this, false);
			e.AddEventListener(EventManager.EventName.EndFight, this, false);
			e.AddEventListener(EventManager.EventName.PauseFight, this, false);
			e.AddEventListener(EventManager.EventName.ResumeFight, this, false);
			e.AddEventListener(EventManager.EventName.NetError, this, false);
		}
		
		// IsRecordingEnabled stays false until this callback fires with true.
		Everyplay.ReadyForRecording += OnReadyForRecording;
	}

	/// <summary>
	/// Unregisters the same five event names that Initialize added, so fight events stop reaching
	/// the shared instance.
	/// </summary>
	public void Destroy()
	{
		EventManager e = EventManager.Instance;
		if (e != null)
		{
			e.RemoveEventListener(EventManager.EventName.StartFight, this);
			e.RemoveEventListener(EventManager.EventName.EndFight, this);
			e.RemoveEventListener(EventManager.EventName.PauseFight, this);
			e.RemoveEventListener(EventManager.EventName.ResumeFight, this);
			e.RemoveEventListener(EventManager.EventName.NetError, this);
		}
	}
	
	
	public void OnReadyForRecording(bool enabled) 
	{
		Debug.Log("[EveryPlay] OnReadyForRecording " + enabled);
		// All three checks must pass. A false argument leaves the flag unchanged, and nothing in
		// this class sets it back to false.
		if(enabled && Everyplay.IsSupported() && Everyplay.IsRecordingSupported())
		{
			isRecordingEnabled = true;
		}
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		// This config check wraps every case, so with sharing turned off no recording is started
		// or stopped, including on NetError.
		if(InstanceManager.Config.UseShareInBattle())
		{
			switch(type)
			{
			case EventManager.EventName.StartFight:
				if(isRecordingEnabled)
				{
					// The target texture is created and handed over before StartRecording. It
					// replaces any thumbnailTexture kept from an earlier fight.
					thumbnailTexture = CreateThumbnailAsTexture2D();
					Everyplay.StartRecording();
				}
				break;
			
			case EventManager.EventName.EndFight:
				if(isRecordingEnabled)
				{
					TakeThumbnail();
					// Stopping is deferred. WaitToStopRecording is a plain iterator, so it needs
					// InstanceManager.Instance to run it as a coroutine.
					InstanceManager.Instance.StartChildCoroutine(WaitToStopRecording());
				}
				
				break;

			case EventManager.EventName.NetError:
				// Guarded by IsRecording, so a network error outside a recording does not call
				// StopRecording.
				if(Everyplay.IsRecording())
				{
					Everyplay.StopRecording();
				}
				break;

			case EventManager.EventName.PauseFight:
				break;

			case EventManager.EventName.ResumeFight:
				break;
			}
		}
	}

	IEnumerator WaitToStopRecording()
	{
		// WaitForSeconds counts scaled game time, so the recording keeps about four seconds after
		// the fight ends.
		yield return new WaitForSeconds(4.0f);
		Everyplay.StopRecording();
		yield return null;
	}

	public void PlayLastRecording()
	{
		Debug.Log("[EveryPlay] PlayLastRecording isRecordingEnabled " + isRecordingEnabled);
		if(isRecordingEnabled)
		{
			Everyplay.ShowSharingModal();
		}
	}
	
	public void TakeThumbnail()
	{
		Everyplay.TakeThumbnail();
	}

	public Texture2D CreateThumbnailAsTexture2D()
	{
		// 320x200 RGBA32 without mipmaps. Clamp keeps edge pixels from wrapping when sampled.
		Texture2D texture = new Texture2D(320, 200, TextureFormat.RGBA32, false);
		texture.wrapMode = TextureWrapMode.Clamp;
		
		Everyplay.SetThumbnailTargetTexture(texture);
		
		return texture;
	}

	public Texture2D GetThumbnailTexture()
	{
		return thumbnailTexture;
	}
	
	void OnThumbnailReady(Texture2D texture, bool portrait)
	{
		thumbnailTexture = texture;
	}
}
