/*
 * Registers the map class "cycler" and, when spawned, attaches an instance of the model named by
 * its "model" key to its own game object.
 */
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("cycler", typeof(cycler))]
public class cycler : CBaseEntity {

    /// <summary>
    /// Filled from the map's "model" key; Spawn uses it as the name for the model lookup.
    /// </summary>
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_MODELNAME, "model")]
    string m_model;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "skin")]
    int m_skin;
    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "sequence")]
    string m_sequence;

    public override void Spawn() {
        base.Spawn();
        // An unknown model name leaves the cycler with nothing to show.
        if (SourceFileSystem.GetModel(m_model) != null) {
            SourceFileSystem.GetModel(m_model).GetInstance(this.gameObject, true);
        }
    }
}
