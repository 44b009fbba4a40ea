/*
 * Fades in from black, calls GameManager.EnablePlayer when the three-second fade ends, then copies
 * player 0's health and shotgun ammo into three DigitHUD counters every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmongoloUI : MonoBehaviour
{
	public DigitHUD healthDigits;
	public DigitHUD ammoDigits;
	public DigitHUD ammoReserveDigits;

	public Image blackFade;
	public Text runText;

	public static AmongoloUI inst;

	void Awake()
	{
		inst = this;
	}

	void Start()
	{
		Invoke(nameof(FadeOut), 0.5f);
	}

	void FadeOut()
	{
		blackFade.enabled = true;
		blackFade.CrossFadeAlpha(0.0f, 3, true);
		FindObjectOfType<GameManager>().Invoke("EnablePlayer", 3);
	}

	void Update()
	{
		AmongoloPlayer player = (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);

		if (player != null)
		{
			// Destroy takes effect after the frame, so the counters are still written once here.
			if (!player.gameObject.activeSelf)
				Destroy(gameObject);

			healthDigits.value = (int)player.health;
			ammoDigits.value = player.shotgunWep.ammoClip;
			ammoReserveDigits.value = player.shotgunWep.ammoShells;
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
