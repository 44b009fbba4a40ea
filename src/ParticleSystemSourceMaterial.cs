/*
 * Assigns a material, fetched by name from the Source file system, to the particle system's
 * renderer once on Awake, then removes this component.
 */
using UnityEngine;

public class ParticleSystemSourceMaterial : MonoBehaviour {
	[Header("Load material into particle system material. ")]
	public ParticleSystem particleSystem;
	[Space(20)]
	public string materialName;
	
	// Use this for initialization
	void Awake () {
		Load();
	}

	void Load()
	{
		if (particleSystem == null)
			particleSystem = GetComponent<ParticleSystem>();

		if (particleSystem != null)
			particleSystem.GetComponent<ParticleSystemRenderer>().material = S2U.SourceFileSystem.GetMaterial(materialName);

		Destroy(this);
	}
}
