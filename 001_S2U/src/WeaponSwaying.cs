using UnityEngine;

public class WeaponSwaying : MonoBehaviour
{
	public float swayX = 0.1f;
	public float swayY = 0.1f;
	public float maxSway = 0.3f;

	public float smoothing = 6;

	Vector3 initialPos;

	float moveX;
	float moveY;

	void Start()
	{
		initialPos = transform.localPosition;
	}

	void OnEnable()
	{
		transform.localPosition = initialPos;
	}

	void OnDisable()
	{
		// The position at disable becomes the rest position restored on the next enable.
		initialPos = transform.localPosition;
	}

	public void OnSwayExit()
	{
		transform.localPosition = initialPos;
	}

	void FixedUpdate()
	{
		float x = -Input.GetAxis("Mouse X");
		float y = -Input.GetAxis("Mouse Y");

		// Dead zone: if both axes are within ±0.1, the weapon stays where it is. Only OnSwayExit
		// returns it to rest.
		if (x > 0.1f || x < -0.1f || y < -0.1f || y > 0.1f)
		{
			if (x != 0)
			{
				moveX = x * swayX;
				// For example, Mouse X of 5 gives -0.5, which is clamped to -0.3.
				moveX = Mathf.Clamp(moveX, -maxSway, maxSway);
			}

			if (y != 0)
			{
				moveY = y * swayY;
				moveY = Mathf.Clamp(moveY, -maxSway, maxSway);
			}

			Vector3 finalMove = new Vector3(moveX, moveY, 0);
			// A t of 6 is clamped to 1, so the weapon jumps to the target.
			transform.localPosition = Vector3.Lerp(transform.localPosition, finalMove + initialPos, smoothing);
		}
	}
}
