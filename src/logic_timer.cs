using UnityEngine;
using S2U;


[LINK_ENTITY_TO_CLASS("logic_timer", typeof(logic_timer))]
public class logic_timer : CBaseEntity
{
    /// <summary>
    /// Lower bound on the refire interval in seconds; 0.01 allows at most a hundred firings a
    /// second.
    /// </summary>
    const float LOGIC_TIMER_MIN_INTERVAL = 0.01f; // Minimum interval for timer to fire

    int m_iDisabled;	// Re-enables should have a counter to keep a refire time consistent
    float m_flRefireTime;

    [DEFINE_OUTPUT("OnTimer")]
    private SourceOutput m_OnTimer;

    [DEFINE_OUTPUT("OnTimerHigh")]
    private SourceOutput m_OnTimerHigh;
    [DEFINE_OUTPUT("OnTimerLow")]
    private SourceOutput m_OnTimerLow;
}
