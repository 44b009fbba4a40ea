/*
 * Runs an enemy as a chain of think functions. UnawareThink casts a ray toward player 0 every
 * quarter second and alerts within 6 units of clear sight; AwareThink then chases, moans at random
 * intervals and starts a claw attack within 1.5 units, with AttackFrame and EndAttack called later
 * in the clip. A kill switches to DeadThink, which, while Amogal.mobile is set and the player is
 * within 8 units, plays the rise animation once; OnWokeUp restores health and the chase, and a
 * second death destroys the component.
 */
using S2U;
using UnityEngine;
using UnityEngine.AI;

public class Zombie : CBaseEntity
{
	NavMeshAgent aiController;
	Animator aiAnimator;

	AudioSource zombieVoice;

	SourceSoundScript painSound;
	SourceSoundScript deathSound;

	SourceSoundScript attackStart;
	SourceSoundScript attackHit;
	SourceSoundScript attackMiss;

	/// <summary>
	/// Cleared during an attack and while rising, which halts chasing in AwareThink.
	/// </summary>
	bool canAttack = true;

	bool isAlert;

	float nextMoan;

	/// <summary>
	/// Set when rising starts; it blocks any further rise and makes the next death call
	/// Destroy(this).
	/// </summary>
	bool resurrected;

	ParticleSystem bloodParticle;

	bool risingUp;

	public override void Spawn()
	{
		base.Spawn();

		health = 125;

		aiController = GetComponent<NavMeshAgent>();
		aiAnimator = GetComponent<Animator>();

		// apply random animation seek so that it doesn't look super uniformed
		AnimatorStateInfo animInf = aiAnimator.GetCurrentAnimatorStateInfo(0);
		aiAnimator.Play(animInf.fullPathHash, 0, Random.Range(0.0f, 1.0f));

		m_takeDamage = shareddefs.DAMAGE_YES;

		// collect componenets
		zombieVoice = GetComponent<AudioSource>();

		painSound = SourceAudio.GetSoundScript("Zombie.Pain");
		deathSound = painSound;

		attackStart = SourceAudio.GetSoundScript("Zombie.Attack");
		attackHit = SourceAudio.GetSoundScript("Zombie.AttackHit");
		attackMiss = SourceAudio.GetSoundScript("Zombie.AttackMiss");

		SetThink(UnawareThink);
		SetNextThink(CLIENT_THINK_ALWAYS);

		bloodParticle = GameObject.Find("Blood").GetComponent<ParticleSystem>();
	}

	public void PlaySoundScript(string soundScriptName)
	{
		EmitSound(soundScriptName);
	}

	public override void Update()
	{
		base.Update();

		// EventKilled sets LIFE_DEAD and OnWokeUp sets LIFE_ALIVE. While dead, there is no walking
		// animation or turning.
		if (m_lifeState == LIFE_DEAD)
			return;

		// The 0.1 limit on squared speed means a speed above about 0.32, so a velocity of (0.3, 0,
		// 0) counts as standing.
		bool walking = (aiController.enabled && !aiController.isStopped && aiController.hasPath &&
			aiController.remainingDistance > 0.1f && aiController.velocity.sqrMagnitude > 0.1f);

		aiAnimator.SetBool("walking", walking);

		if (walking)
		{
			FaceTarget(aiController.steeringTarget);
		}
	}

	public void EmitBlood(Vector3 position)
	{
		ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();

		param.position = position;
		param.startSize = 0.2f;
		param.velocity = Vector3.one;
		param.startLifetime = 5;
		param.startColor = Color.cyan;

		// All zombies emit into the one scene object named Blood found in Spawn: five particles at
		// the hit point.
		bloodParticle.Emit(param, 5);
		bloodParticle.Play();
	}

