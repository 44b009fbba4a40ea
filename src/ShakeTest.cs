using S2U;
using UnityEngine;

public class ShakeTest : MonoBehaviour {
	CViewEffects viewEffects = new CViewEffects();
	Vector3 startPos, startAng;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		startAng = transform.rotation.eulerAngles;
		// A 15 s shake at amplitude 2 and frequency 40, started once.
		ScreenShake_t shake = new ScreenShake_t();
		shake.amplitude = 2f;
		shake.duration = 15f;
		shake.frequency = 40;
		shake.command = (int)ShakeCommand_t.SHAKE_START;
		
		viewEffects.Shake(shake);
	}
	
	// Update is called once per frame
	void Update()
	{
		viewEffects.CalcShake();

		// Shake is applied to the pose at Start each frame, so offsets reset rather than accumulate.
		Vector3 pos = startPos;
		Vector3 ang = startAng;

		viewEffects.ApplyShake(ref pos, ref ang, 0.10f);

		transform.position = pos;
		transform.eulerAngles = ang;
	}
}
