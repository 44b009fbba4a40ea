using UnityEngine;

[S2U.LINK_ENTITY_TO_CLASS("func_illusionary", typeof(func_illusionary))]
public class func_illusionary : S2U.CBaseEntity
{
	public override void Start() {
		// The base Start runs first; then shadows are turned off on every renderer.
		base.Start();
		foreach (var meshRenderer in gameObject.GetComponentsInChildren<MeshRenderer>()) {
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}
}
