/*
 * Queues deploy requests and plays them one at a time. Each dequeued spawn creates a ParticleBurst
 * child sized to its amount, and the next spawn waits until that burst's emission time has passed.
 * A static list holds each instance that has run Start and not yet been destroyed, so other code
 * can find them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static InGame.Utils.UnityUtils;
using System;

/// <summary>
/// This class contains the logic for playing the 
/// minion deploy VFX either from the left or the right.
/// </summary>
public class MinionDeployParticle : MonoBehaviour 
{
	internal struct Spawn
	{
		internal Vector3 position;
		internal Action callback;
		internal Action callbackEnd;
		internal int amount;

		public Spawn(Vector3 position, int amount, Action callback, Action callbackEnd)
		{
			this.position = position;
			this.amount = amount;
			this.callback = callback;
			this.callbackEnd = callbackEnd;
		}
	}

	public GameObject prefab;

	public GameObject target;
	public bool enemy;
	
	public bool displayAfterBattleEnd; //Set from Inspector (PlayerBase & OpponentBase)
	
	public GameObject activateAfterBattleEnd;

	/// <summary>
	/// Max time between subsequent minion deployment (in seconds)
	/// </summary>
	public float minimumDelay = 0.2f;

	public float particleTime = 0.5f;

	public void DeployParticle(Vector3 position, int score, Action callback = null, Action callbackEnd = null)
	{
		if(displayAfterBattleEnd && activateAfterBattleEnd)
			activateAfterBattleEnd.SetActive(true);

		spawns.Enqueue(new Spawn(position, score, callback, callbackEnd));
		// A null handle means no drain coroutine is running. The coroutine clears it when the
		// queue empties, so a later call starts a new one.
		if(deployingParticles == null)
		{
			deployingParticles = StartCoroutine(DeployParticles());
		}
	}

	Queue<Spawn> spawns = new Queue<Spawn>();
	Coroutine deployingParticles = null;

	IEnumerator DeployParticles()
	{
		while(spawns.Count > 0)
		{
			var spawn = spawns.Dequeue();

			GameObject o = NGUITools.AddChild(gameObject, prefab);
			var burst = o.GetComponent<ParticleBurst>();
			if(burst)
			{
				burst.target = target;
				burst.callback = spawn.callback;
				burst.callbackEnd = spawn.callbackEnd;
				burst.emission = 1f / minimumDelay; // This is because the burst activates only if "emitted >= emission * duration" 
													//in CallBack() - See ParticleBurst.cs
				burst.duration = minimumDelay * spawn.amount;
				burst.destroyOnFinished = true;
				burst.moveDuration = particleTime;
				o.transform.position = spawn.position;
			}
			else
			{
				// Without a ParticleBurst, only the per-particle callback runs, once, and
				// callbackEnd is not invoked.
				if(spawn.callback != null)
					spawn.callback();
			}

			// Waiting the burst's full duration keeps the emission of consecutive bursts from
			// overlapping; an amount of 0 gives no wait.
			yield return new WaitForRealSeconds(minimumDelay * spawn.amount);

		}

		deployingParticles = null;
	}

	public void SpawnParticle(Vector3 position)
	{
		GameObject o = NGUITools.AddChild(gameObject, prefab);
		var burst = o.GetComponent<ParticleBurst>();
		burst.target = target;
		o.transform.position = position;
	}

	static List<MinionDeployParticle> cache = new List<MinionDeployParticle>();
	public static IEnumerable<MinionDeployParticle> Instances { get{ return cache;} }

	void Start()
	{
		cache.Add(this);

		// The after-battle object stays hidden until the next DeployParticle call shows it.
		if(displayAfterBattleEnd && activateAfterBattleEnd)
			activateAfterBattleEnd.SetActive(false);
	}

	void OnDestroy()
	{
		cache.Remove(this);
	}
}
