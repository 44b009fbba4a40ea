/*
 * Holds the settings shared by moving platforms. On entity load it copies the sound names, volume,
 * lip, wait and height key values into fields. It then gives the track length, track width and
 * volume fallback values when they are zero.
 */
using System;
using System.Globalization;
using System.Security.Principal;
using FacePunch;
using UnityEngine;
using S2U;

public class BasePlatTrain : BaseToggle
{
	public enum PlatTrainEnums
	{
		SF_PLAT_TOGGLE = 1
	}

	public string m_NoiseMoving;

	public string m_NoiseArrived;

	public float m_volume;

	public float m_flTWidth;

	public float m_flTLength;

	public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
	{
		base.OnEntityLoaded(loadedFromEditor, game, bspVersion);
		this.m_NoiseMoving = base.GetKeyValue("noise1");
		this.m_NoiseArrived = base.GetKeyValue("noise2");
		this.m_volume = Convert.ToSingle(base.GetKeyValue("volume"), CultureInfo.InvariantCulture);
		this.m_flLip = Convert.ToSingle(base.GetKeyValue("lip"), CultureInfo.InvariantCulture);
		this.m_flWait = Convert.ToSingle(base.GetKeyValue("wait"), CultureInfo.InvariantCulture);
		this.m_flHeight = Convert.ToSingle(base.GetKeyValue("height"), CultureInfo.InvariantCulture);
		// Zero counts as unset for these three fields, so a volume key of 0 ends as 0.85 and a
		// track length of 0 ends as 80.
		if (this.m_flTLength == 0f)
		{
			this.m_flTLength = 80f;
		}
		if (this.m_flTWidth == 0f)
		{
			this.m_flTWidth = 10f;
		}
		if (this.m_volume == 0f)
		{
			this.m_volume = 0.85f;
		}
	}

	public virtual bool IsTogglePlat()
	{
		// True when spawn flag bit 1 is set on this entity.
		return base.HasSpawnFlags(PlatTrainEnums.SF_PLAT_TOGGLE);
	}

	public virtual void PlayMovingSound()
	{
		StopMovingSound();
	}

	public virtual void StopMovingSound()
	{
	}
}
