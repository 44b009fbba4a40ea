/*
 * Entity that fires its map-start outputs from one scheduled think. Start asks for a think 0.2
 * seconds ahead. When that think runs and no globalstate key is set, OnMapSpawn fires first, then
 * the output matching SourceGlobalVars.mapLoadType. Each output passes no activator and this
 * entity as caller. The entity then destroys itself if the REMOVE_ON_FIRE spawn flag is set.
 */
using UnityEngine;
using System;
using S2U;


[LINK_ENTITY_TO_CLASS("logic_auto", typeof(logic_auto))]
public class logic_auto : CBaseEntity
{
    public override void Start()
    {
        base.Start();
        SetNextThink(Time.time + 0.2f);
    }

    [DEFINE_OUTPUT("OnMapSpawn")]
    private SourceOutput m_OnMapSpawn;

    [DEFINE_OUTPUT("OnNewGame")]
    private SourceOutput m_OnNewGame;
    [DEFINE_OUTPUT("OnLoadGame")]
    private SourceOutput m_OnLoadGame;
    [DEFINE_OUTPUT("OnMapTransition")]
    private SourceOutput m_OnMapTransition;
    [DEFINE_OUTPUT("OnBackgroundMap")]
    private SourceOutput m_OnBackgroundMap;
    [DEFINE_OUTPUT("OnMultiNewMap")]
    private SourceOutput m_OnMultiNewMap;
    [DEFINE_OUTPUT("OnMultiNewRound")]
    private SourceOutput m_OnMultiNewRound;


    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "globalstate")]
    private string m_globalState;

    public override void Think()
    {
        base.Think();

        // With a globalstate value present, nothing fires and the entity is not removed.
        if (m_globalState == null)
        {
            m_OnMapSpawn.FireOutput(null, this);
            // Load types other than the four cases below fire nothing beyond OnMapSpawn.
            switch (SourceGlobalVars.mapLoadType)
            {
                case MapLoadType.MapLoad_NewGame:
                    m_OnNewGame.FireOutput(null, this);
                    break;
                case MapLoadType.MapLoad_LoadGame:
                    m_OnLoadGame.FireOutput(null, this);
                    break;
                case MapLoadType.MapLoad_Transition:
                    m_OnMapTransition.FireOutput(null, this);
                    break;
                case MapLoadType.MapLoad_Background:
                    m_OnBackgroundMap.FireOutput(null, this);
                    break;
                default:
                    break;
            }

            // GameObject.Destroy takes effect at the end of the frame, after both outputs above
            // have already been fired.
            if (HasSpawnFlags(LogicAutoFlags.REMOVE_ON_FIRE))
            {
                GameObject.Destroy(gameObject);
            }
        }
    }

    [Flags]
    public enum LogicAutoFlags
    {
        REMOVE_ON_FIRE = 0x0001,
    };
}
