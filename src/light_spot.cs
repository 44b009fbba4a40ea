/*
 * Turns the light loaded by the base class into a Unity spot light, using the pitch and cone key
 * values.
 */
using FacePunch;
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("light_spot", typeof(light_spot))]
//https://developer.valvesoftware.com/wiki/Light
public class light_spot : BaseLight
{
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "pitch")]
    float m_pitch;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "_inner_cone")]
    float m_innerCone;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "_cone")]
    float m_cone;

	public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion) {
		base.OnEntityLoaded(loadedFromEditor, game, bspVersion);

		light.type = LightType.Spot;
		// The cone keys are summed, so _cone 45 and _inner_cone 30 give a spot angle of 75
		// degrees.
		light.spotAngle = m_cone + m_innerCone;
        // The intensity set by the base load is quartered.
        light.intensity /= 4f;
        // The pitch is negated and 90 degrees are added to the yaw, while the roll is kept.
        transform.eulerAngles = new Vector3(-m_pitch, transform.eulerAngles.y + 90f, transform.eulerAngles.z);
    }
}
