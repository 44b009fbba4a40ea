/*
 * On Awake, replaces each material of a renderer with the material of the same name loaded from a
 * folder's .vmt files, then removes this component so the swap runs once.
 */
using UnityEngine;

public class RendererSourceMaterialLoader : MonoBehaviour {
	[Header("Load materials of renderer from specified folder in VTF format")]
	public Renderer renderer;
	public string cdFolder;
	
	void Awake () {
		Load();
	}

	void Load()
	{
		// Backslashes are turned into forward slashes first, then a trailing slash is ensured
		// before joining with the material name.
		cdFolder = cdFolder.Replace("\\", "/");

		if (!cdFolder.EndsWith("/"))
			cdFolder += "/";

		if (renderer == null)
			renderer = GetComponent<Renderer>();

		if (renderer == null)
			renderer = GetComponentInChildren<Renderer>();

		if (renderer != null)
		{
			Material[] mats = renderer.materials; 
			if (mats != null && mats.Length > 0)
			{
				Material[] newMaterials = new Material[renderer.materials.Length];
				for (int i = 0; i < newMaterials.Length; i++)
				{
					// Unity appends " (Instance)" to the names of materials read through
					// renderer.materials, so it is stripped before lookup. For example, "metal
					// (Instance)" in folder "props/" is looked up as "props/metal.vmt".
					string materialName = mats[i].name.Replace(" (Instance)", "");

					Material newMaterial = S2U.SourceFileSystem.GetMaterial(cdFolder + materialName + ".vmt");
					
					newMaterials[i] = newMaterial;
				}

				renderer.materials = newMaterials;
			}
		}

		Destroy(this);
	}
}
