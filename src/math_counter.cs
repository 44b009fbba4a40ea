using UnityEngine;
using System;
using S2U;


[LINK_ENTITY_TO_CLASS("math_counter", typeof(math_counter))]
public class math_counter : CBaseEntity
{
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "min")]
    private float m_flMin;		// Minimum clamp value.  If min and max are BOTH zero, no clamping is done.
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "max")]
    private float m_flMax;		// Maximum clamp value.  If min and max are BOTH zero, no clamping is done.
    /// <summary>
    /// Latched so each hit output fires once per arrival; cleared when the value moves back inside
    /// the bound.
    /// </summary>
    private bool m_bHitMin;	// Whether our output has hit the minimum clamp value.
    private bool m_bHitMax;	// Whether our output has hit the maximum clamp value.

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "StartDisabled")]
    private bool m_bDisabled;		// Can we process inputs and produce outputs?

    [DEFINE_OUTPUT("OutValue")]
    public SourceOutput m_OutValue;	// The output which is fired each time the value is changed.
    [DEFINE_OUTPUT("OnGetValue")]
    public SourceOutput m_OnGetValue;	// The output which is fired when the input 'GetValue' is used to retrieve the current value.
    [DEFINE_OUTPUT("OnHitMin")]
    public SourceOutput m_OnHitMin;		// The output which is fired when the resulting value hits or falls below our minimum clamp value.
    [DEFINE_OUTPUT("OnHitMax")]
    public SourceOutput m_OnHitMax;		// The output which is fired when the resulting value hits or exceeds our maximum clamp value.

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "Add")]
    private void InputAdd(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        float flAdd = (float)m_OutValue.Get();
        float flNewValue = flAdd + inputdata.value.Float;

        UpdateOutValue(inputdata.pActivator, flNewValue);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "Divide")]
    private void InputDivide(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        if (inputdata.value.Float != 0)
        {
            float flDiv = (float)m_OutValue.Get();
            float flNewValue = flDiv / inputdata.value.Float;

            UpdateOutValue(inputdata.pActivator, flNewValue);
        }
        else
        {
            Debug.LogError("LEVEL DESIGN ERROR: Divide by zero in math_value\n");
            // The current value is sent again, so OutValue still fires and the hit latches are
            // rechecked.
            UpdateOutValue(inputdata.pActivator, (float)m_OutValue.Get());
        }
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "Multiply")]
    private void InputMultiply(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        float flMul = (float)m_OutValue.Get();
        float flNewValue = flMul * inputdata.value.Float;

        UpdateOutValue(inputdata.pActivator, flNewValue);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetValue")]
    private void InputSetValue(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        UpdateOutValue(inputdata.pActivator, inputdata.value.Float);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetValueNoFire")]
    private void InputSetValueNoFire(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        float flNewValue = inputdata.value.Float;

        // Clamps like UpdateOutValue, but Init fires no output and leaves the hit latches as they
        // were.
        if ((m_flMin != 0) || (m_flMax != 0))
        {
            flNewValue = Mathf.Clamp(flNewValue, m_flMin, m_flMax);
        }

        m_OutValue.Init(SourceFieldTypes.FIELD_FLOAT, flNewValue);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "Subtract")]
    private void InputSubtract(inputdata_t inputdata)
    {
        if (m_bDisabled)
            return;

        float flSub = (float)m_OutValue.Get();
        float flNewValue = flSub - inputdata.value.Float;

        UpdateOutValue(inputdata.pActivator, flNewValue);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetHitMax")]
    private void InputSetHitMax(inputdata_t inputdata)
    {
        // Runs even while disabled; the current value is sent again so the new bound takes effect
        // at once.
        m_flMax = inputdata.value.Float;

        // make sure the max isn't less than the min
        if (m_flMax < m_flMin)
        {
            // Drags the minimum down with it; e.g. min 5 and a new max 3 leave both at 3.
            m_flMin = m_flMax;
        }

        UpdateOutValue(inputdata.pActivator, (float)m_OutValue.Get());
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetHitMin")]
    private void InputSetHitMin(inputdata_t inputdata)
    {
        // Runs even while disabled, like SetHitMax.
        m_flMin = inputdata.value.Float;

        // make sure the min isn't greater than the max
        if (m_flMax < m_flMin)
        {
            // Raises the maximum to match; e.g. max 4 and a new min 6 leave both at 6.
            m_flMax = m_flMin;
        }

        UpdateOutValue(inputdata.pActivator, (float)m_OutValue.Get());
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "GetValue")]
    private void InputGetValue(inputdata_t inputdata)
    {
        float flValue = (float)m_OutValue.Get();

        // Works while disabled, and passes the input's caller rather than this counter as caller.
        this.m_OnGetValue.Set(SourceFieldTypes.FIELD_FLOAT, flValue, inputdata.pActivator, inputdata.pCaller);
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Enable")]
    private void InputEnable(inputdata_t inputdata)
    {
        m_bDisabled = false;
    }

    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Disable")]
    private void InputDisable(inputdata_t inputdata)
    {
        m_bDisabled = true;
    }



    public override void Spawn()
    {
        base.Spawn();

        // The value starts at startvalue, or zero without one, and is then clamped; e.g. min 1,
        // max 5 starts it at 1.
        if (m_OutValue.Get() == null)
            m_OutValue.Init(SourceFieldTypes.FIELD_FLOAT, 0);

        // Reversed bounds are swapped so the range is ordered; e.g. min 8, max 2 becomes 2 to 8.
        if (m_flMin > m_flMax)
        {
            float flTemp = m_flMax;
            m_flMax = m_flMin;
            m_flMin = flTemp;
        }

        if ((m_flMin != 0) || (m_flMax != 0))
        {
            float flNewValue = Mathf.Clamp((float)m_OutValue.Get(), m_flMin, m_flMax);
            m_OutValue.Init(SourceFieldTypes.FIELD_FLOAT, flNewValue);
        }
    }

    public override bool KeyValue(string key, string value)
    {
        // startvalue has no keyfield; it seeds the OutValue output directly, and returning true
        // skips the base handler.
        if (ConvertUtils.StringEquals(key, "startvalue"))
        {
            m_OutValue.Init(SourceFieldTypes.FIELD_FLOAT, ConvertUtils.ToFloat(value));
            return true;
        }

        return base.KeyValue(key, value);
    }

    private void UpdateOutValue(CBaseEntity pActivator, float fNewValue)
    {
        // Both bounds zero means no clamping, so a range of exactly 0 to 0 cannot be expressed.
        if ((m_flMin != 0) || (m_flMax != 0))
        {
            // Hits are checked on the raw value before clamping; e.g. with max 10, 8 plus 5 fires
            // OnHitMax once and sends 10, and OnHitMax stays quiet until the value drops below 10.
            if (fNewValue >= m_flMax)
            {
                if (!m_bHitMax)
                {
                    m_bHitMax = true;
                    m_OnHitMax.FireOutput(pActivator, this);
                }
            }
            else
            {
                m_bHitMax = false;
            }

            if (fNewValue <= m_flMin)
            {
                if (!m_bHitMin)
                {
                    m_bHitMin = true;
                    m_OnHitMin.FireOutput(pActivator, this);
                }
            }
            else
            {
                m_bHitMin = false;
            }

            fNewValue = Mathf.Clamp(fNewValue, m_flMin, m_flMax);
        }

        m_OutValue.Set(SourceFieldTypes.FIELD_FLOAT, fNewValue, pActivator, this);
    }
}
