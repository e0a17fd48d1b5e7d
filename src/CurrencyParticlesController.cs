/*
 * Plays a currency reward as a burst of particles that fly to the HUD counter, counting the label
 * up as they land. Init must supply the TopUI and the parent before PlayAnimation. PlayAnimation
 * splits the amount across 10 to 25 particles and spawns them. Update polls each particle: once
 * all have burst and wait, it sends them to the HUD after a short delay. It adds each arrival's
 * share to the label and destroys it, and at the end it fires the finish callback and destroys its
 * own object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurrencyParticlesController : MonoBehaviour
{
	private const int MAX_PARTICLES = 25;
	private const int MIN_PARTICLES = 10;

	private Object prefab;

	[HideInInspector]
	public bool animationFinished;
	private TopUI topUI;
	private bool playCurrencyAnimation;
	private Transform transformParent;
	private Vector3 origin;
	private string rewardType;
	private long currencyAmount;

	private int particlesArrived;
	private int totalParticles;
	private List<GameObject> currencyParticles;

	private Vector3 destPos;
	private string animationName;

	private float delay;

	public delegate void OnFinishParticleAnimationDelegate();
	public OnFinishParticleAnimationDelegate onFinishPartcilesAnimation;

	private UILabel labelToUpdate;
	
	private long currentCurrencyValue;
	private long fakeAmount; // Used to create a animation of up-ing the label together with the particles
	private bool substractAmount;

	[HideInInspector]
	public string layerName = "HUD";
	private int particlesDepth = 6;


	// Use this for initialization
	void Start ()
	{
		animationFinished = false;
	}

	public void Init(TopUI _top, Transform _transformParent){
		topUI = _top;
		transformParent = _transformParent;
	}

	void OnDestroy(){
		DestroyParticles();

		prefab = null;
		onFinishPartcilesAnimation = null;
		topUI = null;
	}

	// Update is called once per frame
	void Update ()
	{
		if(playCurrencyAnimation){

			int length = currencyParticles.Count;
			GameObject particle;
			bool particlesInWaiting = false;

			for(int i= 0; i<length; i++){
				particle = currencyParticles[i];
				CurrencyParticle info = particle.GetComponent<CurrencyParticle>();

				if(info.state == CurrencyParticle.State.Waiting){
					// Waiting particles count toward the total so the HUD leg starts only after
					// every burst ends.
					particlesArrived++;
					particlesInWaiting = true;		
				}
				else if(info.arrived){


					fakeAmount += info.amount;

					labelToUpdate.text = fakeAmount.ToString();

					particlesArrived++;
					currencyParticles.Remove(particle);
					Destroy(particle);
					// Stepping the index back keeps the loop on the element that moved into the
					// removed slot.
					i--;
					length--;
				}
			}

			if(totalParticles <= particlesArrived){
				if(particlesInWaiting){
					if(delay <= 0f){
						for(int i= 0; i<length; i++){
							particle = currencyParticles[i];
							CurrencyParticle info = particle.GetComponent<CurrencyParticle>();
							info.ParticlesGoHud();						
						}

						// Resets the count so that arrivals on the HUD leg are counted from zero.
						particlesArrived = 0;
					}

					delay -= Time.deltaTime;
				}else{
					animationFinished = true;
					playCurrencyAnimation = false;

					if(onFinishPartcilesAnimation != null){
						onFinishPartcilesAnimation();
					}

					Destroy(gameObject);
				}
			}
		}
		
	}

	public void PlayAnimation(string _type,long _amount,Vector3 _origin, bool _substractAmount = true, int depth = 6){
		// Without a TopUI nothing is spawned, and once animationFinished is set, later calls also
		// return early.
		if( topUI == null ){
			animationFinished = true;
		}
		substractAmount = _substractAmount;

		if(animationFinished == true){
			return;
		}
		particlesDepth = depth;

		// The world-space origin is brought into the parent's local space and flattened onto z 0,
		// as is the destination below.
		origin = transformParent.InverseTransformPoint(_origin);
		origin.z = 0f;

		rewardType = _type;
		currencyAmount = _amount;
		playCurrencyAnimation = true;
		if(currencyParticles == null){
			currencyParticles = new List<GameObject>();
		}

		float factor = 0f;
		// "sc" picks the soft currency label, scaled against the largest plunder reward; anything
		// else uses the premium label and largest shop pack.
		if(rewardType == "sc"){
			labelToUpdate = topUI.softCurrencyLabel;
			factor = ((float)currencyAmount)/((float)InstanceManager.PlunderManager.GetMaxSCReward());

			currentCurrencyValue = InstanceManager.MyUserData.softCurrency;

			InstanceManager.AudioManager.PlayClip("sfx/Coins_A");
		}else{
			labelToUpdate = topUI.premiumCurrencyLabel;
			factor = ((float)currencyAmount)/((float)InstanceManager.ShopManager.GetMaxPackAmount());
			currentCurrencyValue = InstanceManager.MyUserData.premiumCurrency;
			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D");
		}

		if (_substractAmount) {
			// Starting the label at balance minus amount lets the particle shares count it back up
			// to the balance.
			fakeAmount = currentCurrencyValue - _amount;
		} else {
			fakeAmount = currentCurrencyValue;
		}

		destPos = labelToUpdate.transform.position;
		destPos = transformParent.InverseTransformPoint(destPos);
		destPos.z = 0f;

		factor = Mathf.Min(factor, 1f);
		// Factor is capped at 1; e.g. factor 0.5 gives (int)17.5 = 17 particles.
		totalParticles = (int)Mathf.Lerp(MIN_PARTICLES, MAX_PARTICLES, factor);

		// Dividing by one fewer than the count leaves room to absorb rounding; 100 over 10
		// particles gives 12 each, so eight carry 12, the ninth takes the remaining 4 and the
		// tenth carries 0, summing to 100.
		int currencyPerParticle = (int)Mathf.Ceil((float)currencyAmount / (float)(totalParticles - 1));

		for(int i = 0; i < totalParticles; i++) {

			currencyAmount -= currencyPerParticle;
			if(currencyAmount < 0){
				currencyAmount += currencyPerParticle;
				currencyPerParticle = (int)currencyAmount;
				currencyAmount = 0;
			}
			CreateParticle(origin, currencyPerParticle);
		}

		delay = 0.2f;
	}

	private void CreateParticle(Vector3 origin, int amount){

		if(prefab == null){
			string name = "Prefabs/Particles/";
			if(rewardType == "sc"){
				name+="SoftCurrency_up";
			}else{
				name+="Premiumcurrency_up";
			}
			
			// The prefab is cached after the first load, so later particles reuse the one picked
			// by the reward type at that time.
			prefab = Resources.Load(name);
		}

		GameObject newObject = Instantiate(prefab) as GameObject;
		newObject.transform.parent = transformParent;
		newObject.transform.localPosition = origin;
		newObject.transform.localScale = new Vector3(CurrencyParticle.MIN_SCALE, CurrencyParticle.MIN_SCALE, 1);
		newObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(1, 360)));
		newObject.gameObject.layer = LayerMask.NameToLayer(layerName);
		CurrencyParticle particleObj = newObject.GetComponent<CurrencyParticle>();
		// The particle is parented and positioned before Play, and destPos is already computed at
		// this point.
		particleObj.Play(origin, destPos, amount);

		currencyParticles.Add(newObject);

		SpriteRenderer sp = newObject.GetComponent<SpriteRenderer>();
		sp.sortingOrder = particlesDepth;
		
	}

	public void DestroyParticles(){
		if( currencyParticles != null){
			foreach(GameObject particle in currencyParticles){
				DestroyImmediate(particle);
			}
			currencyParticles.Clear();
		}
		if( labelToUpdate != null && substractAmount){
			// After the particles are removed, the label is reset to the stored balance so it does
			// not keep a partial count.
			labelToUpdate.text = currentCurrencyValue.ToString();
		}
	}
}
