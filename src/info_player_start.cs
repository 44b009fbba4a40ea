/*
 * Turns a player start 90 degrees about Y after the base spawn has run.
 */
using FacePunch.MeshBaker;
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("info_player_start", typeof(info_player_start))]
public class info_player_start : CBaseEntity {

    public override void Spawn() {
        base.Spawn();

        //fix our rotation
        this.transform.Rotate(new Vector3(0, 90f, 0));
    }
}
