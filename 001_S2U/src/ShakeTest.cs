using S2U;
using UnityEngine;

public class ShakeTest : MonoBehaviour {
	CViewEffects viewEffects = new CViewEffects();

	// Use this for initialization
	void Start () {
		// A 15 s shake at amplitude 2 and frequency 40, started once.
		ScreenShake_t shake = new ScreenShake_t();
		shake.amplitude = 2f;
		shake.duration = 15f;
		shake.frequency = 40;
		shake.command = 0;
		
		((IViewEffects)viewEffects).Shake(shake);
	}
	
	// Update is called once per frame
	void Update()
	{
		((IViewEffects)viewEffects).CalcShake();

		// Shake is applied on top of the current transform each frame, so offsets accumulate
		// rather than reset.
		Vector3 pos = transform.position;
		Vector3 ang = transform.rotation.eulerAngles;

		((IViewEffects)viewEffects).ApplyShake(ref pos, ref ang, 0.10f);

		transform.position = pos;
		transform.eulerAngles = ang;
	}
}
