/*
 * Animates one currency sprite in two legs. Play picks a random delay, a burst point around the
 * origin, a leg duration and a peak scale. Update then runs Init (waiting out the delay),
 * Explosion (fading in while moving out to the burst point and scaling) and Waiting, which idles
 * until ParticlesGoHud starts GoingHud. That last state fades the sprite out while it moves to the
 * destination, and then sets arrived.
 */
using UnityEngine;

public class CurrencyParticle : MonoBehaviour
{
	private const float MAX_RADIUS = 30f;
	private const float MIN_RADIUS = 10f;
	private const float MAX_SCALE = 50f;
	public const float MIN_SCALE = 30f;
	private const float HALF_PI = Mathf.PI * 0.5f;
	// Public data

	public enum State { Init, Explosion, Waiting, GoingHud };

	[HideInInspector]
	public State state;

	// Private data
	private Vector3 origin = Vector3.zero;
	private Vector3 firstDest = Vector3.zero;
	private Vector3 dest;
	private float delay;
	private float timeToArrive;
	private float time;
	private float maxScale;

	[HideInInspector]
	public bool arrived;
	private SpriteRenderer sprite;
	public string animationName;

	public int amount;

	public void Play(Vector3 _origin, Vector3 _dest, int _amount){

		origin = _origin;
		dest = _dest;
		amount = _amount;

		// The delay is 0.1 to 0.9 s, and leg time below is 0.5, 0.6 or 0.7 s, since integer
		// Random.Range excludes its upper bound.
		delay = Random.Range(1, 10) * 0.1f;
		// The radius is 80 to 232 units, and peak scale is proportional to it: radius 160 gives
		// 160*50/240 ≈ 33.3.
		float radius = Random.Range((int)MIN_RADIUS, (int)MAX_RADIUS) * 8f;
		float degrees = Mathf.Deg2Rad * Random.Range(1, 360);

		float desplX = Mathf.Cos(degrees) * radius;
		float desplY = Mathf.Sin(degrees) * radius;
		firstDest = origin + new Vector3(desplX, desplY, 0);

		timeToArrive = Random.Range(5, 8) * 0.1f;
		maxScale = radius * MAX_SCALE / (MAX_RADIUS * 8);
		
		state = State.Init;
		SetAlpha(0f);
		
		Animator anim = this.GetComponent<Animator>();
		if (anim != null) {
			// Dividing by MIN_RADIUS (10) gives a random normalized start time of 0 to 0.9.
			anim.Play(animationName, 0, UnityEngine.Random.Range(0, 10) / MIN_RADIUS);
		}
	}

	private void SetAlpha(float value){

		if (sprite == null) {
			sprite = this.GetComponent<SpriteRenderer>();
		}

		if (sprite != null) {
			Color c = sprite.color;
			c.a = value;
			sprite.color = c;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if(arrived){
			return;
		}

		switch(state){


		case State.Init:
			delay -= Time.deltaTime;
			if(delay <= 0f){
				delay = 0f;
				state = State.Explosion;
			}
		break;



		case State.Explosion:
			// Sine easing rises fast then slows: at half the leg time alpha is about 0.71.
			float alphaVal = Mathf.Lerp(0f, 1f, Mathf.Sin((time/timeToArrive)*HALF_PI));
			SetAlpha(alphaVal);
			UpdateMovement(true);
			
			if(time >= timeToArrive){
				state = State.Waiting;	
			}
		break;



		case State.GoingHud:
			float alphaValOut = Mathf.Lerp(0f, 1f, Mathf.Cos((time/timeToArrive)*HALF_PI));
			SetAlpha(alphaValOut);
			UpdateMovement(false);

			if(time >= timeToArrive){
				arrived = true;
			}
		break;





		}
	}

	private void UpdateMovement(bool outFromOrigin){
		Vector3 pos = Vector3.zero;
		Vector3 scale = Vector3.zero;
		float solution = 0f;
		Vector3 start;
		Vector3 end;
		
		if(outFromOrigin){
			solution = Mathf.Sin((time/timeToArrive)*HALF_PI);
			start = firstDest;
			end = origin;
			scale = transform.localScale;
			float currScale = Mathf.Lerp(MIN_SCALE, maxScale, solution);
			scale.x = currScale;
			scale.y = currScale;
			transform.localScale = scale;
		}else{
			solution = Mathf.Cos((time/timeToArrive)*HALF_PI);
			start = origin;
			end = dest;
		}
		
		// Lerp runs from end to start, so the rising sine moves the particle from origin out to
		// the burst point, while the falling cosine moves it from origin to dest.
		pos.x = Mathf.Lerp(end.x, start.x, solution);
		pos.y = Mathf.Lerp(end.y, start.y, solution);
		
		transform.localPosition = pos;
		time += Time.deltaTime;
	}


	public void ParticlesGoHud(){
		// The return leg starts from wherever the burst left the particle, and resetting time
		// makes the cosine start at 1.
		origin = transform.localPosition;
		time = 0;
		state = State.GoingHud;
	}
}
