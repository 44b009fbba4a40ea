using S2U;
using UnityEngine;

public class ViewPunchTest : CBasePlayer {
	Vector3 startAng;

	void Start () {
		startAng = transform.eulerAngles;
	}

	public override void Update()
	{
		base.Update();

		// Decays the existing punch before any new punch, so a fresh punch shows at full strength
		// this frame.
		DecayPunchAngle();

		if(Input.GetKeyDown(KeyCode.O))
		{
			SetPunchAngles(new Vector3(1f, 2f, 1f));
		}

		if(Input.GetKeyDown(KeyCode.T))
		{
			SetPunchAngles(new Vector3(0f, 0f, 10f));
		}

		// Punch is added to the rotation at Start, so the view returns there as the punch decays.
		Vector3 newAng = startAng + m_Local.m_vecPunchAngle;
		transform.eulerAngles = newAng;

		S2U.S2UDebugging.Write(newAng);
	}
}
