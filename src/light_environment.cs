/*
 * Declares a light_environment entity type that adds no members to CBaseEntity.
 */
using UnityEngine;
using S2U;

public class light_environment : CBaseEntity {

}
