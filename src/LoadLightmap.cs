/*
 * Applies one lightmap texture to a map hierarchy, in edit mode as well as in play mode. The map
 * object is found by the texture's name with "_lightmap" removed. Renderers of the models under it
 * get lightmap slot 0 and props get 255. LightmapSettings is then set to a single lightmap holding
 * the texture. Nothing happens while either the texture or the map is missing.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LoadLightmap : MonoBehaviour
{
	public Texture2D lightmapcolor;
	public bool SetLightmapOnStart = true;
	public enum LModes{NonDirectional, CombinedDirectional}
	public LModes lightmapsMode;
	public float Scale = 1;
	
	public GameObject map;

    /// <summary>
    /// Unlike Start, this runs whatever SetLightmapOnStart says. E.g. a texture named
    /// "level1_lightmap" looks up the object "level1".
    /// </summary>
    public void DoSetLightmap()
    {
        if (map == null && lightmapcolor != null)
        {
            if (GameObject.Find(lightmapcolor.name.Replace("_lightmap", "")) != null)
            {
                map = GameObject.Find(lightmapcolor.name.Replace("_lightmap", ""));
            }
        }
        SetLightmap();
    }

	public void SetLightmap()
	{
		if (lightmapcolor == null || map == null)
			return;

		// Renderer indices are set before the lightmap array is replaced.
		SetLightmapIndex();
	
		// The cast relies on LModes listing NonDirectional then CombinedDirectional, the same
		// values 0 and 1 as Unity's LightmapsMode.
		LightmapSettings.lightmapsMode = (LightmapsMode)lightmapsMode;
		LightmapSettings.lightmaps = new LightmapData[1]{new LightmapData{lightmapColor = lightmapcolor}};
	}

	public void SetLightmapIndex()
	{
		foreach(var ModNode in GetModels())
		{
			if (ModNode == null)
				continue;
		
			var ModObject = ModNode.gameObject;
		
			if (ModObject == null)
				continue;
			
			var ModRend = ModObject.GetComponent<MeshRenderer>();
			
			if (ModRend == null)
				continue;
				
			ModRend.lightmapIndex = 0;
			
			// Static models keep their own scale and offset. Others are scaled by Scale with zero
			// offset, so Scale 1 maps the mesh's lightmap UVs onto the whole texture.
			if(!ModObject.isStatic)
			ModRend.lightmapScaleOffset = new Vector4(Scale,Scale,0,0);
			
		}
		
		foreach(var PropNode in GetProps())
		{
			if (PropNode == null)
				continue;
		
			var PropObject = PropNode.gameObject;
		
			if (PropObject == null)
				continue;
			
			var PropRend = PropObject.GetComponent<MeshRenderer>();
			
			if (PropRend == null)
				continue;
			
			PropRend.lightmapIndex = 255;
		}
	}
	
	 
	/// <summary>
	/// Collects the grandchildren of every direct child named "models" (map/models/group/mesh); the
	/// groups themselves are left out. Needs map to be non-null.
	/// </summary>
	public List<Transform> GetModels()
	{
		var models = new List<Transform>();
		
        foreach (Transform childObj in map.transform) {
            if (childObj.name != "models") {
                continue;
            }
            foreach (Transform item in childObj.transform){
                foreach (Transform set in item.transform){
                    models.Add(set);
                }
            }
        }
		return models;
	}
	
	/// <summary>
	/// Collects the direct children of every child named "props". Needs map to be non-null.
	/// </summary>
	public List<Transform> GetProps()
	{
		var props = new List<Transform>();
        foreach (Transform childObj in map.transform) {
            if (childObj.name != "props") {
                continue;
            }
            foreach (Transform item in childObj.transform){
                props.Add(item);
            }
        }
		return props;
	}
	

	void Start ()
	{
        // An assigned map stays. Otherwise, if no object has the derived name, map is null and
        // SetLightmap does nothing.
        if (map == null && lightmapcolor != null)
            map = GameObject.Find(lightmapcolor.name.Replace("_lightmap", ""));
        if (!SetLightmapOnStart)
            return;

        SetLightmap();
    }
}
