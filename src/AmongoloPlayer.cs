/*
 * Extends the player with inputs that enable or disable its child Shotgun, which raises or lowers
 * it through Shotgun.OnEnable and OnDisable, plus one that plays the lowering clip directly.
 */
using S2U;
using UnityEngine;

public class AmongoloPlayer : SourcePlayer
{
	public Shotgun shotgunWep;

	public override void Awake()
	{
		base.Awake();

		shotgunWep = GetComponentInChildren<Shotgun>();
	}

	public override void Update()
	{
		base.Update();
	}

	[DEFINE_INPUTFUNC(FIELD_VOID, "DisableWeapon")]
	public void InputDisableWeapon(inputdata_t inputdata)
	{
		shotgunWep.enabled = false;
	}

	[DEFINE_INPUTFUNC(FIELD_VOID, "EnableWeapon")]
	public void InputEnableWeapon(inputdata_t inputdata)
	{
		shotgunWep.enabled = true;
	}

	[DEFINE_INPUTFUNC(FIELD_VOID, "PlayHolsterAnim")]
	public void InputPlayHolsterAnim(inputdata_t inputdata)
	{
		shotgunWep.wepAnimator.Play("a_idle_to_lowered", 0, 0.0f);
	}
}
