/*
 * Binds the func_breakable class name to a subclass of BaseBreakableBrush that adds no members.
 */
using FacePunch.MeshBaker;
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("func_breakable", typeof(func_breakable))]
public class func_breakable : BaseBreakableBrush {

}
