using S2U;
using UnityEngine;

/// <summary>
/// Brush breakable whose health is capped at the value it started with.
/// </summary>
public class BaseBreakableBrush : BaseBreakable
{
    [System.FlagsAttribute]
    public enum BaseBreakableBrushFlags
    {
        ONLY_BREAK_ON_TRIGGER        =   0x0001,
        BREAK_ON_TOUCH               =   0x0002,
        BREAK_ON_PRESSURE            =   0x0004,
        BREAK_IMMEDIATELY_ON_PHYSICS =   0x0200,
        DONT_TAKE_PHYSICS_DAMAGE     =   0x0400,
        DONT_ALLOW_BULLET_PENETRATION =   0x0800
    }
    public BaseBreakableBrushFlags breakableBrushFlag = 0;

    /// <summary>
    /// Magnitude cached for max health cap.
    /// </summary>
    public int m_maximumHealth;

    /// <summary>
    /// Magnitude of the explosion.
    /// </summary>
    public int m_explodeMagnitude;

    /// <summary>
    /// How much health does this breakable have?
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_INTEGER, "health")]
    public int m_health;

    /// <summary>
    /// Which model to give gibs?
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_INTEGER, "material")]
    public int m_material = 10; //default

    /// <summary>
    /// Property model to use
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_INTEGER, "propdata")]
    public int m_propData;

    /// <summary>
    /// The model to be gibbed.
    /// </summary>
    public string m_gibModel = "";

    /// <summary>
    /// Dynamic models are gibbed along this direction. Normally set to the direction from
    /// the center of the models bounds to the point of impact of the killing shot
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_VECTOR, "gibdir")]
    public Vector3 m_gibDir = Vector3.zero;


    [DEFINE_KEYFIELD(FIELD_INTEGER, "explosion")]
    public int m_explosion;

    /// <summary>
    /// A non-zero value indicates that an exlosion caused by damage on the breakable should not generate force.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_BOOLEAN, "nodamageforces")]
    public bool m_noDamageForces;
    [DEFINE_KEYFIELD(FIELD_INTEGER, "spawnobject")]
    public int m_spawnObject;

    public override void Start()
    {
        base.Start();
        // Whatever health the map gives at Start becomes the maximum the cap allows.
        m_maximumHealth = m_health;
        m_takeDamage = (int)TakeDamageSettings.DAMAGE_YES;
    }
    /// <summary>
    /// The health is capped first; the base then stores it and fires OnHealthChanged.
    /// </summary>
    public override void SetHealth(float targetHealth)
    {
        // Health is clamped to the cap; for example with a max of 50, SetHealth(80) gives 50.
        if (targetHealth > m_maximumHealth)
            health = m_maximumHealth;
        else
            health = targetHealth; //get target health instead.
        base.SetHealth(health);

        // Break fires each time health is set to zero or below, not just the first time.
        if (health <= 0)
            Break();

    }
}
