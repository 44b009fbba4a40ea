/*
 * Boolean latch entity. Inputs set, toggle or test a stored value that starts from the
 * InitialValue key. All five input handlers go through UpdateValue. UpdateValue first stores the
 * new value, then fires OnTrue or OnFalse only when asked to with LOGIC_BRANCH_FIRE. Plain set and
 * toggle change the value silently; the Test variants report the value that results.
 */
using UnityEngine;
using S2U;


[LINK_ENTITY_TO_CLASS("logic_branch", typeof(logic_branch))]
public class logic_branch : CBaseEntity
{
    /// <summary>
    /// Tells UpdateValue whether to fire an output after storing the value.
    /// </summary>
    enum LogicBranchFire
    {
        LOGIC_BRANCH_FIRE,
        LOGIC_BRANCH_NO_FIRE,
    };

    [DEFINE_OUTPUT("OnTrue")]
    private SourceOutput m_OnTrue = new SourceOutput();
    [DEFINE_OUTPUT("OnFalse")]
    private SourceOutput m_OnFalse = new SourceOutput();

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "InitialValue")]
    private bool m_bInValue;

    // Gets the current value of the branch.
    public bool GetLogicBranchState()
    {
        return m_bInValue;
    }

    // Registers other entities interested in logic branch value change.
    public void AddLogicBranchListener(CBaseEntity pEntity)
    {
    }

    //------------------------------------------------------------------------------
    // Purpose: Sets the current value.
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_BOOLEAN, "SetValue")]
    private void InputSetValue(inputdata_t inputdata)
    {
        // Stores the incoming boolean silently; no output fires even when the value changes.
        UpdateValue(inputdata.value.Bool, inputdata.pActivator, LogicBranchFire.LOGIC_BRANCH_NO_FIRE);
    }

    //------------------------------------------------------------------------------
    // Purpose: Sets the current value and fires the matching output.
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_BOOLEAN, "SetValueTest")]
    private void InputSetValueTest(inputdata_t inputdata)
    {
        // Fires for the incoming value, e.g. SetValueTest with false fires OnFalse whether or not
        // the value was already false.
        UpdateValue(inputdata.value.Bool, inputdata.pActivator, LogicBranchFire.LOGIC_BRANCH_FIRE);
    }

    //------------------------------------------------------------------------------
    // Purpose: Toggles the branch value.
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Toggle")]
    private void InputToggle(inputdata_t inputdata)
    {
        // Flips the value without firing; e.g. true becomes false and neither OnTrue nor OnFalse
        // fires.
        UpdateValue(!m_bInValue, inputdata.pActivator, LogicBranchFire.LOGIC_BRANCH_NO_FIRE);
    }

    //------------------------------------------------------------------------------
    // Purpose: Toggles the branch value and fires the matching output.
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "ToggleTest")]
    private void InputToggleTest(inputdata_t inputdata)
    {
        // Flips, then fires for the new value: starting from false, the value becomes true and
        // OnTrue fires.
        UpdateValue(!m_bInValue, inputdata.pActivator, LogicBranchFire.LOGIC_BRANCH_FIRE);
    }

    //------------------------------------------------------------------------------
    // Purpose: Fires the output matching the current value.
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Test")]
    private void InputTest(inputdata_t inputdata)
    {
        // Passing the current value leaves it unchanged, so this only fires the output for the
        // stored value.
        UpdateValue(m_bInValue, inputdata.pActivator, LogicBranchFire.LOGIC_BRANCH_FIRE);
    }
    //------------------------------------------------------------------------------
    // Purpose: Updates the branch's value.
    //------------------------------------------------------------------------------
    void UpdateValue(bool bNewValue, CBaseEntity pActivator, LogicBranchFire eFire)
    {
        // The comparison only skips a redundant write; firing below does not depend on whether the
        // value changed.
        if (m_bInValue != bNewValue)
        {
            m_bInValue = bNewValue;
        }

        // Exactly one of the two outputs fires per fire request, chosen by the value after the
        // update.
        if (eFire == LogicBranchFire.LOGIC_BRANCH_FIRE)
        {
            if (m_bInValue)
            {
                m_OnTrue.FireOutput(pActivator, this);
            }
            else
            {
                m_OnFalse.FireOutput(pActivator, this);
            }
        }
    }
}
