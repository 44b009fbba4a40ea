/*
 * Relay entity that passes a Trigger input on to its OnTrigger output, gated by a disabled flag
 * and a refire lock. After firing, it either destroys itself or, unless fast retrigger is allowed,
 * locks itself. It then queues its own EnableRefire input for just after the longest OnTrigger
 * delay. Activate schedules a short think that fires OnSpawn.
 */
using UnityEngine;
using S2U;


[LINK_ENTITY_TO_CLASS("logic_relay", typeof(logic_relay))]
public class logic_relay : CBaseEntity
{
    private const int SF_REMOVE_ON_FIRE = 0x0001;
    private const int SF_ALLOW_FAST_RETRIGGER = 0x0002;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "StartDisabled")]
    private bool m_bDisabled; // Can this entity be triggered. Start disabled if we respond to a Toggle input, and only become enabled after an Enable input.

    private bool m_bWaitForRefire; // We are waiting on a re-fire delay timers, no other triggers allowed until we are done

    public override void Activate()
    {
        base.Activate();

        // Only schedules the think when OnSpawn has elements; otherwise Activate sets up no think.
        if (m_OnSpawn.m_outputElements.Count > 0)
        {
            // Async fire OnSpawn
            SetNextThink(Time.time + 0.01f);
        }
    }

    [DEFINE_OUTPUT("OnTrigger")]
    private SourceOutput m_OnTrigger = new SourceOutput();
    [DEFINE_OUTPUT("OnSpawn")]
    private SourceOutput m_OnSpawn = new SourceOutput();

    public override void Think()
    {
        base.Think();

        m_OnSpawn.FireOutput(this, this);
    }

    public bool IsDisabled()
    {
        return m_bDisabled;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Enable")]
    public void InputEnable(inputdata_t inputdata)
    {
        m_bDisabled = false;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "EnableRefire")]
    public void InputEnableRefire(inputdata_t inputdata)
    {
        m_bWaitForRefire = false;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Disable")]
    public void InputDisable(inputdata_t inputdata)
    {
        m_bDisabled = true;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Toggle")]
    public void InputToggle(inputdata_t inputdata)
    {
        m_bDisabled = !m_bDisabled;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Trigger")]
    public void InputTrigger(inputdata_t inputdata)
    {
        // A disabled or locked relay drops the input entirely; it is not queued for later.
        if (m_bDisabled || m_bWaitForRefire)
            return;

        m_OnTrigger.FireOutput(inputdata.pActivator, this);

        if (HasSpawnFlags(SF_REMOVE_ON_FIRE))
        {
            GameObject.Destroy(gameObject);
        }
        else
        {
            if (!HasSpawnFlags(SF_ALLOW_FAST_RETRIGGER))
            {
                m_bWaitForRefire = true;
                // E.g. if GetMaxDelay returns 2.5, the relay stays locked for 2.501 seconds, so a
                // new trigger cannot start before the last delayed output.
                SourceEntitySystem.EventQueue.AddEvent(this, "EnableRefire", m_OnTrigger.GetMaxDelay() + 0.001f, this, this);
            }
        }
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "CancelPending")]
    public void InputCancelPending(inputdata_t inputdata)
    {
        SourceEntitySystem.EventQueue.CancelEvents(this);
        // The lock is reset directly, so the relay can fire again right away whatever the
        // cancellation removed.
        m_bWaitForRefire = false;
    }
}
