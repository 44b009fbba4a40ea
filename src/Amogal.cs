/*
 * Drives a chasing entity that, once EndMove runs, steers its NavMeshAgent toward player 0 each
 * frame, turns toward its next path corner while it moves, and destroys any player GameObject it
 * touches. The static mobile flag is shared with Zombie.DeadThink: EndMove raises it and OnDestroy
 * clears it.
 */
using S2U;
using UnityEngine;
using UnityEngine.AI;

[LINK_ENTITY_TO_CLASS("amon_amogal", typeof(Amogal))]
public class Amogal : CBaseEntity
{
	NavMeshAgent aiController;

	/// <summary>
	/// Static, so one value covers every instance and stays set until OnDestroy clears it.
	/// </summary>
	public static bool mobile;

	public override void Awake()
	{
		targetName = "amogal";

		base.Awake();

		aiController = GetComponent<NavMeshAgent>();

		SetTouch(AmogalTouch);

		// Angry music!!!!
		SourceSoundScript amogalAngry = SourceAudio.GetSoundScript("Amongal.Angry");
		// Looping the channel before EmitSound keeps the angry sound repeating.
		CreateEmitChannel(amogalAngry.m_iChannel).loop = true;
		EmitSound(amogalAngry.m_soundScriptName);
	}

	void AmogalTouch(CBaseEntity collision)
	{
		if (!collision.isPlayer) return;

		Destroy(collision.gameObject);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		mobile = false;
	}

	public override void Update()
	{
		base.Update();

		CBaseEntity Amongolo = SourcePlayer.PlayerByIndex(0);

		if (mobile)
		{
			if (Amongolo.isAlive)
				aiController.SetDestination(Amongolo.transform.position);

			if (aiController.enabled && !aiController.isStopped && aiController.hasPath && aiController.remainingDistance > 0.1f && aiController.velocity.sqrMagnitude > 0.1f)
				FaceTarget(aiController.steeringTarget);
		}
	}

	public void EndMove()
	{
		aiController.enabled = true;
		mobile = true;
	}

	public void FaceTarget(Vector3 destination)
	{
		Vector3 lookPos = destination - transform.position;
		lookPos.y = 0;
		Quaternion rotation = Quaternion.LookRotation(lookPos);
		transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 1.5f);
	}
}
