/*
 * Keeps a train's speed and moving flag, and maps the Start, Resume, Stop, Toggle, SetSpeed and
 * SetSpeedReal inputs onto them. Speed changes go through SetSpeed, which calls StartTrain when
 * speed leaves zero and StopTrain when it returns to zero. The virtual start, stop and toggle
 * methods only change m_moving here. The speed key fills m_startSpeed, and the startspeed key
 * fills m_maxSpeed.
 */
using S2U;
using UnityEngine;

public class BaseTrain : CBaseEntity
{
	public enum BaseTrainEnums
	{
		NO_PITCH = 1,
		NO_USER_CONTROL = 2,

		PASSABLE = 8,

		FIXED_ORIENTATION = 16,
		HL1_TRAIN = 128,

		USE_MAX_SPEED_FOR_PITCH_SHIFT_SOUND	= (1 << 8),
		IS_UNBLOCKABLE_BY_PLAYER = (1 << 9)
	}

    public float m_speed;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "speed")]
    float m_startSpeed;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "velocitytype")]
    public int m_velocityType;
    public int m_dmg;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "target")]
    public string m_TargetDestination = "";                                                                        

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "startspeed")]
    public float m_maxSpeed = 100;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "orientationtype")]
    public int m_orientationType = 1;

    public int m_wheels = 50;
    public int m_height = 50;

    public bool m_bAccelToSpeed;

    public bool m_moving = false;

    public path_track m_curTrack;

    public override void Start() {
        base.Start();

        // With no start speed, speed is set to 100 without going through SetSpeed, so the train is
        // not started. Otherwise SetSpeed moves from 0 to the key speed, so a speed of 50 sets
        // m_moving to true.
        if (m_startSpeed == 0) {
            m_speed = 100;
        } else {
            SetSpeed(m_startSpeed);
        }
    }

    public void SetSpeed(float speed, bool bAccel = false) {
        var cache = m_speed;
        m_speed = speed;
        // A change from zero starts the train; a change to zero stops it, and any other change
        // keeps it moving at the new speed.
        if (cache != m_speed) {
            if (cache == 0) {
                StartTrain();
            } else if (m_speed == 0) {
                StopTrain();
            }
        }
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Start")]
    public void InputStartTrain(inputdata_t inputdata) {
        StartTrain();
    }

    public virtual void StartTrain() {
        m_moving = true;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Resume")]
    public void InputResumeTrain(inputdata_t inputdata) {
        // Resume behaves exactly as Start.
        InputStartTrain(inputdata);
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Stop")]
    public void InputStopTrain(inputdata_t inputdata) {
        StopTrain();
    }
    public virtual void StopTrain() {
        m_moving = false;
    }
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Toggle")]
    public void InputToggleTrain(inputdata_t inputdata) {
        ToggleTrain();
    }
    public virtual void ToggleTrain() {
        // Toggle flips the flag without touching m_speed.
        m_moving = !m_moving;
    }
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetSpeed")]
    //in 0 -> 1 format
    public void InputSetSpeed(inputdata_t inputdata) {
        // The input is clamped to 0..1 and scaled by m_maxSpeed: with m_maxSpeed 100, an input of
        // 0.25 gives 25 and 1.5 gives 100.
        SetSpeed(m_maxSpeed * Mathf.Clamp01(inputdata.value.Float));
    }
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetSpeedReal")]
    public void InputSetSpeedReal(inputdata_t inputdata) {
        // Takes an absolute speed clamped to 0..m_maxSpeed; a negative value becomes 0, which
        // stops a moving train through SetSpeed.
        SetSpeed(Mathf.Clamp(inputdata.value.Float, 0, m_maxSpeed));
    }
}
