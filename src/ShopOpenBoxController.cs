/*
 * Drives the shop box-opening scene: music is muted while this object exists, if music is enabled,
 * and the background source plays. Its public methods play shop sound effects, show the explosion
 * particle, and open the pack rewards popup. OpenBox also sets animationFinished for code that
 * reads it.
 */
using UnityEngine;

public class ShopOpenBoxController : MonoBehaviour 
{
    [HideInInspector]
    public bool animationFinished = false; 

    public AudioSource backgroundSound;

    private void Start()
    {
        bool musicEnabled = InstanceManager.SettingsManager.IsMusicEnabled();
        if (musicEnabled)
        {
            InstanceManager.AudioManager.MuteMusic();
        }

        if (backgroundSound != null)
        {
            backgroundSound.Play();
        }
    }

    private void OnDestroy()
    {
        // Unmutes only if AudioManager still exists and music is enabled, mirroring the check in
        // Start.
        if (InstanceManager.AudioManager != null)
        {
            bool musicEnabled = InstanceManager.SettingsManager.IsMusicEnabled();
            if (musicEnabled)
            {
                InstanceManager.AudioManager.UnMuteMusic();
            }
        }

        if (backgroundSound != null)
        {
            backgroundSound.Stop();
            backgroundSound = null;
        }
    }

    public void ShowExplosion()
    {
        UISceneController.Instance.ShowExplosionParticle();
		InstanceManager.AudioManager.PlayClip("sfx/Tienda_Flash");
    }

    public void OpenBox()
    {
        // The flag is set before the rewards popup opens.
        animationFinished = true;   
        UISceneController.Instance.OpenPopupPackRewards();
    }

	public void PlayIdleSound()
	{
		InstanceManager.AudioManager.PlayClip("sfx/Tienda_Balanceo caja");
	}

	public void PlayOpenSound()
	{
		InstanceManager.AudioManager.PlayClip("sfx/Tienda_Palanca");
		InstanceManager.AudioManager.PlayClip("sfx/Tienda_Sierras");
	}

	public void PlayDoorBrokenSound()
	{
		InstanceManager.AudioManager.PlayClip("sfx/Tienda_Puerta rota");
	}
}
