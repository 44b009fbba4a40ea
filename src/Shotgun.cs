/*
 * Runs the player's shotgun from mouse and R key input, with animation clips driving the fire and
 * reload cycle. Firing clears canAttack and a reload sets reloading; public methods such as
 * CheckReload, AddShellToClip, EndReload, Pump and SetCanAttack change that state when called
 * during the clips, and Update auto-reloads an empty clip once canAttack returns. Hits come from a
 * ray through the centre of player 0's camera.
 */
using S2U;
using UnityEngine;

public class Shotgun : MonoBehaviour
{
	public bool canAttack = true;
	[SerializeField]
	private int damage;
	[SerializeField]
	private readonly int ammoClipSize = 8;
	[Space(20)]
	public int ammoClip = 8;
	public int ammoShells = 20;

	[HideInInspector]
	public Animator wepAnimator;

	public bool reloading = false;
	bool cancelReload = false;

	float timeSinceReload = 0;

	AudioSource weaponSound;

	SourceSoundScript singleShootSound;
	SourceSoundScript doubleShootSound;

	SourceSoundScript cockSound;
	SourceSoundScript reloadSound;
	SourceSoundScript insertShellSound;

	public void OnEnable()
	{
		// wepAnimator is assigned in Start, which runs after the first OnEnable, hence the null
		// check.
		if (wepAnimator != null)
		{
			wepAnimator.Play("a_lowered_to_idle", 0, 0.0f);
		}
	}

	public void OnDisable()
	{
		if (wepAnimator != null)
		{
			wepAnimator.Play("a_idle_to_lowered", 0, 0.0f);
		}
	}

	// Start is called before the first frame update
	public void Start()
	{
		wepAnimator = GetComponent<Animator>();

		// Setup sounds

		singleShootSound = SourceAudio.GetSoundScript("Weapon_Shotgun.Single");
		doubleShootSound = SourceAudio.GetSoundScript("Weapon_Shotgun.Double");

		cockSound = SourceAudio.GetSoundScript("Weapon_Shotgun.Special1");
		reloadSound = SourceAudio.GetSoundScript("Weapon_Shotgun.Reload");
		insertShellSound = SourceAudio.GetSoundScript("Weapon_Shotgun.Reload");

		weaponSound = GetComponent<AudioSource>();

		GetComponent<WeaponSwaying>().enabled = true;
	}

	// Update is called once per frame
	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.R) && CanReload())
		{
			StartReload();
		}

		if (CanAttack())
		{
			// player is able to attack.
			if (Input.GetMouseButtonDown(0))
			{
				Attack(false);
			}
			else if (Input.GetMouseButtonDown(1))
			{
				// With one shell left, right click falls back to a single shot, so this shot
				// cannot take ammoClip below zero.
				if (ammoClip < 2)
					Attack(false);
				else
					Attack(true);
			}
		}
		else
		{
			if (reloading)
			{
				timeSinceReload += Time.deltaTime;

				// After 0.8 seconds of reloading, a click requests a stop, which CheckReload
				// honours by choosing a_reload3.
				if (timeSinceReload > 0.8f && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
					cancelReload = true;
			}
			else if (CanReload())
				StartReload();
		}
	}

	bool CanReload()
	{
		return (ammoClip < ammoClipSize && ammoShells > 0 && canAttack);
	}

	bool CanAttack()
	{
		return (!reloading && canAttack && ammoClip != 0);
	}

	void StartReload()
	{
		if (ammoClip >= ammoClipSize) return; // player's clip is full

		wepAnimator.Play("a_reload1", 0, 0.0f);
		reloading = true;
		canAttack = false;
	}

	bool HasShells()
	{
		return (ammoShells > 0);
	}

	public void CheckReload()
	{
		// a_reload3 ends the reload when the clip is full, shells are out or a stop was asked;
		// otherwise a_reload2 loads another shell.
		if (ammoClip == ammoClipSize || !HasShells() || cancelReload)
			wepAnimator.Play("a_reload3", 0, 0.0f);
		else
			wepAnimator.Play("a_reload2", 0, 0.0f);
	}

	public void AddShellToClip()
	{
		ammoShells--;
		ammoClip++;
	}

	public void InsertShellSound()
	{
		insertShellSound.PlayOneShot(weaponSound);
	}

	public void EndReload()
	{
		canAttack = true;
		reloading = false;
		cancelReload = false;
		timeSinceReload = 0;
	}

	void Attack(bool alt)
	{
		wepAnimator.Play(alt ? "a_altfire" : "a_fire", 0, 0.0f);

		if (alt) doubleShootSound.PlayOneShot(weaponSound);
		else singleShootSound.PlayOneShot(weaponSound);

		canAttack = false;

		int dmgToDeal = alt ? (damage * 2) : damage;

		// raycast from player
		RaycastHit hit;
		if (Physics.Raycast(SourcePlayer.PlayerByIndex(0).playerCamera.ViewportPointToRay(new Vector2(0.5f, 0.5f)), out hit))
		{
			// did we hit an entity? if so, deal damage if it's NOT a player
			CBaseEntity entity = hit.transform.GetComponent<CBaseEntity>();

			if (entity != null && !entity.isPlayer)
			{
				entity.TakeDamage(new CTakeDamageInfo(null, null, dmgToDeal, SourceDamageTypes.DMG_BULLET, 0));
				(entity as Zombie)?.EmitBlood(hit.point);
			}
		}

		if (alt)
		{
			ammoClip -= 2;
		}
		else
		{
			ammoClip -= 1;
		}
	}

	public void Pump()
	{
		cockSound.PlayOneShot(weaponSound);
	}

	public void SetCanAttack(int boolean)
	{
		// Animation events can pass an int but not a bool, so 1 means true and any other value
		// false.
		canAttack = boolean == 1;
	}
}
