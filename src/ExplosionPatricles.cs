/*
 * Spawns scaled copies of explosion and smoke particle prefabs as inactive children, then
 * activates each one after its own delay. Awake builds the arrays of spawned parts and fills them
 * through CreateExplosion, and Start triggers ShowExplosion. Outside debug mode, the whole object
 * is destroyed once the longest particle lifetime plus half a second has passed. In debug mode,
 * Update respawns and replays the explosion every four seconds instead.
 */
using UnityEngine;
using System.Collections;

public class ExplosionPatricles : MonoBehaviour
{
	public ExplosionPart[] explosionEmitters;
	public ExplosionPart[] smokeEmitters;

	/// <summary>
	/// Largest maxEnergy read from the prefab emitters. It only ever grows, including across debug
	/// repeats.
	/// </summary>
	private  float maxTime = 0f;
	public bool isDebug = false;
	public float scale = 1.0f;

	private float delayTime = 4.0f;
	private float curTime = 0.0f;

	[System.Serializable]
	public class ExplosionPart
	{
		public GameObject explosionObject;
		public float delay;
		public float yOffset;
	}

	private ExplosionPart[] createdExplosionEmitters;
	private ExplosionPart[] createdSmokeEmitters;

	void Awake ()
	{
		transform.position += 0.001f * Vector3.up;
		createdExplosionEmitters = new ExplosionPart[explosionEmitters.Length];
		createdSmokeEmitters = new ExplosionPart[smokeEmitters.Length];

		for (int i = 0; i < createdExplosionEmitters.Length; i++) 
		{
			createdExplosionEmitters [i] = new ExplosionPart ();
		}

		for (int i = 0; i < createdSmokeEmitters.Length; i++)
		{
			createdSmokeEmitters [i] = new ExplosionPart ();
		}

		// A scale of zero or below falls back to 1. This runs before CreateExplosion multiplies
		// particle sizes, velocities and forces by it.
		if (scale <= 0)
			scale = 1.0f;

		CreateExplosion ();
	}

	void Start ()
	{
		ShowExplosion ();
	}

	void Update ()
	{
		if (isDebug) 
		{
			// curTime starts at 0, so the first debug replay happens once Time.time passes 4
			// seconds.
			if (Time.time - curTime > delayTime) 
			{
				curTime = Time.time;
				if(isDebug)
				{
					// Spawns a new set of instances and overwrites the references in the created
					// arrays.
					CreateExplosion ();
				}
				ShowExplosion ();
			}
		}
	}

	void CreateExplosion ()
	{
		for (int i = 0; i < explosionEmitters.Length; i++) 
		{
			// The instance starts inactive, and ShowDelayed activates it later. The lifetime is
			// read from the prefab's emitter, not from the scaled instance.
			createdExplosionEmitters[i].explosionObject = CreateExplosionObject (explosionEmitters [i]);
			createdExplosionEmitters[i].explosionObject.SetActiveRecursively (false);
			createdExplosionEmitters[i].delay = explosionEmitters [i].delay;
	
			if (explosionEmitters [i].explosionObject.particleEmitter) 
			{
				maxTime = Mathf.Max (maxTime, explosionEmitters [i].explosionObject.particleEmitter.maxEnergy);
			}

		}
		
		for (int i = 0; i < smokeEmitters.Length; i++) 
		{
			createdSmokeEmitters[i].explosionObject = CreateExplosionObject (smokeEmitters [i]);
			createdSmokeEmitters[i].explosionObject.SetActiveRecursively (false);
			createdSmokeEmitters[i].delay = smokeEmitters [i].delay;

			if (smokeEmitters [i].explosionObject.particleEmitter) 
			{
				maxTime = Mathf.Max (maxTime, smokeEmitters [i].explosionObject.particleEmitter.maxEnergy);
			}
		}
	}

	GameObject CreateExplosionObject (ExplosionPart explosionPart)
	{
		// The prefab is placed at this object's position, raised by yOffset, with no rotation. The
		// prefab needs a particle emitter, a ParticleRenderer and a ParticleAnimator, since each
		// one is dereferenced here.
		GameObject emitter = (GameObject)Instantiate (explosionPart.explosionObject, transform.position + Vector3.up * explosionPart.yOffset, Quaternion.identity);
		emitter.transform.parent = this.gameObject.transform;
		emitter.particleEmitter.maxSize *= scale;
		emitter.particleEmitter.minSize *= scale;
		
		emitter.particleEmitter.worldVelocity *= scale;
		emitter.particleEmitter.localVelocity *= scale;
		emitter.particleEmitter.rndVelocity *= scale;

		ParticleRenderer emitterRenderer = (ParticleRenderer)emitter.renderer;
		emitterRenderer.maxParticleSize *= scale;

		ParticleAnimator animator = emitter.particleEmitter.transform.GetComponent<ParticleAnimator>();
		animator.rndForce *= scale;
		animator.force *= scale;

		return emitter;
	}

	/// <summary>
	/// Waits for the part's delay in seconds, then activates the instance and all of its children.
	/// </summary>
	IEnumerator ShowDelayed (ExplosionPart explosionPart)
	{
		yield return new WaitForSeconds (explosionPart.delay);
		explosionPart.explosionObject.SetActiveRecursively (true);
	}

	void ShowExplosion ()
	{
		for (int i = 0; i < createdExplosionEmitters.Length; i++) 
		{
			StartCoroutine(ShowDelayed (createdExplosionEmitters [i]));
		}

		for (int i = 0; i < createdSmokeEmitters.Length; i++) 
		{
			StartCoroutine(ShowDelayed (createdSmokeEmitters [i]));
		}

		if (!isDebug) {
			Destroy (this.gameObject, maxTime +0.5f);
		}
	}
}
