using FacePunch;
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("func_rotating", typeof(func_rotating))]
public class func_rotating : CBaseEntity
{
	/// <summary>
	/// Y is the axis used when neither the Z flag nor the X flag is set.
	/// </summary>
	public const int SF_BRUSH_ROTATE_Y_AXIS			= 0x0000;
	public const int SF_BRUSH_ROTATE_START_ON		= 0x0001;
	public const int SF_BRUSH_ROTATE_BACKWARDS		= 0x0002;
	public const int SF_BRUSH_ROTATE_Z_AXIS			= 0x0004;
	public const int SF_BRUSH_ROTATE_X_AXIS			= 0x0008;
	public const int SF_BRUSH_ROTATE_CLIENTSIDE     = (0x0010);

	public const int SF_BRUSH_ROTATE_SMALLRADIUS    = (0x0080);
	public const int SF_BRUSH_ROTATE_MEDIUMRADIUS    = (0x0100);
	public const int SF_BRUSH_ROTATE_LARGERADIUS    = (0x0200);

	private Vector3 m_vecMoveAng;     // ang* (100 / second)

    float	m_flFanFriction;
    float	m_flAttenuation;
    float	m_flVolume = 1.0f;
    float	m_flTargetSpeed;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "maxspeed")]
    float	m_flMaxSpeed;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "dmg")]
    float       m_flBlockDamage;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_SOUNDNAME, "message")]
    string   m_NoiseRunning;

    bool		m_bReversed;	// Whether or not we are currently reversing our direction
    SourceVector3 m_angStart;
    bool        m_bStopAtStartPos;
    bool		m_bSolidBsp;


    public override void Spawn() {
        base.Spawn();

        // The small, medium and large radius flags are checked in that order; with none set the
        // attenuation is 0.8.
        if (HasSpawnFlags(SF_BRUSH_ROTATE_SMALLRADIUS))
            m_flAttenuation = 2f;
        else if (HasSpawnFlags(SF_BRUSH_ROTATE_MEDIUMRADIUS))
            m_flAttenuation = 1.25f;
        else if (HasSpawnFlags(SF_BRUSH_ROTATE_LARGERADIUS))
            m_flAttenuation = 0.8f;
        else
            m_flAttenuation = 0.8f;

        if (m_flFanFriction == 0) {
            m_flFanFriction = 1;
        }

        // set the axis of rotation
        if (HasSpawnFlags(SF_BRUSH_ROTATE_Z_AXIS)) {
            m_vecMoveAng = new Vector3(0, 0, 1);
        } else if (HasSpawnFlags(SF_BRUSH_ROTATE_X_AXIS)) {
            m_vecMoveAng = new Vector3(1, 0, 0);
        } else {
            m_vecMoveAng = new Vector3(0, 1, 0);
        }

        if (HasSpawnFlags(SF_BRUSH_ROTATE_BACKWARDS))
            m_vecMoveAng = -m_vecMoveAng;

        // take the abs, so that directional commands still work
        m_flMaxSpeed = Mathf.Abs(m_flMaxSpeed);

        if (m_flMaxSpeed == 0)
            m_flMaxSpeed = 100;

        // Start-on schedules the think that turns the fan 0.2 seconds later.
        if (HasSpawnFlags(SF_BRUSH_ROTATE_START_ON)) {
            SetNextThink(Time.time + 0.2f);
        }

        if (HasSpawnFlags(bmodels.SF_BRUSH_HURT)) {	// this turns on touch functions
            this.SetTouch(this.HurtTouch);
        }
        // The start angle is recorded after spawn setup, for later use in stopping at the start
        // position.
        m_angStart = transform.eulerAngles;
    }

    public override void Think() {
        // Turns about the axis at maxspeed degrees a second, every frame from then on.
        transform.Rotate(m_vecMoveAng * m_flMaxSpeed * Time.deltaTime);
        SetNextThink(CLIENT_THINK_ALWAYS);
    }

    public void HurtTouch(CBaseEntity pOther) {
        if (pOther.m_takeDamage == shareddefs.DAMAGE_NO)
            return;

        // calculate damage based on rotation speed
        m_flBlockDamage = GetLocalAngularVelocity().magnitude / 10;

        CTakeDamageInfo damageInfo = new CTakeDamageInfo(this, this, m_flBlockDamage, SourceDamageTypes.DMG_CRUSH);

        pOther.TakeDamage(damageInfo);

        // The push direction runs from the fan's centre toward the entity touched, scaled by the
        // damage.
        Vector3 vecForce = pOther.WorldSpaceCenter() - WorldSpaceCenter();
        vecForce.Normalize();
        vecForce *= m_flBlockDamage;

        pOther.SetAbsVelocity(vecForce);
        print(m_flBlockDamage);
    }


    public override bool KeyValue(string key, string value) {
        if (ConvertUtils.StringEquals(key, "fanfriction")) {
            m_flFanFriction = ConvertUtils.ToFloat(value);
        } else if (ConvertUtils.StringEquals(key, "Volume")) {
            // The map volume runs from 0 to 10, so 5 becomes 0.5, and it is clamped to the range 0
            // to 1.
            m_flVolume = ConvertUtils.ToFloat(value) / 10f; //10->1
            m_flVolume = Mathf.Clamp(m_flVolume, 0, 1f);
        } else {
            // Unhandled keys are passed to the base class, whose result is returned.
            return base.KeyValue(key, value);
        }
        return true;
    }
}
