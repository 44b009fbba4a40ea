using UnityEngine;

[S2U.LINK_ENTITY_TO_CLASS("func_illusionary", typeof(func_illusionary))]
public class func_illusionary : S2U.CBaseEntity
{
	public override void Start() {
		// Shadows are turned off on every renderer, and the base Start is not called.
		foreach (var meshRenderer in gameObject.GetComponentsInChildren<MeshRenderer>()) {
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}
}
