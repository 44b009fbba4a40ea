/*
 * Pushes the weapon's local position opposite to mouse movement on each physics step, clamped to
 * maxSway, and eases it back to the rest position taken in Start once the mouse is nearly still.
 */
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
		transform.localPosition = initialPos;
	}

	public void OnSwayExit()
	{
		transform.localPosition = initialPos;
	}

	void FixedUpdate()
	{
		float x = -Input.GetAxis("Mouse X");
		float y = -Input.GetAxis("Mouse Y");

		// Dead zone: if both axes are within ±0.1, the weapon eases back to rest.
		if (x > 0.1f || x < -0.1f || y < -0.1f || y > 0.1f)
		{
			// If one axis reads exactly zero, its offset keeps the value from an earlier step.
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
			// With a 0.02 s step, each step closes 6 × 0.02 = 0.12 of the gap.
			transform.localPosition = Vector3.Lerp(transform.localPosition, finalMove + initialPos, smoothing * Time.deltaTime);
		}
		else transform.localPosition = Vector3.Lerp(transform.localPosition, initialPos, smoothing * Time.deltaTime);
	}
}
