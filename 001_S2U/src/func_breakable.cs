using FacePunch.MeshBaker;
using S2U;
using UnityEngine;

/// <summary>
/// This takes all of its behaviour from BaseBreakableBrush.
/// </summary>
public class func_breakable : BaseBreakableBrush {

}
