/*
 * Spawns copies of a named point_template. Activate removes the maker when no template name was
 * given. The ForceSpawn inputs look up the template, check spawn flags and call SpawnEntity.
 * SpawnEntity fires OnEntitySpawned and asks the template to create an instance, either at the
 * maker's own transform or at a given origin and angles.
 */
using UnityEngine;
using S2U;

[LINK_ENTITY_TO_CLASS("env_entity_maker", typeof(env_entity_maker))]
public class env_entity_maker : CBaseEntity {

    const int SF_ENTMAKER_AUTOSPAWN = (0x0001);
    const int SF_ENTMAKER_WAITFORDESTRUCTION = (0x0002);
    const int SF_ENTMAKER_IGNOREFACING = (0x0004);
    const int SF_ENTMAKER_CHECK_FOR_SPACE = 8;
    const int SF_ENTMAKER_CHECK_PLAYER_LOOKING = 16;  // ent makers don't spawn unless player is looking at them


    Vector3 m_vecEntityMins = Vector3.zero;
    Vector3 m_vecEntityMaxs = Vector3.zero;

    Vector3 m_AngPostSpawnDirection;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "PostSpawnDirectionVariance")]
    float m_flPostSpawnDirectionVariance;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "PostSpawnSpeed")]
    float m_flPostSpawnSpeed;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_VECTOR, "PostSpawnDirection")]
    SourceVector3 m_angPostSpawnDirection;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "PostSpawnInheritAngles")]
    bool m_bPostSpawnUseAngles;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "EntityTemplate")]
    string m_iszTemplate;


    [DEFINE_OUTPUT("OnEntitySpawned")]
    SourceOutput m_pOutputOnSpawned;
    [DEFINE_OUTPUT("OnEntityFailedSpawn")]
    SourceOutput m_pOutputOnFailedSpawn;

    public override void Spawn() {
        base.Spawn();
    }

    public override void Activate() {
        base.Activate();

        // Without a template name, the maker destroys its own game object and goes no further.
        if (m_iszTemplate == null) {
            Debug.LogWarning("env_entity_maker " + targetName + " has no template entity!");
            Destroy(gameObject);
            return;
        }

    }

    public void SpawnEntity(SourceVector3? vecAlternateOrigin, SourceVector3 vecAlternateAngles) {

        var maker = FindTemplate();

        if (maker == null) {
            return;
        }

        Vector3 vecOrigin = this.GetAbsOrigin();
        Vector3 vecAngles = this.GetAbsAngles();

        // No origin means "use my own transform"; any given origin, the world origin too, is used.
        if (vecAlternateOrigin != null) {
            vecOrigin = vecAlternateOrigin.Value;
            vecAngles = vecAlternateAngles;
        }

        // OnEntitySpawned fires before the instance is created, and it fires whenever a template
        // was found.
        m_pOutputOnSpawned.FireOutput(this, this);

        // With the auto-spawn flag, CheckSpawnThink is scheduled half a second later; it only
        // schedules itself again every 0.5 seconds.
        if (HasSpawnFlags(SF_ENTMAKER_AUTOSPAWN)) {
            SetThink(CheckSpawnThink);
            SetNextThink(Time.time + 0.5f);
        }

        maker.CreateInstance(vecOrigin, vecAngles);
    }

    point_template FindTemplate() {

        // The result is cast to point_template, so the name must belong to a point_template
        // entity.
        return (point_template)SourceEntitySystem.FindEntityByName(null, m_iszTemplate);
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "ForceSpawn")]
    void InputForceSpawn(inputdata_t inputdata) {

        // With no template found, the input neither spawns nor fires the failure output.
        if (!FindTemplate()) {
            return;
        }

        // check to see if it is allowed to spawn
        if (HasSpawnFlags(SF_ENTMAKER_CHECK_FOR_SPACE)) {
            m_pOutputOnFailedSpawn.FireOutput(this, this);
            return;
        }

        if (HasSpawnFlags(SF_ENTMAKER_CHECK_PLAYER_LOOKING)) {
            m_pOutputOnFailedSpawn.FireOutput(this, this);
            return;
        }
        SpawnEntity(null, SourceVector3.zero);

    }
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_STRING, "ForceSpawnAtEntityOrigin")]
    void InputForceSpawnAtEntityOrigin(inputdata_t inputdata) {
        // The name is resolved with this maker, the activator and the caller as context. The found
        // entity's origin and angles become the spawn transform, and a name that finds nothing
        // spawns nothing.
        var ent = SourceEntitySystem.FindEntityByName(null, inputdata.value.String, this, inputdata.pActivator, inputdata.pCaller);

        if (ent != null) {
            SpawnEntity(ent.GetAbsOrigin(), ent.GetAbsAngles());
        }

    }

    void CheckSpawnThink() {
        SetNextThink(Time.time + 0.5f);
    }
}
