using UnityEngine;
using S2U;
/// <summary>
/// Breakable class, for the basic stuff.
/// </summary>
public abstract class BaseBreakable : CBaseEntity
{
    /// <summary>
    /// Minimum health taken away in one hit.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_FLOAT, "minhealthdmg")]
    public float minHealthDmg;
    /// <summary>
    /// This is deplayed delay.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_FLOAT, "pressuredelay")]
    public float pressureDelay;

    [DEFINE_OUTPUT("OnHealthChanged")]
    SourceOutput m_OnHealthChanged;
    [DEFINE_OUTPUT("OnBreak")]
    SourceOutput m_OnBreak;
    public override void SetHealth(float targetHealth)
    {
        base.SetHealth(targetHealth);
        // Fires after the base has applied the new health.
        m_OnHealthChanged.FireOutput(null, this); //health has been changed, tell everyone
    }
    public void Break()
    {
        m_OnBreak.FireOutput(null, this);
    }
}
