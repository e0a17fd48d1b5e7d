/*
 * Spawns shadow objects at random intervals at a random point in startBox. Each shadow is tweened
 * to a random point in endBox over 5 to 7 seconds and destroyed on arrival. A randomly chosen
 * sound follows each shadow when sounds are set. A UI fade-out disables the component, which stops
 * further spawning.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityShadows : MonoBehaviour ,EventListener
{
    public BoxCollider startBox;
    public BoxCollider endBox;

    public List<GameObject> shadowPrefabs = new List<GameObject>();
    
    public float randomRange = 5;
    public float randomMin = 2;
    
    /// <summary>
    /// Countdown to the next spawn; starting at 0 makes the first Update spawn at once.
    /// </summary>
    float currentTime = 0;
    
    public List<AudioClip> shadowPassingSounds = new List<AudioClip>();

    private void Start()
    {
        EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this);
    }

    private void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);

        }

        shadowPassingSounds = null;
    }

    private void Update()
    {
        currentTime -= Time.deltaTime;
        
        if(currentTime <= 0)
        {
            // The next wait lies between randomMin and randomMin plus randomRange, which is 2 to 7
            // seconds with the defaults.
            currentTime = randomMin + Random.Range(0,randomRange);
        
            Vector3 size = startBox.size;
            Vector3 startPosition = new Vector3(Random.Range(0, size.x), Random.Range(0, size.y), Random.Range(0, size.z));
            // Subtracting half the size centres the range on the box transform's position; for
            // example, size.x of 10 at x 0 gives -5 to 5.
            startPosition = startBox.transform.position - startBox.size * 0.5f + startPosition;
            
            size = endBox.size;
            Vector3 endPosition = new Vector3(Random.Range(0, size.x), Random.Range(0, size.y), Random.Range(0, size.z));
            endPosition = endBox.transform.position - endBox.size * 0.5f + endPosition;
            
            GameObject go = Instantiate(shadowPrefabs[Random.Range(0,shadowPrefabs.Count)], startPosition, Quaternion.identity) as GameObject;

            TweenPosition t = TweenPosition.Begin(go, Random.Range(5f,7f), endPosition);
            // The true argument makes the handler one-shot, so it is removed after destroying the
            // shadow.
            EventDelegate.Add(t.onFinished, () =>{
                Destroy(go);
            }, true);

            if(shadowPassingSounds.Count > 0)
            {
                InstanceManager.AudioManager.PlayClipAndFollow(shadowPassingSounds[Random.Range(0,shadowPassingSounds.Count)],go.transform,1);
            }

        }
    }

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
			
			case EventManager.EventName.UIFadeEvent:
				UIFadeEvent e = ev as UIFadeEvent;
				if (e.action == UIFadeEvent.EAction.StartOut)
				{
					// Disabling stops Update, so no new shadows spawn; existing shadows keep
					// moving and are destroyed when their tweens finish.
					enabled = false;
				}
				break;
        }
	}
}
