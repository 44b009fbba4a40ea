/*
 * Reads a static prop's model, skin, solid, shadow and fade settings from its key values when it
 * starts, after the base start has run.
 */
using S2U;
using System.Globalization;
using UnityEngine;

public class BasePropStatic : CBaseEntity {

	public int model = 0;
	public int skin = 0;
	public int solid = 0;

	public bool disableShadows = false;

	public float fadeMinDist = -1f; // -1 = never fade in
	public float fadeMaxDist = 0f;  // 0 = never fade out
	public float fadeScale = 1f;    // scalar multiplier to fade distances

	public override void Start() {
		base.Start();
		// int.Parse and float.Parse throw on text that is not a number, so each of these keys must
		// hold a valid value.
		model = int.Parse(GetKeyValue("model"));
		skin = int.Parse(GetKeyValue("skin"));
		solid = int.Parse(GetKeyValue("solid"));

		// Only the exact text 1 disables shadows; any other value leaves them on.
		disableShadows = GetKeyValue("disableshadows") == "1";
		fadeMinDist = float.Parse(GetKeyValue("fademindist"), CultureInfo.InvariantCulture);
		fadeMaxDist = float.Parse(GetKeyValue("fademaxdist"), CultureInfo.InvariantCulture);
		fadeScale = float.Parse(GetKeyValue("fadescale"), CultureInfo.InvariantCulture);
	}
}
