/*
 * Runs an entity that cannot be damaged and stays put until its Trigger input fires; after that,
 * each think sets its NavMeshAgent destination to player 0, and touching a player sends it
 * KillHierarchy. Update drives the walking animator flag and turns the body by hand, since the
 * agent's own rotation is off.
 */
using S2U;
using UnityEngine;
using UnityEngine.AI;

[LINK_ENTITY_TO_CLASS("amon_samuel", typeof(Samuel))]
public class Samuel : CBaseEntity
{
	Animator aiAnimator;
	NavMeshAgent aiController;

	bool triggered;

	[DEFINE_INPUTFUNC(FIELD_VOID, "Trigger")]
	void InputTriggered(inputdata_t inputdata)
	{
		triggered = true;
	}

	#region Base CBaseEntity functions

	public override void Spawn()
	{
		targetName = "samuel";

		base.Spawn();

		aiAnimator = GetComponent<Animator>();
		aiController = GetComponent<NavMeshAgent>();
		aiController.updateRotation = false;
		SetTouch(OnSamuelTouch);

		SetNextThink(CLIENT_THINK_ALWAYS);
		SetThink(SamuelThink);

		m_takeDamage = shareddefs.DAMAGE_NO;
	}

	public override void Update()
	{
		base.Update();

		// Walking needs a live path, over 0.1 units left and a squared speed over 0.1, so a speed
		// above about 0.32.
		bool walking = (aiController.enabled && !aiController.isStopped && aiController.hasPath &&
			aiController.remainingDistance > 0.1f && aiController.velocity.sqrMagnitude > 0.1f);

		aiAnimator.SetBool("walking", walking);

		if (walking)
		{
			FaceTarget(aiController.steeringTarget);
		}
	}

	public void FaceTarget(Vector3 destination)
	{
		Vector3 lookPos = destination - transform.position;
		lookPos.y = 0;
		Quaternion rotation = Quaternion.LookRotation(lookPos);
		transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 1.5f);
	}

	void SamuelThink()
	{
		AmongoloPlayer amog = (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);

		// Before triggering, or with no player, it only reschedules.
		if (amog == null || !triggered)
		{
			SetNextThink(0.02f);
			return;
		}

		aiController.SetDestination(amog.transform.position);
		SetNextThink(0.02f);
	}

	void OnSamuelTouch(CBaseEntity collider)
	{
		if (!collider.isPlayer) return;
		collider.AcceptInput("KillHierarchy", this, this, null, 0);
	}

	#endregion
}