	public void FaceTarget(Vector3 destination)
	{
		Vector3 lookPos = destination - transform.position;
		lookPos.y = 0;
		Quaternion rotation = Quaternion.LookRotation(lookPos);
		// Quaternion.Lerp clamps t to 1, so the rotation is set straight to the target.
		transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 1.5f);
	}

	public override void TakeDamage(CTakeDamageInfo info)
	{
		if (!isAlive) return;

		// Alerted before the damage, so a killing hit leaves EventKilled's DeadThink in place.
		OnAlerted();

		base.TakeDamage(info);

		if (isAlive)
		{
			painSound.Play(this);
		}
		else
		{
			deathSound.Play(this);

			// Destroy(this) removes only this component, after a death that follows a rise.
			if (resurrected) Destroy(this);
		}
	}

	public override void EventKilled(CTakeDamageInfo info)
	{
		// need to fake this due to MeshAnim
		m_lifeState = LIFE_DEAD;

		aiAnimator.Play("Die", 0, 0.0f);

		// normally CBaseNPC has these disabled but we dont need a CBaseNPC
		aiController.enabled = false;
		GetComponent<BoxCollider>().enabled = false;
		
		SetThink(DeadThink);
		SetNextThink(Time.time + 0.2f);
	}

	void UnawareThink()
	{
		AmongoloPlayer player = (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);

		if (player != null && player.isAlive)
		{
			RaycastHit hit;
			Ray theRay = new Ray() { origin = transform.position, direction = player.transform.position - transform.position };

			Debug.DrawRay(theRay.origin, theRay.direction);

			if (Physics.Raycast(theRay, out hit))
			{
				if (hit.distance <= 6 && hit.transform == player.transform)
				{
					OnAlerted();
				}
			}
		}

		// Rechecked every quarter second whether or not the ray hit.
		SetNextThink(Time.time + 0.25f);
	}

	void OnAlerted()
	{
		if (isAlert) return;

		EmitSound("Zombie.Alert");

		// The first moan comes 1.5 to 6 seconds after alerting.
		nextMoan = Time.time + Random.Range(1.5f, 6);

		SetThink(AwareThink);
		SetNextThink(CLIENT_THINK_ALWAYS);

		isAlert = true;
	}

	void DeadThink()
	{
		// Returns before SetNextThink, so once a rise has begun this think is not rescheduled;
		// OnWokeUp later installs AwareThink.
		if (resurrected) return;

		if (Amogal.mobile && !risingUp)
		{
			CBaseEntity player = SourcePlayer.PlayerByIndex(0);

			if (player != null && Vector3.Distance(transform.position, player.transform.position) <= 8)
			{
				risingUp = true;

				canAttack = false;

				aiAnimator.Play("Riseup", 0, 0.0f);

				resurrected = true;
			}
		}

		SetNextThink(Time.time + 0.2f);
	}

	public void OnWokeUp()
	{
		S2UDebugging.Write("Waking up to ash & dust", ConsoleType.Generic);

		// Restores the same 125 health as Spawn, making it killable again.
		health = 125;
		m_lifeState = LIFE_ALIVE;

		// cancel anim.
		risingUp = false;
		canAttack = true;

		aiController.enabled = true;
		GetComponent<BoxCollider>().enabled = true;

		SetThink(AwareThink);
		SetNextThink(CLIENT_THINK_ALWAYS);
	}

	void AwareThink()
	{
		// No moan plays while the voice channel is busy. nextMoan stays due, so it retries on the
		// next think.
		if (Time.time >= nextMoan && !GetEmitChannel((int)soundchannel_t.CHAN_VOICE).isPlaying)
		{
			EmitSound("Zombie.Moan");
			nextMoan = Time.time + Random.Range(10f, 20f);
		}

		if (!canAttack || GameManager.creepyTVSequence)
		{
			//stop
			if (aiController.enabled)
				aiController.SetDestination(transform.position);

			SetNextThink(Time.time + 0.05f);
		}
		else
		{
			AmongoloPlayer player = (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);
			aiController.SetDestination(player.transform.position);
			SetNextThink(Time.time + 0.05f);

			if (Vector3.Distance(transform.position, player.transform.position) <= 1.5f)
				StartAttack();
		}
	}

	void StartAttack()
	{
		canAttack = false;
		// Random.Range with ints excludes the maximum, so this plays Claw1 or Claw2.
		aiAnimator.Play("Claw" + Random.Range(1, 3), 0, 0.0f);
		attackStart.Play(this);
		// Disabling the agent holds the zombie in place until EndAttack re-enables it.
		aiController.enabled = false;
	}

	public void AttackFrame()
	{
		AmongoloPlayer player = (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);
		RaycastHit hit;
		Ray ray = new Ray() { origin = transform.position, direction = player.transform.position - transform.position };

		Debug.DrawRay(ray.origin, ray.direction);


		if (Physics.Raycast(ray, out hit))
		{
			// Any first hit within 1.5 units plays the hit sound, but 10 damage goes only to the
			// player; a farther hit plays the miss sound, and no hit plays nothing.
			if (hit.distance <= 1.5f)
			{
				attackHit.PlayOneShot(this);

				// are we hitting something? and is it our target?
				if (hit.transform == player.transform)
				{
					player.TakeDamage(new CTakeDamageInfo(this, this, 10.0f, SourceDamageTypes.DMG_CLUB, 0));
				}
			}
			else attackMiss.PlayOneShot(this);
		}
	}

	public void EndAttack()
	{
		canAttack = true;
		aiController.enabled = true;
	}
}
