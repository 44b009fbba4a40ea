/*
 * Entity comparing a stored float against a compare value and firing outputs from the result.
 * SetValue and SetCompareValue only store. SetValueCompare stores and then compares, and Compare
 * reuses the stored value. DoCompare fires OnEqualTo on an exact match. Otherwise it fires
 * OnNotEqualTo plus either OnGreaterThan or OnLessThan, each carrying the compared value.
 */
using UnityEngine;
using S2U;


[LINK_ENTITY_TO_CLASS("logic_compare", typeof(logic_compare))]
public class logic_compare : CBaseEntity
{
    //------------------------------------------------------------------------------
    // Purpose: Sets the current value.
    // Input  : Input data
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetValue")]
    private void InputSetValue(inputdata_t inputdata)
    {
        // Storing alone fires nothing; a later Compare uses this value.
        m_flInValue = inputdata.value.Float;
    }

    //------------------------------------------------------------------------------
    // Purpose: Sets the compare value.
    // Input  : Input data
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetCompareValue")]
    private void InputSetCompareValue(inputdata_t inputdata)
    {
        // Changes only the reference for later comparisons; no output fires even if the result
        // would now differ.
        m_flCompareValue = inputdata.value.Float;
    }

    //------------------------------------------------------------------------------
    // Purpose: Sets the value to compare and fires the compare outputs.
    // Input  : Input data
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_FLOAT, "SetValueCompare")]
    private void InputSetValueCompare(inputdata_t inputdata)
    {
        m_flInValue = inputdata.value.Float;
        // Passes the freshly stored value, so this acts like SetValue followed by Compare.
        DoCompare(inputdata.pActivator, m_flInValue);
    }

    //------------------------------------------------------------------------------
    // Purpose: Fires the compare outputs with the current value.
    // Input  : Input data
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Compare")]
    private void InputCompare(inputdata_t inputdata)
    {
        DoCompare(inputdata.pActivator, m_flInValue);
    }

    [DEFINE_OUTPUT("OnEqualTo")]
    private SourceOutput m_OnEqualTo;
    [DEFINE_OUTPUT("OnNotEqualTo")]
    private SourceOutput m_OnNotEqualTo;
    [DEFINE_OUTPUT("OnGreaterThan")]
    private SourceOutput m_OnGreaterThan;
    [DEFINE_OUTPUT("OnLessThan")]
    private SourceOutput m_OnLessThan;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "CompareValue")]
    private float m_flCompareValue;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "InitialValue")]
    private float m_flInValue;

    private void DoCompare(CBaseEntity pActivator, float flInValue)
    {
        // Exact float equality with no tolerance; values that differ only by rounding take the
        // not-equal branch.
        if (flInValue == m_flCompareValue)
        {
            m_OnEqualTo.Set(SourceFieldTypes.FIELD_FLOAT, flInValue, pActivator, this);
        }
        else
        {
            m_OnNotEqualTo.Set(SourceFieldTypes.FIELD_FLOAT, flInValue, pActivator, this);
            // E.g. with compare value 5, input 7 fires OnNotEqualTo then OnGreaterThan, and input
            // 3 fires OnNotEqualTo then OnLessThan.
            if (flInValue > m_flCompareValue)
            {
                m_OnGreaterThan.Set(SourceFieldTypes.FIELD_FLOAT, flInValue, pActivator, this);
            }
            else
            {
                // If either value is NaN, both the equality and greater-than tests are false, so
                // NaN lands here and fires OnLessThan.
                m_OnLessThan.Set(SourceFieldTypes.FIELD_FLOAT, flInValue, pActivator, this);
            }
        }
    }
}
